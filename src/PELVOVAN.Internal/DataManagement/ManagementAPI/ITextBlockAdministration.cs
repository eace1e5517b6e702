using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of text blocks (see TextBlockAdministration).
    /// </summary>
    internal interface ITextBlockAdministration
    {
        TextBlock GetTextBlock( SRLanguage language, String name);
        void CreateTextBlock(TextBlock textBlock, byte[] content);
        void UpdateTextBlock(TextBlock textBlock, byte[] content);
        byte[] GetTextBlockContent( TextBlock textBlock);
        void RemoveTextBlock(TextBlock textBlock);
        TextBlockCollection GetTextBlocks();
    }
}
