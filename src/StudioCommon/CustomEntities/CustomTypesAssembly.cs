/*
 * Holds one custom-types assembly with its key, bytes, Roslyn metadata reference and namespace,
 * and finds entity types in it by name.
 */
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace UiPath.StudioCommon.CustomEntities;

public record CustomTypesAssembly
{
    public string ProviderName { get; init; }
    public EntityAssemblyKey Key { get; init; }
    public Assembly Assembly { get; set; }
    public MetadataReference MetadataReference { get; init; }
    public byte[] Bytes { get; init; }
    public string AssemblyPath { get; init; }
    public string AssemblyName => Assembly?.GetName().Name ?? Key.AssemblyName;
    public string Namespace { get; init; }
    public bool IsDiscarded { get; init; } = false;
    public string ReplacementAssemblyName { get; set; }
    /// <summary>
    /// Looks up Namespace.entityName without throwing; yields null when the type is absent or
    /// Assembly is unset.
    /// </summary>
    public Type ResolveType(string entityName) => Assembly?.GetType(Namespace + "." + entityName, false);
}
