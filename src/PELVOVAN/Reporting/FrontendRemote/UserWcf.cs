using System;
using System.Runtime.Serialization;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;

namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// A user as IRemoteRecognizer.AuthenticateUser hands it from the frontend-remote server to
    /// the client: every field of User except the password shadow.
    /// </summary>
    [DataContract(Namespace = "http://brivarel.net/2020-08-06/FrontendRemote")]
    public class UserWcf
    {
        public UserWcf()
        {
        }

        internal UserWcf(User user)
        {
            Id = user.Id;
            Guid = user.Guid;
            InstallationDate = user.InstallationDate;
            LogonName = user.LogonName;
            FullName = user.FullName;
            Description = user.Description;
            Gender = user.Gender;
            Roles = user.Roles;
            IntegrationGuid = user.IntegrationGuid;
            CustomNumericField = user.CustomNumericField;
            CustomStringField = user.CustomStringField;
            Version = user.Version;
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public DateTime InstallationDate { get; set; }

        [DataMember]
        public string LogonName { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public UserGender Gender { get; set; }

        [DataMember]
        public UserRoles Roles { get; set; }

        [DataMember]
        public Guid IntegrationGuid { get; set; }

        [DataMember]
        public long CustomNumericField { get; set; }

        [DataMember]
        public string CustomStringField { get; set; }

        [DataMember]
        public int Version { get; set; }

        internal User ToUser()
        {
            return new User(LogonName)
            {
                Id = Id,
                Guid = Guid,
                InstallationDate = InstallationDate,
                FullName = FullName,
                Description = Description,
                Gender = Gender,
                Roles = Roles,
                IntegrationGuid = IntegrationGuid,
                CustomNumericField = CustomNumericField,
                CustomStringField = CustomStringField,
                Version = Version
            };
        }
    }
}
