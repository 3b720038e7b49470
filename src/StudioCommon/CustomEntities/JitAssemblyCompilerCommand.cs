/*
 * Describes one JIT compilation request as a record for JSON: the provider name, the assembly key
 * and optional bundle options and table, data service and apps descriptions. Any of these four
 * that is null is left out of the JSON.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using UiPath.StudioCommon.Parsers.OnPremise.DataServiceModels;

namespace UiPath.StudioCommon.CustomEntities;

[ExcludeFromCodeCoverage]
public record JitAssemblyCompilerCommand
{
    public string ProviderName { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public BundleOptionsDto BundleOptions { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public TypedDataTableDto TypedDataTableDto { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DataServiceDto DataServiceDto { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public AppsDto AppsDto { get; init; }
    public EntityAssemblyKey EntityAssemblyKey { get; init; }
}
