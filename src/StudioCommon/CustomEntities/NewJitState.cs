/*
 * Persisted bundle state: a map from string keys to each assembly's namespace, provider name and
 * key, written to and read from indented camelCase JSON with System.Text.Json.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UiPath.StudioCommon.CustomEntities
{
    [ExcludeFromCodeCoverage]
    public class BundleArchivedState
    {
        /// <summary>
        /// Both directions share these options; because name matching stays case-sensitive,
        /// properties are read only under their camelCase names, such as "assemblyStates".
        /// </summary>
        private static readonly JsonSerializerOptions StateSerializationOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        public Dictionary<string, AssemblyState> AssemblyStates { get; init; }

        public static BundleArchivedState Deserialize(string json)
        {
            return JsonSerializer.Deserialize<BundleArchivedState>(json, StateSerializationOptions);
        }

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, StateSerializationOptions);
        }
    }

    [ExcludeFromCodeCoverage]
    public class AssemblyState
    {
        public string Namespace { get; set; }
        public string ProviderName { get; set; }
        public EntityAssemblyKey Key { get; set; }
    }
}
