using System.Reflection;
using System.Runtime.CompilerServices;

// Information about this assembly is defined by the following attributes.

[assembly: AssemblyTitle("SmoothInterfaces")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("SmoothInterfaces")]
[assembly: AssemblyCopyright("Example Author")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".

[assembly: AssemblyVersion("1.0.0.0")]
