using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("CircleReaderUpdateTool")]
[assembly: AssemblyProduct("CircleReaderUpdateTool")]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("CircleReaderUpdateTool.Tests")]
