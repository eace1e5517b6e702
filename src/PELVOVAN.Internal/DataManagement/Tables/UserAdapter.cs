namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;
    using PELVOVAN.CentralRepository;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    /// <summary>
    /// The users table (PELVOVAN_User).
    /// </summary>
    internal class UserAdapter : DataTableAdapterWithInt<User>
    {
        public UserAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, true)
        {
        }

        /// <summary>
        /// The user with this logon name (case as the database compares it), or null.
        /// </summary>
        public User GetUser(string logonName)
        {
            using (DataSite.CreateConnection(string.Format("UserAdapter.GetUser({0})", logonName)))
            using (var command = DataSite.CreateSelectCommand(
                DataTableName,
                null,
                new[] { new PELVOVANDataSite.CommandParameter("logonName", logonName) },
                null,
                1))
            using (IDataReader reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.SingleRow))
            {
                return reader.Read() ? CreateWrapperObject(reader) : null;
            }
        }

        public bool UserExists(string logonName)
        {
            return GetUser(logonName) != null;
        }

        /// <summary>
        /// Stores the shadow of the new password; returns the number of rows changed.
        /// </summary>
        public int ChangePassword(string logonName, string newClearTextPassword)
        {
            using (DataSite.CreateConnection(string.Format("UserAdapter.ChangePassword({0})", logonName)))
            using (var command = DataSite.CreateUpdateCommand(
                DataTableName,
                new[] { new PELVOVANDataSite.CommandParameter("passwordShadow", User.ComputePasswordShadow(newClearTextPassword)) },
                new[] { new PELVOVANDataSite.CommandParameter("logonName", logonName) }))
            {
                return DatabaseHelper.ExecuteNonQuery(command);
            }
        }

        protected override User CreateWrapperObject(IDataRecord reader)
        {
            var user = new User();
            user.Id = DataSite.DatabaseToManaged<long>(reader["id"]);
            user.InstallationDate = DataSite.DatabaseToManaged<DateTime>(reader["installDate"]);
            user.Guid = DataSite.DatabaseToManaged<Guid>(reader["guid"]);
            user.LogonName = DataSite.DatabaseToManaged<string>(reader["logonName"]);
            user.FullName = DataSite.DatabaseToManaged<string>(reader["fullName"]);
            user.Description = DataSite.DatabaseToManaged<string>(reader["description"]);
            user.Gender = DataSite.DatabaseToManaged<UserGender>(reader["gender"]);
            user.Roles = DataSite.DatabaseToManaged<UserRoles>(reader["roles"]);
            user.SetPasswordShadow(DataSite.DatabaseToManaged<byte[]>(reader["passwordShadow"]));
            user.IntegrationGuid = DataSite.DatabaseToManaged<Guid>(reader["integrationGuid"]);
            user.CustomNumericField = DataSite.DatabaseToManaged<long>(reader["customNumericField"]);
            user.CustomStringField = DataSite.DatabaseToManaged<string>(reader["customStringField"]);
            user.Version = DataSite.DatabaseToManaged<int>(reader["version"]);
            user.Valid = DataSite.DatabaseToManaged<string>(reader["valid"]);
            return user;
        }
    }
}
