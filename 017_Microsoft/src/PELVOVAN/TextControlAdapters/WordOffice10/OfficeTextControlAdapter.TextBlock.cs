using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32.SafeHandles;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using Window = Microsoft.Office.Interop.Word.Window;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    /// <summary>
    /// Text blocks (TextBlockContent) for OfficeTextControlAdapter.
    /// </summary>
    internal abstract partial class OfficeTextControlAdapter
    {
        /// <summary>
        /// Inserts a text block (RTF or plain text) for the selection and registers its anchors,
        /// whose positions are relative to the block start.
        /// </summary>
        public void ReplaceSelection(TextBlockContent textBlock)
        {
            CurrentHypothesis = string.Empty;
            var selection = WordDocument.ActiveWindow.Selection;
            var blockStart = selection.Start;
            using (new EditProtectedWordDoc(WordDocument, _editLock, ref presentationMode))
            {
                if (textBlock.DataFormat == DataFormats.Rtf)
                {
                    InsertRtf(selection.Range, textBlock.GetData());
                }
                else
                {
                    selection.Text = textBlock.Text;
                }
            }

            foreach (var info in textBlock.Anchors ?? new List<AnchorInfo>())
            {
                object start = blockStart + info.Position.Start;
                object end = blockStart + info.Position.End;
                anchors.Add(new WordAnchorInfo(info, WordDocument.Range(ref start, ref end), attributes.Name));
            }

            RaiseTextChangedEvent();
        }
    }
}
