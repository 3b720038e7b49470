/*
 * Generates Roslyn syntax for entity properties that raise change notifications. Each property
 * becomes a private backing field plus a public property whose setter calls OnPropertyChanging and
 * OnPropertyChanged around the assignment. Backing field names are checked against a set that
 * starts with every property name of the entity and grows with each field name handed out, so one
 * instance keeps field names distinct across all the properties it processes. Collection
 * properties get either a type built from the collection generic type or ObservableCollection of
 * the element type.
 */
using System.Activities.DesignViewModels;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace UiPath.StudioCommon.CustomEntities
{
    internal class CustomEntityPropertyNotifyChangesGenerator : CustomEntityPropertyGenerator
    {
        internal const string BackingFieldPrefix = "_fld";

        /// <summary>
        /// Shared state across calls on this instance: the entity's property names plus every
        /// backing field name already issued.
        /// </summary>
        private readonly HashSet<string> _excludedFieldNames = new HashSet<string>();

        /// <summary>
        /// Starts from the global alias, giving global::System.Collections.ObjectModel, so a user
        /// namespace called System cannot capture the generated reference.
        /// </summary>
        private static readonly QualifiedNameSyntax ListNamespaceWithGlobalPrefix = SyntaxFactory.QualifiedName(
            SyntaxFactory.QualifiedName(
                SyntaxFactory.AliasQualifiedName(SyntaxFactory.IdentifierName(SyntaxFactory.Token(SyntaxKind.GlobalKeyword)), SyntaxFactory.IdentifierName("System")),
                SyntaxFactory.IdentifierName(nameof(System.Collections))),
            SyntaxFactory.IdentifierName(nameof(System.Collections.ObjectModel))
        );

        public CustomEntityPropertyNotifyChangesGenerator(EntityType entityType, AttributesGenerator attributesGenerator) : base(entityType, attributesGenerator)
        {
            // Seeding with property names means a field never takes a property's name. For
            // example, if a property "_fldX" exists, the field for "X" becomes "_fldX1".
            foreach (EntityProperty property in entityType.Properties)
            {
                _excludedFieldNames.Add(property.Name);
            }
        }

        public override IEnumerable<MemberDeclarationSyntax> GeneratePropertyDeclaration(EntityProperty property)
        {
            TypeSyntax type = CreateTypeSyntax(property);

            // An unresolvable type emits nothing for this property, neither the field nor the
            // property.
            if (type == null)
            {
                yield break;
            }

            // The name must be reserved before the setter text is built, because the text embeds
            // it.
            string fieldName = GetBackingFieldName(property.Name);
            yield return SyntaxFactory.FieldDeclaration(SyntaxFactory.VariableDeclaration(type)
                    .WithVariables(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.VariableDeclarator(SyntaxFactory.Identifier(fieldName)))))
                .WithModifiers(SyntaxFactory.TokenList(
                    SyntaxFactory.Token(SyntaxKind.PrivateKeyword)));

            PropertyDeclarationSyntax propertyDeclarationSyntax = SyntaxFactory.PropertyDeclaration(type, SyntaxFactory.Identifier(property.Name));

            propertyDeclarationSyntax = propertyDeclarationSyntax.WithModifiers(SyntaxFactory.TokenList(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword)));

            propertyDeclarationSyntax = AddAttributes(propertyDeclarationSyntax, property.Attributes);
            
            // Either the property's flag or the entity's flag is enough to drop the early-return
            // equality check.
            bool skipEqualityCheckForChangeNotification = property.SkipEqualityCheckForChangeNotifications || _entityType.SkipEqualityCheckForChangeNotifications;
            string equals = $"if (global::System.Collections.Generic.EqualityComparer<{type}>.Default.Equals({fieldName}, value)) return;";
            string ifCheckEquality = skipEqualityCheckForChangeNotification ? "" : equals;
            // The setter is built as text and parsed. One tuple of (old, new) is passed to both
            // callbacks, and the assignment sits between them. The generated class must supply
            // OnPropertyChanging and OnPropertyChanged accepting a string and this tuple for the
            // output to compile.
            string setterBody = $"\r\n{{\r\n    {ifCheckEquality}\r\n    var tuple = new global::System.Tuple<object,object>({fieldName}, value);\r\n    OnPropertyChanging(\"{property.Name}\", tuple);\r\n    {fieldName} = value;\r\n    OnPropertyChanged(\"{property.Name}\", tuple);\r\n}}";
            yield return propertyDeclarationSyntax.WithAccessorList(SyntaxFactory.AccessorList(SyntaxFactory.List(
                new[]
                {
                    SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration).WithBody(SyntaxFactory.Block(SyntaxFactory.SingletonList<StatementSyntax>(SyntaxFactory.ReturnStatement(SyntaxFactory.IdentifierName(fieldName))))),
                    SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration).WithBody((BlockSyntax)SyntaxFactory.ParseStatement(setterBody))
                })));
        }

        /// <summary>
        /// Non-collections use the element type directly. Collections prefer the configured generic
        /// type and otherwise fall back to ObservableCollection.
        /// </summary>
        protected override TypeSyntax CreateTypeSyntax(EntityProperty property)
        {
            TypeSyntax type = CustomTypeHelper.GenerateTypeReferenceSyntax(property.Type);
            if (!property.IsCollection)
            {
                return type;
            }

            if (property.CollectionGenericType is { ClrType: { } entityType })
            {
                return SyntaxTreeHelpers.MakeGenericQualifiedNameSyntax(entityType, type);
            }

            // Yields global::System.Collections.ObjectModel.ObservableCollection<T>, where T is
            // the element type.
            return SyntaxFactory.QualifiedName(
                ListNamespaceWithGlobalPrefix,
                SyntaxFactory.GenericName(SyntaxFactory.Identifier("ObservableCollection"), SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList(type))));
        }

        /// <summary>
        /// For property "Name", the base is "_fldName". If that is taken, "_fldName1", "_fldName2"
        /// and so on are tried in turn. The first free name is recorded, so later calls skip it.
        /// </summary>
        private string GetBackingFieldName(string propertyName)
        {
            string fieldNameBase = BackingFieldPrefix + propertyName;
            string fieldName = fieldNameBase;
            int i = 1;
            while (_excludedFieldNames.Contains(fieldName))
            {
                fieldName = fieldNameBase + i;
                i++;
            }

            _excludedFieldNames.Add(fieldName);
            return fieldName;
        }
    }
}
