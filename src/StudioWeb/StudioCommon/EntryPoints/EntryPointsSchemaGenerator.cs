using System.Activities;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Json.Schema;
using Json.Schema.Generation;
using Json.Schema.Generation.Generators;
using UiPath.StudioWeb.StudioCommon.SapIntegration;
using UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

namespace UiPath.StudioWeb.StudioCommon.EntryPoints;

/// <summary>
/// The purpose of this class is to generate an UiPath.Entrypoints.json file, containing the schema of the arguments.
/// </summary>
public static class EntryPointsSchemaGenerator
{

    public const string schemaId = "$schema";
    public const string entryPointsNode = "entryPoints";
    public const string filePath = "filePath";
    public const string uniqueId = "uniqueId";
    public const string type = "type";

    /// <summary>
    /// Shared by all calls; built once in the static constructor so the generator registration
    /// happens once per process.
    /// </summary>
    private static readonly SchemaGeneratorConfiguration _schemaConfig;

    static EntryPointsSchemaGenerator()
    {
        _schemaConfig = new SchemaGeneratorConfiguration();
        // Registers the custom generators before any schema is produced from this configuration.
        JsonSchemaUtils.AddGenerators(_schemaConfig);
    }

    /// <summary>
    /// Generates the UiPath.EntryPoints.json file content, as a <see cref="JsonNode"/>.
    /// </summary>
    /// <param name="automation">The automation to process.</param>
    public static JsonNode GenerateSchema(UiPathAutomation automation)
    {
        return new JsonObject()
        {
            [schemaId] = "https://cloud.uipath.com/draft/2024-12/entry-point",
            [entryPointsNode] = GetEntryPoints(automation)
        };
    }

    /// <summary>
    /// Adds all entrypoint nodes, and their corresponding input/output schema.
    /// </summary>
    private static JsonNode GetEntryPoints(UiPathAutomation automation)
    {
        var arr = new JsonArray();
        foreach (var entryPoint in automation.EntryPoints)
        {
            var entryPointNode = new JsonObject()
            {
                [filePath] = entryPoint.Name,
                [uniqueId] = entryPoint.Id,
                [type] = entryPoint.Type,
            };

            // input
            if (entryPoint.Arguments.Where(a => a.Direction == ArgumentDirection.In || a.Direction == ArgumentDirection.InOut) is { } inputs
                && inputs.Any())
            {
                // Required fields are emitted only for input; output schemas list properties
                // without a required list.
                entryPointNode["input"] = GetArguments(inputs, true);
            }

            // output
            if (entryPoint.Arguments.Where(a => a.Direction == ArgumentDirection.Out || a.Direction == ArgumentDirection.InOut) is { } outputs
                && outputs.Any())
            {
                entryPointNode["output"] = GetArguments(outputs, false);
            }

            arr.Add(entryPointNode);
        }

        return arr;
    }

    /// <summary>
    /// Generates the schema of a JsonObject containing arguments of input or output.
    /// </summary>
    private static JsonNode GetArguments(IEnumerable<UiPathAutomationArgument> arguments, bool addRequired)
    {
        // Throws if two arguments in the same set share a name, because ToDictionary rejects
        // duplicate keys.
        var properties = arguments.ToDictionary(a => a.Name, GetArgumentSchema);
        var json = new JsonSchemaBuilder()
            .Type(SchemaValueType.Object)
            .Properties(properties);
        if (addRequired)
        {
            json.Required(
                arguments.Where(arg => arg.Required).Select(arg => arg.Name).ToList());
        }

        // Round-trips through serialization to turn the built schema into a mutable JsonNode that
        // can be embedded in the document.
        return JsonNode.Parse(JsonSerializer.Serialize(json.Build()));
    }

    private static JsonSchema GetArgumentSchema(UiPathAutomationArgument argument)
    {
        return new JsonSchemaBuilder().FromType(argument.Type, _schemaConfig);
    }
}

internal static class JsonSchemaUtils
{
    /// <summary>
    /// Registers the custom schema generators on the provided <see cref="SchemaGeneratorConfiguration"/>.
    /// </summary>
    /// <param name="options">The configuration object to modify.</param>
    public static void AddGenerators(SchemaGeneratorConfiguration options)
    {
        // Runs before the generators are added so the replaced standard generator is in place for
        // this configuration.
        SafeObjectSchemaGeneratorExtensions.ReplaceBrokenStandardSchemaGenerator();
        // The double bounds of float and double are written by keywords of their own, which the
        // schema writer accepts only once registered. They share their names with the standard
        // keywords, so those are registered again after them to stay the ones that schemas are
        // read with.
        SchemaKeywordRegistry.Register<DoubleMinimumKeyword>();
        SchemaKeywordRegistry.Register<DoubleMaximumKeyword>();
        SchemaKeywordRegistry.Register<MinimumKeyword>();
        SchemaKeywordRegistry.Register<MaximumKeyword>();
        options.Generators.Add(new BooleanSchemaGenerator());
        options.Generators.Add(new BooleanSchemaGenerator());
        options.Generators.Add(new ByteSchemaGenerator());
        options.Generators.Add(new Int16SchemaGenerator());
        options.Generators.Add(new UInt16SchemaGenerator());
        options.Generators.Add(new Int32SchemaGenerator());
        options.Generators.Add(new UInt32SchemaGenerator());
        options.Generators.Add(new Int64SchemaGenerator());
        options.Generators.Add(new UInt64SchemaGenerator());
        options.Generators.Add(new FloatSchemaGenerator());
        options.Generators.Add(new DoubleSchemaGenerator());
        options.Generators.Add(new DecimalSchemaGenerator());
        // Each Handles check compares exact types, so each registered type is matched by its own
        // generator only.
        options.Generators.Add(new DateTimeSchemaGenerator());
    }
}
