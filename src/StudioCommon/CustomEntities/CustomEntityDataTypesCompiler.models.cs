using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;

namespace UiPath.StudioCommon.CustomEntities;

/// <summary>
/// Model for compiling custom data types.
/// </summary>
public record CustomDataTypesCompilerOptions
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDataTypesCompilerOptions" /> class.
    /// </summary>
    public CustomDataTypesCompilerOptions() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDataTypesCompilerOptions" /> class.
    /// </summary>
    /// <param name="original">The original options.</param>
    protected CustomDataTypesCompilerOptions(CustomDataTypesCompilerOptions original)
    {
        // This hand-written copy constructor replaces the one the record would generate, so `with`
        // expressions copy only what is listed here. A property added later must be copied here
        // too. AvailableReferences is copied as a reference, so both copies share one dictionary.
        Version = original.Version;
        AssemblyName = original.AssemblyName;
        Namespace = original.Namespace;
        OriginalHash = original.OriginalHash;
        MetadataHash = original.MetadataHash;
        AvailableReferences = original.AvailableReferences;
    }

    /// <summary>
    /// The attribute makes Newtonsoft.Json read and write this internal, privately set property.
    /// New instances start at 1.
    /// </summary>
    [JsonProperty]
    internal int Version { get; private set; } = 1;

    /// <summary>
    /// Gets the assembly name.
    /// </summary>
    public string AssemblyName { get; init; }

    /// <summary>
    /// Gets the namespace of the entities.
    /// </summary>
    public string Namespace { get; init; }

    /// <summary>
    /// Gets the custom data type JSON schemas hash.
    /// </summary>
    /// <remarks>
    /// The hash is used as a cache buster for an already compiled custom data types assembly.
    /// </remarks>
    public string OriginalHash { get; set; }

    /// <summary>
    /// Gets the metadata hash.
    /// </summary>
    /// <remarks>
    /// The hash is used as a cache buster for an already compiled custom data types assembly.
    /// </remarks>
    public string MetadataHash { get; init; }

    /// <summary>
    /// Gets the resolved references.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<string, MetadataReference> AvailableReferences { get; init; }
}
