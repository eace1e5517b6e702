using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// Text blocks for the applications (see TextBlockManager).
    /// </summary>
    internal interface ITextBlockManager
    {
        byte[] GetTextBlock(SRLanguage language, string name);
        byte[] GetTextBlock(TextBlock textBlock);
        List<TextBlockWithContent> GetTextBlockContents(List<TextBlock> textBlocks);
        TextBlockCollection GetTextBlocks(SRLanguage language, bool filterAvailable);
        TextBlockCollection GetTextBlocks(SRLanguage language, Predicate<TextBlock> predicate, bool filterAvailable);
        TextBlockCollection GetTextBlocks(SRLanguage language, string predicate, bool filterAvailable = false);
        TextBlockCollection GetAvailableTextBlocks(IEnumerable<TextBlock> textBlocks);
        TextBlockCollection GetUnavailableTextBlocks(IEnumerable<TextBlock> textBlocks);
    }
}
