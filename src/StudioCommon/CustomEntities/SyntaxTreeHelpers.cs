/*
 * Turns CLR Type objects into Roslyn TypeSyntax nodes and builds global::-qualified names for
 * generated code. C# built-in types map to keyword syntax from a fixed table. Any other type is
 * spelled out as C# source by GetFriendlyFullName, parsed as a one-line declaration, and the
 * resulting type node is cached per Type. Namespace strings become global::-prefixed qualified
 * names, which MakeGenericQualifiedNameSyntax extends with a single type argument.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace UiPath.StudioCommon.CustomEntities;

internal static class SyntaxTreeHelpers
{
    /// <summary>
    /// Holds parsed type nodes shared across threads; under contention GetOrAdd may run the factory
    /// more than once for a type, but only one result is kept.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, TypeSyntax> Cache = new ConcurrentDictionary<Type, TypeSyntax>();

    /// <summary>
    /// Keyword forms are looked up before the cache, so typeof(int) yields "int" rather than a
    /// parsed global::System.Int32, and these types are never parsed.
    /// </summary>
    internal static readonly IReadOnlyDictionary<Type, TypeSyntax> Predefined = new ReadOnlyDictionary<Type, TypeSyntax>(new Dictionary<Type, TypeSyntax>
    {
        { typeof(byte), PredefinedType(Token(SyntaxKind.ByteKeyword)) },
        { typeof(sbyte), PredefinedType(Token(SyntaxKind.SByteKeyword)) },
        { typeof(char), PredefinedType(Token(SyntaxKind.CharKeyword)) },
        { typeof(int), PredefinedType(Token(SyntaxKind.IntKeyword)) },
        { typeof(uint), PredefinedType(Token(SyntaxKind.UIntKeyword)) },
        { typeof(short), PredefinedType(Token(SyntaxKind.ShortKeyword)) },
        { typeof(ushort), PredefinedType(Token(SyntaxKind.UShortKeyword)) },
        { typeof(long), PredefinedType(Token(SyntaxKind.LongKeyword)) },
        { typeof(ulong), PredefinedType(Token(SyntaxKind.ULongKeyword)) },
        { typeof(float), PredefinedType(Token(SyntaxKind.FloatKeyword)) },
        { typeof(double), PredefinedType(Token(SyntaxKind.DoubleKeyword)) },
        { typeof(decimal), PredefinedType(Token(SyntaxKind.DecimalKeyword)) },
        { typeof(bool), PredefinedType(Token(SyntaxKind.BoolKeyword)) },
        { typeof(string), PredefinedType(Token(SyntaxKind.StringKeyword)) },
        { typeof(object), PredefinedType(Token(SyntaxKind.ObjectKeyword)) },
    });

    internal static string GetFriendlyFullName(this Type? type)
    {
        // Returns null both for a null type and for a type whose FullName is null, such as a
        // generic type parameter.
        var name = type?.FullName;
        if (name == null)
        {
            return null;
        }

        name = "global::" + name;
        // Arrays recurse on the element type and append one "[]", so an int array gives
        // "global::System.Int32[]".
        if (type!.IsArray)
        {
            return GetFriendlyFullName(type!.GetElementType()) + "[]";
        }

        if (type.IsGenericType)
        {
            // Drops the arity suffixes, turning "List`1" into "List", and gives each nesting level its
            // own type arguments, turning "Outer`1+Inner`1" into "Outer<A>.Inner<B>".
            var arguments = new Queue<string>(type.GetGenericArguments().Select(GetFriendlyFullName));
            // Cutting at the first '[' drops the assembly-qualified argument list. For
            // Dictionary<string, int> the result is
            // "global::System.Collections.Generic.Dictionary<global::System.String,
            // global::System.Int32>", with both queued arguments used by the one level of arity 2.
            // Parts without a backtick pass through unchanged.
            return string.Join(".", name.Split('[')[0].Split('+').Select(part => part.Split('`') is [var simple, var arity]
                ? simple + "<" + string.Join(", ", Enumerable.Range(0, int.Parse(arity)).Select(_ => arguments.Dequeue())) + ">"
                : part));
        }

        // Non-generic nested types turn "Outer+Inner" into "Outer.Inner".
        return name.Replace("+", ".");
    }

    public static TypeSyntax GetTypeSyntax(Type type) => Predefined.TryGetValue(type, out TypeSyntax syntax)
        ? syntax
        : Cache.GetOrAdd(type, GetTypeSyntaxFactory);

    public static QualifiedNameSyntax CreateQualifiedNameSyntax(string namespaceString)
    {
        if (namespaceString is null) throw new ArgumentNullException(nameof(namespaceString));

        var globalQualifier = IdentifierName(Token(SyntaxKind.GlobalKeyword));
        var parts = namespaceString.Split('.');
        // The first segment is joined to the global alias with "::", and each later segment wraps
        // the result in another qualified name, so "System.Data" becomes global::System.Data.
        NameSyntax result = AliasQualifiedName(globalQualifier, IdentifierName(parts[0]));
        for (int i = 1; i < parts.Length; i++)
        {
            result = QualifiedName(result, IdentifierName(parts[i]));
        }

        return (QualifiedNameSyntax)result;
    }

    /// <summary>
    /// The arity suffix is stripped from the type name, so List`1 with a string argument becomes
    /// global::System.Collections.Generic.List&lt;string&gt;. A null Namespace throws
    /// ArgumentNullException from CreateQualifiedNameSyntax.
    /// </summary>
    public static QualifiedNameSyntax MakeGenericQualifiedNameSyntax(Type collectionType, TypeSyntax genericArgument)
        => QualifiedName(CreateQualifiedNameSyntax(collectionType.Namespace), GenericName(
                Identifier(
                    collectionType
                        .Name
                        .Split('`')[0]))
            .WithTypeArgumentList(
                TypeArgumentList(
                    SingletonSeparatedList(
                        genericArgument))
            )
       );

    private static TypeSyntax GetTypeSyntaxFactory(Type type)
    {
        // The text parses as a top-level statement, so the root's first child is a global
        // statement that holds the local declaration whose Type is returned. Any other tree shape
        // throws InvalidOperationException.
        var compilationUnit = CSharpSyntaxTree.ParseText($"{GetFriendlyFullName(type)} a;") // eg: global::System.Data.DataTable a;
                                  .GetRoot() as CompilationUnitSyntax;

        return (compilationUnit?
                .ChildNodes()
                .FirstOrDefault() as GlobalStatementSyntax)?
                .Statement is LocalDeclarationStatementSyntax statement &&
                statement.Declaration is VariableDeclarationSyntax declaration
            ? declaration.Type
            : throw new InvalidOperationException();
    }
}
