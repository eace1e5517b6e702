/*
 * Serializable container for a document's text format and whether it holds revisions.
 * ContainsRevisions is nullable, so null is a third state besides true and false.
 */
using System;

namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>表示：情報のコンテナを提供していること。</summary>
    [Serializable]
    public class DocumentInfo
    {
        public DocumentInfo()
        {
        }
        public TextControlDataFormats Format { get; set; }
        public bool? ContainsRevisions { get; set; }
    }
}
