using System;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Common;


namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Defines data management related settings.
    /// </summary>
    internal static class DataManagement
    {
        /// <summary>
        /// URL of provisioning service
        /// </summary>
        public static readonly string DataProvisioningUrl = string.Format(C.DataProvisioningUrl, C.DataProvisioningProtocol, C.DataProvisioningServiceName);

        #region Constructor

        /// <summary>
        ///Initializes static members of the <see cref="DataManagement"/> class.
        /// </summary>
        static DataManagement()
        {
            // All values below are read once, when the class is first used, and are fixed after
            // that unless a setter is shown.
            disableProfileCaching = ConfigFramework.GetBool(new Guid(C.C_BA50B1ED_47EB_4D84_93D5_1EFC43E178F0_DisableProfileCaching));
            rcsdkCentralDbType = ConfigFramework.GetEnum<DataSiteType>(new Guid(C.C_EA65A82D_8139_46D0_A83C_80252C37E2FE_RSDKCENTRALDBTYPE));
            rcsdkCentralDbName = ConfigFramework.GetString(new Guid(C.C_BE72A09A_1AA9_42E5_A08C_85A54462F34D_RSDKCENTRALDBNAME));

            rcsdkCentralDbms = ConfigFramework.GetString(new Guid(C.C_C58C5C38_5D9C_464D_BD5B_6A6FE8288ECA_RSDKCENTRALDBMS));

            rcsdkCentralDbLogonUser = ConfigFramework.GetString(new Guid(C.C_C9968C24_47FA_4919_9A00_C3C28524421E_RSDKCENTRALDBLOGONUSER));
            // Holds the stored encrypted string exactly as read; this line does no decryption.
            rcsdkCentralDbLogonPassword = ConfigFramework.GetString(new Guid(C.C_53120B92_4C86_425D_B4CE_2846C416CBE8_RSDKCENTRALDBLOGONPASSWORD));

            rcsdkLocalCacheDbType = ConfigFramework.GetEnum<DataSiteType>(new Guid(C.C_25957EDA_489C_45CD_82B9_D0AF6C069C09_RSDKLOCALCACHEDBTYPE));
            rcsdkLocalCacheDbName = ConfigFramework.GetString(new Guid(C.C_15512343_0DAF_401F_B7C0_37AEB2525C6B_RSDKLOCALCACHEDBNAME));
            rcsdkLocalCacheDbPath = ConfigFramework.GetString(new Guid(C.C_DD4094C6_ED1E_4C30_8F9A_31A8DC889F3F_RSDKLOCALCACHEDBPATH));

            rcsdkLocalCacheDbms = ConfigFramework.GetString(new Guid(C.C_1C6D50EC_2F43_4B6A_A629_1BAD73EE940E_RSDKLOCALCACHEDBMS));

            rcsdkLocalCacheDbLogonUser = ConfigFramework.GetString(new Guid(C.C_9D381E82_EFFF_4F8E_9234_280071C31DF7_RSDKLOCALCACHEDBLOGONUSER));
            rcsdkLocalCacheDbLogonPassword = ConfigFramework.GetString(new Guid(C.C_04569072_37F9_493C_BFC7_0F3E2ED8C2AC_RSDKLOCALCACHEDBLOGONPASSWORD));

            rCSDKLocalCacheDbPipeName = ConfigFramework.GetString(new Guid(C.C_91A5DD88_FFBD_4C90_B386_25E559D84D53_RSDKLOCALCACHEDBPipeName));

            // Floored at 3000 ms: a configured 500 becomes 3000, while the default 30000 is kept.
            SqlCeLockTimeoutMs = Math.Max(3000,
                ConfigFramework.GetInt32(new Guid(C.C_9B2F0494_ACB2_46B9_B1B6_705FCF6349AB_SqlCeLockTimeoutMs)));

            // The timeouts below are floored at 1 second, so 0 or a negative value becomes 1
            // rather than reaching the client as "wait forever" or as an error.
            SqlLocalDBConnectionTimeoutSec = Math.Max(1,
                ConfigFramework.GetInt32(new Guid(C.C_447F1D61_8618_445B_94F4_C87E35802802_SqlLocalDBConnectionTimeoutSec)));

            SqlLocalDBCommandTimeoutSec = Math.Max(1,
                ConfigFramework.GetInt32(new Guid(C.C_2B5A2E2F_450B_4755_BFBB_6FDADE4CD4E9_SqlLocalDBCommandTimeoutSec)));

            SqlServerConnectionTimeoutSec = Math.Max(1,
                ConfigFramework.GetInt32(new Guid(C.C_4E75D499_2DA1_488B_9259_D93A8661F395_SqlServerConnectionTimeoutSec)));

            SqlServerCommandTimeoutSec = Math.Max(1,
                ConfigFramework.GetInt32(new Guid(C.C_36E2C90D_0188_486C_92F4_096494A77618_SqlServerCommandTimeoutSec)));

            // Not clamped, so zero or negative intervals are passed on unchanged.
            JobRecoveryIntervalInMinutes = ConfigFramework.GetInt32(new Guid(C.C_5DC2BEEE_5D55_4D58_B45B_89C3DAC03789_JobRecoveryIntervalInMinutes));

            DiskSpaceWarningLimitBytes = ConfigFramework.GetInt64(new Guid(C.C_969165E5_85E5_4B37_A9C9_5487641AFFA3_DiskSpaceWarningLimitBytes));
            // Any negative value is folded to -1, the single "checking disabled" marker; for
            // example, -42 becomes -1 and 0 stays 0.
            DiskSpaceWarningLimitBytes = DiskSpaceWarningLimitBytes < 0 ? -1 : DiskSpaceWarningLimitBytes;

            DatabaseLatencyTimeSpan = ConfigFramework.GetTimeSpan(new Guid(C.C_C73C8A63_7A82_474C_A627_96517381941C_DatabaseLatencyTimeSpan));
            // Despite the local name, the value read is the configured bandwidth; the next line
            // gives it a floor of 1, so 0 becomes 1 kbps and any division by it stays non-zero.
            int minDatabaseBandwidth = ConfigFramework.GetInt32(new Guid(C.C_5B7A42AA_0658_4B8F_821B_49D64D39B0FD_DatabaseBandwidthKbps));
            DatabaseBandwidthKbps = Math.Max(1, minDatabaseBandwidth);

            // Read once here; after that only the DumpAsdFolder setter changes it.
            dumpAsdFolder = ConfigFramework.GetBool(new Guid(C.C_3EAFDF16_DCA3_4BA0_9991_07D22201C87C_DumpAsdFolder));

            verifyReusedSpeechResources = ConfigFramework.GetBool(new Guid(C.C_D6F32A1C_43D5_4DDD_B337_9D20B15D26AB_VerifyReusedSpeechResources));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether SAPI profiles are to re-used when applicable in PELVOVAN.
        /// <para>
        /// If  <b>DisableProfileCaching</b> is <c>false</c> profiles will be re-used if possible.
        /// If <b>DisableProfileCaching</b> is <c>true</c> profiles will not be re-used and a PELVOVAN.ASD re-read is always executed.
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if the re-use of SAPI profiles is disabled; otherwise, <c>false</c>.
        /// </value>
        [PelvovanSetting(
             "ca9da05d-3675-4464-87cc-eabce66dd3a6",
             Key = "DisableProfileCaching",
             Section = "PELVOVAN.DataManagement",
             DefaultValue = "False",
             Description = "If DisableProfileCaching=false (default): SAPI profiles will be re-used. If DisableProfileCaching=true: SAPI profiles will not be re-used, data will always be taken from PELVOVAN.ASD to build fresh SAPI profiles."
         )]
        public static bool DisableProfileCaching
        {
            get
            {
                return disableProfileCaching;
            }
        }

        /// <summary>
        /// Gets the type of the central DBMS.
        /// </summary>
        /// <value>
        /// The type of the central DBMS.
        /// </value>
        [PelvovanSetting(
            "faa7670d-b558-4034-bdba-b47ac5f8bffa",
            Key = "RSDKCENTRALDBTYPE",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "SqlServer",
            Description = "Specifies the type of PELVOVAN central DBMS. Possible values: SqlServer."
        )]
        public static DataSiteType RSDKCENTRALDBTYPE
        {
            get
            {
                return rcsdkCentralDbType;
            }
        }

        /// <summary>
        /// Gets the database name in the central DBMS.
        /// </summary>
        /// <value>
        /// database name in the central DBMS.
        /// </value>
        [PelvovanSetting(
            "d07c6b74-b193-41f1-93ef-3c1259fd5601",
            Key = "RSDKCENTRALDBNAME",
            Section = "PELVOVAN.DataManagement",
            Description = "Specifies the database name in the central DBMS. Example: RSDKDB28."
        )]
        public static string RSDKCENTRALDBNAME
        {
            get
            {
                return rcsdkCentralDbName;
            }
        }

        /// <summary>
        /// Gets the locator of the central DBMS.
        /// </summary>
        /// <value>
        /// locator of the central DBMS.
        /// </value>
        [PelvovanSetting(
            "f97d6070-e4b1-4100-9b32-c74e1d4b28fc",
            Key = "RSDKCENTRALDBMS",
            Section = "PELVOVAN.DataManagement",
            Description = "Specifies the locator of the central DBMS, syntax: <machine-name>\\<instance-name>. Example1: GULLIVER\\SQLSRVINSTANCE1, Example2: 192.168.123.012\\SQLROADRUNNER."
        )]
        public static string RSDKCENTRALDBMS
        {
            get
            {
                return rcsdkCentralDbms;
            }
        }

        /// <summary>
        /// Gets the credentials in the form of logon user to the central DBMS.
        /// </summary>
        /// <value>
        /// Credentials specified as logon user (not encrypted).
        /// </value>
        [PelvovanSetting(
           "22fb86c0-32ea-4e25-89fb-fd5f439a61e4",
           Key = "RSDKCENTRALDBLOGONUSER",
           Section = "PELVOVAN.DataManagement",
           Description = "Specifies the SQL-user to be used for logon to PELVOVAN central DB. Example1: RSDKSQLUser, Example2: asdfg1"
       )]
        public static string RSDKCENTRALDBLOGONUSER
        {
            get
            {
                return rcsdkCentralDbLogonUser;
            }
        }

        /// <summary>
        /// Gets the credentials in the form of logon password to the central DBMS.
        /// </summary>
        /// <value>
        /// Credentials specified as logon password (encrypted).
        /// </value>
        [PelvovanSetting(
           "a2830ae3-f751-4b3f-a309-4f4e73897b66",
           Key = "RSDKCENTRALDBLOGONPASSWORD",
           Section = "PELVOVAN.DataManagement",
           Description = "Specifies the SQL-user's password to be used for logon to PELVOVAN central DB (stored encrypted). To alter password change value to set:<password>, PELVOVAN will automatically change to encrypted string during execution. Example: set:secreT~123",
           Encrypted = true
       )]
        public static string RSDKCENTRALDBLOGONPASSWORD
        {
            get
            {
                return rcsdkCentralDbLogonPassword;
            }
        }

        /// <summary>
        /// Gets the type of the PELVOVAN.LC [for internal use only].
        /// </summary>
        /// <value>
        /// The type of the PELVOVAN.LC.
        /// </value>
        [PelvovanSetting(
        "8b0eb1bf-b50d-4280-83c8-de16ebd05384",
        Key = "RSDKLOCALCACHEDBTYPE",
        Section = "PELVOVAN.DataManagement",
        DefaultValue = "SqlCompact",
        Description = "Specifies the type of PELVOVAN.LC - PELVOVAN internal use only!"
        )]
        public static DataSiteType RSDKLOCALCACHEDBTYPE
        {
            get
            {
                return rcsdkLocalCacheDbType;
            }
        }

        /// <summary>
        /// Gets the locator of the PELVOVAN.LC [for internal use only].
        /// </summary>
        /// <value>
        /// locator of the PELVOVAN.LC.
        /// </value>
        [PelvovanSetting(
        "f86247c2-cb83-4b86-ab47-3135a74de07f",
        Key = "RSDKLOCALCACHEDBNAME",
        Section = "PELVOVAN.DataManagement",
        Description = "Specifies the locator of the PELVOVAN.LC - PELVOVAN internal use only!"
        )]
        public static string RSDKLOCALCACHEDBNAME
        {
            get
            {
                return rcsdkLocalCacheDbName;
            }
        }

        /// <summary>
        /// Gets the path of the PELVOVAN.LC [for internal use only].
        /// </summary>
        /// <value>
        /// location of the PELVOVAN.LC.
        /// </value>
        [PelvovanSetting(
        "C6DDC3B0-C6D8-438D-AA2A-A85ACD6DF08D",
        Key = "RSDKLOCALCACHEDBPATH",
        Section = "PELVOVAN.DataManagement",
        Description = "Specifies the location of the PELVOVAN.LC - PELVOVAN internal use only!"
        )]
        public static string RSDKLOCALCACHEDBPATH
        {
            get
            {
                return rcsdkLocalCacheDbPath;
            }
        }

        /// <summary>
        /// Gets the locator of the local DBMS [for internal use only].
        /// </summary>
        /// <value>
        /// locator of the local DBMS.
        /// </value>
        [PelvovanSetting(
        "3c5209c3-c6a4-4255-b814-e00cac916f85",
        Key = "RSDKLOCALCACHEDBMS",
        Section = "PELVOVAN.DataManagement",
        Description = "Specifies the locator of the local DBMS - PELVOVAN internal use only!"
        )]
        public static string RSDKLOCALCACHEDBMS
        {
            get
            {
                return rcsdkLocalCacheDbms;
            }
        }

        /// <summary>
        /// Gets the credentials in the form of logon user to the PELVOVAN.LC.
        /// </summary>
        /// <value>
        /// Credentials specified as logon user (not encrypted).
        /// </value>
        [PelvovanSetting(
        "44c61627-bb43-4b25-b4e7-1840cba90fd3",
        Key = "RSDKLOCALCACHEDBLOGONUSER",
        Section = "PELVOVAN.DataManagement",
        Description = "Specifies credentials (user) to be used to access PELVOVAN.LC - PELVOVAN internal use only!"
        )]
        public static string RSDKLOCALCACHEDBLOGONUSER
        {
            get
            {
                return rcsdkLocalCacheDbLogonUser;
            }
        }

        /// <summary>
        /// Gets the credentials in the form of logon password to the PELVOVAN.LC
        /// </summary>
        /// <value>
        /// Credentials specified as logon password (encrypted).
        /// </value>
        [PelvovanSetting(
        "c530e6a4-875f-4276-9024-d38da77bbad2",
        Key = "RSDKLOCALCACHEDBLOGONPASSWORD",
        Section = "PELVOVAN.DataManagement",
        DefaultValue = "ENCRYPTED_PASSWORD_PLACEHOLDER",
        Description = "Specifies credentials (password) to be used to access PELVOVAN.LC - PELVOVAN internal use only!",
        Encrypted = true
        )]
        public static string RSDKLOCALCACHEDBLOGONPASSWORD
        {
            get
            {
                return rcsdkLocalCacheDbLogonPassword;
            }
        }

        /// <summary>
        /// Gets the named pipe for connection to the PELVOVAN.LC
        /// </summary>
        /// <value>
        /// Named pipe.
        /// </value>
        [PelvovanSetting(
        "32433dc2-2288-4e53-9e6d-5055ee32cc89",
        Key = "RSDKLOCALCACHEDBPipeName",
        Section = "PELVOVAN.DataManagement",
        DefaultValue = "",
        Description = "Specifies named pipe to be used to access PELVOVAN.LC - PELVOVAN internal use only!"
        )]
        public static string RSDKLOCALCACHEDBPipeName
        {
            get
            {
                return rCSDKLocalCacheDbPipeName;
            }
        }

        /// <summary>
        /// Gets the lock timeout in milli-seconds
        /// </summary>
        /// <value>
        /// Milli-Seconds.
        /// </value>
        [PelvovanSetting(
        "f89493ee-3d6e-4f4c-b9c9-853635540d05",
        Key = "SqlCeLockTimeoutMs",
        Section = "PELVOVAN.DataManagement",
        DefaultValue = "30000",
        Description = "Specifies value for SQL Server CE default lock timeout property in milliseconds - PELVOVAN internal use only!"
        )]
        public static int SqlCeLockTimeoutMs
        {
            // The setter is private so that only the static constructor, which applies the floor,
            // can set the value.
            get;
            private set;
        }

        [PelvovanSetting(
            "9d9556d2-1081-452a-97e4-6beade004523",
            Key = "SqlLocalDBConnectionTimeoutSec",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "120",
            Description = "Specifies the time (in seconds) to wait while trying to establish a connection to LocalDB before terminating the attempt and generating an error. see: http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlconnection.connectiontimeout(v=vs.110).aspx"
        )]
        public static int SqlLocalDBConnectionTimeoutSec
        {
            get;
            private set;
        }

        [PelvovanSetting(
            "fe503fe6-4ff0-4030-b837-5da6d0b823d1",
            Key = "SqlLocalDBCommandTimeoutSec",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "120",
            Description = "Gets or sets the wait time (in seconds) before terminating the attempt to execute a command and generating an error. see: http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlcommand.commandtimeout(v=vs.110).aspx"
        )]
        public static int SqlLocalDBCommandTimeoutSec
        {
            get;
            private set;
        }

        [PelvovanSetting(
            "fd1f32c3-c562-45e3-9e0a-efa4541308f6",
            Key = "SqlServerConnectionTimeoutSec",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "5",
            Description = "Specifies the time (in seconds) to wait while trying to establish a connection to SqlServer before terminating the attempt and generating an error. see: http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlconnection.connectiontimeout(v=vs.110).aspx"
        )]
        public static int SqlServerConnectionTimeoutSec
        {
            get;
            private set;
        }

        [PelvovanSetting(
            "224a1d27-8a39-41bf-93dc-982cf5e6218e",
            Key = "SqlServerCommandTimeoutSec",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "120",
            Description = "Gets or sets the wait time (in seconds) before terminating the attempt to execute a command and generating an error. see: http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlcommand.commandtimeout(v=vs.110).aspx"
        )]
        public static int SqlServerCommandTimeoutSec
        {
            get;
            private set;
        }

        [PelvovanSetting(
            "c63b849c-fab4-4342-826c-b19b99498fe4",
            Key = "JobRecoveryIntervalInMinutes",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "2",
            Description = "Specifies PELVOVAN job recovery interval in minutes. I.e. if a job is not processed within this time span the job will be recovered (i.e.: worked-on by another PELVOVAN activity instance)."
        )]
        public static int JobRecoveryIntervalInMinutes
        {
            get;
            private set;
        }

        [PelvovanSetting(
            "86ea5a5c-7f5f-43cc-9304-f5dcd1db7f59",
            Key = "DiskSpaceWarningLimitBytes",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "5368709120",
            Description = "Specifies disk space warning limit in bytes (evaluated for volume hosting PELVOVAN.LC). I.e. PELVOVAN activity instances before checking jobs (by default in every 2 seconds, configurable) check if disk space is below this threshold. If so: activity instances will pause processing jobs to assure PELVOVAN system integrity. Default: 5GB (5368709120 bytes); if set to -1: checking disabled."
            )]
        public static long DiskSpaceWarningLimitBytes
        {
            // -1 means disabled; any other value is a byte threshold, with 5368709120 bytes equal
            // to 5 GiB.
            get;
            private set;
        }

        [PelvovanSetting(
            "7435c809-c5bf-4313-beb5-8b0875f7159e",
            Key = "DatabaseLatencyTimeSpan",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "00:00:05",
            Description = "Specifies database latency, syntax: HH:MM:SS. - i.e. time required to open a connection and start executing a command/query against the PELVOVAN.CR, if this would take longer an exception will occur. This influences when PELVOVAN assumes a timeout against PELVOVAN.CR. - PELVOVAN internal use only (refer to WIKI)!"
            )]
        public static TimeSpan DatabaseLatencyTimeSpan
        {
            get;
            private set;
        }

        [PelvovanSetting(
            "f6370f08-f437-46ce-bbf3-f8b8a05a66e4",
            Key = "DatabaseBandwidthKbps",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "2048",
            Description = "Specifies database connection bandwidth in kbps. I.e. assumed (conservative guess) for bandwidth of pipe used to access PELVOVAN.CR. This influences when PELVOVAN assumes a timeout against PELVOVAN.CR. - PELVOVAN internal use only (refer to WIKI)!"
            )]
        public static int DatabaseBandwidthKbps
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the unique identifier for the active session ASD folder.
        /// </summary>
        /// <value>
        /// The unique identifier for the active session ASD folder.
        /// </value>
        [PelvovanSetting(
            "3c9ab1f6-e807-45ff-9a52-86229c64b606",
            Key = "AsdLcMatchId",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "00000000-0000-0000-0000-000000000000",
            Volatile = true,
            Description = "Specifies the unique identifier of the active session data folder. When modified, previously specified SAPI profiles are no longer re-used."
            )]
        public static Guid AsdLcMatchId
        {
            get
            {
                // Read from the configuration each time instead of being cached, so a reset done
                // by another writer is seen on the next read.
                var matchId = ConfigFramework.GetGuid(new Guid(C.C_49F36D9E_EF64_4B27_9634_873E5A203E52_AsdLcMatchId));

                // An empty id counts as never set: a new one is made and stored, so callers never
                // get Guid.Empty back.
                if (matchId == Guid.Empty)
                {
                    // Has a side effect on read: it persists a new id and logs it.
                    return ResetAsdLcMatchId();
                }

                return matchId;
            }
        }

        [PelvovanSetting(
            "a32706ef-3fba-4cc2-a9b0-7cb03020c2c5",
            Key = "DumpAsdFolder",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "False",
            Description = "Specifies if to dump the content of ASD folders after profile build-up and tear-down. ATTENTION: To be used only in ASD related fixtures not in production code. Background: high runtime footprint (file information retrieval from LocalFileCache)"
            )]
        public static bool DumpAsdFolder
        {
            get
            {
                return dumpAsdFolder;
            }

            set
            {
                // Set in memory first, then written back so the change outlasts the current run.
                dumpAsdFolder = value;
                ConfigFramework.SetValue(new Guid(C.C_3EAFDF16_DCA3_4BA0_9991_07D22201C87C_DumpAsdFolder), value);
            }

        }

        [PelvovanSetting(
            "617cfd18-065a-4631-98f3-0dc466ee58cb",
            Key = "VerifyReusedSpeechResources",
            Section = "PELVOVAN.DataManagement",
            DefaultValue = "False",
            Description = "Specifies whether to verify the hash of the speech resource files on disk upon profile re-use."
        )]
        public static bool VerifyReusedSpeechResources
        {
            get
            {
                return verifyReusedSpeechResources;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Resets the unique identifier for the active session ASD folder.
        /// </summary>
        /// <returns>
        /// Returns the newly created unique identifier (GUID) for the active session ASD folder.
        /// </returns>
        public static Guid ResetAsdLcMatchId()
        {
            // Every call writes a fresh id; as the setting's description says, changing it stops
            // earlier SAPI profiles from being re-used.
            var newAsdLcMatchId = Guid.NewGuid(); // a different match-id is written every time
            // Written back before returning, so the next AsdLcMatchId read returns this same id.
            ConfigFramework.SetValue(new Guid(C.C_49F36D9E_EF64_4B27_9634_873E5A203E52_AsdLcMatchId), newAsdLcMatchId);
            PELVOVANContainer.CurrentLog.Info(string.Format(C.NewAsdLcMatchId, newAsdLcMatchId));

            return newAsdLcMatchId;
        }

        #endregion

        #region Fields

        /// <summary>
        /// See <see cref="DisableProfileCaching"/>
        /// </summary>
        private static bool disableProfileCaching;

        /// <summary>
        /// See <see cref="RSDKCENTRALDBTYPE"/>
        /// </summary>
        private static DataSiteType rcsdkCentralDbType;

        /// <summary>
        /// See <see cref="RSDKCENTRALDBNAME"/>
        /// </summary>
        private static string rcsdkCentralDbName;

        /// <summary>
        /// See <see cref="RSDKCENTRALDBMS"/>
        /// </summary>
        private static string rcsdkCentralDbms;

        /// <summary>
        /// See <see cref="RSDKCENTRALDBLOGONUSER"/>
        /// </summary>
        private static string rcsdkCentralDbLogonUser;

        /// <summary>
        /// See <see cref="RSDKCENTRALDBLOGONPASSWORD"/>
        /// </summary>
        private static string rcsdkCentralDbLogonPassword;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBTYPE"/>
        /// </summary>
        private static DataSiteType rcsdkLocalCacheDbType;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBNAME"/>
        /// </summary>
        private static string rcsdkLocalCacheDbName;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBPATH"/>
        /// </summary>
        private static string rcsdkLocalCacheDbPath;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBMS"/>
        /// </summary>
        private static string rcsdkLocalCacheDbms;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBLOGONUSER"/>
        /// </summary>
        private static string rcsdkLocalCacheDbLogonUser;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBLOGONPASSWORD"/>
        /// </summary>
        private static string rcsdkLocalCacheDbLogonPassword;

        /// <summary>
        /// See <see cref="RSDKLOCALCACHEDBPipeName"/>
        /// </summary>
        private static string rCSDKLocalCacheDbPipeName;

        private static bool dumpAsdFolder;

        /// <summary>
        /// See <see cref="VerifyReusedSpeechResources"/>
        /// </summary>
        private static bool verifyReusedSpeechResources;

        #endregion
    }
}
