using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using DevExpress.XtraRichEdit.API.Native;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Reporting.Visuals.Wpf;
using RichEditControl = DevExpress.Xpf.RichEdit.RichEditControl;

namespace PELVOVAN.TextControlAdapters.DXRichEdit
{
    /// <summary>
    /// Text blocks (TextBlockContent) for DXRichEditAdapter.
    /// </summary>
    internal partial class DXRichEditAdapter
    {
        /// <summary>
        /// Inserts a text block (RTF or plain text) for the selection and registers its anchors,
        /// whose positions are relative to the block start.
        /// </summary>
        public void ReplaceSelection(TextBlockContent textBlock)
        {
            CurrentHypothesis = string.Empty;
            var blockStart = Document.Selection.Start.ToInt();

            if (textBlock.DataFormat == DataFormats.Rtf)
            {
                Document.Delete(Document.Selection);
                Document.InsertRtfText(Document.CreatePosition(blockStart), Encoding.Default.GetString(textBlock.GetData()));
            }
            else
            {
                Document.Replace(Document.Selection, textBlock.Text);
            }

            foreach (var info in textBlock.Anchors ?? new List<AnchorInfo>())
            {
                info.TextControlName = richEdit.Name;
                anchors.Add(new DxRichEditAnchorInfo(info, richEdit, blockStart));
            }

            MoveCaret(blockStart + (textBlock.Text ?? string.Empty).Length);
        }
    }
}
