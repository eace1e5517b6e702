/*
 * A Range that also carries a name, an id and an IsIntact flag, which starts as true. Split
 * delegates to the base split, then rewraps every piece with the same name and id and marks each
 * piece as no longer intact.
 */
using System;
using System.Collections.Generic;

namespace PELVOVAN.Internal.Core.Helpers
{
    [Serializable]
    internal sealed class TextBlockRange : Range
    {
        public TextBlockRange()
            : base()
        {
        }

        public TextBlockRange(string t, DocumentSection s)
            : base(t, s)
        {
        }

        public TextBlockRange(Range r)
            : base(r)
        {
        }

        public bool IsIntact
        {
            get => _isIntact;
            set => _isIntact = value;
        }

        public string Name { get; set; }

        public Guid ID { get; set; }

        public override List<Range> Split(int length)
        {
            var result = base.Split(length);
            for (var i = 0; i < result.Count; i++)
            {
                result[i] = new TextBlockRange(result[i]) { Name = Name, ID = ID, IsIntact = false };
            }

            return result;
        }

        private bool _isIntact = true;
    }
}
