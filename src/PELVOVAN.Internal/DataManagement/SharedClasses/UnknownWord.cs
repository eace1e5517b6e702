using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// A word of a reporting group that recognition did not know, with how it is handled (one row
    /// of PELVOVAN_UnknownWord).
    /// </summary>
    [Table(Name = "PELVOVAN_UnknownWord")]
    internal sealed class UnknownWord : UniqueObjectWithInt
    {
        public UnknownWord()
        {
        }

        public UnknownWord(string grapheme)
        {
            Grapheme = grapheme;
        }

        [Required]
        [StringLength(128)]
        [Column(Name = Columns.Grapheme)]
        public string Grapheme { get; set; }

        /// <summary>The grapheme as recognition first detected it.</summary>
        [StringLength(128)]
        [Column(Name = Columns.DetectedGrapheme)]
        public string DetectedGrapheme { get; set; }

        [Column(Name = Columns.ReportingGroupId)]
        public long ReportingGroupId { get; set; }

        /// <summary>How often the word was detected.</summary>
        [Column(Name = Columns.Count)]
        public int Count { get; set; }

        [Column(Name = Columns.Status)]
        public UnknownWordStatus Status { get; set; }

        [StringLength(1024)]
        [Column(Name = Columns.SpokenForms)]
        public string SpokenForms { get; set; }

        [StringLength(1024)]
        [Column(Name = Columns.PhoneticTranscriptions)]
        public string PhoneticTranscriptions { get; set; }

        [Column(Name = Columns.LastTimeDetected)]
        public DateTime LastTimeDetected { get; set; }

        [Column(Name = Columns.LastStatusChange)]
        public DateTime LastStatusChange { get; set; }

        /// <summary>Where the word was detected; null unless loaded.</summary>
        public UnknownWordOccurrenceCollection Occurrences { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}, id={2})", Grapheme, Status, Id);
        }

        public string ToStringDetailed()
        {
            return string.Format("Id = {0}; Grapheme = {1}; DetectedGrapheme = {2}; ReportingGroupId = {3}; Count = {4}; Status = {5}; SpokenForms = {6}; PhoneticTranscriptions = {7}; LastTimeDetected = {8}; LastStatusChange = {9}",
                Id, Grapheme, DetectedGrapheme, ReportingGroupId, Count, Status, SpokenForms, PhoneticTranscriptions, LastTimeDetected, LastStatusChange);
        }

        /// <summary>
        /// Column names of PELVOVAN_UnknownWord.
        /// </summary>
        internal static class Columns
        {
            internal const string Id = "id";
            internal const string Valid = "valid";
            internal const string Grapheme = "grapheme";
            internal const string DetectedGrapheme = "detectedGrapheme";
            internal const string ReportingGroupId = "reportingGroupId";
            internal const string Count = "detectionCount";
            internal const string Status = "status";
            internal const string SpokenForms = "spokenForms";
            internal const string PhoneticTranscriptions = "phoneticTranscriptions";
            internal const string LastTimeDetected = "lastTimeDetected";
            internal const string LastStatusChange = "lastStatusChange";
        }
    }
}
