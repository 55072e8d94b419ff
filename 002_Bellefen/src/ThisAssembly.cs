using System;
using System.Reflection;

[assembly: System.Reflection.AssemblyVersionAttribute("4.0.0.0")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("4.0.43.53797")]
[assembly: System.Reflection.AssemblyInformationalVersionAttribute("4.0.43+25d2b127e5")]

[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.3.37.35081")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly {
    /// <summary>The version assigned to this project.</summary>
    internal const string AssemblyVersion = "4.0.0.0";
    /// <summary>The version assigned to the file produced by compiling this project.</summary>
    internal const string AssemblyFileVersion = "4.0.43.53797";
    /// <summary>The version assigned to this project that has more detailed version data suitable for display to end users.</summary>
    internal const string AssemblyInformationalVersion = "4.0.43+25d2b127e5";
    /// <summary>Exposes the AssemblyName property specified for this assembly, or the project name if AssemblyName was not specified.</summary>
    internal const string AssemblyName = "Bellefen.Core";
    /// <summary>The AssemblyTitle for this assembly.</summary>
    internal const string AssemblyTitle = "Bellefen.Core";
    /// <summary>The AssemblyConfiguration for this assembly.</summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>The Git commit ID that this project was built from.</summary>
    internal const string GitCommitId = "25d2b127e5d2cff7e6d20d85ec62f7ea327120cc";
    /// <summary>The Git commit date of the HEAD commit when this project was built.</summary>
    internal static readonly System.DateTime GitCommitDate = new DateTime(639226501710000000, System.DateTimeKind.Utc);
    /// <summary>Indicates whether or not this project is considered ready for public consumption.</summary>
    internal const bool IsPublicRelease = true;
    /// <summary>Indicates whether or not this is a prerelease version.</summary>
    internal const bool IsPrerelease = false;
    /// <summary>Gets the root namespace of this project.</summary>
    internal const string RootNamespace = "Bellefen.Core";
}
