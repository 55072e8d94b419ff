#pragma warning disable

/// <summary>
/// Provides programmatic access to the git commit ID used to build this assembly.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
internal static class ThisAssembly {
    /// <summary>
    /// The Git source control commit ID used to build this assembly.
    /// </summary>
    internal const string GitCommitId = "48964b8d7073a63ec4873eac12fae16b91d9ad6f";

    /// <summary>
    /// The UTC date of the Git source control commit ID used to build this assembly.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639294220140000000, global::System.DateTimeKind.Utc);

    /// <summary>
    /// Indicates whether this is a public release build.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The value of the MSBuild/csc <c>Configuration</c> property during the build.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// Indicates whether this is a prerelease build.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// The Win32 file version specified to the compiler.
    /// </summary>
    internal const string AssemblyFileVersion = "5.5.0.1";

    /// <summary>
    /// The informational version specified to the compiler.
    /// </summary>
    internal const string AssemblyInformationalVersion = "5.5.0.1+48964b8d70";

    /// <summary>
    /// The simple assembly name specified to the compiler.
    /// </summary>
    internal const string AssemblyName = "Solsarel.Cnc.Cam";

    /// <summary>
    /// The title specified in AssemblyInfo.
    /// </summary>
    internal const string AssemblyTitle = "Solsarel.Cnc.Cam";

    /// <summary>
    /// The assembly version specified to the compiler.
    /// </summary>
    internal const string AssemblyVersion = "5.5.0.0";

    /// <summary>
    /// The root namespace specified by the MSBuild project.
    /// </summary>
    internal const string RootNamespace = "Solsarel.Cnc.Cam";

}
