/*
 * Carries one user's and one acoustic profile's descriptive data through a data contract, so that
 * they can be written out with an export and rebuilt on import. The constructor flattens a User
 * and an AcousticProfile into private fields. The DataMember properties expose those fields to the
 * serializer in both directions. GetUserFromData and GetAcousticProfileFromData then build fresh
 * entity objects from whatever the fields hold. Integer database ids and the adaptation material
 * total are not copied, so rebuilt objects carry only the values listed here.
 */
using PELVOVAN.CentralRepository;
using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.PersistenceContracts {
    /// <summary>
    /// This class represents high-level backup metadata that is serialized along with the
    /// backup (actually with each product SG individually).
    /// </summary>
    [DataContract(Namespace = "http://vendor.example/persistence/2013-09-06/v1", Name = "AcousticProfile")]
    internal class AcousticModelExportImportMetadata {
        private Guid _userId;
        private String _logonName;
        /// <summary>
        /// Filled from user.Guid in the constructor, so it starts equal to _userId; only a
        /// deserialized value or the setter can make the two differ.
        /// </summary>
        private Guid _acousticProfileUserId;
        private SRLanguage _language;
        private InputDeviceType _inputDeviceType;
        private Int32 _version;

        private String _description;
        private String _fullName;
        private UserGender _gender;
        private UserRoles _roles;
        private Guid _integrationDefinedGuid;

        // custom fields
        private String _customStringField;
        private Int64 _customNumericField;

        /// <summary>
        /// Both arguments are dereferenced without checks and must be non-null. From the profile,
        /// only language, device type and version are kept.
        /// </summary>
        public AcousticModelExportImportMetadata(User user, AcousticProfile acousticProfile) {
            // user id
            _userId = user.Guid;
            _logonName = user.LogonName;
            _description = user.Description;
            _fullName = user.FullName;
            _gender = user.Gender;
            _roles = user.Roles;
            _integrationDefinedGuid = user.IntegrationGuid;
            _customStringField = user.CustomStringField;
            _customNumericField = user.CustomNumericField;

            // accoustic profile
            _acousticProfileUserId = user.Guid;
            _language = acousticProfile.Language;
            _inputDeviceType = acousticProfile.DeviceType;
            _version = acousticProfile.Version;
        }

        [DataMember]
        public Guid UserId {
            get { return _userId; }
            set { _userId = value; }
        }

        [DataMember]
        public String LogonName {
            get { return _logonName; }
            set { _logonName = value; }
        }

        [DataMember]
        public String Description {
            get { return _description; }
            set { _description = value; }
        }

        [DataMember]
        public String FullName {
            get { return _fullName; }
            set { _fullName = value; }
        }

        [DataMember]
        public UserGender Gender {
            get { return _gender; }
            set { _gender = value; }
        }

        [DataMember]
        public UserRoles Roles {
            get { return _roles; }
            set { _roles = value; }
        }

        [DataMember]
        public Guid IntegrationDefinedGuid {
            get { return _integrationDefinedGuid; }
            set { _integrationDefinedGuid = value; }
        }

        [DataMember]
        public String CustomStringField {
            get { return _customStringField; }
            set { _customStringField = value; }
        }

        [DataMember]
        public Int64 CustomNumericField {
            get { return _customNumericField; }
            set { _customNumericField = value; }
        }

        /// <summary>
        /// Always serialized as Guid.Empty, and any incoming value is discarded, so the member
        /// stays in the contract while carrying no profile id.
        /// </summary>
        [DataMember]
        public Guid AcousticProfileId {
            get { return Guid.Empty; }
            set {
                // ignored
            }
        }

        [DataMember]
        public Guid AcousticProfileUserId {
            get { return _acousticProfileUserId; }
            set { _acousticProfileUserId = value; }
        }

        [DataMember]
        public SRLanguage Language {
            get { return _language; }
            set { _language = value; }
        }

        [DataMember]
        public InputDeviceType InputDeviceType {
            get { return _inputDeviceType; }
            set { _inputDeviceType = value; }
        }

        [DataMember]
        public Int32 Version {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Builds a new User from the current field values; properties it does not assign, such as
        /// the integer Id, keep whatever a new User starts with.
        /// </summary>
        public User GetUserFromData() {
            User user = new User();
            user.Guid = _userId;
            user.LogonName = this._logonName;
            user.Description = this.Description;
            user.FullName = this.FullName;
            user.Gender = this.Gender;
            user.Roles = this.Roles;
            user.IntegrationGuid = this.IntegrationDefinedGuid;
            user.CustomStringField = this.CustomStringField;
            user.CustomNumericField = this.CustomNumericField;
            return user;
        }

        /// <summary>
        /// Returns a new AcousticProfile holding only language, device type and version. Its
        /// parameterless constructor sets nothing, so UserId and MaterialUsedForAdaptationSeconds
        /// stay 0 and UserId has to be set separately to tie the profile to a user.
        /// </summary>
        public AcousticProfile GetAcousticProfileFromData() {
            AcousticProfile acousticProfile = new AcousticProfile();
            acousticProfile.Language = this.Language;
            acousticProfile.DeviceType = this.InputDeviceType;
            acousticProfile.Version = this.Version;
            return acousticProfile;
        }
    }
}
