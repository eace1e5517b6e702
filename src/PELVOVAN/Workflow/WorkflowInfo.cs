namespace PELVOVAN.Workflow
{
    using System;
    using System.Reflection;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    /// <summary>
    /// Contains information about a speech document that was submitted for deferred recognition.
    /// </summary>
    public sealed class WorkflowInfo
    {
        #region Fields

        private Guid documentId;
        private string authorName;
        private string customStringField;
        private DeferredRecognitionStages stage;
        private DeferredRecognitionPriorities priority;
        private DateTime submissionDate;
        private bool visibleToClient;

        #endregion Fields

        #region Constructors

        /// <summary> Constructor</summary>
        /// <param name="authorName"> The author name</param>
        /// <param name="job">the job</param>
        internal WorkflowInfo(string authorName, DeferredRecognitionJob job)
        {
            SetAuthorName(authorName);
            SetDocumentId(job.SpeechDocumentId);
            SetSubmissionDate(job.SubmitDate);
            // Checked before the cast below, because casting a value that no member defines into
            // an enum does not fail. It would silently yield an unnamed priority.
            if (!Enum.IsDefined(typeof(PELVOVAN.Workflow.DeferredRecognitionPriorities), job.Priority))
            {
                var text = $"unsupported deferred recognition priority: {job.Priority} (DocGuid='{job.SpeechDocumentId}')";
                PELVOVANContainer.CurrentLog.Error($"{text}");

                throw new PELVOVANInternalErrorException(text);
            }
            SetCustomStringField(job.IntegrationDefinedString);
            SetPriority((DeferredRecognitionPriorities)job.Priority);
            // Visible by default. Only the hidden statuses and the unsupported-status branch below
            // clear it.
            SetVisibleToClient(true);
            switch (job.Status)
            {
                case JobStatus.AwaitingRecognition:
                    SetStage(DeferredRecognitionStages.AwaitingRecognition);
                    break;
                case JobStatus.Finished:
                    SetStage(DeferredRecognitionStages.Finished);
                    break;
                // Diagnosed and both recognition sub-steps are all reported to the client as
                // InRecognition.
                case JobStatus.Diagnosed:
                case JobStatus.InRecognition:
                case JobStatus.InRecognitionPostprocessing:
                    SetStage(DeferredRecognitionStages.InRecognition);
                    break;
                case JobStatus.Failed:
                    SetStage(DeferredRecognitionStages.Failed);
                    break;
                case JobStatus.Canceled:
                    SetStage(DeferredRecognitionStages.Canceled);
                    break;
                // These statuses never set the stage, so Stage keeps the enum's default value. For
                // such jobs Stage carries no meaning and only VisibleToClient is informative.
                case JobStatus.AwaitingPostprocessing:
                case JobStatus.InherentlyBad:
                    SetVisibleToClient(false);
                    break;
                // Any status not listed fails construction rather than producing an object with no
                // stage. Visibility is cleared first, but the object is never returned.
                default:
                    this.SetVisibleToClient(false);
                    var text = $"unsupported job status: {job.Status} (DocGuid='{job.SpeechDocumentId}')";
                    PELVOVANContainer.CurrentLog.Error($"{text}");

                    throw new PELVOVANInternalErrorException(text);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary> Id of speech document submitted for deferred recognition</summary>
        public Guid DocumentId => documentId;

        private void SetDocumentId(Guid value)
        {
            documentId = value;
        }

        /// <summary> Name of the author provided at deferred recognition job submission</summary>
        public string AuthorName => authorName;

        private void SetAuthorName(string value)
        {
            authorName = value;
        }

        /// <summary> Custom string provided at deferred recognition job submission</summary>
        public string CustomStringField => customStringField;

        private void SetCustomStringField(string value)
        {
            customStringField = value;
        }

        /// <summary> Current stage of the submitted deferred recognition job</summary>
        public DeferredRecognitionStages Stage => stage;

        private void SetStage(DeferredRecognitionStages value)
        {
            stage = value;
        }

        /// <summary> Priority of the submitted deferred recognition job</summary>
        public DeferredRecognitionPriorities Priority => priority;

        private void SetPriority(DeferredRecognitionPriorities value)
        {
            priority = value;
        }

        /// <summary> Date of deferred recognition job submission (in UTC)</summary>
        public DateTime SubmissionDate => submissionDate;

        private void SetSubmissionDate(DateTime value)
        {
            submissionDate = value;
        }

        /// <summary> Is this job visible to the desktop client?</summary>
        internal bool VisibleToClient => visibleToClient;

        private void SetVisibleToClient(bool value)
        {
            visibleToClient = value;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Method to implement a dynamic behaviour of aquiring state of workflow
        /// </summary>
        /// <param name="key">requested property key as string</param>
        /// <returns>object containing information about workflow state</returns>
        public object GetValue(string key)
        {
            // GetProperties() returns public properties only, so the internal VisibleToClient
            // cannot be read through this method.
            System.Type type = MethodBase.GetCurrentMethod().DeclaringType;
            PropertyInfo[] props = type.GetProperties();
            foreach (PropertyInfo prop in props)
            {
                // The match is exact and case-sensitive. An unknown or null key returns null, as
                // does a property whose value is null, so a null result does not tell the two
                // apart.
                if (prop.Name == key)
                {
                    return prop.GetValue(this, null);
                }
            }

            return null;
        }

        #endregion Methods
    }
}
