using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converters;
using mivaVel.Overlay;
using NarrowItDown;
using Xunit;

namespace Tests.NarrowItDown
{
    /// <summary>
    /// The content jobs of 016: its converter chain upgrades config.xml to 2.5, then each
    /// Activity element is parsed as GameEngine.LoadContent does.
    /// </summary>
    public class ContentTests : IDisposable
    {
        private readonly string m_dir;

        public ContentTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "narrow-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private static XElement Config(string version)
        {
            return new XElement("TableApplication", new XAttribute("name", "NarrowItDown"), new XAttribute("version", version),
                new XElement("Activities",
                    new XElement("Activity", new XAttribute("ActivityName", "Animals"), new XAttribute("ActivityImage", "animals.png"),
                        new XAttribute("Background", "farm.png"), new XAttribute("Tries", "3"),
                        new XAttribute("audioMode", "speak"), new XAttribute("audioContent", "Guess the animal"),
                        new XElement("BankWords", new XElement("Word", "fur"), new XElement("Word", "legs")),
                        new XElement("Cards",
                            new XElement("Card", new XAttribute("audioMode", "File"), new XAttribute("audioContent", "cat.wav"),
                                new XElement("File", "cat.png"), new XElement("Label", "Cat"),
                                new XElement("BankWords", new XElement("Word", "whiskers"))),
                            new XElement("Card", new XElement("Label", "Dog")),
                            new XElement("Card", new XElement("File", ""), new XElement("Label", ""))))));
        }

        private bool Convert(string version)
        {
            new XDocument(Config(version)).Save(m_dir + "config.xml");
            return mivaVel.ContentConverter.ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir);
        }

        [Theory]
        [InlineData("1.1")]
        [InlineData("1.3")]
        public void OldContentIsUpgradedTo25AndItsActivitiesLoad(string version)
        {
            Assert.True(Convert(version));

            XElement app = XDocument.Load(m_dir + "config.xml").Element("TableApplication");
            Assert.Equal("2.5", app.Attribute("version").Value);
            Activity activity = Activity.Load(app.Element("Activities").Elements("Activity").Single());

            Assert.Equal("Animals", activity.Name);
            Assert.Equal("animals.png", activity.ActivityImage);
            Assert.Equal("farm.png", activity.Background);
            Assert.Equal(3, activity.NumOfTries);
            Assert.Equal(AudioMode.Speak, activity.AudioMode);
            Assert.Equal("Guess the animal", activity.AudioContent);
            Assert.Equal(new[] { "fur", "legs" }, activity.BankWords);
            // The card with an empty file and an empty label is dropped; a label-only card has no file.
            Assert.Equal(new[] { "Cat", "Dog" }, activity.Labels);
            Assert.Equal(new[] { "cat.png", null }, activity.FNames);
            Assert.Equal(new[] { AudioMode.File, AudioMode.None }, activity.Modes);
            Assert.Equal(new[] { "cat.wav", null }, activity.Contents);
        }

        [Fact]
        public void UnknownVersionIsRefusedAndLeftAsItWas()
        {
            Assert.False(Convert("1.0"));
            Assert.Equal("1.0", XDocument.Load(m_dir + "config.xml").Root.Attribute("version").Value);
        }

        [Fact]
        public void ActivityWithoutItsRequiredPartsIsRejected()
        {
            XElement good = Config("2.5").Descendants("Activity").Single();

            foreach (string attribute in new[] { "ActivityName", "ActivityImage", "Tries" })
            {
                XElement activity = new XElement(good);
                activity.Attribute(attribute).Remove();
                Assert.Null(Activity.Load(activity));
            }
            foreach (string tries in new[] { "0", "100" })
            {
                XElement activity = new XElement(good);
                activity.SetAttributeValue("Tries", tries);
                Assert.Null(Activity.Load(activity));
            }
            XElement noCards = new XElement(good);
            noCards.Element("Cards").RemoveNodes();
            Assert.Null(Activity.Load(noCards));

            XElement blankCard = new XElement(good);
            blankCard.Element("Cards").Add(new XElement("Card", new XElement("BankWords")));
            Assert.Null(Activity.Load(blankCard));
        }
    }
}
