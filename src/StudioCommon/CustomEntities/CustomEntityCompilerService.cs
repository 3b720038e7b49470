/*
 * Compiles a bundle of entity type descriptions into an in-memory .NET assembly with Roslyn.
 * Compile first checks the options and that every type and property name has the shape of an
 * identifier. It then generates one compilation unit of C# syntax and gathers the CLR assemblies
 * that the bundle's types touch, plus a fixed core set. Each of those assemblies is mapped to a
 * metadata reference supplied by the caller, and the assembly is emitted. The constructor builds a
 * template compilation once, and each Compile call derives a new immutable compilation from it, so
 * the template itself is never modified. The generated unit also carries a configuration class
 * whose methods return the bundle and the options as JSON.
 */
using System;
using System.Activities.DesignViewModels;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Newtonsoft.Json;

namespace UiPath.StudioCommon.CustomEntities;

    public class CustomEntityCompilerService
    {
        /// <summary>
        /// Template compilation that holds only the options and one empty placeholder tree; Compile
        /// sets the real tree, the name and the references on copies of it.
        /// </summary>
        private readonly CSharpCompilation _compilation;

        public CustomEntityCompilerService()
        {
            var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
                .WithOptimizationLevel(OptimizationLevel.Release)
                .WithPlatform(Platform.AnyCpu)
                .WithNullableContextOptions(NullableContextOptions.Enable)
                .WithGeneralDiagnosticOption(ReportDiagnostic.Suppress);

            // The empty tree is a placeholder that Compile later swaps out through
            // ReplaceSyntaxTree, which keeps the template at exactly one tree.
            var syntaxTree = CSharpSyntaxTree.ParseText(text: "");

            // The assembly name and the references are left empty here because Compile sets both
            // for each call.
            _compilation = CSharpCompilation.Create(null, new[] { syntaxTree }, null, options);
        }

        /// <summary>
        /// Throws ArgumentException for incomplete options, for bad identifiers or when a needed
        /// assembly is missing from AvailableReferences; compile errors are not thrown but returned
        /// with Success false and the diagnostics attached.
        /// </summary>
        public CustomEntityCompilerResult Compile(EntitiesBundle bundle, CustomDataTypesCompilerOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (options.AvailableReferences == null)
            {
                throw new ArgumentException("No metadata references are available");
            }

            if (string.IsNullOrWhiteSpace(options.AssemblyName))
            {
                throw new ArgumentException("Assembly name must be specified", nameof(bundle));
            }

            if (string.IsNullOrWhiteSpace(options.Namespace))
            {
                throw new ArgumentException("Namespace must be specified", nameof(bundle));
            }

            // Names are checked before any syntax is generated, so a bad type or property name
            // fails with a message that names it rather than as a compile error.
            VerifyBundle(bundle, options);
            CollectBundleReferences(bundle);

            var bundleSyntaxTree = GenerateCompilationUnit(bundle, options).SyntaxTree;
            // Union drops assemblies that appear in both sets, so each assembly is mapped to a
            // metadata reference only once.
            var references = GetDefaultReferenceAssemblies().Union(CollectBundleReferences(bundle));

            var compilation = _compilation
                .WithAssemblyName(options.AssemblyName)
                .WithReferences(references.Select(clrAssembly =>
                {
                    // Assemblies are matched to the caller's references by simple name only; for
                    // example, System.Runtime must be a key in AvailableReferences, or Compile
                    // throws with that name in the message.
                    var name = clrAssembly.GetName().Name;
                    if (name == null)
                    {
                        throw new ArgumentNullException(nameof(clrAssembly));
                    }

                    // A missing key leaves metadataReference null, so an absent name and a null
                    // entry both reach the throw below.
                    options.AvailableReferences.TryGetValue(name, out var metadataReference);
                    if (metadataReference == null)
                    {
                        throw new ArgumentException(name + " not found in available references.");
                    }

                    return metadataReference;
                }));
            // The template holds only the empty placeholder, so First() is that placeholder and
            // the compilation ends up containing just the generated unit.
            compilation = compilation.ReplaceSyntaxTree(compilation.SyntaxTrees.First(), bundleSyntaxTree);

            // The assembly image goes to memory, never to disk; ToArray copies it out before the
            // stream is disposed.
            using var mem = new MemoryStream();
            var result = compilation.Emit(mem);

            if (result.Success)
            {
                return new CustomEntityCompilerResult
                {
                    Bytes = mem.ToArray(),
                    SyntaxTree = bundleSyntaxTree,
                    Success = true
                };
            }

            // The generated tree is returned on failure too, so the diagnostics can be read
            // against the source that produced them.
            return new CustomEntityCompilerResult
            {
                Bytes = null,
                SyntaxTree = bundleSyntaxTree,
                Success = false,
                CompilationErrors = result.Diagnostics
            };
        }

        /// <summary>
        /// Returns distinct assemblies covering each entity's base type, property types and
        /// collection types, plus the types named by attributes and by their type-valued arguments.
        /// </summary>
        public static IEnumerable<Assembly> CollectBundleReferences(EntitiesBundle bundle)
        {
            var referenceAssemblies = new HashSet<Assembly>();

            // Adds the type's own assembly plus the assemblies of its public interfaces and of
            // every base class; for List<int> that means List's assembly, the assembly of each of
            // its public interfaces, and object's assembly. A null type is ignored.
            void AddAssemblies(Type type)
            {
                if (type == null)
                {
                    return;
                }

                referenceAssemblies.Add(type.Assembly);
                foreach (var baseType in GetTypeAndBaseTypeDefinitions(type))
                {
                    referenceAssemblies.Add(baseType.Assembly);
                }
            }

            // A constructor argument counts only when it is declared as EntityTypeReference and
            // holds a Type; named arguments of any other declared type are skipped.
            void AddAttributeAssemblies(EntityAttribute attr)
            {
                AddAssemblies(attr.Type.ClrType);
                foreach (var arg in attr.ConstructorArguments)
                {
                    if (arg.Type.ClrType == typeof(EntityTypeReference) && arg.Value is Type originalType)
                    {
                        AddAssemblies(originalType);
                    }
                }

                foreach (var arg in attr.NamedArguments)
                {
                    if (arg.Value.Type.ClrType != typeof(EntityTypeReference))
                    {
                        continue;
                    }

                    // ResourceType is read through TryResolveValue instead of the raw Value, and
                    // it contributes only when that resolves to a Type.
                    if (arg.Name == "ResourceType")
                    {
                        if (arg.Value.TryResolveValue(out var resourceType) && resourceType is Type resourceTypeOriginal)
                        {
                            AddAssemblies(resourceTypeOriginal);
                        }
                    }
                    else if (arg.Value.Value is Type originalType)
                    {
                        AddAssemblies(originalType);
                    }
                }
            }

            foreach (var type in bundle.Types)
            {
                // BaseType may be null, which AddAssemblies ignores.
                AddAssemblies(type.BaseType?.ClrType);

                // A null attribute collection is treated as empty.
                foreach (var entityAttribute in type.Attributes ?? Array.Empty<EntityAttribute>())
                {
                    AddAttributeAssemblies(entityAttribute);
                }

                foreach (var entityProperty in type.Properties)
                {
                    var clrType = entityProperty.Type.ClrType;
                    if (clrType != null)
                    {
                        AddAssemblies(clrType);
                    }

                    // For a collection property, the assembly of the collection type itself is
                    // needed as well as that of the element type.
                    var genericType = entityProperty.CollectionGenericType?.ClrType;
                    if (genericType != null)
                    {
                        AddAssemblies(genericType);
                    }

                    foreach (var entityAttribte in entityProperty.Attributes ?? Array.Empty<EntityAttribute>())
                    {
                        AddAttributeAssemblies(entityAttribte);
                    }
                }
            }

            return referenceAssemblies;
        }

        /// <summary>
        /// Core assemblies that every generated unit needs whatever the bundle holds; netstandard
        /// and System.Runtime are loaded by name, and each of these must also be a key in
        /// AvailableReferences.
        /// </summary>
        internal IEnumerable<Assembly> GetDefaultReferenceAssemblies()
        {
            return new HashSet<Assembly>
            {
                typeof(Guid).Assembly,
                typeof(object).Assembly,
                typeof(File).Assembly,
                typeof(ISet<>).Assembly,
                typeof(System.ComponentModel.INotifyPropertyChanged).Assembly,
                typeof(System.Runtime.CompilerServices.ITuple).Assembly,
                typeof(Tuple).Assembly,
                Assembly.Load("netstandard"),
                Assembly.Load("System.Runtime")
            };
        }

        /// <summary>
        /// Produces one unit containing an assembly-level AssemblyVersion attribute, the options
        /// namespace with the generated classes, and the configuration class placed outside that
        /// namespace in the global namespace.
        /// </summary>
        internal CompilationUnitSyntax GenerateCompilationUnit(EntitiesBundle bundle, CustomDataTypesCompilerOptions options)
        {
            IEnumerable<UsingDirectiveSyntax> GetUsingDirectives()
            {
                return Array.Empty<UsingDirectiveSyntax>();
            }

            if (bundle == null)
            {
                throw new ArgumentNullException(nameof(bundle));
            }

            if (!bundle.Types.Any())
            {
                throw new ArgumentException("Bundle does not contain any types", nameof(bundle));
            }

            var typeGenerator = new CustomEntityBundleGenerator(bundle);
            var bundleClasses = typeGenerator.GenerateClasses();

            // The attribute name is spelled with global:: so that a generated namespace or class
            // called System cannot capture the lookup; NormalizeWhitespace gives the tree
            // conventional spacing so its text reads as ordinary C#.
            return SyntaxFactory.CompilationUnit()
                .WithAttributeLists(SyntaxFactory.List(new[]
                {
                    SyntaxFactory.AttributeList(
                        SyntaxFactory.SingletonSeparatedList(
                            SyntaxFactory.Attribute(
                                    SyntaxFactory.QualifiedName(
                                        SyntaxFactory.QualifiedName(
                                            SyntaxFactory.AliasQualifiedName(SyntaxFactory.IdentifierName(SyntaxFactory.Token(SyntaxKind.GlobalKeyword)), SyntaxFactory.IdentifierName("System")), SyntaxFactory.IdentifierName("Reflection")), SyntaxFactory.IdentifierName("AssemblyVersion")))
                                .WithArgumentList(SyntaxFactory.AttributeArgumentList(SyntaxFactory.SingletonSeparatedList(
                                    SyntaxFactory.AttributeArgument(
                                        SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal("1.0.0"))))))))
                        .WithTarget(SyntaxFactory.AttributeTargetSpecifier(
                            SyntaxFactory.Token(SyntaxKind.AssemblyKeyword))),
                })).WithUsings(SyntaxFactory.List(GetUsingDirectives()))
                .WithMembers(SyntaxFactory.List(
                    new List<MemberDeclarationSyntax>
                    {
                        SyntaxFactory.NamespaceDeclaration(SyntaxFactory.ParseName(options.Namespace))
                            .WithMembers(SyntaxFactory.List<MemberDeclarationSyntax>(bundleClasses)),
                        GenerateCompilerConfigurationClassDeclaration(bundle, options)
                    })).NormalizeWhitespace();
        }

        /// <summary>
        /// Accepts a letter or underscore followed by letters, digits or underscores: _Item2 and
        /// Name pass, while 2Item and Order-Id fail. Keywords such as class also pass, since only
        /// the characters are checked.
        /// </summary>
        private static bool IsPossibleValidIdentifier(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            var first = name[0];
            if (first != '_' && !char.IsLetter(first))
            {
                return false;
            }

            for (var i = 1; i < name.Length; i++)
            {
                var c = name[i];
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws on the first type or property name that fails, with the assembly name in the
        /// message; names after it are not checked.
        /// </summary>
        private static void VerifyBundle(EntitiesBundle bundle, CustomDataTypesCompilerOptions options)
        {
            foreach (var type in bundle.Types)
            {
                if (!IsPossibleValidIdentifier(type.Name))
                {
                    throw new ArgumentException(
                        $"Unsupported type identifier: '{type.Name}' in bundle : {options.AssemblyName}", nameof(bundle));
                }

                foreach (var property in type.Properties)
                {
                    if (!IsPossibleValidIdentifier(property.Name))
                    {
                        throw new ArgumentException(
                            $"Unsupported property identifier: '{property.Name}', in type: {type.Name}, in bundle: {options.AssemblyName}",
                            nameof(bundle));
                    }
                }
            }
        }

        /// <summary>
        /// Builds an internal static class with two public static methods that return the bundle
        /// and the options as JSON, so the emitted assembly carries the inputs it was built from.
        /// </summary>
        private static ClassDeclarationSyntax GenerateCompilerConfigurationClassDeclaration(EntitiesBundle bundle, CustomDataTypesCompilerOptions options)
        {
            var classDecl = SyntaxFactory.ClassDeclaration(CustomTypesConstants.CompilerConfigurationClassName);
            return classDecl
                .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.InternalKeyword), SyntaxFactory.Token(SyntaxKind.StaticKeyword)))
                .WithMembers(SyntaxFactory.List(new List<MemberDeclarationSyntax>()
                {
                    GenerateMethodThatReturnsSerializableObject(CustomTypesConstants.GetBundleJsonMethodName, bundle),
                    GenerateMethodThatReturnsSerializableObject(CustomTypesConstants.GetCompilerOptionsJsonMethodName, options)
                }));
        }

        /// <summary>
        /// Returns the interfaces whose IsPublic equals isPublic, followed by the base class chain
        /// from the direct base up to object; the type itself is not included, which is why
        /// AddAssemblies adds it separately. For class Foo : Bar, IBaz with IBaz public, this
        /// yields IBaz, then Bar, then object.
        /// </summary>
        internal static IEnumerable<Type> GetTypeAndBaseTypeDefinitions(Type type, bool isPublic = true)
        {
            var generics = type.GetInterfaces()
                .Where(i => i.IsPublic == isPublic);
            var firstLevel = new List<Type>();
            for (var b = type.BaseType; b != null; b = b.BaseType)
            {
                firstLevel.Add(b);
            }

            return generics.Concat(firstLevel);
        }

        /// <summary>
        /// Serializes the value with Json.NET default settings when the code is generated and bakes
        /// the text into a string literal; Literal escapes the quotes, so a value that serializes
        /// to {"a":1} becomes return "{\"a\":1}";.
        /// </summary>
        internal static MethodDeclarationSyntax GenerateMethodThatReturnsSerializableObject<T>(string methodName,
            T serializableItem)
        {
            var bundleJson = JsonConvert.SerializeObject(serializableItem);
            return SyntaxFactory.MethodDeclaration(
                    SyntaxFactory.PredefinedType(
                        SyntaxFactory.Token(SyntaxKind.StringKeyword)),
                    SyntaxFactory.Identifier(methodName))
                .WithModifiers(
                    SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.PublicKeyword),
                        SyntaxFactory.Token(SyntaxKind.StaticKeyword)))
                .WithBody(
                    SyntaxFactory.Block(
                        SyntaxFactory.SingletonList<StatementSyntax>(
                            SyntaxFactory.ReturnStatement(
                                SyntaxFactory.LiteralExpression(
                                    SyntaxKind.StringLiteralExpression,
                                    SyntaxFactory.Literal(bundleJson))))));
        }
    }
