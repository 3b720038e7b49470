/*
 * Holds a resource manager name and an assembly name as two init-only strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace UiPath.StudioCommon.CustomEntities;

[ExcludeFromCodeCoverage]
public record ResourceManagerDto
{
    public string ResourceManagerName { get; init; }
    public string ResourceManagerAssemblyName { get; init; }
}
