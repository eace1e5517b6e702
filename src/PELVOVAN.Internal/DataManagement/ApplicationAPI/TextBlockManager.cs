/*
 * Fetches text-block records through the data site's TextBlockAdapter and their content files
 * through ClientSite. A block counts as available when its DocumentPath equals the FileURI of some
 * entry returned by GetFileMetaInfo. The list methods filter on that test, and the predicate
 * overloads then drop further blocks from the list the basic GetTextBlocks returns.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    internal class TextBlockManager : AppDataProvider, ITextBlockManager
    {
        public TextBlockManager(PELVOVANDataSite dataSite) : base(dataSite) { }

        #region get text block(s)

        public byte[] GetTextBlock(SRLanguage language, string name)
        {
            // The connection is opened before the name check, so a null name still opens the
            // connection and then closes it.
            string activityId = $"Download {language} text-block '{name}'";

            using (ClientSite.CreateConnection(activityId))
            {
                if (name == null)
                {
                    PELVOVANContainer.CurrentLog.Error("Given text block name must be specified");
                    throw new ArgumentNullException("name", "Given text block name must be specified");
                }

                var textBlock = ClientSite.TextBlockAdapter.GetTextBlock(language, name);
                // A name that matches nothing throws ArgumentException rather than returning null.
                if (textBlock == null)
                {
                    string Message = string.Format("No text block with name '{0}' exists", name);
                    PELVOVANContainer.CurrentLog.Error(Message);
                    throw new ArgumentException(Message, nameof(name));
                }

                // Reads the content while this connection is still open.
                return GetTextBlock(textBlock);
            }
        }

        /// <summary>
        /// A missing content file is rethrown as an internal error that carries the block Id.
        /// </summary>
        public byte[] GetTextBlock(TextBlock textBlock)
        {
            try
            {
                return ClientSite.PullFile(textBlock.DocumentPath);
            }
            catch (FileNotFoundException ex)
            {
                throw new PELVOVANInternalErrorException(string.Format("File representing text block {0} is missing", textBlock.Id), ex, true);
            }
        }

        public List<TextBlockWithContent> GetTextBlockContents(List<TextBlock> textBlocks)
        {
            // Keys the request by DocumentPath, so two blocks with the same path make ToDictionary
            // throw ArgumentException.
            var fileArchive = ClientSite.PullFiles(textBlocks.Select(textBlock => new { textBlock.DocumentPath, textBlock.Id }).ToDictionary(cbArg => cbArg.DocumentPath, cbArg => cbArg.Id));
            // Results keep the input order; First throws InvalidOperationException if the archive
            // has no entry for a block's path.
            return textBlocks.Select(textBlock => new TextBlockWithContent(textBlock, fileArchive.First(c => c.Item1 == textBlock.DocumentPath).Item2)).ToList();
        }

        #endregion get text block(s)

        #region refresh text block list in memory

        public TextBlockCollection GetTextBlocks(SRLanguage language, bool filterAvailable)
        {
            string activityId = $"Refresh {filterAvailable} {language} text block list in memory";

            using (ClientSite.CreateConnection(activityId))
            {
                TextBlockCollection textBlockCollection = ClientSite.TextBlockAdapter.GetTextBlocks(language);
                if (filterAvailable)
                {
                    var fileMetaInfo = ClientSite.GetFileMetaInfo();
                    // Keeps only blocks with a matching FileURI; each block scans the whole
                    // meta-info list.
                    textBlockCollection.RemoveAll(textBlock => fileMetaInfo.Find(fmi => fmi.FileURI.Equals(textBlock.DocumentPath)) == null);
                }
                return textBlockCollection;
            }
        }

        public TextBlockCollection GetTextBlocks(SRLanguage language, Predicate<TextBlock> predicate, bool filterAvailable)
        {
            Predicate<TextBlock> predicate2 = predicate;
            TextBlockCollection textBlocks = GetTextBlocks(language, filterAvailable);
            // Removes every block the predicate rejects, so the result holds only the matches.
            textBlocks.RemoveAll(x => !predicate2(x));
            return textBlocks;
        }

        public TextBlockCollection GetTextBlocks(SRLanguage language, string predicate, bool filterAvailable = false)
        {
            TextBlockCollection textBlocks = GetTextBlocks(language, filterAvailable);
            // A null or empty predicate leaves the list unfiltered; otherwise each block is
            // evaluated, and the result must unbox to bool or the cast throws.
            if (!string.IsNullOrEmpty(predicate))
            {
                Expression expression = new Expression(predicate);
                textBlocks.RemoveAll(x => !(bool)expression.Evaluate(x));
            }
            return textBlocks;
        }

        public TextBlockCollection GetAvailableTextBlocks(IEnumerable<TextBlock> textBlocks)
        {
            var textBlockCollection = new TextBlockCollection(textBlocks);
            var fileMetaInfo = ClientSite.GetFileMetaInfo();
            textBlockCollection.RemoveAll(textBlock => fileMetaInfo.Find(fmi => fmi.FileURI.Equals(textBlock.DocumentPath)) == null);
            return textBlockCollection;
        }

        public TextBlockCollection GetUnavailableTextBlocks(IEnumerable<TextBlock> textBlocks)
        {
            var textBlockCollection = new TextBlockCollection(textBlocks);
            var fileMetaInfo = ClientSite.GetFileMetaInfo();
            // Uses the same match test as GetAvailableTextBlocks with the opposite condition, so
            // against the same meta-info each input block falls in exactly one of the two results.
            textBlockCollection.RemoveAll(textBlock => fileMetaInfo.Find(fmi => fmi.FileURI.Equals(textBlock.DocumentPath)) != null);
            return textBlockCollection;
        }

        #endregion refresh text block list in memory
    }
}
