/*
 * Turns one entity property description into Roslyn syntax for an auto-property.
 * GeneratePropertyDeclaration builds the type syntax, the access modifiers and the identifier,
 * then attaches attribute lists made by the shared AttributesGenerator and finally adds get and
 * set accessors. CreateTypeSyntax and GeneratePropertyDeclaration are virtual, so derived
 * generators can change how types are built or how many members a property yields.
 */
using System;
using System.Activities.DesignViewModels;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace UiPath.StudioCommon.CustomEntities;

    internal class CustomEntityPropertyGenerator
    {
        protected readonly EntityType _entityType;
        private readonly AttributesGenerator _attributesGenerator;
        /// <summary>
        /// Shared global::System.Collections.Generic prefix for the fallback List&lt;T&gt;; the
        /// global alias stops it from resolving against a generated namespace named System.
        /// </summary>
        private static readonly QualifiedNameSyntax ListNamespaceWithGlobalPrefix = SyntaxFactory.QualifiedName(
            SyntaxFactory.QualifiedName(
                SyntaxFactory.AliasQualifiedName(SyntaxFactory.IdentifierName(SyntaxFactory.Token(SyntaxKind.GlobalKeyword)), SyntaxFactory.IdentifierName("System")), SyntaxFactory.IdentifierName("Collections")), SyntaxFactory.IdentifierName("Generic"));

        public CustomEntityPropertyGenerator(EntityType entityType, AttributesGenerator attributesGenerator)
        {
            _entityType = entityType;
            _attributesGenerator = attributesGenerator;
        }

        /// <summary>
        /// Lazily yields zero or one member: when CreateTypeSyntax, or an override of it, returns
        /// null, the property produces nothing.
        /// </summary>
        public virtual IEnumerable<MemberDeclarationSyntax> GeneratePropertyDeclaration(EntityProperty property)
        {
            var type = CreateTypeSyntax(property);
            if (type == null)
            {
                yield break;
            }
            var propertyDeclaration = SyntaxFactory.PropertyDeclaration(type, GetIdentifier(property))
                .WithModifiers(SyntaxFactory.TokenList(GetMemberAccessTokens(property)));
            propertyDeclaration = AddAttributes(propertyDeclaration, property.Attributes);
            // Adds the empty get and set accessors that make the declaration an auto-property.
            yield return AddAutoPropertyAccessors(propertyDeclaration);
        }

        /// <summary>
        /// A non-collection property returns the element type syntax as it is. A collection uses
        /// the CLR type named by CollectionGenericType when that resolves, and otherwise falls back
        /// to List; for example, a collection of int with no collection type becomes
        /// global::System.Collections.Generic.List&lt;int&gt;.
        /// </summary>
        protected virtual TypeSyntax CreateTypeSyntax(EntityProperty property)
        {
            var innerType = CustomTypeHelper.GenerateTypeReferenceSyntax(property.Type);
            if (property.IsCollection)
            {
                if (property.CollectionGenericType != null)
                {
                    var type = property.CollectionGenericType.ClrType;
                    if (type != null)
                    {
                        return SyntaxTreeHelpers.MakeGenericQualifiedNameSyntax(type, innerType);
                    }
                }

                return SyntaxFactory.QualifiedName(ListNamespaceWithGlobalPrefix,
                    SyntaxFactory.GenericName(
                            SyntaxFactory.Identifier("List"))
                        .WithTypeArgumentList(
                            SyntaxFactory.TypeArgumentList(
                                SyntaxFactory.SingletonSeparatedList(innerType))));
            }

            return innerType;
        }

        /// <summary>
        /// Null or empty input returns the declaration untouched. Otherwise each entity attribute
        /// becomes its own attribute list, giving [A][B] rather than [A, B], and the result
        /// replaces any lists already on the declaration.
        /// </summary>
        protected PropertyDeclarationSyntax AddAttributes(PropertyDeclarationSyntax propertyDeclaration, IReadOnlyCollection<EntityAttribute> entityAttributes)
        {
            if (entityAttributes == null || entityAttributes.Count == 0)
            {
                return propertyDeclaration;
            }

            var attrLists = SyntaxFactory.List(entityAttributes.Select(attr => _attributesGenerator.CreateAttributeListSyntax(attr)));
            return propertyDeclaration.WithAttributeLists(attrLists);
        }

        /// <summary>
        /// A null MemberAccess means public. ProtectedInternal needs two tokens in that order, and
        /// any value outside the listed cases throws NotSupportedException carrying the enum name.
        /// </summary>
        private static SyntaxToken[] GetMemberAccessTokens(EntityProperty property)
        {
            switch (property.MemberAccess)
            {
                case null:
                    return new[] { SyntaxFactory.Token(SyntaxKind.PublicKeyword) };
                case EntityMemberAccess.Public:
                    return new[] { SyntaxFactory.Token(SyntaxKind.PublicKeyword) };
                case EntityMemberAccess.Protected:
                    return new[] { SyntaxFactory.Token(SyntaxKind.ProtectedKeyword) };
                case EntityMemberAccess.Internal:
                    return new[] { SyntaxFactory.Token(SyntaxKind.InternalKeyword) };
                case EntityMemberAccess.ProtectedInternal:
                    return new[] { SyntaxFactory.Token(SyntaxKind.ProtectedKeyword), SyntaxFactory.Token(SyntaxKind.InternalKeyword) };
                case EntityMemberAccess.Private:
                    return new[] { SyntaxFactory.Token(SyntaxKind.PrivateKeyword) };
                default:
                    throw new NotSupportedException(Enum.GetName(typeof(EntityMemberAccess), property.MemberAccess));
            }
        }

        /// <summary>
        /// Accessors that end in semicolons and have no bodies make an auto-property, so the
        /// compiler supplies the backing field.
        /// </summary>
        internal static PropertyDeclarationSyntax AddAutoPropertyAccessors(PropertyDeclarationSyntax p)
        {
            return p.WithAccessorList(
                SyntaxFactory.AccessorList(
                    SyntaxFactory.List(
                        new[]
                        {
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                                .WithSemicolonToken(
                                    SyntaxFactory.Token(SyntaxKind.SemicolonToken)),
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                                .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken))
                        })));
        }

        /// <summary>
        /// Only reserved keywords go through VerbatimIdentifier, so class does, while contextual
        /// keywords such as var or value are not reserved and get a normal identifier.
        /// </summary>
        private static SyntaxToken GetIdentifier(EntityProperty property)
        {
            return SyntaxFacts.IsReservedKeyword(SyntaxFacts.GetKeywordKind(property.Name))
                ? SyntaxFactory.VerbatimIdentifier(default, property.Name, property.Name, default)
                : SyntaxFactory.Identifier(property.Name);
        }
    }
