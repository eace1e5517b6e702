using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.ReportingInternal.Interfaces;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// TextBlock Collection Adapter class
    /// </summary>
    internal class TextblockCollectionInternal : Interfaces.IReportingTextBlockCollection
    {
        /// <summary>
        /// This type wraps the internal collection and turns internal exceptions into public ones.
        /// </summary>
        private readonly IReportingTextBlockCollection m_TextblockCollection;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="textblockCollection">internal textblock collection object</param>
        public TextblockCollectionInternal(IReportingTextBlockCollection textblockCollection)
        {
            m_TextblockCollection = textblockCollection;
        }

        /// <summary>
        /// Gets a list of <see cref="ReportingTextBlock" /> objects
        /// </summary>
        public List<ReportingTextBlock> Content
        {
            get
            {
                try
                {
                    return new Internal.Common.DomainToDtoConverter<List<PELVOVAN.ReportingInternal.TextBlockCommand>, List<ReportingTextBlock>>(m_TextblockCollection.Content).Convert(PELVOVAN.ReportingInternal.ConverterDelegateFactory.TextBlockCommandConverterMethod);
                }
                catch (PELVOVANExceptionBase ex)
                {
                    throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(ex);
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("TextblockCollectionInternal_Content_get_UnhandledError", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Change activation of the given commands. The list of activated commands is kept sorted by a given activation context hierarchy.
        /// The last activated textblock for a given context is guaranteed to be contained directly in the list of active TextBlocks.
        /// </summary>
        /// <param name="removedTextBlocks">List of identifiers for commands to be deactivated</param>
        /// <param name="addedTextBlocks">List of identifiers for commands to be activated</param>
        public void ChangeActivation(IEnumerable<Guid> removedTextBlocks, IEnumerable<Guid> addedTextBlocks)
        {
            try
            {
                m_TextblockCollection.ChangeActivation(removedTextBlocks, addedTextBlocks);
            }
            catch (PELVOVANExceptionBase ex)
            {
                throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("TextblockCollectionInternal_ChangeActivation_UnhandledError", ex);
                throw;
            }
        }

        /// <summary>
        /// Add a textblock to the current context level
        /// </summary>
        /// <param name="textBlockName">Name of the textblock</param>
        /// <param name="triggers">Triggers for the textblock</param>
        /// <param name="textBlockData">Resource file bytes</param>
        /// <returns>Unique 128-Bit Identifier for textblock</returns>
        public Guid Add(string textBlockName, List<string> triggers, byte[] textBlockData)
        {
            try
            {
                // A new Guid is made here for each block, and the id used is the one the inner
                // collection returns.
                Guid textBlockId = m_TextblockCollection.Add(textBlockName, triggers, textBlockData, Guid.NewGuid(), UniqueObject<long>.NotInitializedId);
                return textBlockId;
            }
            catch (PELVOVANExceptionBase ex)
            {
                throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("TextblockCollectionInternal_Add_UnhandledError", ex);
                throw;
            }
        }

        /// <summary>
        /// Remove a TextBlock from the collection
        /// </summary>
        /// <param name="textBlocks">The TextBlocks to be removed</param>
        public void Remove(IEnumerable<Guid> textBlocks)
        {
            try
            {
                m_TextblockCollection.Remove(textBlocks);
            }
            catch (PELVOVANExceptionBase ex)
            {
                throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("TextblockCollectionInternal_Remove_UnhandledError", ex);
                throw;
            }
        }
    }
}
