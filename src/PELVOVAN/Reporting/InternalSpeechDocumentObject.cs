namespace PELVOVAN.Reporting
{
    /// <summary>
    /// What SpeechDocument.GetInternalObject fills in about a document's inner state (for tests):
    /// it is filled once, when its marker value is set.
    /// </summary>
    internal sealed class InternalSpeechDocumentObject
    {
        public int MagicValue { get; set; }

        public int SubDocumentsCount { get; set; }
    }
}
