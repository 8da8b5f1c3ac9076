using System.IO;
using System.Linq;
using System.Xml.Linq;
using NarrowItDown.Resources;
using Xunit;

namespace Tests.NarrowItDown
{
    /// <summary>
    /// Params itself holds WPF colours, so it cannot be loaded under Mono; this checks the embedded
    /// default that TableControl falls back to when default.xml cannot be read.
    /// </summary>
    public class ParamsTests
    {
        [Fact]
        public void EmbeddedDefaultIsAParamsDocumentTheGameCanBuild()
        {
            XElement root = XDocument.Load(new MemoryStream(Parameters.DefaultXml)).Root;
            Assert.Equal("Params", root.Name.LocalName);

            // The panel layouts and the spinner slots exist for 2 to 8 players only.
            int players = (int)root.Element("MaxNumPlayers");
            Assert.InRange(players, 2, 8);
            // ImageCard reads one shadow layer per gradient step, LifesLeft one size per bounce.
            Assert.True(root.Element("ShadowRects").Elements("ShadowRect").Count() >= (int)root.Element("ImageCardShadowGradient"));
            Assert.True(root.Element("LifeStarSizeFrames").Elements().Count() >= (int)root.Element("LifeStarBounceCount"));
        }
    }
}
