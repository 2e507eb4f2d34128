using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LMClientService.Tests")]
