// Stand-in for the lost part of PelvovanCompliantAudioDevices that gave the ids of the remote-desktop
// audio endpoints (capture and playback) as Windows registers them. There are no such devices here:
// both ids are empty. Compiled into PELVOVAN.Internal, since a partial class cannot span assemblies.
namespace PELVOVAN.Internal.Core
{
	internal sealed partial class PelvovanCompliantAudioDevices
	{
		private static string REGSTR_PATH_REMOTE_CAPTURE => string.Empty;

		private static string REGSTR_PATH_REMOTE => string.Empty;
	}
}
