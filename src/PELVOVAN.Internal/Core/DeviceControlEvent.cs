namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// An event of a dictation device control, queued to be handled in order.
    /// </summary>
    internal class DeviceControlEvent
    {
    }
}
