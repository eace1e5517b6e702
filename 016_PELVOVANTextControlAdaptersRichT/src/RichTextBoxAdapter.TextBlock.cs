using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Reporting.Visuals.Wpf;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    /// <summary>
    /// Text blocks (TextBlockContent) for RichTextBoxAdapter.
    /// </summary>
    internal partial class RichTextBoxAdapter
    {
        /// <summary>
        /// Inserts a text block (RTF or plain text) for the selection and registers its anchors,
        /// whose positions are relative to the block start.
        /// </summary>
        public void ReplaceSelection(TextBlockContent textBlock)
        {
            CurrentHypothesis = string.Empty;
            var blockStart = xamlHelper.GetOffset(rtb.Selection.Start);

            if (textBlock.DataFormat == DataFormats.Rtf)
            {
                using (var stream = new MemoryStream(textBlock.GetData()))
                {
                    rtb.Selection.Load(stream, DataFormats.Rtf);
                }
            }
            else
            {
                rtb.Selection.Text = textBlock.Text;
            }

            var start = xamlHelper.GetTextPointer(blockStart) ?? rtb.Document.ContentStart;
            foreach (var info in textBlock.Anchors ?? new List<AnchorInfo>())
            {
                info.TextControlName = rtb.Name;
                anchors.Add(new RtbAnchorInfo(info, rtb, start));
            }

            MoveCaret(rtb.Selection.End);
        }
    }
}
