using System.Runtime.CompilerServices;

// The tests start the program through Program.RunAsync.
[assembly: InternalsVisibleTo("CyveTor.Tests")]
