/// <summary>
/// Base of the dictation devices the tool reads its device information from.
/// </summary>
public abstract class DeviceBase
{
    protected DeviceBase()
    {
    }
}
