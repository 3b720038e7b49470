using System.Diagnostics.CodeAnalysis;

namespace UiPath.StudioCommon.CustomEntities;

[ExcludeFromCodeCoverage]
public record JitAssemblySchema
{
    public string ExportedBy { get; init; }
    public string BundleHash { get; init; }
    /// <summary>
    /// Defaults apply when the JSON lacks the property, and the list starts empty.
    /// </summary>
    public Version Version { get; init; } = new Version(1, 0, 0, 0);
    public List<JitAssemblyCompilerCommand> JitAssemblyCompilerCommands { get; init; } = new List<JitAssemblyCompilerCommand>();
}
