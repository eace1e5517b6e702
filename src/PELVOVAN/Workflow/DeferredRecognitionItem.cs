/*
 * Defines priorities and processing stages for deferred recognition items.
 */
namespace PELVOVAN.Workflow
{
    public enum DeferredRecognitionPriorities { Normal, Urgent, Emergency };
    public enum DeferredRecognitionStages { AwaitingRecognition, InRecognition, Finished, Failed, Canceled };
}
