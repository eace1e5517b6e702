/*
 * Ties an AnchorInfo to a Word Range COM object, built either from the anchor's Start and End
 * offsets or from a supplied Range. BaseInfo converts back to a plain AnchorInfo by copying the
 * Range's current offsets into Position. Dispose releases the Range and cancels finalization, so
 * the finalizer runs only for instances that were never disposed.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using System;
using System.Runtime.InteropServices;
using Document = Microsoft.Office.Interop.Word.Document;
using Range = Microsoft.Office.Interop.Word.Range;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    /// <summary>
    /// Strongly typed class for Word that inherits the AnchorInfo class.
    /// </summary>
    internal class WordAnchorInfo : AnchorInfo, IDisposable
    {
        internal WordAnchorInfo(AnchorInfo anchorInfo, Document document)
            : base(anchorInfo)
        {
            // The document's character range from Position.Start to Position.End.
            this.Range = document.Range(anchorInfo.Position.Start, anchorInfo.Position.End);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WordAnchorInfo"/>.
        /// </summary>
        internal WordAnchorInfo(AnchorInfo anchorInfo, Range range)
            :base (anchorInfo)
        {
            Range = range;
        }

        internal WordAnchorInfo(AnchorInfo anchorInfo, Range range, string textControlName)
           : base(anchorInfo)
        {
            this.Range = range;
            TextControlName = textControlName;
        }

        ~WordAnchorInfo()
        {
            // Reports an instance that was dropped without Dispose.
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        public Range Range
        {
            get;
            set;
        }

        /// <summary>
        /// Converts subclass-specific data into the data in the base AnchorInfo class.
        /// </summary>
        internal AnchorInfo BaseInfo
        {
            // Has a side effect: it overwrites this instance's Position with the Range's live
            // Start and End before copying, so later edits to the Range are reflected.
            get
            {
                TextRangeBase position = new TextRangeBase();
                position.Start = this.Range.Start;
                position.End = this.Range.End;
                this.Position = position;

                return new AnchorInfo(this);
            }
        }

        public void Dispose()
        {
            // Releases the COM reference and then nulls the property, so BaseInfo cannot be used
            // afterwards.
            Marshal.ReleaseComObject(Range);
            Range = null;
            GC.SuppressFinalize(this);
        }
    }
}
