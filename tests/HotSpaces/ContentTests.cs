/*
 * Builds HotSpaces config.xml documents in memory and loads them with ContentLoader, checking
 * instructions, activities, labels and the regions that collect them. Question makes one question
 * with two labels and the given regions. Rectangle makes a valid region r, and Load wraps
 * questions under a TableApplication root whose audio is intro.wav. The tests cover a full load,
 * fractional coordinates read under a culture that writes a decimal comma, and how one bad
 * question ends loading.
 */
extern alias Spaces;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Spaces::HotSpaces;
using mivaVel.Overlay;
using Xunit;

namespace Tests.HotSpaces
{
    /// <summary>
    /// 013's load job: config.xml's questions/HotSpacesQuestion become activities with their labels
    /// and regions, each region holding the labels whose end regions name it.
    /// The region hit rules (PointInRegion) and the completion rule (RegionControl.Update) take the
    /// WPF label and region controls, so they are followed in the code, not run here.
    /// </summary>
    public class ContentTests
    {
        private static XElement Question(params XElement[] regions)
        {
            // The Box label names its single region through an endRegion attribute. The ring.png
            // label names two regions, e and p, through EndRegions children.
            return new XElement("HotSpacesQuestion", new XAttribute("showHints", "false"),
                new XElement("Title", "Shapes"),
                new XElement("backgroundImage", "shapes.png"),
                new XElement("Blocks",
                    new XElement("Block", new XAttribute("text", "Box"), new XAttribute("X", "100"), new XAttribute("Y", "50"),
                        new XAttribute("audioMode", "speak"), new XAttribute("audioContent", "box"), new XAttribute("endRegion", "r")),
                    new XElement("Block", new XAttribute("Image", "ring.png"), new XAttribute("X", "200"), new XAttribute("Y", "50"),
                        new XElement("EndRegions", new XElement("endRegion", "e"), new XElement("endRegion", "p")))),
                new XElement("Regions", regions));
        }

        private static XElement Rectangle()
        {
            return new XElement("Rectangle", new XAttribute("regionID", "r"), new XAttribute("X", "10"), new XAttribute("Y", "20"),
                new XAttribute("width", "300"), new XAttribute("height", "200"));
        }

        private static ContentLoader Load(params XElement[] questions)
        {
            // The audio attribute on the root is what puts the instructions in file mode with
            // intro.wav.
            return new ContentLoader(new XDocument(new XElement("TableApplication", new XAttribute("audio", "intro.wav"),
                new XElement("Instructions", "Put each label in its place"),
                new XElement("questions", questions))));
        }

        [Fact]
        public void QuestionsLoadWithTheirLabelsInTheirRegions()
        {
            ContentLoader loader = Load(Question(Rectangle(),
                new XElement("Ellipse", new XAttribute("regionID", "e"), new XAttribute("X", "400"), new XAttribute("Y", "100"),
                    new XAttribute("width", "200"), new XAttribute("height", "100")),
                new XElement("Triangle", new XAttribute("regionID", "t")),
                new XElement("Polygon", new XAttribute("regionID", "p"), new XAttribute("Points", "500,300,600,400,450,420"))));

            Assert.Equal("Put each label in its place", loader.InstructionsText);
            Assert.Equal(AudioMode.File, loader.InstructionsAudioMode);
            Assert.Equal("intro.wav", loader.InstructionsAudioContent);

            ActivityModel activity = Assert.Single(loader.ActivityModels);
            // Title becomes the activity name, backgroundImage its background, and showHints false
            // is read as a bool.
            Assert.Equal("Shapes", activity.Name);
            Assert.Equal("shapes.png", activity.Background);
            Assert.False(activity.ShowHints);
            // Labels keep the order of the Blocks elements.
            LabelModel box = activity.LabelModels[0], ring = activity.LabelModels[1];
            Assert.Equal(new Point(100, 50), box.Position);
            Assert.Equal(AudioMode.Speak, box.AudioMode);
            Assert.Equal("ring.png", ring.Image);

            // The unknown Triangle is skipped; each region holds the labels that name it.
            Assert.Equal(new[] { "r", "e", "p" }, activity.RegionModels.Select(r => r.ID));
            // Box names only r, while ring appears in both e and p, so one label can sit in
            // several regions.
            Assert.Equal(new[] { box }, activity.RegionModels[0].LabelModels);
            Assert.Equal(new[] { ring }, activity.RegionModels[1].LabelModels);
            Assert.Equal(new[] { ring }, activity.RegionModels[2].LabelModels);

            var rectangle = (RectangleRegionModel)activity.RegionModels[0];
            Assert.Equal(new Point(10, 20), rectangle.Position);
            Assert.Equal(new Size(300, 200), rectangle.Size);
            // A polygon sits at the top-left of its bounding box, its points relative to it.
            var polygon = (PolygonRegionModel)activity.RegionModels[2];
            Assert.Equal(new Point(450, 300), polygon.Position);
            // Subtracting 450,300 from each point: 500,300 gives 50,0, 600,400 gives 150,100, and
            // 450,420 gives 0,120.
            Assert.Equal(new[] { new Point(50, 0), new Point(150, 100), new Point(0, 120) }, polygon.Points);
        }

        [Fact]
        public void FractionalCoordinatesAreReadWithAPointWhateverTheCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so parsing by the current culture would misread
            // 10.5. The old culture is put back in finally so other tests are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                XElement rectangle = Rectangle();
                rectangle.SetAttributeValue("X", "10.5");
                XElement question = Question(rectangle,
                    new XElement("Ellipse", new XAttribute("regionID", "e"), new XAttribute("X", "400.5"), new XAttribute("Y", "100.25"),
                        new XAttribute("width", "200.5"), new XAttribute("height", "100")),
                    new XElement("Polygon", new XAttribute("regionID", "p"), new XAttribute("Points", "500.5,300,600,400,450,420")));
                // The first Block is the Box label.
                question.Element("Blocks").Elements().First().SetAttributeValue("X", "100.5");

                ActivityModel activity = Assert.Single(Load(question).ActivityModels);
                Assert.Equal(new Point(100.5, 50), activity.LabelModels[0].Position);
                Assert.Equal(new Point(10.5, 20), ((RectangleRegionModel)activity.RegionModels[0]).Position);
                var ellipse = (EllipseRegionModel)activity.RegionModels[1];
                Assert.Equal(new Point(400.5, 100.25), ellipse.Position);
                Assert.Equal(new Size(200.5, 100), ellipse.Size);
                // 500.5 - 450 = 50.5, since the polygon's bounding box still starts at x 450.
                Assert.Equal(new Point(50.5, 0), ((PolygonRegionModel)activity.RegionModels[2]).Points[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoadingStopsAtTheFirstBadQuestionAndKeepsTheEarlierOnes()
        {
            // In order: only two points, seven numbers that do not pair up, an ellipse without a
            // regionID, and a rectangle without width and height.
            var bad = new[]
            {
                // a polygon needs three points, given as x,y pairs
                new XElement("Polygon", new XAttribute("regionID", "p"), new XAttribute("Points", "1,2,3,4")),
                new XElement("Polygon", new XAttribute("regionID", "p"), new XAttribute("Points", "1,2,3,4,5,6,7")),
                new XElement("Ellipse", new XAttribute("X", "1"), new XAttribute("Y", "1"), new XAttribute("width", "1"), new XAttribute("height", "1")),
                new XElement("Rectangle", new XAttribute("regionID", "r"), new XAttribute("X", "1"), new XAttribute("Y", "1")),
            };
            foreach (XElement region in bad)
            {
                // Each bad question sits between two good ones and only the first good one loads,
                // so loading ends at the bad question and also drops the good one after it.
                Assert.Single(Load(Question(Rectangle()), Question(region), Question(Rectangle())).ActivityModels);
            }

            XElement unlabelled = Question(Rectangle());
            // A block with neither text nor image makes this first question bad, so not even the
            // good second question loads.
            unlabelled.Element("Blocks").Add(new XElement("Block", new XAttribute("X", "1"), new XAttribute("Y", "1")));
            Assert.Empty(Load(unlabelled, Question(Rectangle())).ActivityModels);
        }
    }
}
