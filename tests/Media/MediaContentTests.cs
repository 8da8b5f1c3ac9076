/*
 * Runs Media's config.xml upgrade chain and ContentLoader against a fresh temporary folder per
 * test. Each test writes config.xml plus empty sibling files, then runs either the whole chain
 * through ContentConverter.Convert or one step through Step and Run. It then checks the rewritten
 * XML, or the loader's view of it. The constructor switches the current culture to invariant and
 * Dispose restores the captured one, so the decimals in the written files parse the same on any
 * machine.
 */
extern alias MediaApp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MediaApp::Converters;
using MediaApp::Media;
using mivaVel.ContentConverter;
using mivaVel.Overlay;
using Xunit;

namespace Tests.Media
{
    /// <summary>
    /// Media's content upgrade (Converters, through mivaVel's ContentConverter) and ContentLoader,
    /// on files written into a temporary content folder.
    /// </summary>
    public class MediaContentTests : IDisposable
    {
        /// <summary>
        /// Ends with a directory separator, so file names are appended with plain string
        /// concatenation.
        /// </summary>
        private readonly string m_Dir;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the culture from
        /// before the switch to invariant.
        /// </summary>
        private readonly CultureInfo m_Culture = CultureInfo.CurrentCulture;

        public MediaContentTests()
        {
            // The "N" format gives 32 hex digits without dashes, giving each test its own folder.
            m_Dir = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_Dir);
            // The loader parses numbers with the current culture; the files here use '.'.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // The recursive delete also removes the files the tests wrote.
            Directory.Delete(m_Dir, true);
            CultureInfo.CurrentCulture = m_Culture;
        }

        /// <summary>
        /// Overwrites config.xml on each call. The extra names are created as empty files, because
        /// the assertions here only concern which names get picked.
        /// </summary>
        private void Write(string xml, params string[] files)
        {
            File.WriteAllText(m_Dir + "config.xml", xml);
            foreach (string file in files)
                File.WriteAllText(m_Dir + file, "");
        }

        private XElement Root()
        {
            // Reloads from disk so assertions see what the step serialized, not an in-memory copy.
            return XDocument.Load(m_Dir + "config.xml").Root;
        }

        // The factory lists the steps newest first: 2.5, 1.2->2.5, 1.1->1.2, 1.0->1.1.
        private static IConverter Step(int index)
        {
            return ConverterFactory.CreateConverters()[index];
        }

        private static bool Run(IConverter step, string dir, string ver)
        {
            // The && operators short-circuit: a refused version skips Deserialize, and a failed
            // Deserialize means Serialize never writes. A null version stands for a file without a
            // version attribute.
            return step.CheckVersion(dir, ver) && step.Deserialize(dir) && step.Serialize(dir);
        }

        /// <summary>
        /// Has no name or version attributes, so only the first step accepts it. The upper-case
        /// "Cat.JPG" and the one entry without audio attributes exercise normalisation and
        /// defaults.
        /// </summary>
        private const string OLD_CONFIG =
            "<TableApplication><Instructions>Look at the pictures</Instructions>" +
            "<ArrayOfFileXML><FileXML audioMode=\"speak\" audioContent=\"A cat\"><FileName>Cat.JPG</FileName></FileXML>" +
            "<FileXML><FileName>clip.wmv</FileName></FileXML></ArrayOfFileXML>" +
            "<Presentation>true</Presentation><MaxScale>3</MaxScale><MinScale>0.5</MinScale></TableApplication>";

        [Fact]
        public void ChainUpgradesAnUnversionedFileTo25AndTheLoaderReadsIt()
        {
            // Both intro.wav and intro.mp3 exist, as do background.jpg and background.gif; the
            // assertions below show that .wav and .jpg are the ones picked.
            Write(OLD_CONFIG, "intro.wav", "intro.mp3", "background.jpg", "background.gif");

            // Runs every step from unversioned up to 2.5 in one call.
            Assert.True(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_Dir));

            XDocument doc = XDocument.Load(m_Dir + "config.xml");
            Assert.Equal("2.5", doc.Root.Attribute("version").Value);
            ContentLoader loader = new ContentLoader(doc);
            Assert.Equal("background.jpg", loader.Background);
            Assert.Equal("Look at the pictures", loader.InstructionsText);
            Assert.Equal(AudioMode.File, loader.InstructionsAudioMode);
            Assert.Equal("intro.wav", loader.InstructionsAudioContent);
            Assert.True(loader.Presentation);
            Assert.Equal(3.0, loader.MaxScale);
            Assert.Equal(0.5, loader.MinScale);
            // "Cat.JPG" comes out as "cat.jpg", so file names are lower-cased on the way through.
            Assert.Equal(new[] { "cat.jpg", "clip.wmv" }, loader.MediaModels.Select(m => m.FileName));
            Assert.Equal(AudioMode.Speak, loader.MediaModels[0].AudioMode);
            Assert.Equal("A cat", loader.MediaModels[0].AudioContent);
            // The entry that had no audio attributes loads with mode None.
            Assert.Equal(AudioMode.None, loader.MediaModels[1].AudioMode);
        }

        [Fact]
        public void Step10To11TakesOnlyUnversionedFilesWithAFileListAndFindsIntroAndBackground()
        {
            IConverter step = Step(3);
            // This step refuses a file that already has version "1.1".
            Assert.False(step.CheckVersion(m_Dir, "1.1"));

            Write("<TableApplication><Instructions>x</Instructions></TableApplication>");
            // A root with Instructions but no ArrayOfFileXML fails to deserialize.
            Assert.False(step.Deserialize(m_Dir));

            // With only intro.mp3, and background.png beside background.gif, the .mp3 and the .png
            // are the names written.
            Write(OLD_CONFIG, "intro.mp3", "background.png", "background.gif");
            Assert.True(Run(step, m_Dir, null));
            XElement root = Root();
            Assert.Equal("Media", root.Attribute("name").Value);
            Assert.Equal("1.1", root.Attribute("version").Value);
            Assert.Equal("intro.mp3", root.Attribute("audio").Value);
            Assert.Equal("background.png", root.Attribute("background").Value);
            Assert.Equal(2, root.Element("ArrayOfFileXML").Elements("FileXML").Count());
            // MaxScale is carried over as the text "3".
            Assert.Equal("3", root.Element("MaxScale").Value);

            // Without intro or background files no attribute is written; Instructions stays, empty.
            Write("<TableApplication><ArrayOfFileXML /></TableApplication>");
            // All three sibling files are removed so that no intro or background candidate
            // remains.
            File.Delete(m_Dir + "intro.mp3");
            File.Delete(m_Dir + "background.png");
            File.Delete(m_Dir + "background.gif");
            Assert.True(Run(Step(3), m_Dir, null));
            root = Root();
            Assert.Null(root.Attribute("audio"));
            Assert.Null(root.Attribute("background"));
            // The output gains an Instructions element even though the input had none.
            Assert.Equal("", root.Element("Instructions").Value);
        }

        [Fact]
        public void Step11To12MovesTheAudioIntoTheInstructionsAndDropsEmptyAttributes()
        {
            IConverter step = Step(2);
            // This step accepts neither an unversioned file nor one already at 1.2.
            Assert.False(step.CheckVersion(m_Dir, null));
            Assert.False(step.CheckVersion(m_Dir, "1.2"));

            // The empty background attribute is dropped rather than kept as "", and the audio
            // attribute becomes the Instructions element's audioContent with audioMode "file".
            Write("<TableApplication name=\"Media\" version=\"1.1\" audio=\"hello.mp3\" background=\"\">" +
                  "<Instructions>Go</Instructions><ArrayOfFileXML /></TableApplication>");
            Assert.True(Run(step, m_Dir, "1.1"));
            XElement root = Root();
            Assert.Equal("1.2", root.Attribute("version").Value);
            Assert.Null(root.Attribute("audio"));
            Assert.Null(root.Attribute("background"));
            XElement instructions = root.Element("Instructions");
            Assert.Equal("Go", instructions.Value);
            Assert.Equal("file", instructions.Attribute("audioMode").Value);
            Assert.Equal("hello.mp3", instructions.Attribute("audioContent").Value);

            Write("<TableApplication version=\"1.1\" />");
            // A 1.1 root with no child elements fails to deserialize.
            Assert.False(step.Deserialize(m_Dir));
        }

        [Fact]
        public void Step12To25RewritesOnlyTheVersion()
        {
            IConverter step = Step(1);
            // This step refuses 1.1, so skipping a step in the chain is not possible.
            Assert.False(step.CheckVersion(m_Dir, "1.1"));

            Write("<TableApplication name=\"Media\" version=\"1.2\" background=\"b.png\"><ArrayOfFileXML /></TableApplication>");
            // Only the version changes: the background attribute and the file list come through as
            // they were.
            Assert.True(Run(step, m_Dir, "1.2"));
            XElement root = Root();
            Assert.Equal("2.5", root.Attribute("version").Value);
            Assert.Equal("b.png", root.Attribute("background").Value);
            Assert.NotNull(root.Element("ArrayOfFileXML"));
        }

        [Fact]
        public void ChainLeavesA25FileAsItIsAndRefusesAnUnknownVersion()
        {
            const string current = "<TableApplication name=\"Media\" version=\"2.5\" />";
            Write(current);
            Assert.True(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_Dir));
            // A 2.5 file yields true and keeps its exact text, so it is not rewritten.
            Assert.Equal(current, File.ReadAllText(m_Dir + "config.xml"));

            const string future = "<TableApplication name=\"Media\" version=\"3.0\"><ArrayOfFileXML /></TableApplication>";
            Write(future);
            // An unknown newer version makes the chain fail and leaves the file untouched.
            Assert.False(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_Dir));
            Assert.Equal(future, File.ReadAllText(m_Dir + "config.xml"));
        }

        [Fact]
        public void LoaderKeepsItsDefaultsForAnotherAppOrVersionAndStopsAtAnEntryWithoutFileName()
        {
            // The middle FileXML has no FileName, which splits the list into an entry before it
            // and one after it.
            const string body = "<Instructions>Hi</Instructions><MaxScale>2</MaxScale>" +
                "<ArrayOfFileXML><FileXML><FileName>a.png</FileName></FileXML><FileXML /><FileXML><FileName>c.png</FileName></FileXML></ArrayOfFileXML>";

            // Another app's name, an older version, and a missing version each make the loader
            // keep its defaults.
            foreach (string head in new[] { "name=\"Puzzle\" version=\"2.5\"", "name=\"Media\" version=\"1.2\"", "name=\"Media\"" })
            {
                ContentLoader rejected = new ContentLoader(XDocument.Parse("<TableApplication " + head + ">" + body + "</TableApplication>"));
                Assert.Null(rejected.InstructionsText);
                Assert.Equal(1.0, rejected.MaxScale);
                Assert.Empty(rejected.MediaModels);
            }

            // No name attribute at all is accepted as long as the version is 2.5.
            ContentLoader loader = new ContentLoader(XDocument.Parse("<TableApplication version=\"2.5\">" + body + "</TableApplication>"));
            Assert.Equal("Hi", loader.InstructionsText);
            Assert.Equal(AudioMode.None, loader.InstructionsAudioMode);
            Assert.Equal(2.0, loader.MaxScale);
            Assert.Equal(1.0, loader.MinScale);
            // Loading stops at the entry without FileName, so "c.png" after it is never read.
            Assert.Equal(new List<string> { "a.png" }, loader.MediaModels.Select(m => m.FileName).ToList());
        }
    }
}
