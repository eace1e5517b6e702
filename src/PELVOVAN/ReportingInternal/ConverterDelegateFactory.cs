/*
 * Holds replaceable static Converter delegates that turn internal repository objects and DTOs into
 * lists and types used by the public reporting API. Each delegate sits in a private static field
 * behind a settable property, so a caller can swap a conversion. The private methods at the bottom
 * are the defaults. Key-to-command conversion reads the word-to-string property at call time, so
 * replacing that delegate also changes the WordsToSay that key conversion produces.
 */
using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.DataTransferObjects;

namespace PELVOVAN.ReportingInternal
{
    internal static class ConverterDelegateFactory
    {
        private static Converter<List<PELVOVANWord>, List<string>> _pelvovanWordToStringConverterMethod;

        private static Converter<TextBlockRepositoryKey, TextBlockCommand> _textBlockRepositoryKeyToTextBlockConverterMethod;

        private static Converter<List<TextBlockCommand>, List<PELVOVAN.Reporting.ReportingTextBlock>> _textBlockCommandConverterMethod = TextBlockCommandConverter;

        private static Converter<List<GrammarItem>, List<PELVOVAN.Reporting.GrammarItem>> _grammarFileConverterMethod = GrammarFileConverter;

        /// <summary>
        /// Runs after the field initializers; the two fields without initializers are still null
        /// here, so both receive their default methods.
        /// </summary>
        static ConverterDelegateFactory()
        {
            if (_textBlockRepositoryKeyToTextBlockConverterMethod == null)
            {
                _textBlockRepositoryKeyToTextBlockConverterMethod = TextBlockRepositoryKeyToTextBlockConverter;
            }
            // Goes through the property, whose setter only stores into the same field.
            TextBlockRepositoryKeyToTextBlockConverterMethod = _textBlockRepositoryKeyToTextBlockConverterMethod;

            if (_pelvovanWordToStringConverterMethod == null)
            {
                _pelvovanWordToStringConverterMethod = PELVOVANWordToStringConverter;
            }
            PELVOVANWordToStringConverterMethod = _pelvovanWordToStringConverterMethod;
        }

        public static Converter<List<PELVOVANWord>, List<string>> PELVOVANWordToStringConverterMethod
        {
            get
            {
                return _pelvovanWordToStringConverterMethod;
            }

            set
            {
                _pelvovanWordToStringConverterMethod = value;
            }
        }

        internal static Converter<TextBlockRepositoryKey, TextBlockCommand> TextBlockRepositoryKeyToTextBlockConverterMethod
        {
            get
            {
                return _textBlockRepositoryKeyToTextBlockConverterMethod;
            }

            set
            {
                _textBlockRepositoryKeyToTextBlockConverterMethod = value;
            }
        }

        /// <summary>
        /// Turns the internal text block commands into the public text blocks (the output of the
        /// public ReportingTextBlockCollection.Content).
        /// </summary>
        internal static Converter<List<TextBlockCommand>, List<PELVOVAN.Reporting.ReportingTextBlock>> TextBlockCommandConverterMethod
        {
            get
            {
                return _textBlockCommandConverterMethod;
            }

            set
            {
                _textBlockCommandConverterMethod = value;
            }
        }

        /// <summary>
        /// Turns the internal grammar items into the public ones (the output of the public grammar
        /// collection's Content).
        /// </summary>
        internal static Converter<List<GrammarItem>, List<PELVOVAN.Reporting.GrammarItem>> GrammarFileConverterMethod
        {
            get
            {
                return _grammarFileConverterMethod;
            }

            set
            {
                _grammarFileConverterMethod = value;
            }
        }

        /// <summary>
        /// Copies six scalar members into a new public text block per command, keeping input order.
        /// WordsToSay is added into the block's own list, and a null WordsToSay leaves that list as
        /// the block created it.
        /// </summary>
        private static List<PELVOVAN.Reporting.ReportingTextBlock> TextBlockCommandConverter(List<TextBlockCommand> commands)
        {
            var result = new List<PELVOVAN.Reporting.ReportingTextBlock>();
            foreach (TextBlockCommand command in commands)
            {
                var textBlock = new PELVOVAN.Reporting.ReportingTextBlock { Id = command.Id, Guid = command.Guid, Name = command.Name, Active = command.Active, Content = command.Content, ContentFormat = command.ContentFormat };
                if (command.WordsToSay != null)
                {
                    textBlock.WordsToSay.AddRange(command.WordsToSay);
                }

                result.Add(textBlock);
            }

            return result;
        }

        /// <summary>
        /// Carries only ID and Active across, one public item per internal item, in order.
        /// </summary>
        private static List<PELVOVAN.Reporting.GrammarItem> GrammarFileConverter(List<GrammarItem> grammars)
        {
            var result = new List<PELVOVAN.Reporting.GrammarItem>();
            foreach (GrammarItem grammar in grammars)
            {
                result.Add(new PELVOVAN.Reporting.GrammarItem { ID = grammar.ID, Active = grammar.Active });
            }

            return result;
        }

        private static TextBlockCommand TextBlockRepositoryKeyToTextBlockConverter(TextBlockRepositoryKey textBlockToConvert)
        {
            var result = new TextBlockCommand();
            result.Name = textBlockToConvert.Name;
            result.Id = textBlockToConvert.Id;
            result.Guid = textBlockToConvert.Guid;
            result.Active = textBlockToConvert.Active;
            // Hands the key's InvokeBySaying to DomainToDtoConverter together with the current
            // PELVOVANWordToStringConverterMethod, so a replaced delegate is used here.
            result.WordsToSay = new DomainToDtoConverter<List<PELVOVANWord>, List<string>>(textBlockToConvert.InvokeBySaying).Convert(PELVOVANWordToStringConverterMethod);

            return result;
        }

        /// <summary>
        /// Keeps order and takes only each word's Grapheme; for example, words "open" and "report"
        /// give ["open", "report"].
        /// </summary>
        private static List<string> PELVOVANWordToStringConverter(List<PELVOVANWord> pelvovanWordsToConvert)
        {
            var temporaryList = new List<string>();
            foreach (PELVOVANWord pelvovanWord in pelvovanWordsToConvert)
            {
                temporaryList.Add(pelvovanWord.Grapheme);
            }

            return temporaryList;
        }
    }
}
