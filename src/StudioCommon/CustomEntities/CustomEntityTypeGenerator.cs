/*
 * Builds a public class declaration for an entity type by appending the members produced by a
 * property generator. The class carries the entity's name, an optional base type and attributes.
 * GenerateTypeDeclaration drives the steps, while CreatePropertyGenerator,
 * GenerateClassDeclaration and AddBaseClasses are virtual hooks a subclass can replace. One
 * AttributesGenerator instance serves both the class-level attributes and the property generator.
 */
using System;
using System.Activities.DesignViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace UiPath.StudioCommon.CustomEntities
{
    internal class CustomEntityTypeGenerator
    {
        /// <summary>
        /// Fully qualified global::System.Runtime.CompilerServices.CompilerGenerated, so no user
        /// namespace can shadow it.
        /// </summary>
        private static readonly QualifiedNameSyntax GlobalCompilerGeneratedSyntax = SyntaxFactory.QualifiedName(
            SyntaxFactory.QualifiedName(
                SyntaxFactory.QualifiedName(
                    SyntaxFactory.AliasQualifiedName(SyntaxFactory.IdentifierName(SyntaxFactory.Token(SyntaxKind.GlobalKeyword)), SyntaxFactory.IdentifierName(nameof(System))),
                    SyntaxFactory.IdentifierName(nameof(System.Runtime))),
                SyntaxFactory.IdentifierName(nameof(System.Runtime.CompilerServices))),
            SyntaxFactory.IdentifierName("CompilerGenerated")
        );

        protected readonly AttributesGenerator AttributesGenerator;

        protected EntitiesBundle Bundle { get; }

        protected EntityType EntityType { get; }

        internal CustomEntityTypeGenerator(EntityType type, EntitiesBundle bundle)
        {
            Bundle = bundle;
            EntityType = type;
            AttributesGenerator = new AttributesGenerator();
        }

        public virtual BaseTypeDeclarationSyntax GenerateTypeDeclaration()
        {
            CustomEntityPropertyGenerator propertyGenerator = CreatePropertyGenerator();
            // SelectMany is lazy, so properties are processed when AddRange enumerates them. Each
            // property may contribute zero, one or several members.
            IEnumerable<MemberDeclarationSyntax> members = EntityType.Properties.SelectMany(propertyGenerator.GeneratePropertyDeclaration);
            ClassDeclarationSyntax classDeclaration = GenerateClassDeclaration();
            return classDeclaration.WithMembers(classDeclaration.Members.AddRange(members));
        }

        protected virtual CustomEntityPropertyGenerator CreatePropertyGenerator()
        {
            return new CustomEntityPropertyGenerator(EntityType, AttributesGenerator);
        }

        protected virtual ClassDeclarationSyntax GenerateClassDeclaration()
        {
            ClassDeclarationSyntax cls = SyntaxFactory.ClassDeclaration(EntityType.Name);
            cls = AddBaseClasses(cls);
            cls = AddAttributes(cls, EntityType.Attributes);

            // All is true for an empty list, so an entity with no attributes also gets
            // [CompilerGenerated]. When every attribute is CompilerGenerated, the lists added just
            // above are replaced by this single globally qualified one.
            if (EntityType.Attributes.All(a => a.Type.ClrType == typeof(CompilerGeneratedAttribute)))
            {
                cls = cls.WithAttributeLists(SyntaxFactory.SingletonList(SyntaxFactory.AttributeList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Attribute(GlobalCompilerGeneratedSyntax)))));
            }

            // Modifiers are set last and replace any earlier ones, so the class is always public.
            return cls.WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword)));
        }

        protected virtual ClassDeclarationSyntax AddBaseClasses(ClassDeclarationSyntax cls)
        {
            // Without a base type, the class is returned with no base list.
            if (!TryGetBaseClassName(EntityType, out string baseClass))
            {
                return cls;
            }

            return cls.AddBaseListTypes(SyntaxFactory.SimpleBaseType(SyntaxFactory.ParseTypeName(baseClass)));
        }

        /// <summary>
        /// Produces one attribute list per entity attribute and replaces any existing lists. Null
        /// or empty input leaves the class unchanged.
        /// </summary>
        private ClassDeclarationSyntax AddAttributes(ClassDeclarationSyntax cls, IReadOnlyCollection<EntityAttribute> entityAttributes)
        {
            if (entityAttributes == null || entityAttributes.Count == 0)
            {
                return cls;
            }

            return cls.WithAttributeLists(SyntaxFactory.List(entityAttributes.Select(AttributesGenerator.CreateAttributeListSyntax)));
        }

        /// <summary>
        /// DefinitionName wins over ClrType. A definition name is used as given and later parsed by
        /// ParseTypeName, while a CLR type goes through GetFriendlyFullName. A null BaseType
        /// returns false with output null.
        /// </summary>
        internal static bool TryGetBaseClassName(EntityType input, out string output)
        {
            output = null;
            if (input.BaseType?.DefinitionName is { } name)
            {
                output = name;
                return true;
            }
            else if (input.BaseType?.ClrType is { } type)
            {
                output = SyntaxTreeHelpers.GetFriendlyFullName(type);
                return true;
            }

            return false;
        }
    }
}
