/*
 * Attribute that adds a DefaultExpressionIntent with its text to the schema of the member it
 * marks. TypeBuilderHelpers attaches it to generated properties.
 */
using System;
using Json.Schema.Generation;
using Json.Schema.Generation.Intents;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
                AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, 
    AllowMultiple = true)]
public class DefaultExpressionAttribute : ConditionalAttribute, IAttributeHandler
{
    /// <summary>
    /// TypeBuilderHelpers finds this single-string constructor by reflection, so its signature must
    /// not change.
    /// </summary>
    public DefaultExpressionAttribute(string description)
    {
        Description = description;
    }

    public string Description { get; }

    void IAttributeHandler.AddConstraints(SchemaGenerationContextBase context, Attribute attribute)
    {
        context.Intents.Add(new DefaultExpressionIntent(Description));
    }
}
