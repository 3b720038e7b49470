/*
 * Defines the JSON model for a binding definition and its System.Text.Json converters. After
 * deserialization, ApplyDefaults fills in unset settings. Each binding's DefaultValueSource
 * replaces the Default source on its Key, Description, argument and value entries. It also flows
 * into sub-bindings that leave it at Default, recursively down the tree. LoadAndMergeFrom reads a
 * JSON override and layers this instance's settings under it. The converters let a value be
 * written either as a bare string or as an object.
 */
using System.Activities.ViewModels;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UiPath.StudioWeb.StudioCommon.Bindings.Json;

public record BindingDef
{
    public HashSet<string>? Activities { get; set; }
    public string? Type { get; set; }

    public bool? PublishNullValues { get; set; }

    [JsonConverter(typeof(ValueDefConverter))]
    public ValueDef? Key { get; set; }

    [JsonConverter(typeof(ValueDefConverter))]
    public ValueDef? Description { get; set; }

    [JsonConverter(typeof(ValueDictionaryConverter))]
    public ValueDefDictionary? Values { get; set; }

    [JsonConverter(typeof(ValueDictionaryConverter))]
    public ValueDefDictionary? Arguments { get; set; }

    public List<BindingDef>? SubBindings { get; set; }

    public string? FromInstanceProperty { get; set; }

    [JsonConverter(typeof(ValueSourceConverter))]
    public ValueSource DefaultValueSource { get; set; } = ValueSource.Default;

    public BindingDef LoadAndMergeFrom(string str)
    {
        var toReturn = JsonSerializer.Deserialize<BindingDef>(str, ActivityPackageBindings.GetSerializerOptions());
        // Activities are always taken from this instance, so any list in the override JSON is
        // discarded.
        toReturn.Activities = Activities;
        if (toReturn.DefaultValueSource == ValueSource.Default)
        {
            toReturn.DefaultValueSource = DefaultValueSource;
        }
        if (!toReturn.PublishNullValues.HasValue)
        {
            toReturn.PublishNullValues = PublishNullValues;
        }
        // Defaults are pushed down only after the inherited source is set, so the override's
        // values pick up the merged source.
        toReturn.ApplyDefaults();
        return toReturn;
    }

    internal void ApplyDefaults()
    {
        ApplyDefaults(Key);
        ApplyDefaults(Description);
        ApplyDefaults(Arguments?.Select(a => a.Value));
        ApplyDefaults(Values?.Select(a => a.Value));
        foreach (var subBinding in SubBindings ?? Enumerable.Empty<BindingDef>())
        {
            // The sub-binding's own source is resolved before recursing, so its values inherit the
            // nearest explicit source in the tree.
            if (subBinding.DefaultValueSource == ValueSource.Default)
            {
                subBinding.DefaultValueSource = DefaultValueSource;
            }
            if (!subBinding.PublishNullValues.HasValue)
            {
                subBinding.PublishNullValues = PublishNullValues;
            }
            subBinding.ApplyDefaults();
        }
    }

    private void ApplyDefaults(IEnumerable<ValueDef>? values)
    {
        if (values == null) return;
        foreach (var value in values)
        {
            ApplyDefaults(value);
        }
    }

    private void ApplyDefaults(ValueDef? value)
    {
        if (value == null) return;
        if (value.ValueSource == ValueSource.Default)
        {
            value.ValueSource = DefaultValueSource;
        }
    }
}

internal class ValueDefConverter : JsonConverter<ValueDef>
{
    public override ValueDef? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) 
    {
        // A bare string such as "abc" becomes a ValueDef with Value "abc" and the Default source,
        // to be resolved later by ApplyDefaults.
        if(reader.TokenType == JsonTokenType.String)
        {
            return new ValueDef()
            {
                Value = reader.GetString(),
                ValueSource = ValueSource.Default
            };
        }
        // Object form is deserialized with the shared binding options rather than the options
        // passed in.
        return JsonSerializer.Deserialize<ValueDef>(JsonNode.Parse(ref reader)?.AsObject(), ActivityPackageBindings.GetSerializerOptions());
    }

    public override void Write(Utf8JsonWriter writer, ValueDef value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}

internal class ValueSourceConverter : JsonConverter<ValueSource>
{
    public override ValueSource Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Non-string tokens and unrecognized names both fall back to Default. For example,
        // "Property" gives Property, while "xyz" or 5 give Default.
        if (reader.TokenType != JsonTokenType.String)
        {
            return ValueSource.Default;
        }
        else if (Enum.TryParse<ValueSource>(reader.GetString(), out var source))
        {
            return source;
        }
        return ValueSource.Default;
    }

    public override void Write(Utf8JsonWriter writer, ValueSource value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}

internal class ValueDictionaryConverter : JsonConverter<ValueDefDictionary>
{
    public override ValueDefDictionary? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Entries are added in JSON order, and ValueDefDictionary keeps that order when the
        // dictionary is enumerated or written back.
        var value = JsonNode.Parse(ref reader).AsObject();

        var toReturn = new ValueDefDictionary();
        JsonSerializerOptions opts = ActivityPackageBindings.GetSerializerOptions();
        // ValueDefConverter is added here, so each entry may be either a string or an object.
        opts.Converters.Add(new ValueDefConverter());
        foreach (var kvp in value)
        {
            toReturn[kvp.Key] = JsonSerializer.Deserialize<ValueDef>(kvp.Value, opts);
        }

        return toReturn;
    }

    public override void Write(Utf8JsonWriter writer, ValueDefDictionary value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        foreach (var kvp in value ?? Enumerable.Empty<KeyValuePair<string, ValueDef>>())
        {
            writer.WritePropertyName(kvp.Key);
            JsonSerializer.Serialize(writer, kvp.Value, options);
        }
        writer.WriteEndObject();
    }
}
