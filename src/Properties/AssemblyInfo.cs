using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CircleReaderUpdateTool.Tests")]
