/*
 * Declares a processor that is started with remote recognizer callbacks, takes queued tasks and is
 * stopped.
 */
using PELVOVAN.Reporting.FrontendRemote.Interfaces;

namespace PELVOVAN.Reporting.Interfaces
{
    interface ICallbackEventsProcessor
    {
        void Start(IRemoteRecognizerEvents callbacks);
        void Enqueue(TaskWithParameter taskWithParameter);
        void Stop();
    }
}
