namespace PELVOVAN.Internal.Common
{
    using System;

    /// <summary>
    /// What a file stored in the datasite is, and how it came there.
    /// </summary>
    [Flags]
    public enum FilePropertyFlags
    {
        None = 0,
        PelvovanUserFile = 0x0001,
        PelvovanAcousticModelFile = 0x0002,
        PelvovanLanguageModelFile = 0x0004,
        PelvovanLexiconFile = 0x0008,
        PelvovanReportingGroupFile = 0x0010,
        PelvovanSrPackageFile = 0x0020,
        PelvovanTopicFile = 0x0040,
        BooleanNGramRsGroupTxtFile = 0x0080,
        PELVOVANConfigurationAdapt = 0x0100,
        CreatedDuringRecognition = 0x0200
    }
}
