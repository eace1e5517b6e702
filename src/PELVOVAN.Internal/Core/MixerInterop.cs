// The winmm mixer interop of the NAudio package, which the package keeps internal:
// AudioMixer.EnumerateMixers calls it directly.
namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Runtime.InteropServices;
    using NAudio;

    internal static class MixerInterop
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MIXERCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint fdwSupport;
            public uint cDestinations;
        }

        [DllImport("winmm.dll")]
        public static extern int mixerGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        public static extern MmResult mixerGetDevCaps(IntPtr nMixerID, ref MIXERCAPS mixerCaps, int mixerCapsSize);

        [DllImport("winmm.dll")]
        public static extern MmResult mixerMessage(IntPtr hMixer, uint nMessage, IntPtr dwParam1, IntPtr dwParam2);
    }
}
