/*
 * Builds the strings that identify and name jit-compiled entity assemblies and their types. Data
 * table schemas, row extensions, nested row extensions and resource managers are serialized to
 * JSON with Newtonsoft.Json. GetSignature reduces each JSON text to a SHA-256 hash in base64 with
 * the non-alphanumeric characters removed. The GetTypedDataTableObjectHash overloads join these
 * signatures into one pipe-separated key, and the DataColumn overloads convert to DataColumnDto
 * before deferring to the DTO overloads. Other helpers strip version data from assembly-qualified
 * names, render C# type names and literals, and compose assembly and namespace names; the static
 * caches and code provider are shared by every caller and thread.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Activities.ViewModels.Interfaces;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UiPath.StudioCommon.CustomEntities
{
    /// <summary>
    ///     Utilities for preparing data to be used in Jit-Compiled assemblies
    /// </summary>
    public static class JitAssemblyUtils
    {
        // A regex which removes the version from the assembly qualified name
        private static readonly Regex PartsRegex = new Regex(@",\s*(Version|Culture|PublicKeyToken)=[^\[^\],]*");

        /// <summary>
        /// Process-wide cache keyed by Type that this class never clears, so each type's
        /// version-less name is computed about once per process. As ConcurrentDictionary.GetOrAdd
        /// allows, the factory may still run more than once when calls race.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, string> AqfnCache = new();
        /// <summary>
        /// One C# provider instance serves every GetCsharpFullName call.
        /// </summary>
        private static readonly CodeDomProvider CsProviderInstance = CodeDomProvider.CreateProvider("CSharp");
        /// <summary>
        /// Cache for GetCsharpFullName, with the same lifetime and concurrency behavior as
        /// AqfnCache.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, string> TypeFullNameCache = new();

        /// <summary>
        /// The result looks like "EntitiesBundle_" plus the bundle hash; the prefix lets the bundle
        /// assemblies be detected when they are reloaded from the project.
        /// </summary>
        public static string GetDirectoryName(string bundleHash) => $"{CustomTypesConstants.EntitiesBundlePrefix}_{bundleHash}";

        /// <summary>
        /// Signature of a set of names that ignores their order: names are sorted with the default
        /// string comparer and joined by ';', so {"b","a"} and {"a","b"} both hash the text "a;b".
        /// An empty sequence, or one holding a single empty or null name, joins to "" and throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetSignature(IEnumerable<string> assemblyNames)
        {
            var value = string.Join(";", assemblyNames.OrderBy(x => x));
            if (value.Length == 0)
            {
                throw new ArgumentNullException(nameof(assemblyNames), "Cannot have null assemblyNames");
            }

            return GetSignature(value);
        }
        /// <summary>
        /// The 32-byte SHA-256 digest is 44 base64 characters; once BytesToBase64 drops '+', '/'
        /// and '=', at most 43 letters and digits remain. Equal inputs always give equal
        /// signatures.
        /// </summary>
        public static string GetSignature(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);

            return BytesToBase64(SHA256.Create().ComputeHash(bytes));
        }

        /// <summary>
        /// A null schema becomes an empty DTO array and serializes as "[]", the same text an empty
        /// schema produces.
        /// </summary>
        public static string GetSchemaJson(IReadOnlyList<DataColumn> schema) =>
            GetSchemaJson(schema?.Select(DataColumnDto.FromDataColumn).ToArray() ?? Array.Empty<DataColumnDto>());

        /// <summary>
        /// Null is likewise serialized as "[]" here.
        /// </summary>
        public static string GetSchemaJson(IReadOnlyList<NestedRowExtensionDto> schema) =>
            JsonConvert.SerializeObject(schema ?? Array.Empty<NestedRowExtensionDto>());

        /// <summary>
        /// Each NestedRowExtension is turned into a DTO carrying its parent column name and
        /// converted extension column before serializing; a null list becomes "[]" through ToDtos.
        /// </summary>
        public static string GetSchemaJson(IReadOnlyList<NestedRowExtension> schema) =>
            GetSchemaJson(ToDtos(schema));

        private static IReadOnlyList<NestedRowExtensionDto> ToDtos(IEnumerable<NestedRowExtension> extensions)
        {
            extensions ??= Array.Empty<NestedRowExtension>();

            return extensions.Select(ToDto).ToArray();
        }

        private static NestedRowExtensionDto ToDto(NestedRowExtension ext) =>
            new NestedRowExtensionDto
            {
                ParentColumnName = ext.ParentColumnName,
                Extension = DataColumnDto.FromDataColumn(ext.Extension),
            };

        /// <summary>
        /// Unlike the overloads above, Json.NET serializes a null list here as the text "null", not
        /// "[]", so null and empty lists give different JSON and different signatures.
        /// </summary>
        public static string GetSchemaJson(IReadOnlyList<DataColumnDto> dtoArray) => JsonConvert.SerializeObject(dtoArray);

        /// <summary>
        /// A null resource manager likewise serializes as "null".
        /// </summary>
        public static string GetSchemaJson(ResourceManagerDto resourceManager) => JsonConvert.SerializeObject(resourceManager);

        /// <summary>
        /// The key is idRef, the short Type.Name of kind without its namespace, and the schema
        /// signature, joined by '|'; for example idRef "t1" with kind DataTable gives
        /// "t1|DataTable|" followed by the signature.
        /// </summary>
        public static string GetTypedDataTableObjectHash(string idRef, Type kind, IReadOnlyList<DataColumnDto> schema) =>
            $"{idRef}|{kind.Name}|{GetSignature(GetSchemaJson(schema))}";

        /// <summary>
        /// The columns become DTOs first, so equivalent columns hash the same as through the DTO
        /// overload; Select is called on schema directly, so it must not be null here.
        /// </summary>
        public static string GetTypedDataTableObjectHash(string idRef, Type kind, IReadOnlyList<DataColumn> schema)
        {
            var dtoArray = schema.Select(DataColumnDto.FromDataColumn).ToArray();
            return $"{idRef}|{kind.Name}|{GetSignature(GetSchemaJson(dtoArray))}";
        }

        public static string GetTypedDataTableObjectHash(string idRef, Type kind,
            IReadOnlyList<DataColumnDto> schema,
            IReadOnlyList<DataColumnDto> rowExtendedProperties)
        {
            // The row-extension signature is added as a fourth segment only when the list has at
            // least one item; null and empty both keep the three-segment key.
            var result = GetTypedDataTableObjectHash(idRef, kind, schema);
            if (rowExtendedProperties is not { Count: > 0 })
                return result;
            return $"{result}|{GetSignature(GetSchemaJson(rowExtendedProperties))}";
        }

        public static string GetTypedDataTableObjectHash(string idRef, Type kind,
            IReadOnlyList<DataColumnDto> schema,
            IReadOnlyList<DataColumnDto> rowExtendedProperties, ResourceManagerDto resourceManager)
        {
            var result = GetTypedDataTableObjectHash(idRef, kind, schema);
            if (rowExtendedProperties is not { Count: > 0 }
                && resourceManager is null)
            {
                return result;
            }

            // Segments are positional: when a resource manager is present, the row segment is
            // still written even if rowExtendedProperties is null or empty, hashing "null" or "[]"
            // respectively, so the resource manager signature always lands in the fifth segment.
            result = $"{result}|{GetSignature(GetSchemaJson(rowExtendedProperties))}";

            if (resourceManager is null)
                return result;
            return $"{result}|{GetSignature(GetSchemaJson(resourceManager))}";
        }

        public static string GetTypedDataTableObjectHash(string idRef, Type kind,
            IReadOnlyList<DataColumnDto> schema,
            IReadOnlyList<DataColumnDto> rowExtendedProperties, ResourceManagerDto resourceManager, IReadOnlyList<NestedRowExtensionDto> nestedRowExtendedProperties)
        {
            var result = GetTypedDataTableObjectHash(idRef, kind, schema);
            // Empty lists are turned into null first, so in this overload an empty and a null list
            // hash the same, unlike the five-argument overload where they differ once a resource
            // manager is present.
            rowExtendedProperties = IfEmptyMakeNull(rowExtendedProperties);
            nestedRowExtendedProperties = IfEmptyMakeNull(nestedRowExtendedProperties);

            if (rowExtendedProperties is null
                && resourceManager is null
                && nestedRowExtendedProperties is null)
            {
                return result;
            }

            // When only later parts are present, rowExtendedProperties is null here and this
            // placeholder segment is the signature of "null".
            result = $"{result}|{GetSignature(GetSchemaJson(rowExtendedProperties))}";

            if (resourceManager is null && nestedRowExtendedProperties is null)
                return result;

            // Also written as the signature of "null" when absent but nested extensions follow;
            // for example only nested extensions present gives
            // idRef|Name|schemaSig|sig("null")|sig("null")|nestedSig, six segments.
            result = $"{result}|{GetSignature(GetSchemaJson(resourceManager))}";

            if (nestedRowExtendedProperties is null)
                return result;

            return $"{result}|{GetSignature(GetSchemaJson(nestedRowExtendedProperties))}";
        }

        /// <summary>
        /// Returns null for both null and empty lists, otherwise the same list instance.
        /// </summary>
        private static IReadOnlyList<T> IfEmptyMakeNull<T>(IReadOnlyList<T> list)
        {
            if (list is null)
                return null;

            if (list.Count is 0)
                return null;

            return list;
        }

        public static string GetTypedDataTableObjectHash(string idRef, Type kind,
            IReadOnlyList<DataColumn> schema,
            IReadOnlyList<DataColumn> rowExtendedProperties)
        {
            // The null-conditional keeps null lists null, so the DTO overload decides how absent
            // parts are hashed; an empty list becomes an empty DTO array.
            var dtoArray = schema?.Select(DataColumnDto.FromDataColumn).ToArray();
            var rowDtoArray = rowExtendedProperties?.Select(DataColumnDto.FromDataColumn).ToArray();
            return GetTypedDataTableObjectHash(idRef, kind, dtoArray, rowDtoArray);
        }

        public static string GetTypedDataTableObjectHash(string idRef, Type kind,
            IReadOnlyList<DataColumn> schema,
            IReadOnlyList<DataColumn> rowExtendedProperties, ResourceManagerDto resourceManager)
        {
            var dtoArray = schema?.Select(DataColumnDto.FromDataColumn).ToArray();
            var rowDtoArray = rowExtendedProperties?.Select(DataColumnDto.FromDataColumn).ToArray();
            return GetTypedDataTableObjectHash(idRef, kind, dtoArray, rowDtoArray, resourceManager);
        }

        public static string GetTypedDataTableObjectHash(string idRef, Type kind,
            IReadOnlyList<DataColumn> schema,
            IReadOnlyList<DataColumn> rowExtendedProperties, ResourceManagerDto resourceManager, IReadOnlyList<NestedRowExtensionDto> nestedRowExtendedProperties)
        {
            var dtoArray = schema?.Select(DataColumnDto.FromDataColumn).ToArray();
            var rowDtoArray = rowExtendedProperties?.Select(DataColumnDto.FromDataColumn).ToArray();
            return GetTypedDataTableObjectHash(idRef, kind, dtoArray, rowDtoArray, resourceManager, nestedRowExtendedProperties);
        }

        /// <summary>
        /// Same encoding as GetSignature without hashing; with characters removed, the result
        /// cannot be reliably decoded back.
        /// </summary>
        public static string StringToBase64(string s) => BytesToBase64(Encoding.UTF8.GetBytes(s));

        private static string BytesToBase64(byte[] bytes) =>
            new(Convert.ToBase64String(bytes).Where(char.IsLetterOrDigit).ToArray());

        /// <summary>
        /// Useful for building the context path for restoring an object
        /// We want to only check the name and neglect the other parts
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetAssemblyQualifiedNameWithoutVersion(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return AqfnCache.GetOrAdd(type, e => e.AssemblyQualifiedName != null ? PartsRegex.Replace(e.AssemblyQualifiedName, "") : null);
        }

        /// <summary>
        /// List allowed escape chars https://www.ecma-international.org/ecma-262/9.0/#sec-json.stringify
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string EscapeJson(string json)
        {
            json = JsonConvert.ToString(json);
            // Json.NET returns a complete JSON literal wrapped in double quotes; the range 1..^1
            // drops the first and last character so only the escaped content remains, e.g. a"b
            // becomes a\"b.
            return json[1..^1];
        }

        /// <summary>
        /// CSharp's FullName does not include the "’" char.
        /// This method is similar to`type.FullName` but will add the missing "’" or "'" params
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetCsharpFullName(Type type)
        {
            return TypeFullNameCache.GetOrAdd(type, t =>
            {
                // t.ToString() gives the runtime name with backtick arity and square-bracket
                // generic arguments, such as List`1[System.Int32]; CodeTypeReference parses it and
                // the C# provider writes it back in C# syntax with angle-bracket arguments.
                var typeReference = new CodeTypeReference(t.ToString());
                return CsProviderInstance.GetTypeOutput(typeReference);
            });
        }

        /// <summary>
        /// Null passes through as null; any other string is handed to CSharpConstantHelper.Escape.
        /// </summary>
        public static string GetUnquotedCsharpStringLiteral(string? s) => s != null ? CSharpConstantHelper.Escape(s) : null;

        /// <summary>
        /// Naming convention here is important since this method is also implemented elsewhere
        /// </summary>
        /// <param name="viewModelAssemblyName"></param>
        /// <param name="bundleName"></param>
        /// <returns></returns>
        public static string GetCustomEntitiesAssemblyKeyName(string viewModelAssemblyName, string bundleName)
        {
            var assemblyName = new List<string>
            {
                viewModelAssemblyName,
                CustomTypesConstants.EntityAssemblyNameSuffix,
                bundleName.Trim()
            };

            // Only bundleName is trimmed, so "Vm" and " Orders " give
            // "Vm.{EntityAssemblyNameSuffix}.Orders"; a null bundleName throws on Trim.
            return string.Join(".", assemblyName);
        }

        /// <summary>
        /// The naming convention here is important!!
        /// </summary>
        /// <param name="viewModelAssemblyName">Old ViewModel</param>
        /// <param name="bundleName"></param>
        /// <returns></returns>
        public static string GetCustomEntitiesNamespace(string viewModelAssemblyName, string bundleName)
        {
            // EntitiesNamespaceSuffix is appended directly, with no '.' separator added.
            return GetCustomEntitiesAssemblyKeyName(viewModelAssemblyName, bundleName) + CustomTypesConstants.EntitiesNamespaceSuffix;
        }
    }
}
