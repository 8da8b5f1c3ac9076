/*
 * Checks the HotSpots content path end to end. The game's converter chain upgrades old content in
 * a temp folder, and ContentLoader then builds activities and labels from the 2.5 XML. Block and
 * Mapping build the mapping layout: a start list and an end list of blocks, paired by position.
 * The same elements are reused inside a 2.5 questions element for tests that only load. Other
 * tests cover a failed save, content with nothing to convert, version checks, coordinates read
 * under another culture, and loading that stops at a bad mapping.
 */
extern alias Spots;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Spots::Converters;
using Spots::HotSpots;
using mivaVel.Overlay;
using Xunit;

namespace Tests.HotSpots
{
    /// <summary>
    /// The content jobs of 018: its converter chain upgrades 1.0 content (config.xml plus one .config
    /// mapping per question) to 2.5, and ContentLoader reads only 2.5.
    /// </summary>
    public class ContentTests : IDisposable
    {
        private readonly string m_dir;

        public ContentTests()
        {
            // The path ends with a separator, so file paths are built by plain concatenation such
            // as m_dir + "config.xml".
            m_dir = Path.Combine(Path.GetTempPath(), "hotspots-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test. The recursive delete removes whatever the
            // converter left behind.
            Directory.Delete(m_dir, true);
        }

        private static XElement Block(double x, double y, string text = null, string image = null)
        {
            // XElement skips null content, so a block gets a Text or Image attribute only when one
            // is given.
            return new XElement("block", new XAttribute("X", x), new XAttribute("Y", y),
                text == null ? null : new XAttribute("Text", text), image == null ? null : new XAttribute("Image", image));
        }

        private static XElement Mapping(XElement[] start, XElement[] end, string background = null)
        {
            // Background is an attribute of start, and the start blocks are its children.
            return new XElement("mapping",
                new XElement("start", background == null ? null : new XAttribute("Background", background), start),
                new XElement("end", end));
        }

        private static ContentLoader Load(string path)
        {
            return new ContentLoader(XDocument.Load(path));
        }

        [Fact]
        public void Version10ContentIsUpgradedTo25AndLoaded()
        {
            // This config has no version attribute. It is upgraded here because a .config mapping
            // sits beside it; without one, ContentWithoutVersionOrMappingsIsNotConverted expects
            // no conversion.
            new XDocument(new XElement("TableApplication", new XElement("Instructions", "Drag each name to its place"))).Save(m_dir + "config.xml");
            // The test expects the instructions audio to be taken from this file by name: file
            // mode, content intro.mp3.
            File.WriteAllBytes(m_dir + "intro.mp3", new byte[1]);
            new XDocument(Mapping(new[] { Block(300, 400, text: "Heart"), Block(130, 140, image: "lung.png") },
                new[] { Block(500, 200), Block(100, 100) }, "body.png")).Save(m_dir + "body.config");

            Assert.True(mivaVel.ContentConverter.ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir));

            // The mapping file is gone once merged, and config.xml carries version 2.5 and the
            // game name.
            Assert.Empty(Directory.GetFiles(m_dir, "*.config"));
            XElement app = XDocument.Load(m_dir + "config.xml").Root;
            Assert.Equal("2.5", app.Attribute("version").Value);
            Assert.Equal("HotSpots", app.Attribute("name").Value);

            ContentLoader loader = Load(m_dir + "config.xml");
            Assert.Equal("Drag each name to its place", loader.InstructionsText);
            Assert.Equal(AudioMode.File, loader.InstructionsAudioMode);
            Assert.Equal("intro.mp3", loader.InstructionsAudioContent);

            ActivityModel activity = Assert.Single(loader.ActivityModels);
            // The activity takes its name from the mapping file body.config, without the
            // extension.
            Assert.Equal("body", activity.Name);
            Assert.Equal("body.png", activity.Background);
            LabelModel heart = activity.LabelModels[0], lung = activity.LabelModels[1];
            Assert.Equal("Heart", heart.Text);
            Assert.Equal(new Point(300, 400), heart.Start);
            Assert.Equal(new Point(500, 200), heart.End);
            Assert.Equal("lung.png", lung.Image);
            // A start within the answer distance (60) of its end is pushed out to 61 along the same line.
            Assert.Equal(136.6, lung.Start.X, 6);
            // Worked numbers: start (130,140) minus end (100,100) is (30,40), which is 50 long.
            // Scaled to 61 that is (36.6,48.8), so the start becomes (136.6,148.8). The last
            // argument is the number of decimal places compared.
            Assert.Equal(148.8, lung.Start.Y, 6);
        }

        [Fact]
        public void MappingFilesStayWhenTheUpgradedConfigCannotBeSaved()
        {
            new XDocument(new XElement("TableApplication")).Save(m_dir + "config.xml");
            new XDocument(Mapping(new[] { Block(300, 400, text: "Heart") }, new[] { Block(500, 200) })).Save(m_dir + "body.config");

            // config.xml is held open for reading elsewhere, so it reads but can't be written.
            using (new FileStream(m_dir + "config.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.False(mivaVel.ContentConverter.ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir));

            // The test expects the mapping file to be kept whenever config.xml could not be
            // written, so the content can be converted on a later try.
            Assert.True(File.Exists(m_dir + "body.config"));
        }

        [Fact]
        public void ContentWithoutVersionOrMappingsIsNotConverted()
        {
            new XDocument(new XElement("TableApplication")).Save(m_dir + "config.xml");
            // With no version and no .config file there is nothing to upgrade, and Convert reports
            // false.
            Assert.False(mivaVel.ContentConverter.ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir));
        }

        [Theory]
        [InlineData("1.2")]
        [InlineData(null)]
        public void LoaderReadsOnlyVersion25(string version)
        {
            // Apart from its version the document is valid 2.5, so the empty result can come only
            // from the version check. Both 1.2 and a missing attribute are refused.
            var app = new XElement("TableApplication", version == null ? null : new XAttribute("version", version),
                new XElement("Instructions", "Go"),
                new XElement("questions", Mapping(new[] { Block(0, 0, text: "A") }, new[] { Block(200, 200) })));

            ContentLoader loader = new ContentLoader(new XDocument(app));

            // A refused document leaves InstructionsText null, not empty.
            Assert.Null(loader.InstructionsText);
            Assert.Empty(loader.ActivityModels);
        }

        [Fact]
        public void LabelCoordinatesWithADecimalPointAreReadInAnyCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator. XAttribute writes doubles with a point
            // whatever the culture, so the asserts show that the loader reads them independently
            // of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var label = new LabelModel();
                Assert.True(label.Deserialize(Block(300.5, 400, text: "A"), Block(500, 200.25)));
                Assert.Equal(new Point(300.5, 400), label.Start);
                Assert.Equal(new Point(500, 200.25), label.End);
            }
            finally
            {
                // Restores the thread's culture so later tests on this thread do not run under
                // de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoadingStopsAtTheFirstBadMappingAndKeepsTheEarlierOnes()
        {
            var good = Mapping(new[] { Block(0, 0, text: "A") }, new[] { Block(200, 200) });
            // Two starts with only one end cannot be paired. The other bad mapping has a start
            // with neither text nor image.
            var unpaired = Mapping(new[] { Block(0, 0, text: "A"), Block(10, 10, text: "B") }, new[] { Block(200, 200) });
            var unlabelled = Mapping(new[] { Block(0, 0) }, new[] { Block(200, 200) });

            foreach (XElement bad in new[] { unpaired, unlabelled })
            {
                var app = new XElement("TableApplication", new XAttribute("version", "2.5"),
                    new XElement("questions", new XElement(good), bad, new XElement(good)));
                Assert.Single(new ContentLoader(new XDocument(app)).ActivityModels);
            }
        }
    }
}
