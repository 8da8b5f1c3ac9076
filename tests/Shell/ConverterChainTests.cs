/*
 * Runs the shell's converter chain from ConverterFactory over a Home content folder. An old
 * CollaborativeLearning config must come out as a TableApplication at version 2.5, the shipped
 * current config must stay at 2.5, and an unknown version makes Convert return false. xUnit builds
 * a new instance for each test, so each test gets its own temporary folder, which Dispose deletes.
 */
extern alias Shell;
using System;
using System.IO;
using System.Xml.Linq;
using Shell::Converters;
using mivaVel.ContentConverter;
using Xunit;

namespace Tests.Shell
{
    public class ConverterChainTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets paths be formed by plain concatenation, such as m_dir +
        /// "config.xml".
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "shell-home-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public ConverterChainTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void HomeConfig10IsBroughtTo25()
        {
            File.WriteAllText(m_dir + "config.xml", "<CollaborativeLearning><Instructions>Touch a picture</Instructions></CollaborativeLearning>");
            // These are the files beside config.xml that the converted config is expected to name:
            // background.png as background and intro.wav as the instructions' audioContent.
            File.WriteAllBytes(m_dir + "background.png", new byte[1]);
            File.WriteAllBytes(m_dir + "intro.wav", new byte[1]);

            Assert.True(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir));

            XElement app = XDocument.Load(m_dir + "config.xml").Element("TableApplication");
            Assert.Equal("Home", (string)app.Attribute("name"));
            Assert.Equal("2.5", (string)app.Attribute("version"));
            Assert.Equal("background.png", (string)app.Attribute("background"));
            XElement instructions = app.Element("Instructions");
            Assert.Equal("Touch a picture", instructions.Value);
            Assert.Equal("intro.wav", (string)instructions.Attribute("audioContent"));
        }

        [Fact]
        public void CurrentConfigStaysAndUnknownVersionFails()
        {
            // The config in the build output under Content/Home serves as the current form;
            // converting it must leave version 2.5.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Home", "config.xml");
            File.Copy(shipped, m_dir + "config.xml");
            Assert.True(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir));
            Assert.Equal("2.5", (string)XDocument.Load(m_dir + "config.xml").Element("TableApplication").Attribute("version"));

            File.WriteAllText(m_dir + "config.xml", "<TableApplication name=\"Home\" version=\"9.9\" />");
            // Version 9.9 matches no converter in the chain, so Convert reports failure.
            Assert.False(ContentConverter.Convert(ConverterFactory.CreateConverters(), m_dir));
        }
    }
}
