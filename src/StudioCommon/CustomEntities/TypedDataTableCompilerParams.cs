using System.Activities.ViewModels.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Text.Json.Serialization;

namespace UiPath.StudioCommon.CustomEntities;

/// <summary>
/// Common information needed to build the usable entity <see cref="DataTableAndRowWithExtensions"/>
/// done to avoid code duplication in this DLL.
/// </summary>
public record TypedDataTableCompilerParams
{
    public string AssemblyName { get; init; }

    public string Code { get; init; }
}

#pragma warning disable CA1819 // Properties should not return arrays
#pragma warning disable CA2227 // Collection properties should be read only
/// <summary>
/// Common information needed to build the usable entity <see cref="DataTableAndRowWithExtensions"/>
/// done to avoid code duplication in this DLL.
/// </summary>
public record TypedDataTableCompilerParamsV3
{
    /// <summary>
    /// Required is enforced only by DataAnnotations validation. System.Text.Json does not check it.
    /// </summary>
    [Required] 
    [JsonPropertyName("assemblyName")]
    public string AssemblyName { get; init; }

    /// <summary>
    /// Id is 0 when absent from the JSON.
    /// </summary>
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("idRef")]
    public string IdRef { get; init; }

    [JsonPropertyName("hash")] 
    public string Hash { get; init; }

    [JsonPropertyName("schema")] 
    public IReadOnlyList<DataColumn>? Schema { get; init; }

    /// <summary>
    /// These two JSON names are PascalCase, unlike the rest. Default System.Text.Json matching is
    /// case-sensitive, so payloads must match exactly.
    /// </summary>
    [JsonPropertyName("RowExtension")] 
    public IReadOnlyList<DataColumn>? RowExtensionProperties { get; init; }

    [JsonPropertyName("NestedRowExtension")] 
    public IReadOnlyList<NestedRowExtension>? NestedRowExtensionProperties { get; init; }

    [JsonPropertyName("resourceManager")]
    public ResourceManagerDto? ResourceManager { get; init; }

    [JsonPropertyName("namespace")] 
    public string Namespace { get; init; }

    [JsonPropertyName("bundleName")] 
    public string BundleName { get; init; }

    [JsonPropertyName("dataTableName")] 
    public string DataTableName { get; init; }

    [JsonPropertyName("dataRowName")] 
    public string DataRowName { get; init; }
}
