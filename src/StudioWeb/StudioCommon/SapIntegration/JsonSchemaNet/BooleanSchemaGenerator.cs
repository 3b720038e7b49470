/*
 * Maps bool to a JSON Schema boolean type. The schema generator calls Handles first and calls
 * AddConstraints only for types it matched.
 */
using System;
using System.Text.Json.Serialization;
using Json.Schema.Generation;
using Json.Schema.Generation.Generators;
using Json.Schema.Generation.Intents;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

internal sealed class BooleanSchemaGenerator : ISchemaGenerator
{
    /// <inheritdoc />
    public void AddConstraints(SchemaGenerationContextBase context)
    {
        context.Intents.Add(new TypeIntent(Json.Schema.SchemaValueType.Boolean));
    }

    /// <inheritdoc />
    public bool Handles(Type type)
    {
        // A nullable bool is a different Type, so it does not match here.
        return type == typeof(bool);
    }
}
