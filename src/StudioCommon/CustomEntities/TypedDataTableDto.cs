/*
 * Describes a typed data table for JSON exchange: identifiers and hash, its type name, column
 * records, optional row extension columns, nested extensions keyed by parent column, and an
 * optional resource manager and naming strings. Optional members carry NullValueHandling.Ignore,
 * so Json.NET leaves them out when null.
 */
using System.Activities.ViewModels;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace UiPath.StudioCommon.CustomEntities
{
    [ExcludeFromCodeCoverage]
    public record TypedDataTableDto
    {
        public int Id { get; init; }

        public string IdRef { get; init; }

        public string Hash { get; init; }

        public string DataType { get; init; }

        /// <summary>
        /// Columns has no ignore setting, so a null list is still written out as null.
        /// </summary>
        public IReadOnlyList<DataColumnDto> Columns { get; init; }

        /// <summary>
        /// Row extension columns use the same DataColumnDto shape as Columns.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyList<DataColumnDto> RowExtensionProperties { get; init; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyList<NestedRowExtensionDto> NestedRowExtensionProperties { get; init; }

        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ResourceManagerDto ResourceManager { get; init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Namespace { get; init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BundleName { get; init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DataTableName { get; init; }


        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DataRowName { get; init; }
    }
}
