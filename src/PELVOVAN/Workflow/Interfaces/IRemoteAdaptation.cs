/*
 * Submits a speech document together with a frontend remote server URI.
 */
namespace PELVOVAN.Workflow.Interfaces
{
    public interface IRemoteAdaptation
    {
        void Submit(Reporting.SpeechDocument speechDocument, string frontendRemoteServerURI);
    }
}
