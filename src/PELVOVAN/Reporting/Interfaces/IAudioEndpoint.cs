/*
 * Describes an audio device by its name, description and audio format.
 */
namespace PELVOVAN.Reporting.Interfaces
{
    public interface IAudioEndpoint
    {
        string Name { get; }
        string Description { get; }
        AudioFormat Format { get; }
    }
}
