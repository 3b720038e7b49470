/*
 * Pairs a parent column name with the DataColumnDto extending it.
 */
using System.Diagnostics.CodeAnalysis;

namespace UiPath.StudioCommon.CustomEntities;


[ExcludeFromCodeCoverage]
public record NestedRowExtensionDto
{
    public string ParentColumnName { get; init; }
    public DataColumnDto Extension { get; init; }
}
