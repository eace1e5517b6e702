using System;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// One text match masked by the speech document anonymizer; the anonymizer returns the list
    /// of them as XML. It is public because XmlSerializer serializes public types only.
    /// </summary>
    public class AnonymizationResult
    {
        /// <summary>The document the match was found in.</summary>
        public Guid SpeechDocumentId { get; set; }

        /// <summary>The description of the rule that matched.</summary>
        public string Rule { get; set; }

        /// <summary>The matched text (escaped for XML).</summary>
        public string Match { get; set; }

        /// <summary>The position of the match in the corrected text; -1 for a match in the recognized text.</summary>
        public int MatchPosition { get; set; }

        /// <summary>The length of the match.</summary>
        public int MatchLength { get; set; }

        /// <summary>The document position of the first masked range.</summary>
        public int RemovedPosition { get; set; }

        /// <summary>The length of the masked text.</summary>
        public int RemovedLength { get; set; }

        /// <summary>The masked text (escaped for XML).</summary>
        public string RemovedText { get; set; }

        /// <summary>The number of recognized characters of the document before masking.</summary>
        public int RcgCharCount { get; set; }

        /// <summary>The kind of text the match was found in.</summary>
        public TextTypes TextType { get; set; }
    }
}
