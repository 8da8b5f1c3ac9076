/*
 * Runs the static hardware-configuration manager through reflection on a private copy of its
 * assembly. The constructor writes two items and one preset into a fresh temp folder, then copies
 * the assembly beside them, so the manager finds the folder's Configs/ and Presets/. Every test
 * then calls the manager's public static methods by name through Call. The tests cover listing
 * items, saving and reloading a model, presets, and how a failed load affects later saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.HardwareConfiguration
{
    // ConfigurationManager reads Configs/ and Presets/ beside its assembly once, so each test loads a
    // private copy of the assembly from a folder the test writes.
    public class ConfigurationManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID-named folder
        /// and its own loaded copy of the assembly.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "hwcfg-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is the type from the copied assembly, not from the referenced one, so it reads this
        /// test's folder.
        /// </summary>
        private readonly Type m_manager;

        public ConfigurationManagerTests()
        {
            // UPS.xml sits directly in Configs/ and Camera's models in Configs/Camera/. The first
            // test expects UPS to offer No and Yes, and Camera its two model files.
            Write("Configs/UPS.xml", "<UPS />");
            Write("Configs/Camera/Cobalt USB.xml", "<Camera><Name>Cobalt USB</Name></Camera>");
            Write("Configs/Camera/Point Grey USB.xml", "<Camera><Name>Point Grey USB</Name></Camera>");
            Write("Presets/Lab.xml", "<Configuration><ConfigurationItem><Name>UPS</Name><Value>Yes</Value></ConfigurationItem>" +
                "<ConfigurationItem><Name>Camera</Name><Value>Point Grey USB</Value></ConfigurationItem></Configuration>");
            string dll = Path.Combine(m_dir, "libHardwareConfiguration.dll");
            // Assembly.LoadFile loads from this exact path, so the copy is a separate assembly
            // from the referenced one.
            File.Copy(typeof(libHardwareConfiguration.ConfigurationManager).Assembly.Location, dll);
            m_manager = Assembly.LoadFile(dll).GetType("libHardwareConfiguration.ConfigurationManager");
        }

        private void Write(string relative, string text)
        {
            string path = Path.Combine(m_dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private object Call(string method, params object[] args)
        {
            // The method is looked up by name alone and invoked with a null target. Each called
            // method must therefore be public, static and not overloaded. Exceptions thrown inside
            // it arrive wrapped in TargetInvocationException.
            return m_manager.GetMethod(method).Invoke(null, args);
        }

        [Fact]
        public void ItemsComeFromConfigsAndSavedValuesLoadBack()
        {
            // The names are sorted because the test does not fix the order the manager lists them
            // in. The "ups" lookup below expects item names to match case-insensitively.
            Assert.Equal(new[] { "Camera", "UPS" }, ((List<string>)Call("GetAllItemNames")).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "No", "Yes" }, ((List<string>)Call("GetItemValues", "ups")).ToArray());
            Assert.Equal(2, ((List<string>)Call("GetItemValues", "Camera")).Count);

            Call("SetModelValue", "UPS", "Yes");
            Call("SetModelValue", "Camera", "Cobalt USB");
            Call("SetModelValue", "Camera", "Firewire");   // not a value of the item: dropped
            string saved = Path.Combine(m_dir, "config.xml");
            Assert.True((bool)Call("SaveModel", saved));

            // After the reset UPS reads No, so the Yes and Cobalt USB seen afterwards can only
            // have come from the saved file.
            Call("ResetModel");
            Assert.Equal("No", Call("GetModelValue", "UPS"));
            Assert.True((bool)Call("LoadModel", saved));
            Assert.Equal("Yes", Call("GetModelValue", "UPS"));
            Assert.Equal("Cobalt USB", Call("GetModelValue", "Camera"));
            Assert.Equal("Cobalt USB", ((System.Xml.Linq.XDocument)Call("GetItemXML", "Camera")).Root.Element("Name").Value);
        }

        [Fact]
        public void PresetsAreListedAndLoaded()
        {
            Assert.Equal(new[] { "Lab" }, ((List<string>)Call("GetPresetNames")).ToArray());
            Assert.True((bool)Call("LoadModelPreset", "Lab"));
            Assert.Equal("Point Grey USB", Call("GetModelValue", "Camera"));
            Assert.Equal("Yes", Call("GetModelValue", "UPS"));
        }

        [Fact]
        public void AFailedLoadKeepsTheSavedFile()
        {
            string saved = Path.Combine(m_dir, "config.xml");
            Assert.True((bool)Call("SaveModel", saved));
            string before = File.ReadAllText(saved);
            // A missing file makes the load fail. The next SaveModel is then refused, and the
            // earlier file stays exactly as it was.
            Assert.False((bool)Call("LoadModel", Path.Combine(m_dir, "missing.xml")));
            Assert.False((bool)Call("IsLoadSuccess"));
            Assert.False((bool)Call("SaveModel", saved));
            Assert.Equal(before, File.ReadAllText(saved));
        }

        [Fact]
        public void AFailedLoadIsReportedWhereItsDumpCannotBeWritten()
        {
            // The dump goes to the current directory; a folder under its name makes it unwritable.
            string dump = Path.GetFullPath("ERROR_HardwareConfig_dump.txt");
            // File.Delete does nothing when the file is missing; here it clears a dump left by an
            // earlier run so the folder can take its name.
            File.Delete(dump);
            Directory.CreateDirectory(dump);
            try
            {
                // The test expects false, not an exception, when the dump cannot be written.
                Assert.False((bool)Call("LoadModel", Path.Combine(m_dir, "missing.xml")));
                Assert.False((bool)Call("IsLoadSuccess"));
            }
            finally
            {
                Directory.Delete(dump);
            }
        }
    }
}
