using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("1.3.0.0")]
[assembly: AssemblyFileVersion("1.3.0.0")]
[assembly: AssemblyProduct("Dalnetix CSViewer.")]
[assembly: AssemblyDescription("A viewer for delimited text.")]
[assembly: AssemblyCompany("Dalnetix")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTitle("Dalnetix CSViewer")]
[assembly: AssemblyTrademark("Morph")]
[assembly: AssemblyCulture("")]

// The tests reach the program's internal types (GenerateAssemblyInfo is off, so the csproj cannot add this).
[assembly: InternalsVisibleTo("CSViewer.Tests")]
