/*
 * Holds a namespace, selected entity names and container JSON text as init-only data.
 */
using System.Diagnostics.CodeAnalysis;

namespace UiPath.StudioCommon.CustomEntities;

[ExcludeFromCodeCoverage]
public record DataServiceDto
{
    public string Namespace { get; init; }
    public string[] SelectedEntitiesNames { get; init; }
    public string ContainerJson { get; init; }
}
