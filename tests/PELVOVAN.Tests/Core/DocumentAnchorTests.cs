using PELVOVAN.Internal.Core;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class DocumentAnchorTests
    {
        [Fact]
        public void AnchorKeepsItsAttributesAndDefaultContent()
        {
            DocumentAnchor anchor = DocumentAnchor.ParseText("Befund: <anchor id=\"lunge\" name=\"Lunge\" editmode=\"Preset\">frei</anchor> ok");

            Assert.Equal(8, anchor.Position);
            Assert.Equal("lunge", anchor.Anchor.Key);
            Assert.Equal("Lunge", anchor.Anchor.Name);
            Assert.Equal(EditModes.Preset, anchor.Anchor.EditMode);
            Assert.Equal("frei", anchor.Anchor.DefaultContent);
        }
    }
}
