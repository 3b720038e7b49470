/*
 * Gives each DataColumn a property name that is a valid identifier, unique among the columns and
 * clear of the names of DataRow members. Column names are first sanitized and then grouped by
 * result. A lone name is kept, and clashing names are numbered 1, 2 and so on. Names that land in
 * the excluded set get renumbered after that group's own numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
namespace UiPath.StudioCommon.CustomEntities
{
    public static class ColumnPropertiesHelper
    {
        internal const string NoName = nameof(NoName);
        internal const string VisualBasicLineContinuation = "_";

        public static Dictionary<DataColumn, string> GetCuratedPropertyNames(IReadOnlyList<DataColumn> columns) =>
            GetCuratedPropertyNames(columns ?? Array.Empty<DataColumn>(), null);
            
        /// <summary>
        /// Built once on first use. It collects DataRow properties whose getter is public or
        /// protected, plus public or protected methods. IsSpecialName drops accessors and
        /// operators.
        /// </summary>
        static readonly Lazy<IReadOnlySet<string>> LazyDataRowDefaultExcludedNames = new(() =>
        {
            var properties = typeof(DataRow).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                                            .Where(p =>
                                             {
                                                 var getter = p.GetGetMethod();

                                                 return getter != null && (getter.IsPublic || getter.IsFamily);
                                             })
                                            .Select(p => p.Name);
            var methods = typeof(DataRow).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                                            .Where(m => (m.IsPublic || m.IsFamily) && !m.IsSpecialName)
                                            .Select(p => p.Name);
            
            return properties.Concat(methods).Distinct().ToHashSet();
        });

        internal static IReadOnlySet<string> DataRowDefaultExcludedNames() => LazyDataRowDefaultExcludedNames.Value;

        public static Dictionary<DataColumn, string> GetCuratedPropertyNames(IReadOnlyList<DataColumn> columns,
                                                                             IReadOnlySet<string>? excludes)
        {
            // Caller excludes are merged into a new set, so the cached default set is never
            // modified.
            excludes = excludes is not null
                ? DataRowDefaultExcludedNames().Concat(excludes).ToHashSet()
                : DataRowDefaultExcludedNames();

            var validIdentifierIndex = 0;
            var returned = new Dictionary<DataColumn, string>();
            // Sanitizing first means that names like "a b" and "a-b" both become "a_b" and fall
            // into one group.
            var grouped = columns.Select(c => (col: c, name: ToValidNameIdentifier(c.ColumnName)))
                                 .GroupBy(t => t.name);

            foreach (var group in grouped)
            {
                var ts = group.ToArray();
                var conflicting = new List<(DataColumn col, string? name)>();

                // The finally also runs on the continue below, so exclusion clashes for
                // single-column groups get renumbered too.
                try
                {
                    if (ts.Length == 1 && group.Key != VisualBasicLineContinuation)
                    {
                        var col = ts[0].col;
                        returned[col] = group.Key;
                        if (excludes.Contains(group.Key))
                            conflicting.Add((col, group.Key));

                        continue;
                    }

                    for (var i = 0; i < ts.Length; i++)
                    {
                        var col = ts[i].col;
                        // Every column in a clashing group gets a suffix, so "a_b" twice gives
                        // "a_b1" and "a_b2".
                        var uniqued = group.Key + (i + 1);

                        if (excludes.Contains(uniqued))
                            conflicting.Add((col, group.Key));

                        returned[col] = uniqued;
                    }
                }
                finally
                {
                    // Renumbering starts after the group's own numbers. A single excluded name
                    // such as "Table" becomes "Table1". In a two-column group where "a_b2" is
                    // excluded, that column becomes "a_b3".
                    var offset = ts.Length == 1 ? 0 : ts.Length;
                    foreach (var t in conflicting)
                    {
                        returned[t.col] = t.name + (offset + 1).ToString();
                        offset++;
                    }
                }
            }

            return returned;

            // Maps an empty name to NoName and any character that is not a letter or digit to '_'.
            string ToValidNameIdentifier(string source)
            {
                if (source.Length == 0)
                    return NoName;

                source = new string(source.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

                // A bare "_" gets a counter shared across all columns, giving "_1", "_2" and so
                // on.
                if (VisualBasicLineContinuation == source)
                    return $"_{++validIdentifierIndex}";

                // Identifiers cannot start with a digit, so "1st" becomes "_1st".
                if (char.IsDigit(source[0]))
                    return '_' + source;

                return source;
            }
        }
    }
}
