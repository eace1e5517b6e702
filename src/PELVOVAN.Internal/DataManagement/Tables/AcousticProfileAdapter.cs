namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    /// <summary>
    /// The acoustic profiles of the users (PELVOVAN_AcousticProfile): one per user, language and
    /// recording device type.
    /// </summary>
    internal class AcousticProfileAdapter : DataTableAdapterWithInt<AcousticProfile>
    {
        public AcousticProfileAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, true)
        {
        }

        public AcousticProfileCollection GetUserProfiles(User user)
        {
            var result = new AcousticProfileCollection();
            foreach (var profile in GetObjects())
            {
                if (profile.UserId == user.Id)
                {
                    result.Add(profile);
                }
            }

            return result;
        }

        /// <summary>
        /// The user's profile of the language for any device type (the first found), or null.
        /// </summary>
        public AcousticProfile GetUserProfile(User user, SRLanguage language)
        {
            return GetFirst(new[]
            {
                new PELVOVANDataSite.CommandParameter("userId", user.Id),
                new PELVOVANDataSite.CommandParameter("languageId", language)
            }, null);
        }

        /// <summary>
        /// The user's profile of the language and device type, or null.
        /// </summary>
        public AcousticProfile GetUserProfile(User user, SRLanguage language, InputDeviceType deviceType)
        {
            return GetFirst(new[]
            {
                new PELVOVANDataSite.CommandParameter("userId", user.Id),
                new PELVOVANDataSite.CommandParameter("languageId", language),
                new PELVOVANDataSite.CommandParameter("recordingDeviceType", deviceType)
            }, null);
        }

        /// <summary>
        /// True if any user has a profile of the language.
        /// </summary>
        public bool ReferringUserExists(SRLanguage language)
        {
            return GetFirst(new[] { new PELVOVANDataSite.CommandParameter("languageId", language) }, null) != null;
        }

        protected override AcousticProfile CreateWrapperObject(IDataRecord reader)
        {
            var profile = new AcousticProfile();
            profile.Id = DataSite.DatabaseToManaged<long>(reader["id"]);
            profile.Valid = DataSite.DatabaseToManaged<string>(reader["valid"]);
            profile.UserId = DataSite.DatabaseToManaged<long>(reader["userId"]);
            profile.DeviceType = DataSite.DatabaseToManaged<InputDeviceType>(reader["recordingDeviceType"]);
            profile.Language = DataSite.DatabaseToManaged<SRLanguage>(reader["languageId"]);
            profile.MaterialUsedForAdaptationSeconds = DataSite.DatabaseToManaged<long>(reader["materialUsedForAdaptation"]);
            profile.Version = DataSite.DatabaseToManaged<int>(reader["version"]);
            return profile;
        }
    }
}
