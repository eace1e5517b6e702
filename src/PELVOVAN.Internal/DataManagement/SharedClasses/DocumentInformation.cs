/*
 * Maps one row of the PELVOVAN_SystemStatistics table, pairing a speech document id with that
 * document's unknown-word count. The primary key is the Id inherited from UniqueObject. Neither
 * constructor generates it, so it stays Guid.Empty until GenerateId is called.
 */
using System;
using PELVOVAN.Internal.DataManagement.Core;
using System.Data.Linq.Mapping;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// Represents the slqce:
    /// PELVOVAN_SystemStatistics table as a computer readable object
    /// </summary>
    [Table(Name="PELVOVAN_SystemStatistics")]
    internal partial class DocumentInformation : UniqueObject
    {
        #region Fields
        /// <summary>
        /// Refers to another document's identifier; it is separate from this row's own Id.
        /// </summary>
        private Guid m_SpeechDocumentID;
        private Int32 m_UnknownWordCount;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Maps to the "documentId" field in the database
        /// </summary>
        [Column(CanBeNull = false, Name = "documentId")]
        public Guid SpeechDocumentId
        {
            get { return m_SpeechDocumentID; }
            set { m_SpeechDocumentID = value; }
        }

        /// <summary>
        /// Maps to the "unknownWordCount" field in the database
        /// </summary>
        [Column(CanBeNull = false, Name="unknownWordCount")]
        public Int32 UnknownWordCount
        {
            get { return m_UnknownWordCount; }
            set { m_UnknownWordCount = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Leaves Id as Guid.Empty and both fields at their defaults.
        /// </summary>
        public DocumentInformation()
        {
        }

        /// <summary>
        /// Sets only the two mapped fields; the row's Id is still Guid.Empty afterwards.
        /// </summary>
        public DocumentInformation(Guid speechDocumentId, Int32 unknownWordCount)
        {
            this.SpeechDocumentId = speechDocumentId;
            this.UnknownWordCount = unknownWordCount;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Prints all three mapped values, labelled with the table's statistics name rather than
        /// the class name.
        /// </summary>
        public override string ToString()
        {
            return String.Format("SystemStatisticsItem: {0}, speechDocumentId: {1}, unknownWordCount: {2}",
                Id, SpeechDocumentId, UnknownWordCount );
        }

        #endregion Methods
    }
}
