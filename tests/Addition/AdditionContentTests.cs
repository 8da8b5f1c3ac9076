/*
 * Checks how a version 1.0 Count config.xml is upgraded into a version 2.5 Addition
 * TableApplication, and how ContentLoader reads such documents. Each test writes its config.xml,
 * and any audio file it needs, into its own temporary folder. It then runs the full converter
 * chain over that folder in place and loads the result back. The last two tests parse documents
 * directly and skip the converter. The constructor makes the folder, and Dispose removes it with
 * everything in it.
 */
extern alias AdditionApp;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdditionApp::Addition;
using AdditionApp::Converters;
using mivaVel.ContentConverter;
using mivaVel.Overlay;
using Xunit;

namespace Tests.Addition
{
    public class AdditionContentTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder name and
        /// tests cannot see each other's files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "addition-" + Guid.NewGuid().ToString("N"));

        public AdditionContentTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Converts in place: the given XML is written as config.xml, Convert rewrites the folder,
        /// and the rewritten file is loaded back.
        /// </summary>
        private XDocument Upgrade(string config10)
        {
            File.WriteAllText(Path.Combine(m_dir, "config.xml"), config10);
            // Convert reports success as a bool, so a failed conversion stops the test here rather
            // than at a later, unrelated assertion.
            Assert.True(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir + Path.DirectorySeparatorChar));
            return XDocument.Load(Path.Combine(m_dir, "config.xml"));
        }

        [Fact]
        public void Version10CountBecomes25WithItsDenominations()
        {
            // An empty file is enough, since only its name matters: the upgraded Instructions are
            // expected to point at intro.wav in file mode.
            File.WriteAllText(Path.Combine(m_dir, "intro.wav"), "");
            // Canada becomes the CAD activity. Of the counts One=2, Two=4 and TwentyFive=3, only
            // denominations 1 and 25 are kept.
            XDocument doc = Upgrade("<Count CountType=\"Canada\" One=\"2\" Two=\"4\" TwentyFive=\"3\"><Instructions>Make it</Instructions></Count>");

            XElement app = doc.Element("TableApplication");
            Assert.Equal("Addition", (string)app.Attribute("name"));
            Assert.Equal("2.5", (string)app.Attribute("version"));
            Assert.Equal("CAD", app.Element("ActivityType").Value);
            XElement instructions = app.Element("Instructions");
            Assert.Equal("Make it", instructions.Value);
            Assert.Equal("file", (string)instructions.Attribute("audioMode"));
            Assert.Equal("intro.wav", (string)instructions.Attribute("audioContent"));
            // Two is no Canadian denomination, so its count is dropped.
            Assert.Equal(new[] { "1:2", "25:3" },
                app.Element("Denominations").Elements("Denomination").Select(d => d.Value + ":" + (string)d.Attribute("count")));
        }

        [Fact]
        public void UnknownCountTypeBecomesFingersWithoutDenominations()
        {
            // An unknown CountType falls back to Fingers, and the Denominations element is still
            // written, only empty.
            XDocument doc = Upgrade("<Count CountType=\"Mars\" One=\"2\"><Instructions /></Count>");
            XElement app = doc.Element("TableApplication");
            Assert.Equal("Fingers", app.Element("ActivityType").Value);
            Assert.Empty(app.Element("Denominations").Elements());
        }

        [Fact]
        public void LoaderReadsUpgradedContent()
        {
            // The lower-case block still maps to ActivityType.Block, and Five=2, Fifty=1 become
            // the models 5 and 50 with counts 2 and 1, in that order.
            XDocument doc = Upgrade("<Count CountType=\"block\" Five=\"2\" Fifty=\"1\"><Instructions>Count</Instructions></Count>");
            ContentLoader loader = new ContentLoader(doc);

            Assert.Equal(ActivityType.Block, loader.ActivityType);
            Assert.Equal("Count", loader.InstructionsText);
            // No audio file is in the folder, so the instructions carry no audio.
            Assert.Equal(AudioMode.None, loader.InstructionsAudioMode);
            Assert.False(loader.ReadOutQuestion);
            Assert.Equal(new[] { 5, 50 }, loader.DenominationModels.Select(m => m.Value));
            Assert.Equal(new[] { 2, 1 }, loader.DenominationModels.Select(m => m.Count));
        }

        [Fact]
        public void LoaderReadsAudioAndStopsAtABadDenomination()
        {
            XDocument doc = XDocument.Parse(
                "<TableApplication name=\"Addition\" version=\"2.5\" background=\"bg.png\">" +
                "<Instructions audioMode=\"speak\" audioContent=\"Add up\">Add</Instructions>" +
                "<ActivityType readOutQuestion=\"true\">MXN</ActivityType>" +
                "<Denominations><Denomination count=\"3\" audioMode=\"Speak\" audioContent=\"$5.00\">500</Denomination>" +
                "<Denomination>100</Denomination><Denomination count=\"1\">1000</Denomination></Denominations>" +
                "</TableApplication>");
            ContentLoader loader = new ContentLoader(doc);

            Assert.Equal(ActivityType.MXN, loader.ActivityType);
            Assert.True(loader.ReadOutQuestion);
            Assert.Equal("bg.png", loader.Background);
            Assert.Equal(AudioMode.Speak, loader.InstructionsAudioMode);
            Assert.Equal("Add up", loader.InstructionsAudioContent);
            // The second Denomination has no count, so loading stops there and the 1000 after it
            // is dropped too. That leaves only 500, whose capitalised Speak mode is still read.
            DenominationModel only = Assert.Single(loader.DenominationModels);
            Assert.Equal(500, only.Value);
            Assert.Equal(AudioMode.Speak, only.AudioMode);
            Assert.Equal("$5.00", only.AudioContent);
        }

        [Fact]
        public void LoaderKeepsDefaultsForOtherVersionsOrApplications()
        {
            // Version 1.2 and an application named Media are both ignored, so USD never replaces
            // the Fingers default.
            foreach (string root in new[] { "<TableApplication name=\"Addition\" version=\"1.2\">", "<TableApplication name=\"Media\" version=\"2.5\">" })
            {
                ContentLoader loader = new ContentLoader(XDocument.Parse(root + "<ActivityType>USD</ActivityType></TableApplication>"));
                Assert.Equal(ActivityType.Fingers, loader.ActivityType);
                Assert.Empty(loader.DenominationModels);
            }
        }
    }
}
