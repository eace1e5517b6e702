namespace PELVOVAN.Internal.Core.AudioCodec
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Speex codec settings that close the extra data of a Speex wave format (14 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SpeexFormatSpecificData
    {
        public short Version;
        public short FramesPerBlock;
        public short Quality;
        public short Mode;
        public short VbrQuality;
        public short Complexity;
        public short Flags;
    }
}
