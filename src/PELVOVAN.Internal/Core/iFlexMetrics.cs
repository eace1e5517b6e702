namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Names of the session metrics that can be set by name on an edit record.
    /// </summary>
    internal static class iFlexMetrics
    {
        internal const string FalseRecognitionEventsCountDMName = "FalseRecognitionEventsCount";
        internal const string ActiveSessionVolumeDMName = "ActiveSessionVolume";
        internal const string ActiveSessionSNRDMName = "ActiveSessionSNR";
        internal const string ActiveRecordingDeviceNameDMName = "ActiveRecordingDeviceName";
        internal const string ActivePlaybackDeviceNameDMName = "ActivePlaybackDeviceName";
        internal const string RecordingAudioEndpointVolumeInfoDMName = "RecordingAudioEndpointVolumeInfo";
        internal const string PlaybackAudioEndpointVolumeInfoDMName = "PlaybackAudioEndpointVolumeInfo";
        internal const string MissedUnknownWordCount = "MissedUnknownWordCount";
        internal const string UnknownWordCountDMName = "UnknownWordCount";
    }
}
