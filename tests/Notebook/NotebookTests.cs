using System.IO;
using System.Linq;
using System.Xml.Linq;
using Notebook;
using Notebook.Resources;
using Xunit;

namespace Tests.Notebook
{
    /// <summary>
    /// The lesson list of config.xml as GameEngine.LoadContent reads it, and the built-in layout
    /// parameters TableControl falls back to when default.xml cannot be read. Params itself holds a
    /// WPF colour, so the default is checked as the document XmlSerializer reads into it.
    /// </summary>
    public class NotebookTests
    {
        private static XElement Entry(string file, string thumbnail, string name)
        {
            return new XElement("NotebookFile", new XElement("File", file), new XElement("Thumbnail", thumbnail),
                new XElement("DisplayName", name));
        }

        [Fact]
        public void EachNotebookFileOfTheConfigIsALesson()
        {
            XDocument config = XDocument.Parse(new XDocument(new XElement("TableApplication", new XAttribute("name", "Notebook"),
                new XAttribute("version", "2.5"),
                new XElement("NotebookFiles", Entry(@"lessons\plants.notebook", "plants.png", "Plants"), Entry("sums.notebook", "", "Sums"))))
                .ToString());

            Activity[] lessons = config.Root.Element("NotebookFiles").Elements("NotebookFile").Select(Activity.Load).ToArray();

            Assert.Equal(new[] { @"lessons\plants.notebook", "sums.notebook" }, lessons.Select(a => a.File));
            Assert.Equal(new[] { "plants.png", "" }, lessons.Select(a => a.Thumbnail));
            Assert.Equal(new[] { "Plants", "Sums" }, lessons.Select(a => a.DisplayName));

            // An entry without any one of its three parts is refused.
            foreach (string part in new[] { "File", "Thumbnail", "DisplayName" })
            {
                XElement entry = Entry("a", "b", "c");
                entry.Element(part).Remove();
                Assert.Null(Activity.Load(entry));
            }
        }

        [Fact]
        public void EmbeddedDefaultHoldsEveryParamsField()
        {
            XElement root = XDocument.Load(new MemoryStream(Parameters.DefaultXml)).Root;
            Assert.Equal("Params", root.Name.LocalName);

            foreach (string size in new[] { "ActivityChooserArrowWidth", "ActivityChooserArrowHeight", "ActivityChooserItemWidth",
                "ActivityChooserLabelSize", "CircleActivityChooserSize" })
            {
                Assert.True((double)root.Element(size) > 0, size);
            }
            // The chooser's items sit on a circle inside its square; an item must fit in it.
            Assert.True((double)root.Element("ActivityChooserItemWidth") < (double)root.Element("CircleActivityChooserSize"));
            XElement color = root.Element("ActivityChooserLabelColor");
            Assert.Equal(new[] { "A", "R", "G", "B" }, color.Elements().Select(e => e.Name.LocalName));
            Assert.All(color.Elements(), e => Assert.InRange((int)e, 0, 255));
        }
    }
}
