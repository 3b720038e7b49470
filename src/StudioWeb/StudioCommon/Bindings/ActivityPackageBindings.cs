/*
 * Reads an activity bindings JSON file embedded in an assembly and expands it into one list of
 * bindings per activity name. It can also write and read that expanded form as JSON. LoadFrom
 * finds the one resource whose name ends with the file name, skips a UTF-8 BOM and deserializes an
 * ActivityBindingsDef. Denormalize then copies each binding once for every activity it lists, with
 * the defaults filled in and its sub-bindings narrowed to that activity. Serialize and Deserialize
 * use the same options on the already expanded form.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UiPath.StudioWeb.StudioCommon.Bindings.Json;

namespace UiPath.StudioWeb.StudioCommon.Bindings;

public class ActivityPackageBindings
{
    public const string BindingFileName = "ActivitiesBindings.json";

    internal static JsonSerializerOptions GetSerializerOptions()
    {
        return new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Activity names are visited in sorted order: a binding listing "B" and "A" yields one copy
    /// under "A", then one under "B", each with Activities cleared. A binding with no activities
    /// adds nothing.
    /// </summary>
    internal static ActivityPackageBindings Denormalize(ActivityBindingsDef def)
    {
        var result = new ActivityPackageBindings() { ActivityBindings = new() };
        foreach (var bindingDef in def.ActivityBindings ?? [])
        {
            // The defaults are written into the shared def and bindingDef before any copy is made,
            // so every copy carries the resolved values.
            ApplyDefaults(def, bindingDef);
            foreach (var activity in (bindingDef.Activities ?? Enumerable.Empty<string>()).OrderBy(a => a))
            {
                // The with-copy still points at the original SubBindings list until the next line
                // gives it a filtered list of its own.
                var binding = bindingDef with
                {
                    Activities = null
                };
                binding.SubBindings = FilterSubBindings(def, binding, activity).ToList();
                if (!result.ActivityBindings.TryGetValue(activity, out var bindings))
                {
                    bindings = [];
                    result.ActivityBindings[activity] = bindings;
                }

                bindings.Add(binding);
            }
        }

        return result;
    }

    private static void ApplyDefaults(ActivityBindingsDef def, BindingDef binding)
    {
        // A file-level Default becomes Property, so a binding left at Default ends up Property
        // unless the file names another source.
        if (def.DefaultValueSource == ValueSource.Default)
        {
            def.DefaultValueSource = ValueSource.Property;
        }

        if (binding.DefaultValueSource == ValueSource.Default)
        {
            binding.DefaultValueSource = def.DefaultValueSource;
        }

        if (binding.PublishNullValues == null)
        {
            binding.PublishNullValues = def.PublishNullValues;
        }
        
        binding.ApplyDefaults();
    }

    private static IEnumerable<BindingDef> FilterSubBindings(ActivityBindingsDef def, BindingDef binding, string activity)
    {
        foreach (var subBinding in binding.SubBindings ?? [])
        {
            // A sub-binding is kept when it lists no activities or lists this one. Its own
            // sub-bindings are filtered the same way, recursively.
            if (subBinding.Activities?.Count is not > 0 || subBinding.Activities.Contains(activity))
            {
                var filtered = subBinding with
                {
                    Activities = null
                };
                filtered.SubBindings = FilterSubBindings(def, filtered, activity).ToList();
                yield return filtered;
            }
        }
    }

    public SortedDictionary<string, List<BindingDef>> ActivityBindings { get; set; }

    public void Serialize(Stream stream)
    {
        JsonSerializer.Serialize(stream, this, GetSerializerOptions());
        stream.Flush();
    }

    public static ActivityPackageBindings Deserialize(Stream stream)
    {
        stream = TryRemoveBOM(stream);
        var def = JsonSerializer.Deserialize<ActivityPackageBindings>(stream, GetSerializerOptions());
        // JSON without an ActivityBindings property leaves the dictionary null, so an empty one is
        // put in its place.
        def.ActivityBindings ??= new();
        return def;
    }

    /// <summary>
    /// If the Stream supports seeking (like memory streams) then a leading UTF-8 BOM is skipped in place.
    /// If it doesn't, the original stream is returned unchanged.
    /// </summary>
    private static Stream TryRemoveBOM(Stream stream)
    {
        if (!stream.CanSeek)
            return stream;

        // The position is restored when the first bytes are not the BOM. This includes a stream
        // shorter than the preamble, so no content is skipped.
        var origPos = stream.Position;

        // compare the beginning bytes of the stream with the usual UTF-8 preamble
        var preamble = System.Text.Encoding.UTF8.GetPreamble();
        var preambleBytes = new byte[preamble.Length];
        stream.Read(preambleBytes, 0, preambleBytes.Length);

        if (!preambleBytes.SequenceEqual(preamble))
            // no preamble, reset position
            stream.Position = origPos;

        return stream;
    }

    /// <summary>
    /// Loads the <see cref="ActivityPackageBindings"/> from the assembly's Embedded
    /// <see cref="Assembly.GetManifestResourceNames">Manifest Resource</see> using the default file name.
    /// </summary>
    public static ActivityPackageBindings? LoadFrom(Assembly assembly)
    {
        return LoadFrom(assembly, BindingFileName);
    }

    internal static ActivityPackageBindings? LoadFrom(Assembly assembly, string fileName)
    {
        // The match ignores case. More than one matching resource name makes SingleOrDefault
        // throw.
        var resName = assembly.GetManifestResourceNames()
            .SingleOrDefault(n => n.EndsWith(
                fileName,
                StringComparison.InvariantCultureIgnoreCase));

        if (string.IsNullOrEmpty(resName))
            return null;

        using var stream = assembly.GetManifestResourceStream(resName);
        using var strippedStream = TryRemoveBOM(stream);
        return Denormalize(JsonSerializer.Deserialize<ActivityBindingsDef>(strippedStream, GetSerializerOptions()));
    }
}
