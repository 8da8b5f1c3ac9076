using System.Runtime.CompilerServices;

// The tests read the built-in default (Resources.Parameters.DefaultXml, internal).
[assembly: InternalsVisibleTo("Tests")]
