using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using System.Linq;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// A user of the central repository (one row of PELVOVAN_User). The password is kept only as
    /// its shadow, the hash of Cryptography.ComputeHash.
    /// </summary>
    [Serializable]
    [Table(Name = "PELVOVAN_User")]
    public sealed class User : InstalledObjectWithIntAndExtraGuid, IEquatable<User>, IComparable<User>
    {
        private string _logonName;
        private string _fullName;
        private string _description;
        private UserGender _gender;
        private UserRoles _roles;
        private byte[] _passwordShadow;
        private Guid _integrationGuid;
        private long _customNumericField;
        private string _customStringField;
        private int _version;

        public User()
            : this(null)
        {
        }

        public User(string logonName)
        {
            LogonName = logonName;
        }

        [Required]
        [StringLength(128, MinimumLength = 1)]
        [Column(Name = "logonName")]
        public string LogonName { get => _logonName; set => _logonName = value; }

        [StringLength(256)]
        [Column(Name = "fullName")]
        public string FullName { get => _fullName; set => _fullName = value; }

        [StringLength(256)]
        [Column(Name = "description")]
        public string Description { get => _description; set => _description = value; }

        [Column(Name = "gender")]
        public UserGender Gender { get => _gender; set => _gender = value; }

        [Column(Name = "roles")]
        public UserRoles Roles { get => _roles; set => _roles = value; }

        [Column(Name = "passwordShadow")]
        public byte[] PasswordShadow { get => _passwordShadow; internal set => _passwordShadow = value; }

        [Column(Name = "integrationGuid")]
        public Guid IntegrationGuid { get => _integrationGuid; set => _integrationGuid = value; }

        [Column(Name = "customNumericField")]
        public long CustomNumericField { get => _customNumericField; set => _customNumericField = value; }

        [StringLength(256)]
        [Column(Name = "customStringField")]
        public string CustomStringField { get => _customStringField; set => _customStringField = value; }

        /// <summary>
        /// Counts the updates of the row.
        /// </summary>
        [Column(Name = "version")]
        public int Version { get => _version; set => _version = value; }

        public bool IsAuthor { get => HasRole(UserRoles.Author); set => SetRole(UserRoles.Author, value); }

        public bool IsEditor { get => HasRole(UserRoles.Editor); set => SetRole(UserRoles.Editor, value); }

        public bool IsReportingGroupAdministrator { get => HasRole(UserRoles.ReportingGroupAdministrator); set => SetRole(UserRoles.ReportingGroupAdministrator, value); }

        public bool IsSystemAdministrator { get => HasRole(UserRoles.SystemAdministrator); set => SetRole(UserRoles.SystemAdministrator, value); }

        /// <summary>
        /// Stores the shadow of the clear text password.
        /// </summary>
        internal void SetPassword(string password)
        {
            PasswordShadow = ComputePasswordShadow(password);
        }

        internal void SetPasswordShadow(byte[] passwordShadow)
        {
            PasswordShadow = passwordShadow;
        }

        /// <summary>
        /// Compares the shadow of the given clear text password with the stored one.
        /// </summary>
        internal AuthenticationResult VerifyPassword(string password)
        {
            if (PasswordShadow == null || password == null)
            {
                return AuthenticationResult.InvalidPassword;
            }

            return ComputePasswordShadow(password).SequenceEqual(PasswordShadow)
                ? AuthenticationResult.Authenticated
                : AuthenticationResult.InvalidPassword;
        }

        internal static byte[] ComputePasswordShadow(string password)
        {
            return Cryptography.ComputeHash(password ?? string.Empty);
        }

        internal void IncrementVersion()
        {
            Version++;
        }

        internal string ToShortDescriptionString()
        {
            return string.Format("{0} (id={1})", LogonName, Id);
        }

        public bool Equals(User other)
        {
            return other != null && CompareByValue(other);
        }

        public int CompareTo(User other)
        {
            return string.Compare(LogonName, other.LogonName, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}] ({2},id={3})", LogonName, Roles, Guid, Id);
        }

        internal override bool CompareByValue(UniqueObject<long> other)
        {
            var user = other as User;
            return base.CompareByValue(other) && user != null &&
                   LogonName == user.LogonName && FullName == user.FullName && Description == user.Description &&
                   Gender == user.Gender && Roles == user.Roles && IntegrationGuid == user.IntegrationGuid &&
                   CustomNumericField == user.CustomNumericField && CustomStringField == user.CustomStringField &&
                   (PasswordShadow ?? new byte[0]).SequenceEqual(user.PasswordShadow ?? new byte[0]);
        }

        private bool HasRole(UserRoles role)
        {
            return (Roles & role) == role;
        }

        private void SetRole(UserRoles role, bool value)
        {
            Roles = value ? (Roles | role) : (Roles & ~role);
        }
    }
}
