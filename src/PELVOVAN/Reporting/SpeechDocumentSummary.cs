using System.Collections.Generic;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Summary information of a speech document
    /// </summary>
    public sealed class SpeechDocumentSummary
    {
        /// <summary>
        /// Indicates if the document has multiple authors
        /// </summary>
        public bool IsMultiAuthor { get; internal set; }

        /// <summary>
        /// Indicates if the document is eligible for acoustic adaptation.
        /// </summary>
        public bool IsEligibleForAcousticAdaptation { get; internal set; }

        /// <summary>
        /// Name of the first author that is relevant for the acoustic adaptation.
        /// </summary>
        public string FirstAuthorName { get; internal set; }

        /// <summary>
        /// Sound amount in ms of the first author that is also relevant for the
        /// acoustic adaptation.
        /// </summary>
        public long SoundAmountFirstAuthor { get; internal set; }

        /// <summary>
        /// Sound amount in ms of all other authors that are relevant for the acoustic adaptation.
        /// </summary>
        public long SoundAmountSubSeqAuthors { get; internal set; }

        /// <summary>
        /// List of author names that are relevant for the acoustic adaptation.
        /// </summary>
        public IList<string> ContributingAuthors { get; internal set; }
    }
}
