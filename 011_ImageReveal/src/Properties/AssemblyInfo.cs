using System.Runtime.CompilerServices;

// The tests write through the log file helper (Logger, internal).
[assembly: InternalsVisibleTo("Tests")]
