using System.Activities;
using System.Text.Json;
using Json.Schema;
using Json.Schema.Generation;
using UiPath.StudioWeb.StudioCommon.EntryPoints;
using UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Produces JSON Schema document from an automation definition.
/// This schema document describes expected structure of JSON used as an input or output of an automation.
/// </summary>
public static class SchemaFactory
{
    /// <summary>
    /// Creates a JSON Schema that describes inputs and outputs of entry points of an automation.
    /// </summary>
    /// <param name="automation">
    /// Definition of an automation.
    /// </param>
    /// <returns>
    /// JSON Schema document.
    /// </returns>
    public static JsonSchema GetUiPathAutomationSchema(UiPathAutomation automation)
    {
        // Every failure is surfaced as a SchemaFactoryException, so callers need to catch only
        // that one type.
        return ExecuteAndWrapException(() => GetUiPathAutomationSchemaInternal(automation));
    }

    /// <summary>
    /// Creates textual representation of JSON Schema that describes inputs and outputs of entry points of an automation.
    /// </summary>
    /// <param name="automation">
    /// Definition of an automation.
    /// </param>
    /// <returns>
    /// Textual representation of JSON Schema document.
    /// </returns>
    public static string GetUiPathAutomationSchemaJson(UiPathAutomation automation)
    {
        return ExecuteAndWrapException(() =>
        {
            var schema = GetUiPathAutomationSchemaInternal(automation);
            return SerializeSchema(schema);
        });
    }

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; indentation keeps the text
    /// readable.
    /// </summary>
    internal static string SerializeSchema(JsonSchema schema)
    {
        JsonSerializerOptions jsonSerializerOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };
        return JsonSerializer.Serialize(schema, jsonSerializerOptions);
    }

    /// <summary>
    /// Two refiners per entry point, one for its input arguments and one for its outputs, each
    /// refining only the type made for that side.
    /// </summary>
    private static void AddRefiners(SchemaGeneratorConfiguration options, CreateSchemaResult result)
    {
        foreach (EntryPointTypeInfo entryPointType in result.EntryPointTypes)
        {
            options.Refiners.Add(new ArgumentsCollectionSchemaRefiner(entryPointType.InputType, entryPointType.EntryPoint, ArgumentDirection.In));
            options.Refiners.Add(new ArgumentsCollectionSchemaRefiner(entryPointType.OutputType, entryPointType.EntryPoint, ArgumentDirection.Out));
        }
    }

    private static SchemaGeneratorConfiguration CreateGenerationOptions(CreateSchemaResult result)
    {
        SchemaGeneratorConfiguration options = new();

        // Custom generators are registered before the refiners so that both take part in the one
        // generation pass.
        JsonSchemaUtils.AddGenerators(options);

        AddRefiners(options, result);

        return options;
    }
    private static T ExecuteAndWrapException<T>(Func<T> action)
    {
        try
        {
            return action.Invoke();
        }
        catch (SchemaFactoryException)
        {
            // Already-specific errors pass through unchanged, keeping their error code instead of
            // being rewrapped as Unknown.
            throw;
        }
        catch (Exception ex)
        {
            throw new SchemaFactoryException(ex.Message, SchemaFactoryErrorCode.Unknown, ex);
        }
    }

    private static JsonSchema GetUiPathAutomationSchemaInternal(UiPathAutomation automation)
    {
        // Validation runs first so that unsupported or duplicate arguments fail with a precise
        // error before any type is generated.
        ThrowArgumentExceptions(automation);

        // Define the initial JSON schema
        JsonSchemaBuilder jsonSchemaBuilder = new JsonSchemaBuilder()
            .Schema(MetaSchemas.Draft202012Id)
            .Id("entry-points.json");

        // Generate the intermediary type that ties together entry points (represented as properties) with their inputs or outputs
        CreateSchemaResult result = SchemaTypeGenerator.CreateSchemaType(automation);

        SchemaGeneratorConfiguration options = CreateGenerationOptions(result);

        // Perform the final generation of schema document with refiners, but only of the intermediary type
        return jsonSchemaBuilder.FromType(result.RootType, options);
    }

    /// <summary>
    /// Checks each entry point in order and throws on the first problem found; unsupported types
    /// are checked before duplicate names within the same entry point.
    /// </summary>
    private static void ThrowArgumentExceptions(UiPathAutomation automation)
    {
        foreach (UiPathAutomationEntryPoint entryPoint in automation.EntryPoints)
        {
            // Only an exact object or Array type is rejected; derived array types such as string[]
            // are not in the list.
            UiPathAutomationArgument firstUnsupportedArgument = entryPoint.Arguments.FirstOrDefault(a => SchemaMaps.UnsupportedTypes.Contains(a.Type));
            if (firstUnsupportedArgument is not null)
            {
                throw new ArgumentTypeNotSupportedException(firstUnsupportedArgument.Type.Name, entryPoint.Name, firstUnsupportedArgument.Name);
            }

            // Names are compared with default string equality, so "Id" and "id" count as different
            // arguments.
            var firstDuplicateArgumentName = entryPoint.Arguments.GroupBy(x => x.Name).FirstOrDefault(g => g.Count() > 1);
            if (firstDuplicateArgumentName is not null)
            {
                throw new EntryPointArgumentException(entryPoint.Name, firstDuplicateArgumentName.Key, SchemaFactoryErrorCode.DuplicateArguments);
            }
        }
    }
}
