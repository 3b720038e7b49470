using Microsoft.CodeAnalysis;

namespace StudioCommon.Tests;

/// <summary>
/// The caller's reference map: the runtime's own assemblies by simple name.
/// </summary>
internal static class RuntimeReferences
{
    public static readonly IReadOnlyDictionary<string, MetadataReference> All =
        ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator).DistinctBy(Path.GetFileNameWithoutExtension)
        .ToDictionary(Path.GetFileNameWithoutExtension, path => (MetadataReference)MetadataReference.CreateFromFile(path));

    public static IReadOnlyDictionary<string, MetadataReference> Without(string name) =>
        All.Where(pair => pair.Key != name).ToDictionary();
}
