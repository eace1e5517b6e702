using System;
using PELVOVAN.Internal;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Defines a text block in the text block document store. Represents one row in the RSSCategories table.
    /// </summary>
    public sealed class TextBlock
    {
        /// <summary>
        /// The wrapped internal text block. Every property reads and writes through it. Edits made
        /// on this object are what the administration calls pass on, as InternalTextBlock.
        /// </summary>
        private PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock m_textBlock;

        public TextBlock()
        {
            // A fresh internal block is created so the setters have somewhere to write. Use this
            // constructor to build a block for CreateTextBlock.
            this.InternalTextBlock = new PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock();
        }

        internal TextBlock(PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock internalTextBlock)
        {
            // Wraps the given internal block as is. Blocks returned by GetTextBlock and
            // GetTextBlocks come through here.
            this.InternalTextBlock = internalTextBlock;
        }

        /// <summary>
        /// Gets the unique identifier of the text block in the text block document store.
        /// </summary>
        public string Name
        {
            get { return this.InternalTextBlock.Name; }
            // Name together with Language is the key that GetTextBlock, GetTextBlockContent and
            // RemoveTextBlock use for lookups by name.
            set { this.InternalTextBlock.Name = value; }
        }

        public SpeechRecognitionLanguage Language
        {
            get { return (SpeechRecognitionLanguage)this.InternalTextBlock.Language; }
            set { this.InternalTextBlock.Language = (PELVOVAN.Internal.Common.SRLanguage)value; }
        }

        /// <summary>
        /// Gets the description of the text block in the text block document store.
        /// </summary>
        public string Description
        {
            get { return this.InternalTextBlock.Description; }
            set { this.InternalTextBlock.Description = value; }
        }

        /// <summary>
        /// Gets the spoken form of the text block in the text block document store. This value is assigned 
        /// to a bucket slot in a grammar during a run-time transposition.
        /// </summary>
        public string SpokenAs
        {
            get { return this.InternalTextBlock.SpokenAs; }
            set { this.InternalTextBlock.SpokenAs = value; }
        }

        /// <summary>
        /// Gets the time the text block was added to the text block document store.
        /// </summary>
        public DateTime CreationTime
        {
            // Maps to InstallationDate on the internal block. There is no setter, so this class
            // cannot change it.
            get { return this.InternalTextBlock.InstallationDate; }
        }

        
        /// <summary>
        /// Gets the time the text block was last modified.
        /// </summary>
        public DateTime LastModificationTime
        {
            // Reflects ModificationTime on the internal block and is also read-only through this
            // class.
            get { return this.InternalTextBlock.ModificationTime; }
        }

        /// <summary>
        /// Gets or sets a string value stored in a custom field in the RSSCategories SR Resource Category table.
        /// </summary>
        public string CustomStringField1
        {
            get { return this.InternalTextBlock.CustomStringField1; }
            set { this.InternalTextBlock.CustomStringField1 = value; }
        }

        /// <summary>
        /// Gets or sets a string value stored in a custom field in the RSSCategories SR Resource Category table.
        /// </summary>
        public string CustomStringField2
        {
            get { return this.InternalTextBlock.CustomStringField2; }
            set { this.InternalTextBlock.CustomStringField2 = value; }
        }

        /// <summary>
        /// Gets or sets a string value stored in a custom field in the RSSCategories SR Resource Category table.
        /// </summary>
        public string CustomStringField3
        {
            get { return this.InternalTextBlock.CustomStringField3; }
            set { this.InternalTextBlock.CustomStringField3 = value; }
        }

        /// <summary>
        /// Gets or sets a string value stored in a custom field in the RSSCategories SR Resource Category table.
        /// </summary>
        public string CustomStringField4
        {
            get { return this.InternalTextBlock.CustomStringField4; }
            set { this.InternalTextBlock.CustomStringField4 = value; }
        }

        /// <summary>
        /// Gets or sets a string value stored in a custom field in the RSSCategories SR Resource Category table.
        /// </summary>
        public string CustomStringField5
        {
            get { return this.InternalTextBlock.CustomStringField5; }
            set { this.InternalTextBlock.CustomStringField5 = value; }
        }


        /// <summary>
        /// Gets or sets a number value stored in a custom field in the RSSCategories SR Resource Category table.
        /// A value of -999999 indicates a value has not been stored in this field.
        /// </summary>
        public long CustomNumericField1
        {
            // The -999999 marker is a value of the long itself, so readers must compare against
            // it. Zero counts as a stored value.
            get { return this.InternalTextBlock.CustomNumericField1; }
            set { this.InternalTextBlock.CustomNumericField1 = value; }

        }

        /// <summary>
        /// Gets or sets a number value stored in a custom field in the RSSCategories SR Resource Category table.
        /// A value of -999999 indicates a value has not been stored in this field.
        /// </summary>
        public long CustomNumericField2
        {
            get { return this.InternalTextBlock.CustomNumericField2; }
            set { this.InternalTextBlock.CustomNumericField2 = value; }
        }

        /// <summary>
        /// Gets or sets a number value stored in a custom field in the RSSCategories SR Resource Category table.
        /// A value of -999999 indicates a value has not been stored in this field.
        /// </summary>
        public long CustomNumericField3
        {
            get { return this.InternalTextBlock.CustomNumericField3; }
            set { this.InternalTextBlock.CustomNumericField3 = value; }
        }

        /// <summary>
        /// Gets or sets a number value stored in a custom field in the RSSCategories SR Resource Category table.
        /// A value of -999999 indicates a value has not been stored in this field.
        /// </summary>
        public long CustomNumericField4
        {
            get { return this.InternalTextBlock.CustomNumericField4; }
            set { this.InternalTextBlock.CustomNumericField4 = value; }
        }

        /// <summary>
        /// Gets or sets a number value stored in a custom field in the RSSCategories SR Resource Category table.
        /// A value of -999999 indicates a value has not been stored in this field.
        /// </summary>
        public long CustomNumericField5
        {
            get { return this.InternalTextBlock.CustomNumericField5; }
            set { this.InternalTextBlock.CustomNumericField5 = value; }
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock InternalTextBlock
        {
            get { return this.m_textBlock; }
            // The internal setter lets both constructors assign the block. No null check is made.
            set { this.m_textBlock = value; }
        }
    }
}
