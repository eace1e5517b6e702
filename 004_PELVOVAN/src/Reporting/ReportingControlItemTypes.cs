namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Values are fixed integers; All is a catch-all marker placed last, so a new item type goes
    /// before it.
    /// </summary>
    public enum ReportingControlItemTypes
    {
        None = 0, RecordButton = 1, PlayButton = 2, StopButton = 3,
        HomeButton = 4, RewindButton = 5, FastForwardButton = 6, AudioLevelMeter = 7,
        AudioPositionIndicator = 8, AudioQualityIndicator = 9, SyncAudioToTextButton = 10,
        SyncTextToAudioButton = 11, ConfigureMicrophoneButton = 12, ReportingGroupPicker = 13,
        CutFromToButton = 14, NextFieldButton = 15, PrevFieldButton = 16, All = 17
    }
}
