using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
	internal const string AssemblyConfiguration = "Release";

	internal const string AssemblyFileVersion = "5.5.0.1";

	internal const string AssemblyInformationalVersion = "5.5.0.1+48964b8d70";

	internal const string AssemblyName = "Solsarel.Cnc.Configuration";

	internal const string AssemblyTitle = "Solsarel.Cnc.Configuration";

	internal const string AssemblyVersion = "5.5.0.0";

	internal const string GitCommitId = "48964b8d7073a63ec4873eac12fae16b91d9ad6f";

	internal static readonly DateTime GitCommitDate = new DateTime(639294220140000000L, DateTimeKind.Utc);

	internal const bool IsPrerelease = false;

	internal const bool IsPublicRelease = true;

	internal const string RootNamespace = "Solsarel.Cnc.Configuration";
}
