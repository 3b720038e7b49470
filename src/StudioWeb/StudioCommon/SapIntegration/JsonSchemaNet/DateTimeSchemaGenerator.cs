/*
 * Describes the four date and time types as JSON strings with a format that SchemaMaps supplies
 * for the exact type.
 */
using System;
using Json.Schema;
using Json.Schema.Generation;
using Json.Schema.Generation.Generators;
using Json.Schema.Generation.Intents;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

internal sealed class DateTimeSchemaGenerator : ISchemaGenerator
{
    /// <inheritdoc />
    public void AddConstraints(SchemaGenerationContextBase context)
    {
        context.Intents.Add(new TypeIntent(SchemaValueType.String));
        var format = SchemaMaps.GetFormat(context.Type);
        // If SchemaMaps has no format for the type, an InvalidOperationException leaves
        // AddConstraints after the string type intent was already added.
        if (format != null)
            context.Intents.Add(new FormatIntent(format));
        else
            throw new InvalidOperationException();
    }    

    /// <inheritdoc />
    public bool Handles(Type type)
    {
        return type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(DateOnly) || type == typeof(TimeOnly);
    }
}
