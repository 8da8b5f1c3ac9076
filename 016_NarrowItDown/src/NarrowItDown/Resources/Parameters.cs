using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace NarrowItDown.Resources
{
    /// <summary>
    /// The built-in settings: Resources/DefaultXml.xml, embedded in the assembly, holds a value for
    /// every Params setting and is read when default.xml cannot be loaded.
    /// </summary>
    internal class Parameters
    {
        private const string kDefaultXmlResource = "NarrowItDown.Resources.DefaultXml.xml";

        internal static byte[] DefaultXml
        {
            get
            {
                using (Stream stream = typeof(Parameters).Assembly.GetManifestResourceStream(kDefaultXmlResource))
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
