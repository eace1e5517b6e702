using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// One place an unknown word was detected: the user, the speech document and the text around
    /// it (one row of PELVOVAN_UnknownWordOccurrence).
    /// </summary>
    [Table(Name = "PELVOVAN_UnknownWordOccurrence")]
    internal sealed class UnknownWordOccurrence : UniqueObjectWithInt
    {
        [Column(Name = "unknownWordId")]
        public long UnknownWordId { get; set; }

        [Column(Name = "userId")]
        public long UserId { get; set; }

        [Column(Name = "speechDocumentId")]
        public Guid SpeechDocumentId { get; set; }

        [StringLength(1024)]
        [Column(Name = "textSurrounding")]
        public string TextSurrounding { get; set; }

        /// <summary>Character position of the word in the document text.</summary>
        [Column(Name = "textPosition")]
        public int TextPosition { get; set; }

        public override string ToString()
        {
            return string.Format("Id = {0}; UnknownWordId = {1}; UserId = {2}; SpeechDocumentId = {3}; TextPosition = {4}", Id, UnknownWordId, UserId, SpeechDocumentId, TextPosition);
        }
    }
}
