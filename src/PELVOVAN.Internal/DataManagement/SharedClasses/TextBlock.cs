/*
 * Persists and serializes a named, language-specific text block with a spoken-as string, a
 * modification time and five numeric and five string integration fields; each mapped member is
 * also a DataMember, so one shape serves both the table and the data contract. The constructor
 * starts every string field empty. PrepareForInsert marks the object invalid, assigns a new Guid
 * and, after the base preparation, stamps the UTC modification time; Reset returns that time to
 * MinValue. CompareByValue checks every mapped value after the base check, and
 * TextBlockWithContent pairs a block with its raw content bytes for transfer.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using static PELVOVAN.Internal.Common.Utils.Expression;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Tables;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Linq;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    [DataContract(Namespace = "http://contracts.example/persistence/2013-09-06/v1")]
    [Table(Name = "PELVOVAN_TextBlock")]
    public partial class TextBlock : InstalledObjectWithInt
    {
        private Guid _guid;
        private string _name, _description,_spokenAs;
        private DateTime _modificationTime;
        private SRLanguage _language;

        /// <summary>
        /// Empty rather than null lets the empty-allowed Required fields validate and lets
        /// SpokenForms split without throwing; Name still needs a real value, since its Required
        /// disallows empty.
        /// </summary>
        public TextBlock() {
            Name=Description=SpokenAs = string.Empty;
            CustomStringField1 =CustomStringField2 =CustomStringField3 =CustomStringField4 =CustomStringField5 = string.Empty;
        }
        /// <summary>
        /// Separators used by SpokenForms.
        /// </summary>
        private static char[] _spokenFormSeparators = new char[] { ',', ';' };

        /// <summary>
        /// At most 64 characters, non-empty, and no tab anywhere.
        /// </summary>
        [DataMember]
        [Variable("name")]
        [StringLength(64)]
        [Required(AllowEmptyStrings = false)]
        [Column(Name = "name")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string Name { 
            get => _name;       
            set
            {
                _name = value;
            } 
        }

        /// <summary>
        /// A separate identity from the int Id, replaced with a new value on every PrepareForInsert
        /// call.
        /// </summary>
        [DataMember]
        [Required]
        [Column(Name = "guid")]
        public Guid Guid       
        {
            get => _guid;
            set
            {
                _guid = value;
            }
        }

        [DataMember]
        [Required(AllowEmptyStrings = true)]
        [StringLength(128)]
        [Column(Name = "description")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string Description       {
            get => _description;
            set => _description = value;
        }

        /// <summary>
        /// Unlike the other strings, no length limit applies; only tabs are rejected.
        /// </summary>
        [DataMember]
        [Column(Name = "spokenAs")]
        [Required(AllowEmptyStrings = true)]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string SpokenAs          {
            get => _spokenAs;
            set => _spokenAs = value;
        }

        /// <summary>
        /// Set to UtcNow by PrepareForInsert and to MinValue by Reset; CompareByValue includes it,
        /// so a changed time alone makes two blocks differ.
        /// </summary>
        [DataMember]
        [Required]
        [Column(Name = "modificationDate")]
        public DateTime ModificationTime  {
            get => _modificationTime;
            set => _modificationTime = value;
        }
        
        [DataMember]
        [Required]
        [Column(Name = "languageId")]
        public SRLanguage Language        {
            get => _language;
            set => _language = value;
        }

        /// <summary>
        /// The five numeric fields default to 0, as the constructor does not set them.
        /// </summary>
        [DataMember]
        [Variable("customNumber1")]
        [Required]
        [Column(Name = "integrationDefinedLongValue1")]
        public long CustomNumericField1   { get; set; }

        [DataMember]
        [Variable("customNumber2")]
        [Required]
        [Column(Name = "integrationDefinedLongValue2")]
        public long CustomNumericField2   { get; set; }

        [DataMember]
        [Variable("customNumber3")]
        [Required]
        [Column(Name = "integrationDefinedLongValue3")]
        public long CustomNumericField3   { get; set; }

        [DataMember]
        [Variable("customNumber4")]
        [Required]
        [Column(Name = "integrationDefinedLongValue4")]
        public long CustomNumericField4   { get; set; }

        [DataMember]
        [Variable("customNumber5")]
        [Required]
        [Column(Name = "integrationDefinedLongValue5")]
        public long CustomNumericField5   { get; set; }

        /// <summary>
        /// The five custom strings are limited to 64 characters without tabs, and start empty from
        /// the constructor.
        /// </summary>
        [DataMember]
        [StringLength(64)]
        [Variable("customString1")]
        [Required(AllowEmptyStrings =true)]
        [Column(Name = "integrationDefinedString1")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string CustomStringField1 { get; set; }

        [DataMember]
        [StringLength(64)]
        [Variable("customString2")]
        [Required(AllowEmptyStrings =true)]
        [Column(Name = "integrationDefinedString2")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string CustomStringField2 { get; set; }

        [DataMember]
        [StringLength(64)]
        [Variable("customString3")]
        [Required(AllowEmptyStrings =true)]
        [Column(Name = "integrationDefinedString3")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string CustomStringField3 { get; set; }

        [DataMember]
        [StringLength(64)]
        [Variable("customString4")]
        [Required(AllowEmptyStrings =true)]
        [Column(Name = "integrationDefinedString4")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string CustomStringField4 { get; set; }

        [DataMember]
        [StringLength(64)]
        [Variable("customString5")]
        [Required(AllowEmptyStrings =true)]
        [Column(Name = "integrationDefinedString5")]
        [System.ComponentModel.DataAnnotations.RegularExpression(@"^[^\t]*$")]
        public string CustomStringField5 { get; set; }


       /// <summary>
       /// "alpha, beta;gamma" gives "alpha", " beta" and "gamma": parts are not trimmed, empty
       /// parts are kept, and "" gives one empty element. A new list is built on each read, so
       /// editing it leaves SpokenAs unchanged.
       /// </summary>
       public List<string> SpokenForms  { get => SpokenAs.Split(_spokenFormSeparators).ToList(); }

        internal override void PrepareForInsert() {
            // Set before the base call, as is the Guid.
            IsValid = false;// mark as invalid (as user did not create object)
            Guid = Guid.NewGuid();
            base.PrepareForInsert(); 
            // Assigned after base.PrepareForInsert, so this value is the one the object keeps.
            ModificationTime = DateTime.UtcNow; 
        }
        internal override void Reset() { 
            base.Reset(); 
            ModificationTime = DateTime.MinValue;
        }
        /// <summary>
        /// Id 7 gives ".\tb\7.xml"; the path depends only on the Id.
        /// </summary>
        internal string DocumentPath { get => string.Format(@".\tb\{0}.xml",Id); }
        public override string ToString() => string.Format(@"(Id={0}) {1}/{2} {3}",Id,Name,Language, Description);

        internal override bool CompareByValue(UniqueObject<long> other) {
            // The cast runs before the base check, so an other that is not a TextBlock throws
            // InvalidCastException instead of returning false.
            var otherTb =(TextBlock)other;
            return  base.CompareByValue(other) && 
                    Name == otherTb.Name                    &&
                    Description == otherTb.Description      &&
                    SpokenAs == otherTb.SpokenAs            &&
                    ModificationTime == otherTb.ModificationTime&&
                    Language == otherTb.Language            &&
                    CustomNumericField1 == otherTb.CustomNumericField1 &&
                    CustomNumericField2 == otherTb.CustomNumericField2 &&
                    CustomNumericField3 == otherTb.CustomNumericField3 &&
                    CustomNumericField4 == otherTb.CustomNumericField4 &&
                    CustomNumericField5 == otherTb.CustomNumericField5 &&
                    CustomStringField1 == otherTb.CustomStringField1 &&
                    CustomStringField2 == otherTb.CustomStringField2 &&
                    CustomStringField3 == otherTb.CustomStringField3 &&
                    CustomStringField4 == otherTb.CustomStringField4 &&
                    CustomStringField5 == otherTb.CustomStringField5;
        }
    }

    /// <summary>
    /// Transfer pair of a text block and its content bytes, serialized under the same contract
    /// namespace as TextBlock.
    /// </summary>
    [DataContract(Namespace = "http://contracts.example/persistence/2013-09-06/v1")]
    public sealed class TextBlockWithContent 
    {
        public TextBlockWithContent() { }

        /// <summary>
        /// The array reference is stored as given, so later changes to the caller's array show
        /// through Content.
        /// </summary>
        public TextBlockWithContent(TextBlock textBlock, byte[] content)
        {
            this.TextBlock = textBlock;
            Content = content;
        }

        [DataMember]
        public TextBlock TextBlock { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "byte array")]
        public byte[] Content { get; set; }

    }
}
