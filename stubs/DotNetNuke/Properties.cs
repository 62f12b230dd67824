// Stand-in for DotNetNuke (DNN host): the assembly's version, which the module reads.
using System.Reflection;

[assembly: AssemblyVersion("9.4.0.0")]
[assembly: AssemblyFileVersion("9.4.0.0")]
