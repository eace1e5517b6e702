/*
 * Adapts a TextBlockRepository for the reporting layer. Content builds a TextBlockCommand for
 * every repository key through ConverterDelegateFactory's swappable converter, then adds stored
 * content by name. Add turns spoken strings into PELVOVANWord entries and stores a new inactive,
 * user-defined key. It replaces the requested Id when that Id is 0 or already taken, and it turns
 * an ArgumentException from the repository into PELVOVANTextBlockAlreadyExistsException.
 * ChangeActivation and Remove pass through to the repository, logging and rethrowing any failure.
 */
using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.ReportingInternal.Interfaces;
using System.Linq;
using System.Windows;

namespace PELVOVAN.ReportingInternal
{
    internal class ReportingTextBlockCollection : IReportingTextBlockCollection
    {
        private TextBlockRepository _textBlockRepository;

        internal ReportingTextBlockCollection(TextBlockRepository textBlockRepository)
        {
            _textBlockRepository = textBlockRepository;
        }

        /// <summary>
        /// TextBlock contents are stored in RTF format. In most client communication the text blocks need to retain their RTF format
        /// </summary>
        public List<TextBlockCommand> Content
        {
            get
            {
                var results = new List<TextBlockCommand>();
                TextBlockCommand tbCommand;
                foreach (TextBlockRepositoryKey textblockKey in _textBlockRepository.Keys)
                {
                    tbCommand = new DomainToDtoConverter<TextBlockRepositoryKey, TextBlockCommand>(textblockKey).Convert(ConverterDelegateFactory.TextBlockRepositoryKeyToTextBlockConverterMethod);

                    // Content is looked up by the command's Name, not its Guid; a null result
                    // leaves ContentFormat null as well.
                    tbCommand.Content = _textBlockRepository[tbCommand.Name];
                    tbCommand.ContentFormat = tbCommand.Content != null ? DataFormats.Rtf : null;
                    results.Add(tbCommand);
                }
                return results;
            }
        }

        public void ChangeActivation(IEnumerable<Guid> idsToEnable, IEnumerable<Guid> idsToDisable)
        {
            try
            {
                // Null lists become empty lists, so the repository never receives null.
                _textBlockRepository.ChangeActivation(idsToEnable == null ? new List<Guid>().ToList() : idsToEnable.ToList(), idsToDisable == null ? new List<Guid>().ToList() : idsToDisable.ToList());
            }
            catch (Exception exc)
            {
                PELVOVANContainer.CurrentLog.Error("ChangeActivation on Repository HANDLED EXCEPTION", exc);
                // A bare throw rethrows the original exception with its stack trace after logging.
                throw;
            }
        }

        public Guid Add(string textBlockName, List<string> strings, byte[] rtfContent, Guid guid, long id)
        {
            var pelvovanWords = new List<PELVOVANWord>();
            foreach (string str in strings)
            {
                pelvovanWords.Add(new PELVOVANWord() { Grapheme = str });
            }

            var textBlock = new TextBlockRepositoryKey()
                                {
                                    Name = textBlockName,
                                    DisplayName = textBlockName,
                                    InvokeBySaying = pelvovanWords,
                                    ApplicationDefined = false,
                                    Id = id,
                                    Guid = guid,
                                    Active = false,
                                };

            // For example, id 0 or an id already in the repository is replaced by GetNextId, while
            // an unused nonzero id is kept.
            if ((id == 0) || _textBlockRepository.ContainsId(id))
            {
                textBlock.Id = _textBlockRepository.GetNextId();
            }

            try
            {                
                _textBlockRepository.Add(textBlock, rtfContent);
                // Returns the caller's guid unchanged; only the Id may be reassigned.
                return textBlock.Guid;
            }
            catch (ArgumentException)
            {
                // An ArgumentException from Add is reported as a duplicate; the exception carries
                // the name, guid and spoken forms but no content.
                var textBlockWithSpokenFormsButNoContent = new TextBlock() { Name = textBlock.Name, Guid = textBlock.Guid };
                textBlockWithSpokenFormsButNoContent.SpokenForms.AddRange(textBlock.InvokeBySaying.Select(w => w.Grapheme).ToList());

                throw new PELVOVANTextBlockAlreadyExistsException(textBlockWithSpokenFormsButNoContent);
            }
            catch (Exception exc)
            {
                PELVOVANContainer.CurrentLog.Fatal("Add TextBlock HANDLED EXCEPTION", exc);
                throw;
            }            
        }

        public void Remove(IEnumerable<Guid> guidsToRemove)
        {
            try
            {
                _textBlockRepository.Remove(guidsToRemove);
            }
            catch (Exception exc)
            {
                PELVOVANContainer.CurrentLog.Fatal("Add TextBlock HANDLED EXCEPTION", exc);
                throw;
            }
        }

        /// <summary>
        /// Returns the stored bytes for the name as they are, with contentFormat set to Rtf when
        /// found and null otherwise.
        /// </summary>
        public byte[] GetTextBlockContent(string textBlockName, out string contentFormat)
        {
            var tbCommand = _textBlockRepository[textBlockName];

            if (tbCommand != null)
            {
                contentFormat = DataFormats.Rtf;
                return tbCommand;
            }
            contentFormat = null;
            return null;
        }
    }
}
