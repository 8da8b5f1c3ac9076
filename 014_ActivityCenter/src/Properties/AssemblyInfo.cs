using System.Runtime.CompilerServices;

// The content models (ContentDatabaseManager and the paste items' data) are tested under Mono.
[assembly: InternalsVisibleTo("Tests")]
