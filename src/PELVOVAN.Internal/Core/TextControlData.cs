using System;
using PELVOVAN.Internal.Core.Interfaces;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// What a text control hands over when its document is saved: its name, its anchors, its
    /// content and the description of that content.
    /// </summary>
    [Serializable]
    public class TextControlData
    {
        public string Name { get; set; }

        public byte[] AnchorData { get; set; }

        public byte[] ContentData { get; set; }

        public DocumentInfo ContentInfo { get; set; }
    }
}
