using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Anchor ids that stand for fixed places of a text control instead of an anchor in its text.
    /// A text control navigates to them without looking them up in its anchor list.
    /// </summary>
    internal static class DefaultAnchors
    {
        public static readonly Guid DocumentStart = new Guid("6f1c2a10-3d4e-4b5a-9c01-000000000001");

        public static readonly Guid DocumentEnd = new Guid("6f1c2a10-3d4e-4b5a-9c01-000000000002");

        public static readonly Guid LineStart = new Guid("6f1c2a10-3d4e-4b5a-9c01-000000000003");

        public static readonly Guid LineEnd = new Guid("6f1c2a10-3d4e-4b5a-9c01-000000000004");

        public static readonly Guid AnchorStart = new Guid("6f1c2a10-3d4e-4b5a-9c01-000000000005");

        public static readonly Guid AnchorEnd = new Guid("6f1c2a10-3d4e-4b5a-9c01-000000000006");
    }
}
