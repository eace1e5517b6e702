using System;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// What a recording context is made of: where its audio comes from and who its author is.
    /// </summary>
    internal class ContextMetadata
    {
        public AudioInputType AudioInputType { get; set; }

        public InputDeviceType AudioInputDeviceType { get; set; }

        public string AudioInputFileName { get; set; }

        public Guid AuthorGuid { get; set; }

        public long AuthorId { get; set; }

        public string AuthorName { get; set; }
    }
}
