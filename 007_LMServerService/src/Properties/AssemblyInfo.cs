using System.Reflection;

[assembly: AssemblyTitle("LMServerService")]
[assembly: AssemblyProduct("LMServerService")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LMServerService.Tests")]
