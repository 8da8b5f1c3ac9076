/*
 * Checks three things about puzzle loading. PuzzleModel turns a tangrams root into pieces from
 * start blocks, targets from end blocks and a background from start's Background attribute.
 * ContentManager.LoadXml delivers each file to whichever Loaded handler is subscribed at the time.
 * Decimal attributes written with dots parse the same under any current culture. Tests that change
 * CurrentCulture or write temporary files put them back in finally blocks, so later tests see
 * neither.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using mivaVel.Content;
using Puzzle;
using Xunit;

namespace Tests.Puzzle
{
    /// <summary>
    /// A puzzle file as PuzzleManager reads it: a *.config in the content folder whose tangrams root
    /// becomes a PuzzleModel. (The placement rule, PuzzleManager.CheckPosition/CheckAngle, lives in a
    /// WPF control and is not reachable under Mono.)
    /// </summary>
    public class PuzzleModelTests
    {
        [Fact]
        public void ConfigFileGivesPiecesTargetsAndBackground()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The invariant culture keeps this test about the attribute rules alone; the
            // comma-culture case has its own test below.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // A GUID in the name keeps repeated or parallel runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), "fox-" + Guid.NewGuid().ToString("N") + ".config");
            try
            {
                File.WriteAllText(file,
                    "<tangrams><start Background=\"fox.png\">" +
                    "<block X=\"10.5\" Y=\"20\" Angle=\"45\" Type=\"3\" />" +
                    "<block Type=\"4\" Locked=\"1\" />" +
                    "<block Locked=\"2\" />" +
                    "</start><end>" +
                    "<block X=\"300\" Y=\"200\" Angle=\"180\" Type=\"3\" />" +
                    "<block Type=\"4\" Filled=\"1\" />" +
                    "</end></tangrams>");

                XElement root = XDocument.Load(file).Element("tangrams");
                // Only the bare file name is passed, and it comes back unchanged as ConfigFile.
                PuzzleModel model = new PuzzleModel(Path.GetFileName(file), root);

                Assert.Equal(Path.GetFileName(file), model.ConfigFile);
                Assert.Equal("fox.png", model.Background);

                Assert.Equal(3, model.TangramModels.Count);
                // Pieces keep the document order of the start blocks, so index 0 is the block with
                // X, Y, Angle and Type set.
                TangramModel piece = model.TangramModels[0];
                Assert.Equal(new[] { 10.5, 20, 45 }, new[] { piece.StartX, piece.StartY, piece.StartAngle });
                Assert.Equal(TangramType.Parallelogram, piece.TangramType);
                Assert.False(piece.Locked);
                Assert.Equal(TangramType.Square, model.TangramModels[1].TangramType);
                Assert.True(model.TangramModels[1].Locked);
                // Missing attributes give 0,0 at angle 0, a large triangle; only Locked="1" locks.
                TangramModel bare = model.TangramModels[2];
                Assert.Equal(new[] { 0.0, 0, 0 }, new[] { bare.StartX, bare.StartY, bare.StartAngle });
                Assert.Equal(TangramType.LargeTriangle, bare.TangramType);
                Assert.False(bare.Locked);

                // Targets come from end in document order. Filled is true only for the block that
                // carries Filled="1".
                Assert.Equal(new[] { false, true }, model.TargetModels.Select(t => t.Filled));
                TargetModel target = model.TargetModels[0];
                Assert.Equal(new[] { 300.0, 200, 180 }, new[] { target.X, target.Y, target.Angle });
                Assert.Equal(TangramType.Parallelogram, target.TangramType);
            }
            finally
            {
                File.Delete(file);
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoadXmlHandsEachFileToTheHandlerSubscribedWhenItIsCalled()
        {
            // PuzzleManager_Loaded swaps handlers between config.xml and the puzzle files and builds
            // the first round right after, so each LoadXml must raise Loaded before it returns.
            string dir = Path.Combine(Path.GetTempPath(), "puzzle-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "config.xml"), "<TableApplication name=\"Puzzle\" background=\"bg.png\" />");
                File.WriteAllText(Path.Combine(dir, "fox.config"), "<tangrams><start Background=\"fox.png\" /><end /></tangrams>");
                XDocument config = null;
                PuzzleModel puzzle = null;
                ContentEventHandler onConfig = (s, e) => config = e.Content as XDocument;
                // Builds the model from the loaded document's tangrams root, the same way the
                // puzzle files are read in the application.
                ContentEventHandler onPuzzle = (s, e) => puzzle = new PuzzleModel(e.ContentFileName, ((XDocument)e.Content).Element("tangrams"));

                ContentManager cm = new ContentManager();
                cm.Loaded += onConfig;
                Assert.True(cm.LoadXml(Path.Combine(dir, "config.xml")));
                // If onConfig stayed subscribed, loading fox.config would overwrite config with
                // the tangrams document. That document has no name attribute, so the check below
                // would then fail.
                cm.Loaded -= onConfig;
                cm.Loaded += onPuzzle;
                Assert.True(cm.LoadXml(Path.Combine(dir, "fox.config")));

                Assert.Equal("Puzzle", config.Root.Attribute("name").Value);
                Assert.Equal("fox.png", puzzle.Background);
            }
            finally
            {
                // The recursive delete removes both written files along with the folder.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DotDecimalsReadTheSameUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the dot is the group separator, so a culture-dependent double.Parse
            // would read "10.5" as 105. Exact values in the asserts show the model parses
            // independently of the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PuzzleModel model = new PuzzleModel("fox.config", XElement.Parse(
                    "<tangrams><start Background=\"fox.png\"><block X=\"10.5\" Y=\"20.25\" Angle=\"45.5\" /></start>" +
                    "<end><block X=\"300.5\" Y=\"200\" Angle=\"180.5\" /></end></tangrams>"));

                TangramModel piece = model.TangramModels[0];
                Assert.Equal(new[] { 10.5, 20.25, 45.5 }, new[] { piece.StartX, piece.StartY, piece.StartAngle });
                TargetModel target = model.TargetModels[0];
                Assert.Equal(new[] { 300.5, 200, 180.5 }, new[] { target.X, target.Y, target.Angle });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AFileWithoutStartBackgroundOrEndIsRefused()
        {
            // Each case leaves out one required part: start, then the Background attribute, then
            // end. In every case the constructor fails with a NullReferenceException rather than
            // building a model.
            Assert.Throws<NullReferenceException>(() => new PuzzleModel("a.config", XElement.Parse("<tangrams><end /></tangrams>")));
            Assert.Throws<NullReferenceException>(() => new PuzzleModel("a.config", XElement.Parse("<tangrams><start><block /></start><end /></tangrams>")));
            Assert.Throws<NullReferenceException>(() => new PuzzleModel("a.config", XElement.Parse("<tangrams><start Background=\"b.png\" /></tangrams>")));
        }
    }
}
