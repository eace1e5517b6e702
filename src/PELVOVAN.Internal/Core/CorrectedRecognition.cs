namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A recognized text together with the text it was corrected to.
    /// </summary>
    internal class CorrectedRecognition
    {
        private CorrectedRecognition(string recognition, string correction)
        {
            this.Recognition = recognition;
            this.Correction = correction;
        }

        public string Recognition { get; }

        public string Correction { get; }

        public static CorrectedRecognition Create(string recognition, string correction)
        {
            return new CorrectedRecognition(recognition, correction);
        }
    }
}
