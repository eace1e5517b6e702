namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Values are fixed integers; All is a catch-all marker. The members after it are the gadget
    /// types of the WPF reporting toolbar (PELVOVAN.Reporting.Controls.Wpf).
    /// </summary>
    public enum ReportingControlItemTypes
    {
        None = 0, RecordButton = 1, PlayButton = 2, StopButton = 3,
        HomeButton = 4, RewindButton = 5, FastForwardButton = 6, AudioLevelMeter = 7,
        AudioPositionIndicator = 8, AudioQualityIndicator = 9, SyncAudioToTextButton = 10,
        SyncTextToAudioButton = 11, ConfigureMicrophoneButton = 12, ReportingGroupPicker = 13,
        CutFromToButton = 14, NextFieldButton = 15, PrevFieldButton = 16, All = 17,
        Waveform = 18, Marker = 19, MarkerDetails = 20, MarkerNumber = 21, MarkerTimecode = 22,
        Timecode = 23, Vty = 24, HumanClock = 25, Footage = 26, Date = 27, MarkerNumberLarge = 28,
        TimecodeLarge = 29, TimecodeEBU = 30, CameraPositionAbsolute = 31,
        CameraPositionSinceMarker = 32, Language = 33, Logging = 34, ReviewRem = 35
    }
}
