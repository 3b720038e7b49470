/*
 * Turns an entity type reference into C# type syntax: the CLR type when there is no definition
 * name, otherwise a bare identifier for the generated type.
 */
using System.Activities.DesignViewModels;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace UiPath.StudioCommon.CustomEntities
{
    internal static class CustomTypeHelper
    {
        public static TypeSyntax GenerateTypeReferenceSyntax(EntityTypeReference reference)
        {
            if (reference.DefinitionName == null)
                return SyntaxTreeHelpers.GetTypeSyntax(reference.ClrType);

            return IdentifierName(reference.DefinitionName);
        }
    }
}
