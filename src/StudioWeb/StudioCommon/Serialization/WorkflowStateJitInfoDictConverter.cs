/*
 * Serializes a string-keyed map of workflow state info as a JSON object sorted by creation time.
 * Reading hands the work back to the serializer, using a copy of the caller's options with this
 * converter removed so that Read never calls itself.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using UiPath.StudioCommon.CustomEntities;

namespace UiPath.StudioWeb.StudioCommon.Serialization;

/// <summary>
/// Used to serialize a map of <see cref="WorkflowStateJitInfo"/> indexed by state file names to JSON,
/// ordering the entries by the <see cref="WorkflowStateJitInfo.CreatedAt"/> in ascending order.
/// </summary>
public class WorkflowStateJitInfoDictConverter : JsonConverter<Dictionary<string, WorkflowStateJitInfo>>
{
    public override Dictionary<string, WorkflowStateJitInfo> Read(ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        static JsonSerializerOptions PreprocessOptions(JsonSerializerOptions source)
        {
            // The copy leaves the caller's options unchanged. Options that have already been used
            // become read-only, so converters can only be removed from a copy.
            var copy = new JsonSerializerOptions(source);
            if (copy.Converters is {Count: 0})
                return copy;

            // The index moves on only when nothing was removed, so back-to-back instances of this
            // converter are all removed.
            for (var i = 0; i < copy.Converters.Count;)
            {
                if (copy.Converters[i] is WorkflowStateJitInfoDictConverter)
                    copy.Converters.RemoveAt(i);
                else
                    ++i;
            }

            return copy;
        }

        var optionsWithoutThisConverter = PreprocessOptions(options);
        // Without that removal, the serializer would pick this converter again for the same
        // dictionary type and recurse without end.
        return JsonSerializer.Deserialize<Dictionary<string, WorkflowStateJitInfo>>(ref reader,
            optionsWithoutThisConverter);
    }

    public override void Write(Utf8JsonWriter writer,
        Dictionary<string, WorkflowStateJitInfo> value,
        JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        // OrderBy is stable, so entries with equal CreatedAt keep the dictionary's enumeration
        // order.
        foreach (var kvp in value.OrderBy(kvp => kvp.Value.CreatedAt))
        {
            writer.WritePropertyName(kvp.Key);
            JsonSerializer.Serialize(writer, kvp.Value, options);
        }

        writer.WriteEndObject();
    }
}
