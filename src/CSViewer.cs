using System.Reflection;

[assembly: AssemblyVersion("1.3.0.0")]
[assembly: AssemblyFileVersion("1.3.0.0")]
[assembly: AssemblyProduct("Dalnetix CSViewer.")]
[assembly: AssemblyDescription("A viewer for delimited text.")]
[assembly: AssemblyCompany("Dalnetix")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTitle("Dalnetix CSViewer")]
[assembly: AssemblyTrademark("Morph")]
[assembly: AssemblyCulture("")]
