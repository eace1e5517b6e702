using System.Linq;
using PELVOVAN.Internal.Core.Helpers;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class DiffTests
    {
        [Fact]
        public void ChangedWordIsADeletionAndAnInsertionAtItsPosition()
        {
            var edits = Diff.TextDiffWordBased("Herz klein Lunge frei", "Herz gross Lunge frei");

            Assert.Equal(
                new[] { "Deletion 5 klein", "Insertion 5 gross" },
                edits.Select(e => e.EditType + " " + e.Position + " " + e.EditedElement));
        }

        [Fact]
        public void WordsOnlyInTheSecondTextAreInsertedAtOnePosition()
        {
            var edits = Diff.TextDiffWordBased("Lunge frei", "Lunge links frei");

            Assert.Equal(
                new[] { "Insertion 6  ", "Insertion 6 links" },
                edits.Select(e => e.EditType + " " + e.Position + " " + e.EditedElement));
        }
    }
}
