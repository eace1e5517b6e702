using System;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using System.Diagnostics.CodeAnalysis;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {
    /// <summary>
    /// This class represents the DB schema of an actual profile that can be acoustically
    /// adapted. In contrast to this a loaded acoustic profile (handled via the
    /// SmartDirectoryService) not only contains the acoustic profile data (user id, version,
    /// ...) but also the adapted model itself.
    /// </summary>
    /// <remarks>Database table and column names cannot begin with the string "pelvovan" (the Speaker Suite products are all based upon the same DB schema which can be used to create unambiguous queries spanning over foreign keys - this is not possible if one product makes use of a pelvovan prefix. Quotation from the System Administrator's guide: "Warning: Do not use table names that begin with pelvovan. The product uses tables that begin with pelvovan to store metadata. Using a table name that begins with pelvovan might conflict with the product tables.")</remarks>
    [Serializable]
    [KnownType(typeof(SRLanguage)), KnownType(typeof(InputDeviceType))]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Tables that are relying on compound keys (mulitple primary keys) can not be easily mapped to dictionaries. This could be a task for the future.")]
    [Table(Name = "PELVOVAN_AcousticProfile")]
    internal sealed class AcousticProfile : UniqueObjectWithInt, ISerializable {
        
        private Int64 _userId;
        private InputDeviceType _deviceType;
        private SRLanguage _language;
        private Int64 _materialUsedForAdaptationSeconds;
        private Int32 _version;

        public AcousticProfile() {
        }
            
        /// <summary>
        /// A null user leaves UserId at NotInitializedId rather than failing, so the profile can be
        /// built before its user is stored.
        /// </summary>
        internal AcousticProfile(User user, SRLanguage language, InputDeviceType deviceType, Int32 materialUsedForAdaptationSeconds, Int32 version) {
            Language = language;
            DeviceType = deviceType;
            UserId = (user == null) ? NotInitializedId : user.Id;
            MaterialUsedForAdaptationSeconds = materialUsedForAdaptationSeconds;
            Version = version;
        }
        
        // Used for deserialization
        private AcousticProfile(SerializationInfo info, StreamingContext context) {
            // We try to read the new serialization output first and on failure the old one
            // as a fallback. A new service (client or server) also fits to service respective
            // client from older SDK versions (!), as the .Net serialization mechanism doesn't
            // need the serializing instances to contain the same version of a DataContract. It
            // industriously puts up with missing and additional properties and just works.
            try {
                // Inner fallback: if the seconds entry is missing, the MB entry is read into the
                // same property without any unit conversion.
                try {
                    MaterialUsedForAdaptationSeconds = info.GetInt64("_materialUsedForAdaptationSeconds");
                }
                catch {
                    // The named element didn't exist :-( (e.g., SDK 3.3 and 4.0)
                    MaterialUsedForAdaptationSeconds = info.GetInt64("_materialUsedForAdaptationMB");
                }

                // Any missing name here drops to the outer catch, which rereads every field from
                // the older entry names, overwriting what was already set.
                Version = info.GetInt32("_version");
                DeviceType = (InputDeviceType) info.GetValue("_recordingDeviceType", typeof (InputDeviceType));
                Language = (SRLanguage) info.GetValue("_srLanguage", typeof (SRLanguage));
                UserId = info.GetInt64("_userId");
            }
            catch {
                // Value from old version (SDK version 4.1)
                try {
                    // These names match what GetObjectData writes, so an instance serialized by
                    // this class is restored through this branch.
                    MaterialUsedForAdaptationSeconds = info.GetInt64("_materialUsedForAdaptationSamples");
                    Version = info.GetInt32("_adaptationAlgorithmVersion");
                    DeviceType = (InputDeviceType) info.GetValue("_inputDeviceType", typeof (InputDeviceType));
                    Language = (SRLanguage) info.GetValue("_language", typeof (SRLanguage));
                    UserId = info.GetInt64("_userId");
                } catch {
                    // Ignore as failing props will be null.
                }
            }
        }

        #region ISerializable implementation
        [Required]
        [DataMember(IsRequired = true, Name = "_userId")]
        [Column(Name = "userId")]
        public Int64 UserId {
            get { return _userId; }
            set { _userId = value; }
        }
                
        /// <summary>
        /// This column has no DataMember, unlike the other columns.
        /// </summary>
        [Required]
        [Column(Name = "recordingDeviceType")]
        public InputDeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        [Column(Name = "languageId"), Required]
        [DataMember(IsRequired = true, Name = "_srLanguage")]
        public SRLanguage Language
        {
            get { return _language; }
            set { _language = value; }
        }
                
        [DataMember(IsRequired = true, Name = "_materialUsedForAdaptationSeconds")]
        [Column(Name = "materialUsedForAdaptation")]
        [Required]
        public Int64 MaterialUsedForAdaptationSeconds
        {
            get { return _materialUsedForAdaptationSeconds; }
            set { _materialUsedForAdaptationSeconds = value; }
        }

        [Column(Name="version"), Required]
        [DataMember(IsRequired = true, Name = "_version")]
        public Int32 Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Writes the older entry names, not the ones the DataMember attributes declare; keep these
        /// in step with the fallback branch of the deserialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }
            info.AddValue("_userId", UserId);
            info.AddValue("_materialUsedForAdaptationSamples", MaterialUsedForAdaptationSeconds);
            info.AddValue("_adaptationAlgorithmVersion", Version);
            info.AddValue("_inputDeviceType", DeviceType);
            info.AddValue("_language", Language);
        }
        #endregion

        public override String ToString() {
            String result = String.Format("Id = {0}, UserId = {1}; SRLanguage = {2}; RecordingDeviceType = {3}, MaterialSecs = {4}; Version = {5}",
                                          Id, UserId, Language, DeviceType, MaterialUsedForAdaptationSeconds, Version);
            return result;
        }

        public String ToShortDescriptionStringWithoutUserId() {
            String result = String.Format("Id = {0}; SRLanguage = {1}; RecordingDeviceType = {2}", Id, Language, DeviceType);
            return result;
        }

        /// <summary>
        /// The argument is cast directly, so passing another UniqueObject type throws
        /// InvalidCastException.
        /// </summary>
        internal override Boolean CompareByValue(UniqueObject<Int64> other) {
            AcousticProfile columnIter = (AcousticProfile)other;
            return (base.CompareByValue(other)
                && this.UserId == columnIter.UserId
                && this.DeviceType == columnIter.DeviceType
                && this.Language == columnIter.Language
                && this.MaterialUsedForAdaptationSeconds == columnIter.MaterialUsedForAdaptationSeconds
                && this.Version == columnIter.Version);
        }
    }
}
