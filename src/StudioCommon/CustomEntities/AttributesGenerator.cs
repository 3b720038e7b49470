/*
 * Turns an EntityAttribute into Roslyn syntax for a C# attribute, made of its type name, its
 * constructor arguments and then its named arguments. Each argument value goes through
 * CreateConstantExpression, which maps a runtime value to a literal, a cast, a typeof, an enum
 * cast or an array creation. For arrays it calls itself on each element. Values of any other type
 * throw NotSupportedException, so one bad argument fails the whole attribute.
 */
using System;
using System.Activities.DesignViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace UiPath.StudioCommon.CustomEntities
{
    internal class AttributesGenerator
    {
        /// <summary>
        /// Wraps the single attribute in its own list, so each EntityAttribute becomes a separate
        /// bracketed section such as [A].
        /// </summary>
        public AttributeListSyntax CreateAttributeListSyntax(EntityAttribute entityAttribute) =>
            SyntaxFactory.AttributeList(SyntaxFactory.SingletonSeparatedList(CreateAttributeSyntax(entityAttribute)));

        private AttributeSyntax CreateAttributeSyntax(EntityAttribute entityAttribute)
        {
            // The attribute name is the friendly full name of the CLR type, parsed as a possibly
            // qualified name.
            AttributeSyntax attributeSyntax = SyntaxFactory.Attribute(SyntaxFactory.ParseName(entityAttribute.Type.ClrType.GetFriendlyFullName()));
            // With no arguments the attribute is emitted without parentheses, as [Ns.MyAttribute]
            // rather than [Ns.MyAttribute()].
            if (entityAttribute.ConstructorArguments.Count == 0 && entityAttribute.NamedArguments.Count == 0)
            {
                return attributeSyntax;
            }

            // Positional arguments come before named ones, the order C# requires. SeparatedList
            // over SyntaxNodeOrToken expects nodes and commas interleaved, so three arguments
            // become a, comma, b, comma, c.
            var args = WithSeparator(entityAttribute.ConstructorArguments.Select(CreateAttributeArgument)
                .Concat(entityAttribute.NamedArguments.Select(na => CreateAttributeArgument(entityAttribute, na)))
                .Select(x => (SyntaxNodeOrToken)x)
                .ToArray(), (SyntaxNodeOrToken)SyntaxFactory.Token(SyntaxKind.CommaToken))
                .ToArray();

            return attributeSyntax.WithArgumentList(SyntaxFactory.AttributeArgumentList(SyntaxFactory.SeparatedList<AttributeArgumentSyntax>(args)));
        }

        /// <summary>
        /// Yields the separator only between items, so [a, b, c] gives a, sep, b, sep, c. An empty
        /// list yields nothing and a single item yields only that item.
        /// </summary>
        private static IEnumerable<T> WithSeparator<T>(IReadOnlyList<T> source, T separator)
        {
            if (source.Count == 0)
                yield break;
            yield return source[0];
            if (source.Count == 1)
                yield break;
            for (var i = 1; i < source.Count; i++)
            {
                yield return separator; yield return source[i];
            }
        }

        /// <summary>
        /// A positional argument carries only the converted value and no name.
        /// </summary>
        private AttributeArgumentSyntax CreateAttributeArgument(EntityAttributeArgumentValue value) =>
            SyntaxFactory.AttributeArgument(CreateConstantExpression(value.Value));

        private ExpressionSyntax CreateConstantExpression(object value)
        {
            // GetTypeCode on an enum reports its underlying integral type, so this yields the
            // number rather than the member name when interpolated below.
            object GetEnumValueAsNumeric()
                => Convert.ChangeType(value, ((IConvertible)value).GetTypeCode());

            switch (value)
            {
                case null:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression);
                case bool b:
                    return b 
                        ? SyntaxFactory.LiteralExpression(SyntaxKind.TrueLiteralExpression) 
                        : SyntaxFactory.LiteralExpression(SyntaxKind.FalseLiteralExpression);
                // byte, sbyte, short and ushort have no literal suffix, so the value is written as
                // an int literal inside a cast, such as (byte)5, which keeps the argument's type
                // in the generated code.
                case byte b:
                    return GetUnaryCast(SyntaxFactory.Token(SyntaxKind.ByteKeyword), b);
                case char c:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.CharacterLiteralExpression, SyntaxFactory.Literal(c));
                case double d:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(d));
                case float f:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(f));
                case int i:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(i));
                case long l:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(l));
                case sbyte b:
                    return GetUnaryCast(SyntaxFactory.Token(SyntaxKind.SByteKeyword), b);
                case short s:
                    return GetUnaryCast(SyntaxFactory.Token(SyntaxKind.ShortKeyword), s);
                case string s:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(s));
                case uint u:
                    return SyntaxFactory.CastExpression(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.UIntKeyword)),
                        SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(u)));
                case ulong l:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(l));
                case ushort s:
                    return GetUnaryCast(SyntaxFactory.Token(SyntaxKind.UShortKeyword), s);
                // A Type value becomes typeof(Full.Name).
                case System.Type type:
                    return SyntaxFactory.TypeOfExpression(SyntaxFactory.ParseName(type.GetFriendlyFullName()));
            }

            // Enums come after the switch because none of its cases match them; the result looks
            // like (Ns.MyEnum)(3), which also covers flag combinations that have no single member
            // name; the parentheses keep a negative value a cast rather than a subtraction.
            if (value.GetType().IsEnum)
                return SyntaxFactory.ParseExpression($"({value.GetType().GetFriendlyFullName()})({GetEnumValueAsNumeric()})");

            // An array becomes new T[] { ... }, with T taken from the array's element type and
            // each element converted through CreateConstantExpression.
            if (value.GetType().IsArray)
                return CreateArray(value.GetType().GetElementType(), (IList)value);
            
            // Any other type, such as decimal or a class instance, lands here.
            throw new NotSupportedException($"Attribute argument value not supported for code generation: {value.GetType()}");

            // ToInt32 can hold every value of the four types that call this helper.
            CastExpressionSyntax GetUnaryCast(SyntaxToken typeKeyword, IConvertible val)
            {
                return SyntaxFactory.CastExpression(
                    SyntaxFactory.PredefinedType(typeKeyword),
                    SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(val.ToInt32(null))));
            }
        }

        private ArrayCreationExpressionSyntax CreateArray(Type elementType, IList items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            var elements = items.Cast<object>()
                           .Select(item => CreateConstantExpression(item));

            // The size is omitted, so the length of the generated array comes from the
            // initializer.
            return SyntaxFactory.ArrayCreationExpression(
                                SyntaxFactory.ArrayType(SyntaxFactory.ParseName(elementType.GetFriendlyFullName()))
                                .WithRankSpecifiers(SyntaxFactory.SingletonList(SyntaxFactory.ArrayRankSpecifier(
                                SyntaxFactory.SingletonSeparatedList<ExpressionSyntax>(
                                        SyntaxFactory.OmittedArraySizeExpression())))))
                        .WithInitializer(
                        SyntaxFactory.InitializerExpression(
                        SyntaxKind.ArrayInitializerExpression, SyntaxFactory.SeparatedList(elements)));
        }
        /// <summary>
        /// If TryResolveValue fails, the raw Value is used. The exception is a name ending in
        /// "ResourceType" that matches a public instance property of type Type declared directly on
        /// the attribute class, where val keeps what TryResolveValue produced.
        /// </summary>
        private AttributeArgumentSyntax CreateAttributeArgument(EntityAttribute parent, EntityAttributeNamedArgumentValue value)
        {
            if (!value.Value.TryResolveValue(out var val) &&
                !(value.Name.EndsWith("ResourceType") && 
                  parent.Type.ClrType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)
                                     .FirstOrDefault(p => p.Name == value.Name)?.PropertyType == typeof(Type)))
                val = value.Value.Value;

            // Emitted in the form Name = value.
            return
                SyntaxFactory.AttributeArgument(CreateConstantExpression(val))
                             .WithNameEquals(
                                SyntaxFactory.NameEquals(SyntaxFactory.IdentifierName(value.Name)));
        }
    }
}
