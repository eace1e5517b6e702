namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Where the audio of a session comes from.
    /// </summary>
    public enum AudioInputType
    {
        None,
        Mic,
        LiveMicrophone,
        File,
        Simulation
    }
}
