/*
 * Submits speech documents with a priority for deferred recognition; other members work by
 * document id, or query workflow info by attribute and value.
 */
using System;
using System.Collections.Generic;

namespace PELVOVAN.Workflow.Interfaces
{
    public interface IDeferredRecognition
    {
        void Submit(Reporting.SpeechDocument speechDocument, DeferredRecognitionPriorities priority, string customString);
        Reporting.SpeechDocument Retrieve(System.Guid speechDocumentId, Predicate<Reporting.SpeechDocument> callback);
        void Delete(Guid speechDocumentId);
        WorkflowInfo GetWorkflowInfo(Guid speechDocumentId);
        List<WorkflowInfo> QueryItems(string attribute, object value);
    }
}
