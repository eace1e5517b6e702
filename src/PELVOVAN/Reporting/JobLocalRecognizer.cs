using PELVOVAN.Internal.Common;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// An internal reporting class inherits from LocalRecognizer class and constructs specific local recognizer
    /// for reporting. 
    /// </summary>
    internal class JobLocalRecognizer : LocalRecognizer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public JobLocalRecognizer()
        {

        }

        /// <summary>
        /// Closes the opened sapi recognizer and close the sound input plugin.
        /// </summary>
        public void CloseRecognizer()
        {
            // The audio input is released before the recognizer; each reference is set to null so
            // a second call does nothing.
            if (AudioPlug != null)
            {
                AudioPlug.Dispose();
                AudioPlug = null;
            }

            if (PelvovanRecognizer != null)
            {
                PelvovanRecognizer.Dispose();
                PelvovanRecognizer = null;
            }
        }

        /// <summary>
        /// Storing the job and grammar information which may be required later.
        /// </summary>
        /// <param name="job">The job identifier.</param>
        /// <param name="grammarRFK">The grammar resource file.</param>
        public void StoreInfo(int job, SpeechResourceFileHandling grammarRFK)
        {
            // Delegates to the speech engine, so the stored job and grammar details live there
            // rather than in this recognizer instance.
            SpeechEngine.StoreInfoToLC(job, grammarRFK);
        }

        /// <summary>
        /// Gets the physical grammar path of the current grammar job.
        /// </summary>
        public string GetGrammarPath()
        {
            // Returns whatever the speech engine reports, which depends on the information last
            // passed to StoreInfo.
            return SpeechEngine.GetGrammarPath();
        }

        public override string ToString()
        {
            return string.Format("JobLocalRecognizer of {0}", SapiId);
        }
    }
}
