using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// An over-dictation: text that was dictated again, and the text that replaced it.
    /// </summary>
    [Serializable]
    public class OverDictation
    {
        public string ReplacedText { get; set; }

        public string ReplacementText { get; set; }
    }
}
