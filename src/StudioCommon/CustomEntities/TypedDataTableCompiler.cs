/*
 * Turns a table schema into an in-memory compiled assembly of typed DataTable and DataRow classes.
 * CompileV3 renders C# source through TypedDataTableRenderer's Scriban templates and passes it to
 * CompileV2, which parses it as C# 8 and emits an optimized AnyCpu library. References come from
 * the fixed assembly list in GetReferencedAssemblies, each matched by simple name against the
 * metadata references supplied at construction. Compile is a thin wrapper that returns only the
 * bytes. The renderer curates property names for schema and extension columns, builds an anonymous
 * view model, and gives the template two helper functions.
 */
using System;
using System.Activities.ViewModels.Interfaces;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Scriban.Runtime;

namespace UiPath.StudioCommon.CustomEntities
{
    public class TypedDataTableCompiler
    {
        /// <summary>
        /// Keyed by assembly simple name. Every assembly from GetReferencedAssemblies must have an
        /// entry, or CompileV2 throws.
        /// </summary>
        private readonly IReadOnlyDictionary<string, MetadataReference> _availableReferences;
        private readonly CSharpCompilationOptions _compilationOptions;
        private readonly ILogger _logger;

        public TypedDataTableCompiler(ILogger logger, IReadOnlyDictionary<string, MetadataReference> availableReferences)
        {
            _logger = logger;
            _availableReferences = availableReferences;

            // Setting Suppress as the general diagnostic option stops warnings from being
            // reported. Errors still make the emit fail.
            _compilationOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
                    .WithOptimizationLevel(OptimizationLevel.Release)
                    .WithPlatform(Platform.AnyCpu)
                    .WithNullableContextOptions(NullableContextOptions.Enable)
                    .WithGeneralDiagnosticOption(ReportDiagnostic.Suppress)
                ;
        }

        /// <summary>
        /// Returns null when the code is empty or compilation fails, because those results carry no
        /// bytes.
        /// </summary>
        public byte[] Compile(TypedDataTableCompilerParams compilerParams)
        {
            return CompileV2(compilerParams).Bytes;
        }

        public CustomEntityCompilerResult CompileV2(TypedDataTableCompilerParams compilerParams)
        {
            string code = compilerParams.Code;
            // Empty or null code gives a failed result with no tree and no diagnostics, and
            // nothing is logged.
            if (string.IsNullOrEmpty(code))
            {
                return new CustomEntityCompilerResult
                {
                    Success = false,
                };
            }

            var parseOptions = new CSharpParseOptions(LanguageVersion.CSharp8);
            var tree = CSharpSyntaxTree.ParseText(code, parseOptions);

            // CSharpCompilation.Create enumerates the reference selector, so a missing reference
            // surfaces as an exception from this call rather than as a failed result.
            var compilation = CSharpCompilation.Create(
                compilerParams.AssemblyName,
                new[] { tree },
                GetReferencedAssemblies().Select(clrAssembly =>
                {
                    var assemblyName = clrAssembly.GetName().Name;
                    if (assemblyName == null)
                    {
                        throw new ArgumentNullException(nameof(clrAssembly));
                    }

                    // The lookup uses the simple name only, so the version of the supplied
                    // reference is never compared with the loaded assembly.
                    _availableReferences.TryGetValue(assemblyName, out var clrAssemblyMetadataReference);
                    if (clrAssemblyMetadataReference == null)
                    {
                        throw new ArgumentException($"{assemblyName} not found in available references.");
                    }

                    return clrAssemblyMetadataReference;
                }),
                _compilationOptions);

            using MemoryStream ms = new();

            // ms.ToArray copies the emitted image out before the using declaration disposes the
            // stream when the method exits.
            var result = compilation.Emit(ms);
            if (result.Success)
            {
                return new CustomEntityCompilerResult
                {
                    Bytes = ms.ToArray(),
                    SyntaxTree = tree,
                    Success = true
                };
            }
            else
            {
                // Diagnostics marked IsWarningAsError are left out of the log, but
                // CompilationErrors still receives the full diagnostic list.
                var failures = result.Diagnostics
                    .Where(e => !e.IsWarningAsError)
                    .Select(e => e.ToString())
                    .ToList();
                if (failures.Any())
                {
                    // The failures are joined one per line into a single log entry.
                    _logger.LogError("{Class}.{Method}: {Errors}", nameof(TypedDataTableCompiler), nameof(Compile), failures.Aggregate(new StringBuilder(), (sb, e) => sb.AppendLine(e)));
                }
                return new CustomEntityCompilerResult
                {
                    Bytes = null,
                    SyntaxTree = tree,
                    Success = false,
                    CompilationErrors = result.Diagnostics,
                };
            }
        }

        /// <summary>
        /// Render produces the whole source text. From the V3 parameters, only AssemblyName and
        /// that text reach the compilation.
        /// </summary>
        public CustomEntityCompilerResult CompileV3(TypedDataTableCompilerParamsV3 compilerParams)
        {
            var code = TypedDataTableRenderer.Render(compilerParams);
            return CompileV2(new TypedDataTableCompilerParams { AssemblyName = compilerParams.AssemblyName, Code = code });
        }

        /// <summary>
        /// A new HashSet is built on each call. It collapses entries whose types live in the same
        /// assembly, so no reference appears twice. The Assembly.Load entries load more assemblies
        /// by name, and CompileV2 must also find each of them in the available references.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Assembly> GetReferencedAssemblies()
        {
            return new HashSet<Assembly>()
            {
                typeof(Guid).Assembly, // System.Private.CoreLib
                typeof(object).Assembly, // System.Runtime
                typeof(DataTable).Assembly, // System.Data.Common
                typeof(DataColumnMappingCollection).Assembly, // System.Data
                typeof(TypeConverter).Assembly, // System.ComponentModel
                typeof(MarshalByValueComponent).Assembly, // System.ComponentModel.Primitives
                typeof(JsonIgnoreAttribute).Assembly, // Newtsonsoft.Json
                typeof(DataTableExtensions).Assembly, // System.Data.DataSetExtensions
                typeof(System.Linq.Enumerable).Assembly, // System.Linq
                typeof(AssemblyMetadataAttribute).Assembly, // System.Runtime
                typeof(System.ComponentModel.DataAnnotations.Schema.ColumnAttribute).Assembly, // System.ComponentModel.Annotations
                typeof(CategoryAttribute).Assembly, //  System.ComponentModel.Primitives
                typeof(IServiceProvider).Assembly, // System.Runtime
                typeof(System.Xml.Serialization.IXmlSerializable).Assembly, // System.Xml.ReaderWriter
                typeof(ISupportInitialize).Assembly, // System.ComponentModel.TypeConverter
                Assembly.Load("netstandard"),
                Assembly.Load("System.Runtime"),
                Assembly.Load("System.Xml.ReaderWriter"),
                Assembly.Load("System.Collections")
            };
        }
    }

    internal class TypedDataTableRenderer
    {
        /// <summary>
        /// A fixed version passed to the templates as Version.
        /// </summary>
        private static readonly Version Version = new(1, 0, 0, 0);

        /// <summary>
        /// Each template is parsed once, on first use, and then shared. Lazy's default mode makes
        /// that first parse thread-safe.
        /// </summary>
        private static readonly Lazy<Scriban.Template> LazyTemplateV3 = new(LoadLazyTemplateV3);

        private static readonly Lazy<Scriban.Template> LazyTemplateV3_WithBundle = new(LoadLazyTemplateV3_WithBundle);

        /// <summary>
        /// A BundleName with any non-whitespace character selects the bundle template. A null,
        /// empty or blank name uses the plain V3 template.
        /// </summary>
        private static Scriban.Template GetTemplate(TypedDataTableCompilerParamsV3 generateOptions)
        {
            if (!string.IsNullOrWhiteSpace(generateOptions.BundleName))
            {
                return LazyTemplateV3_WithBundle.Value;
            }
            return LazyTemplateV3.Value;
        }

        private static Scriban.Template LoadLazyTemplateV3() => Scriban.Template.Parse(Templates.TypedDataTableAndRowWithExtensionsV3);

        private static Scriban.Template LoadLazyTemplateV3_WithBundle() => Scriban.Template.Parse(Templates.TypedDataTableAndRowWithExtensionsV3_WithBundle);

        public static string Render(TypedDataTableCompilerParamsV3 generateOptions)
        {
            // Name curation runs in a fixed order: row extension columns first, then schema
            // columns, then nested extensions. Each later call receives the property names
            // produced by the earlier calls.
            var rowExtensionsMap = ColumnPropertiesHelper.GetCuratedPropertyNames(generateOptions.RowExtensionProperties);
            var propertyNamesMap = ColumnPropertiesHelper.GetCuratedPropertyNames(generateOptions.Schema, rowExtensionsMap.Values.ToHashSet());

            // Null NestedRowExtensionProperties counts as empty. Each nested extension gets a
            // synthetic DataColumn named by joining the parent and extension column names, so
            // "Customer" and "Id" give "CustomerId", typed like the extension. That column
            // instance is the key that maps a curated name back to its NestedRowExtension.
            var nestedRowExtensionMap = (generateOptions.NestedRowExtensionProperties ?? Array.Empty<NestedRowExtension>())
                .ToDictionary(x => new DataColumn(x.ParentColumnName + x.Extension.ColumnName)
                {
                    DataType = x.Extension.DataType
                }, x => x);
            var curatedNestedExtensionPropertyNames = ColumnPropertiesHelper.GetCuratedPropertyNames(nestedRowExtensionMap.Keys.ToArray(), rowExtensionsMap.Values.Concat(propertyNamesMap.Values).ToHashSet());
            var nestedPropertyNamesMap = new Dictionary<NestedRowExtension, string>();
            // Re-keys the curated names from the synthetic columns to their NestedRowExtension,
            // which the foreign key view models below look up.
            foreach (var kv in curatedNestedExtensionPropertyNames)
            {
                nestedPropertyNamesMap[nestedRowExtensionMap[kv.Key]] = kv.Value;
            }

            // Optional metadata is read from ExtendedProperties. A missing key or a non-string
            // value becomes null through the as cast.
            var rowGenColumnsViewModel = (generateOptions.RowExtensionProperties ?? Array.Empty<DataColumn>())
                .Select(c => new
                {
                    ColumnName = c.ColumnName,
                    PropertyName = rowExtensionsMap[c],
                    DataType = c.DataType,
                    Name = c.ExtendedProperties["Name"] as string,
                    NameKey = c.ExtendedProperties["NameKey"] as string,
                    Description = c.ExtendedProperties["Description"] as string,
                    DescriptionKey = c.ExtendedProperties["DescriptionKey"] as string,
                    Category = c.ExtendedProperties["Category"] as string
                }).OfType<object>();

            // Nested entries always set Owned to true. They also carry ParentColumnName,
            // NestedName and NestedNameKey, which plain extension entries lack.
            var rowGenForeignKeysViewModel = (generateOptions.NestedRowExtensionProperties ?? Array.Empty<NestedRowExtension>())
                .Select(c => new
                {
                    ColumnName = c.Extension.ColumnName,
                    PropertyName = nestedPropertyNamesMap[c],
                    DataType = c.Extension.DataType,
                    Owned = true,
                    ParentColumnName = c.ParentColumnName,
                    Name = c.Extension.ExtendedProperties["Name"] as string,
                    NestedName = c.Extension.ExtendedProperties["NestedName"] as string,
                    NameKey = c.Extension.ExtendedProperties["NameKey"] as string,
                    NestedNameKey = c.Extension.ExtendedProperties["NestedNameKey"] as string,
                    Description = c.Extension.ExtendedProperties["Description"] as string,
                    DescriptionKey = c.Extension.ExtendedProperties["DescriptionKey"] as string,
                }).OfType<object>();

            // The OfType<object> calls above let the two different anonymous types share one
            // array, which the template receives as ExtensionColumns.
            var viewModels = rowGenColumnsViewModel.Concat(rowGenForeignKeysViewModel).ToArray();

            // The member names of this anonymous object become the template's global variable
            // names, so renaming one changes what the templates can see. The JSON payloads are
            // passed through EscapeJson before they are embedded.
            var viewModel = new
            {
                Version = Version,
                generateOptions.Id,
                generateOptions.IdRef,
                generateOptions.Hash,
                generateOptions.Namespace,
                generateOptions.BundleName,
                generateOptions.DataTableName,
                generateOptions.DataRowName,
                Schema = JitAssemblyUtils.EscapeJson(JitAssemblyUtils.GetSchemaJson(generateOptions.Schema)),
                Columns = (generateOptions.Schema).Select(c => new
                {
                    ColumnName = c.ColumnName,
                    PropertyName = propertyNamesMap[c],
                    DataType = c.DataType,
                    Name = c.ExtendedProperties["Name"] as string,
                    NameKey = c.ExtendedProperties["NameKey"] as string,
                    Description = c.ExtendedProperties["Description"] as string,
                    DescriptionKey = c.ExtendedProperties["DescriptionKey"] as string,
                    Category = c.ExtendedProperties["Category"] as string
                }).ToArray(),
                ExtensionColumns = viewModels,
                JsonExtensionProps = JitAssemblyUtils.EscapeJson(JitAssemblyUtils.GetSchemaJson(generateOptions.RowExtensionProperties ?? Array.Empty<DataColumn>())),
                NestedJsonExtensionProps = JitAssemblyUtils.EscapeJson(JitAssemblyUtils.GetSchemaJson(generateOptions.NestedRowExtensionProperties)),
                ResourceManagerName = generateOptions.ResourceManager?.ResourceManagerName,
                ResourceManagerAssemblyName = generateOptions.ResourceManager?.ResourceManagerAssemblyName,
                ResourceManagerCategories = JitAssemblyUtils.EscapeJson(JitAssemblyUtils.GetSchemaJson(generateOptions.ResourceManager)),
            };

            // The renamer keeps .NET member names unchanged instead of Scriban's default
            // snake_case conversion, so the templates use names such as ColumnName and
            // PropertyName.
            var context = new Scriban.TemplateContext
            {
                MemberRenamer = member => member.Name
            };

            var root = new Scriban.Runtime.ScriptObject();
            root.Import(viewModel, renamer: m => m.Name);

            var functions = new Scriban.Runtime.ScriptObject();
            // The cache lasts for this Render call only and avoids escaping a repeated string
            // twice. Null or empty input is returned unchanged and is not cached.
            var escapeCache = new Dictionary<string, string>();
            functions.Import("_cs_escape", new Func<string, string>(s =>
            {
                if (string.IsNullOrEmpty(s))
                    return s;
                if (escapeCache.TryGetValue(s, out var value))
                    return value;
                value = JitAssemblyUtils.GetUnquotedCsharpStringLiteral(s);
                escapeCache[s] = value;
                return value;
            }));
            // _cs_type exposes GetCsharpFullName to the templates for printing type names.
            functions.Import("_cs_type", JitAssemblyUtils.GetCsharpFullName);
            root.Import(functions, renamer: m => m.Name);

            // The globals must be pushed before Render, because the template resolves its
            // variables and both helper functions from this context.
            context.PushGlobal(root);

            return GetTemplate(generateOptions).Render(context);
        }
    }
}
