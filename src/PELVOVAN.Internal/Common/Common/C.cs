namespace PELVOVAN.Internal.Common.Common
{
    /// <summary>
    /// Constants of the data management settings: the Guid of each setting (as given in its
    /// PelvovanSetting attribute), and the data provisioning address.
    /// </summary>
    internal static class C
    {
        /// <summary>Format of the data provisioning address: protocol and service name.</summary>
        public const string DataProvisioningUrl = "{0}://localhost:8087/{1}";

        public const string DataProvisioningProtocol = "tcp";

        public const string DataProvisioningServiceName = "DataProvisioning";

        public const string NewAsdLcMatchId = "New ASD/LC match id: {0}";

        /// <summary>Guid of the RSDKLOCALCACHEDBLOGONPASSWORD setting.</summary>
        public const string C_04569072_37F9_493C_BFC7_0F3E2ED8C2AC_RSDKLOCALCACHEDBLOGONPASSWORD = "c530e6a4-875f-4276-9024-d38da77bbad2";

        /// <summary>Guid of the RSDKLOCALCACHEDBNAME setting.</summary>
        public const string C_15512343_0DAF_401F_B7C0_37AEB2525C6B_RSDKLOCALCACHEDBNAME = "f86247c2-cb83-4b86-ab47-3135a74de07f";

        /// <summary>Guid of the RSDKLOCALCACHEDBMS setting.</summary>
        public const string C_1C6D50EC_2F43_4B6A_A629_1BAD73EE940E_RSDKLOCALCACHEDBMS = "3c5209c3-c6a4-4255-b814-e00cac916f85";

        /// <summary>Guid of the RSDKLOCALCACHEDBTYPE setting.</summary>
        public const string C_25957EDA_489C_45CD_82B9_D0AF6C069C09_RSDKLOCALCACHEDBTYPE = "8b0eb1bf-b50d-4280-83c8-de16ebd05384";

        /// <summary>Guid of the SqlLocalDBCommandTimeoutSec setting.</summary>
        public const string C_2B5A2E2F_450B_4755_BFBB_6FDADE4CD4E9_SqlLocalDBCommandTimeoutSec = "fe503fe6-4ff0-4030-b837-5da6d0b823d1";

        /// <summary>Guid of the SqlServerCommandTimeoutSec setting.</summary>
        public const string C_36E2C90D_0188_486C_92F4_096494A77618_SqlServerCommandTimeoutSec = "224a1d27-8a39-41bf-93dc-982cf5e6218e";

        /// <summary>Guid of the DumpAsdFolder setting.</summary>
        public const string C_3EAFDF16_DCA3_4BA0_9991_07D22201C87C_DumpAsdFolder = "a32706ef-3fba-4cc2-a9b0-7cb03020c2c5";

        /// <summary>Guid of the SqlLocalDBConnectionTimeoutSec setting.</summary>
        public const string C_447F1D61_8618_445B_94F4_C87E35802802_SqlLocalDBConnectionTimeoutSec = "9d9556d2-1081-452a-97e4-6beade004523";

        /// <summary>Guid of the AsdLcMatchId setting.</summary>
        public const string C_49F36D9E_EF64_4B27_9634_873E5A203E52_AsdLcMatchId = "3c9ab1f6-e807-45ff-9a52-86229c64b606";

        /// <summary>Guid of the SqlServerConnectionTimeoutSec setting.</summary>
        public const string C_4E75D499_2DA1_488B_9259_D93A8661F395_SqlServerConnectionTimeoutSec = "fd1f32c3-c562-45e3-9e0a-efa4541308f6";

        /// <summary>Guid of the RSDKCENTRALDBLOGONPASSWORD setting.</summary>
        public const string C_53120B92_4C86_425D_B4CE_2846C416CBE8_RSDKCENTRALDBLOGONPASSWORD = "a2830ae3-f751-4b3f-a309-4f4e73897b66";

        /// <summary>Guid of the DatabaseBandwidthKbps setting.</summary>
        public const string C_5B7A42AA_0658_4B8F_821B_49D64D39B0FD_DatabaseBandwidthKbps = "f6370f08-f437-46ce-bbf3-f8b8a05a66e4";

        /// <summary>Guid of the JobRecoveryIntervalInMinutes setting.</summary>
        public const string C_5DC2BEEE_5D55_4D58_B45B_89C3DAC03789_JobRecoveryIntervalInMinutes = "c63b849c-fab4-4342-826c-b19b99498fe4";

        /// <summary>Guid of the RSDKLOCALCACHEDBPipeName setting.</summary>
        public const string C_91A5DD88_FFBD_4C90_B386_25E559D84D53_RSDKLOCALCACHEDBPipeName = "32433dc2-2288-4e53-9e6d-5055ee32cc89";

        /// <summary>Guid of the DiskSpaceWarningLimitBytes setting.</summary>
        public const string C_969165E5_85E5_4B37_A9C9_5487641AFFA3_DiskSpaceWarningLimitBytes = "86ea5a5c-7f5f-43cc-9304-f5dcd1db7f59";

        /// <summary>Guid of the SqlCeLockTimeoutMs setting.</summary>
        public const string C_9B2F0494_ACB2_46B9_B1B6_705FCF6349AB_SqlCeLockTimeoutMs = "f89493ee-3d6e-4f4c-b9c9-853635540d05";

        /// <summary>Guid of the RSDKLOCALCACHEDBLOGONUSER setting.</summary>
        public const string C_9D381E82_EFFF_4F8E_9234_280071C31DF7_RSDKLOCALCACHEDBLOGONUSER = "44c61627-bb43-4b25-b4e7-1840cba90fd3";

        /// <summary>Guid of the DisableProfileCaching setting.</summary>
        public const string C_BA50B1ED_47EB_4D84_93D5_1EFC43E178F0_DisableProfileCaching = "ca9da05d-3675-4464-87cc-eabce66dd3a6";

        /// <summary>Guid of the RSDKCENTRALDBNAME setting.</summary>
        public const string C_BE72A09A_1AA9_42E5_A08C_85A54462F34D_RSDKCENTRALDBNAME = "d07c6b74-b193-41f1-93ef-3c1259fd5601";

        /// <summary>Guid of the RSDKCENTRALDBMS setting.</summary>
        public const string C_C58C5C38_5D9C_464D_BD5B_6A6FE8288ECA_RSDKCENTRALDBMS = "f97d6070-e4b1-4100-9b32-c74e1d4b28fc";

        /// <summary>Guid of the DatabaseLatencyTimeSpan setting.</summary>
        public const string C_C73C8A63_7A82_474C_A627_96517381941C_DatabaseLatencyTimeSpan = "7435c809-c5bf-4313-beb5-8b0875f7159e";

        /// <summary>Guid of the RSDKCENTRALDBLOGONUSER setting.</summary>
        public const string C_C9968C24_47FA_4919_9A00_C3C28524421E_RSDKCENTRALDBLOGONUSER = "22fb86c0-32ea-4e25-89fb-fd5f439a61e4";

        /// <summary>Guid of the VerifyReusedSpeechResources setting.</summary>
        public const string C_D6F32A1C_43D5_4DDD_B337_9D20B15D26AB_VerifyReusedSpeechResources = "617cfd18-065a-4631-98f3-0dc466ee58cb";

        /// <summary>Guid of the RSDKLOCALCACHEDBPATH setting.</summary>
        public const string C_DD4094C6_ED1E_4C30_8F9A_31A8DC889F3F_RSDKLOCALCACHEDBPATH = "C6DDC3B0-C6D8-438D-AA2A-A85ACD6DF08D";

        /// <summary>Guid of the RSDKCENTRALDBTYPE setting.</summary>
        public const string C_EA65A82D_8139_46D0_A83C_80252C37E2FE_RSDKCENTRALDBTYPE = "faa7670d-b558-4034-bdba-b47ac5f8bffa";
    }
}
