/*
 * A serializable record of a grammar's Guid and its active flag.
 */
using System;

namespace PELVOVAN.ReportingInternal
{
    [Serializable]
    internal sealed class GrammarItem
    {
        public GrammarItem()
        {
        }

        public Guid ID { get; set; }

        public bool Active { get; set; }
    }
}
