/*
 * Serializable record holding a Guid identifier, a file name and an active flag.
 */
using System;

namespace PELVOVAN.Reporting
{
    [Serializable]
    public sealed class GrammarFile
    {
        public GrammarFile()
        {
        }

        public Guid ID { get; set; }

        public string FileName { get; set; }

        public bool Active { get; set; }
    }
}
