/*
 * Reads an assembly's AssemblyMetadataAttribute key/value pairs once into a dictionary and exposes
 * them as typed properties. A missing string key gives null, a missing or unparseable Id gives 0,
 * and a missing or unparseable Version gives 0.0. Namespace instead falls back to System.Data, the
 * namespace of DataTable.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System;
using System.Data;

namespace UiPath.StudioCommon
{
    public sealed class DataTableCodeGenerationMetadata
    {
        /// <summary>
        /// Filled once in the constructor and only read afterwards, so every property reflects the
        /// assembly at construction time.
        /// </summary>
        private readonly Dictionary<string, string> _data;
        /// <summary>
        /// A parameterless Version is 0.0. Version is immutable, so one shared instance can be
        /// returned safely.
        /// </summary>
        private static readonly Version NoVersion = new Version();

        public DataTableCodeGenerationMetadata(Assembly a)
        {
            // ToDictionary throws ArgumentException if two metadata attributes share a key, so
            // construction fails for such an assembly.
            _data = a.GetCustomAttributes<AssemblyMetadataAttribute>().ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Example: "1.2.3" parses to 1.2.3, while "abc" or a missing key both return 0.0, so
        /// callers cannot tell the two apart.
        /// </summary>
        public Version GeneratorVersion
        {
            get
            {
                if (!_data.TryGetValue("Version", out string versionText))
                    return NoVersion;

                if (Version.TryParse(versionText, out var version))
                    return version;

                return NoVersion;
            }
        }

        public string GenerationKind
        {
            get
            {
                if (!_data.TryGetValue("GenerationKind", out string kind))
                    return null;

                return kind;
            }
        }

        /// <summary>
        /// Example: "42" gives 42, while "x" or a missing key gives 0, which looks the same as a
        /// real Id of 0.
        /// </summary>
        public int Id
        {
            get
            {
                if (!_data.TryGetValue("Id", out string idText))
                    return default;

                if (int.TryParse(idText, out int value))
                    return value;

                return default;
            }
        }

        /// <summary>
        /// Like the other string properties, this returns the stored value unchanged, including an
        /// empty string, and returns null only when the key is absent.
        /// </summary>
        public string IdRef
        {
            get
            {
                if (!_data.TryGetValue("IdRef", out string value))
                    return null;

                return value;
            }
        }

        public string Hash
        {
            get
            {
                if (!_data.TryGetValue("Hash", out string value))
                    return null;

                return value;
            }
        }

        public string Schema
        {
            get
            {
                if (!_data.TryGetValue("Schema", out string value))
                    return null;

                return value;
            }
        }

        public string RowExtensionPropertiesSchema
        {
            get
            {
                if (!_data.TryGetValue("RowExtensionPropertiesSchema", out string value))
                    return null;

                return value;
            }
        }

        public string NestedRowExtensionPropertiesSchema
        {
            get
            {
                if (!_data.TryGetValue("NestedRowExtensionPropertiesSchema", out string value))
                    return null;

                return value;
            }
        }

        public string ResourceManagerSchema
        {
            get
            {
                if (!_data.TryGetValue("ResourceManagerSchema", out string value))
                    return null;

                return value;
            }
        }

        /// <summary>
        /// Unlike the other string properties, both an absent key and an empty value fall back to
        /// "System.Data", so the result is never null or empty.
        /// </summary>
        public string Namespace
        {
            get
            {
                if (!_data.TryGetValue("Namespace", out string value))
                    return typeof(DataTable).Namespace;

                if (string.IsNullOrEmpty(value))
                    return typeof(DataTable).Namespace;

                return value;
            }
        }

        public string BundleName
        {
            get
            {
                if (!_data.TryGetValue("BundleName", out string value))
                    return null;

                return value;
            }
        }

        public string DataTableName
        {
            get
            {
                if (!_data.TryGetValue("DataTableName", out string value))
                    return null;

                return value;
            }
        }

        public string DataRowName
        {
            get
            {
                if (!_data.TryGetValue("DataRowName", out string value))
                    return null;

                return value;
            }
        }


    }
}
