using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Tables;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// A group is typically used for chunking of the reporting data for a (enterprise) dictation application. Each group may have have distinct properties on which to base dictionary management and language model adaptation. Each group belongs to one topic pack (which in turn belong to a topic).
    /// </summary>
    [Table(Name = "PELVOVAN_ReportingGroup")]
    public sealed class ReportingGroup : InstalledObjectWithIntAndExtraGuid, IComparable<ReportingGroup>
    {
        #region Constructor and Fields
        /// <summary>
        /// Empty group, ready for PropertySheet
        /// </summary>
        public ReportingGroup () : this(null,null,Guid.Empty,SRLanguage.Any) { }

        /// <summary>
        /// package must not be null. The group takes its topic package Id from ProductId and its
        /// language from the package.
        /// </summary>
        public ReportingGroup(string name,string description,TopicPackage package) : this(name,description,package.ProductId, package.Language) {}

        public ReportingGroup(string name,string description, Guid topicPackageProductionId, SRLanguage language)
        {
            // Nothing is checked here. A null name passes the constructor and only fails the
            // Required, 1–128 length and no-tab rules when validated.
            Name                = name;
            Description         = description;
            TopicPackageId      = topicPackageProductionId;
            Language            = language;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reporting group name
        /// </summary>
        [Required]
        [Column(Name = "name")]
        [StringLength(128, MinimumLength = 1)]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string                       Name                          {   get => _name;             set => _name                  = value; }

        /// <summary>
        /// Reporting group description. Empty string of not applicable.
        /// </summary>
        [Required(AllowEmptyStrings =true)]
        [StringLength(128)]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        [Column(Name = "description")]
        public string                       Description                   {   get => _description;      set => _description           = value; }

        /// <summary>
        /// Reporting group language
        /// </summary>
        [Required]
        [Column(Name = "languageId")]
        public SRLanguage                    Language                       {   get => _language;         set => _language              = value; }

        /// <summary>
        /// Reporting group topic package Id (mandatory)
        /// </summary>
        [Required]
        [Column(Name = "topicPackageId")]
        public Guid                         TopicPackageId                  {   get => _topicPackageId;   set => _topicPackageId = value; }

        /// <summary>
        /// Number of unhandled unknown words
        /// </summary>
        [DbIgnore(Tables.DatabaseOperations.Update)]
        [Required]
        [Column(Name = "unhandledUnknownWordCount")]
        public int                          UnhandledUnknownWordCount        {   get => _unhandledUnknownWordCount;   set => _unhandledUnknownWordCount = value; }

        /// <summary>
        /// Adaptation text length, set only by the ADK (no validation). 
        /// This is a cumulated sum using the length of the xml code itself, i.e. excluded resolved spokenForms. 
        /// </summary>
        [Required]
        [Column(Name = "reportingGroupAdaptationChars")]
        public int                     ReportingGroupAdaptationChars           {   get => _reportingGroupAdaptationChars;  set => _reportingGroupAdaptationChars = value; }

        /// <summary>
        /// Addition to the unknown word count, until the reporting group is structure checked and added to the un-normalized TP.
        /// </summary>
        [Required]
        [Column(Name = "addedUnknownWordCount")]
        public int                          AddedUnknownWordCount          {   get => _addedUnknownWordCount;   set => _addedUnknownWordCount = value; }

        /// <summary>
        /// Description may be empty but not null, is capped at 128 characters and, like Name, may
        /// not contain a tab.
        /// </summary>
        private string                      _name;
        private string                      _description;
        private SRLanguage                  _language;
        private Guid                        _topicPackageId;
        private int                         _unhandledUnknownWordCount;
        private int                         _reportingGroupAdaptationChars;
        private int                         _addedUnknownWordCount;
        #endregion

        #region Comparison
        /// <summary>
        /// Orders by Name only, using the current culture. Groups with the same name compare as 0
        /// even if language or package differ.
        /// </summary>
        public int CompareTo(ReportingGroup other) => Name.CompareTo(other.Name);
        #endregion
        public override string ToString() => string.Format(@"[{0}] ({1},id={2})",Name,Guid,Id);

        /// <summary>
        /// other must be a ReportingGroup or the cast throws. Every mapped column, including the
        /// three counters, takes part, so a change to any counter makes the objects differ.
        /// </summary>
        internal override bool CompareByValue(UniqueObject<long> other) => 
            base.CompareByValue(other) && 
            Name                    == ((ReportingGroup)other).Name                     &&
            Description             == ((ReportingGroup)other).Description              &&
            Language                == ((ReportingGroup)other).Language                 &&
            TopicPackageId          == ((ReportingGroup)other).TopicPackageId           &&
            UnhandledUnknownWordCount  == ((ReportingGroup)other).UnhandledUnknownWordCount   &&
            ReportingGroupAdaptationChars   == ((ReportingGroup)other).ReportingGroupAdaptationChars    &&
            AddedUnknownWordCount      == ((ReportingGroup)other).AddedUnknownWordCount;
    }
}
