/*
 * Converts between a System.Data DataColumn and a JSON-friendly record holding its name, its type
 * as a string and four optional text extended properties. ToDataColumn rebuilds the column,
 * falling back to string for unknown types, and FromDataColumn captures one, with null display
 * fields omitted from JSON.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace UiPath.StudioCommon.CustomEntities
{
    [ExcludeFromCodeCoverage]
    public record DataColumnDto
    {
        public string ColumnName { get; [UsedImplicitly] init; }

        public string DataType { get; [UsedImplicitly] init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NameKey { get; init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DescriptionKey { get; [UsedImplicitly] init; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Category { get; [UsedImplicitly] init; }

        public DataColumn ToDataColumn()
        {
            // A null or unresolvable type name, such as one Type.GetType cannot load, yields a
            // string column rather than an error.
            var type = DataType is not null
                ? Type.GetType(DataType) ?? typeof(string)
                : typeof(string);
            
            var dataColumn = new DataColumn(ColumnName, type);
            // Extended properties are set only when present, so a null field leaves no key behind
            // and FromDataColumn reads it back as null.
            if (Name is not null)
            {
                dataColumn.ExtendedProperties["Name"] = Name;
            }
            if (NameKey is not null)
            {
                dataColumn.ExtendedProperties["NameKey"] = NameKey;
            }
            if (DescriptionKey is not null)
            {
                dataColumn.ExtendedProperties["DescriptionKey"] = DescriptionKey;
            }
            if (Category is not null)
            {
                dataColumn.ExtendedProperties["Category"] = Category;
            }

            return dataColumn;
        }

        public static DataColumnDto FromDataColumn(DataColumn dc)
        {
            if (dc is null) throw new ArgumentNullException(nameof(dc));
            // Type names go through DataTypeNameHelper, and any extended property that is missing
            // or not a string becomes null.
            return new DataColumnDto
            {
                ColumnName = dc.ColumnName,
                DataType = DataTypeNameHelper.GetName(dc.DataType),
                Name = dc.ExtendedProperties["Name"] as string,
                NameKey = dc.ExtendedProperties["NameKey"] as string,
                DescriptionKey = dc.ExtendedProperties["DescriptionKey"] as string,
                Category = dc.ExtendedProperties["Category"] as string
            };
        }
    }
}
