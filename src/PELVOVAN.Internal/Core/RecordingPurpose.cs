namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// What a recording is started for.
    /// </summary>
    public enum RecordingPurpose
    {
        Dialog
    }
}
