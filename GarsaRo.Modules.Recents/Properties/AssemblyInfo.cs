using System.Runtime.CompilerServices;

// SQLite3Recent is internal; the tests read the stores back through it.
[assembly: InternalsVisibleTo("GarsaRo.Tests")]
