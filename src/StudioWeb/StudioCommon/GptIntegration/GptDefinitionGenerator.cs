/*
 * Turns one entity type into C# source text: it wraps the type in a one-entry bundle, has the
 * custom type generator build a Roslyn declaration, and prints it with normalized whitespace.
 */
using System.Activities.DesignViewModels;
using Microsoft.CodeAnalysis;
using UiPath.StudioCommon.CustomEntities;

namespace UiPath.StudioWeb.StudioCommon.GptIntegration
{
    public class GptDefinitionGenerator
    {
        public string GenerateEntityDefinition(EntityType entityType)
        {
            EntitiesBundle entitiesBundle = new EntitiesBundle(new[] { entityType });
            CustomEntityTypeGenerator generator = new CustomEntityTypeGenerator(entityType, entitiesBundle);
            return generator.GenerateTypeDeclaration().NormalizeWhitespace().ToFullString();
        }
    }
}
