using System;
using System.Collections.Generic;

namespace PELVOVAN.Internal.Core.DataTransferObjects
{
    /// <summary>
    /// The key of a text block in a text block repository: its ids, names, the words that insert it
    /// and whether it is active.
    /// </summary>
    [Serializable]
    public class TextBlockRepositoryKey
    {
        public long Id { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public List<PELVOVANWord> InvokeBySaying { get; set; }

        public bool ApplicationDefined { get; set; }

        public bool Active { get; set; }
    }
}
