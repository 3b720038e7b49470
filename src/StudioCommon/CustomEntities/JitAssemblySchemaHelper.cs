/*
 * Orders JIT compiler commands so that each command carrying an entities bundle comes after the
 * bundle commands whose assemblies its bundle references, reading assembly names from entity
 * metadata without loading assemblies. SortCommandsByDependencies first indexes commands by
 * assembly name, then builds a graph over bundle commands only, runs Kahn's topological sort, and
 * on leftover vertices searches the reversed graph for one cycle to report. Commands without a
 * bundle are appended after the bundle commands. Outcomes, including errors, come back as a
 * TopologicalSortResult.
 */
using System.Activities.DesignViewModels;
using System.Collections.Immutable;
using UiPath.StudioCommon;

namespace UiPath.StudioCommon.CustomEntities;

public static class JitAssemblySchemaHelper
{
    /// <summary>
    /// Visits each type's base type and attributes, plus each property's type and attributes. For
    /// an attribute it also checks the attribute type, its constructor arguments and any non-null
    /// named argument values. Names that TryGetAssemblyNameWithoutLoading cannot produce are
    /// skipped, and the HashSet keeps each assembly name once, in no guaranteed order.
    /// </summary>
    public static IEnumerable<string> GetReferencedAssemblyNamesWithoutLoading(EntitiesBundle bundle)
    {
        var set = new HashSet<string>();

        foreach (var type in bundle.Types)
        {
            ProcessType(type.BaseType);

            foreach (var attr in type.Attributes ?? [])
            {
                ProcessEntityAttribute(attr);
            }

            foreach (var property in type.Properties)
            {
                ProcessType(property.Type);

                foreach (var attr in property.Attributes ?? [])
                {
                    ProcessEntityAttribute(attr);
                }
            }
        }

        // The set is filled by the local functions below, which capture it.
        return set;
        void ProcessType(EntityTypeReference? type)
        {
            if (type is null) return;

            if (!type.TryGetAssemblyNameWithoutLoading(out var name))
            {
                return;
            }

            set.Add(name);
        }

        void ProcessEntityAttribute(EntityAttribute attr)
        {
            ProcessType(attr.Type);

            foreach (var arg in attr.ConstructorArguments)
            {
                if (arg.TryGetAssemblyNameWithoutLoading(out var argName))
                {
                    set.Add(argName);
                }
            }

            foreach (var arg in attr.NamedArguments)
            {
                if (arg.Value is { } &&
                    arg.Value.TryGetAssemblyNameWithoutLoading(out var argName))
                {
                    set.Add(argName);
                }
            }
        }
    }

    /// <summary>
    /// With no commands, the shared Empty result is returned: Success is true, SortWasPerformed is
    /// false and SortedCommands is empty.
    /// </summary>
    public static TopologicalSortResult SortCommandsByDependencies(JitAssemblySchema schema)
    {
        if (schema.JitAssemblyCompilerCommands is null ||
            schema.JitAssemblyCompilerCommands.Count == 0)
        {
            return TopologicalSortResult.Empty;
        }

        var map = new Dictionary<string, JitAssemblyCompilerCommand>();

        for (var i = 0; i < schema.JitAssemblyCompilerCommands.Count; i++)
        {
            var command = schema.JitAssemblyCompilerCommands[i];

            var assemblyName = command.EntityAssemblyKey?.AssemblyName;

            // The first empty or duplicate name stops the method, and the error result keeps the
            // original order.
            if (string.IsNullOrEmpty(assemblyName))
            {
                return CreateResultError($"Empty assembly name for JIT command with index {i}");
            }

            if (!map.TryAdd(assemblyName, command))
            {
                return CreateResultError("Duplicate assembly name in JIT commands: " + assemblyName);
            }
        }

        var otherCommands = new List<JitAssemblyCompilerCommand>();
        var bundleCommands = new List<JitAssemblyCompilerCommand>();
        var graph = new Dictionary<string, List<string>>();

        foreach(var command in schema.JitAssemblyCompilerCommands)
        {
            if (command.BundleOptions?.EntitiesBundle is null)
            {
                otherCommands.Add(command);
            }
            else
            {
                // EntityAssemblyKey is non-null here because the first loop already returned for
                // any command without an assembly name.
                graph[command.EntityAssemblyKey.AssemblyName] = [];
                bundleCommands.Add(command);
            }
        }

        foreach (var bundleAssemblyName in graph.Keys)
        {
            var bundle = map[bundleAssemblyName].BundleOptions?.EntitiesBundle;

            // Only names of other bundle commands become edges, pointing from the referenced
            // assembly to the referencing one so the referenced bundle sorts first. A bundle
            // reporting its own assembly name would add a self-loop, which counts as a cycle.
            foreach (var referencedAssemblyName in GetReferencedAssemblyNamesWithoutLoading(bundle)
                         .Where(graph.ContainsKey))
            {
                graph[referencedAssemblyName].Add(bundleAssemblyName);
            }
        }

        // In-degree is how many other bundles a vertex references. Example: A references B and B
        // references C gives edges C→B and B→A, so C is 0, B is 1 and A is 1.
        var inDegree = graph.ToDictionary(vertex => vertex.Key, _ => 0);

        foreach (var childAssemblyName in graph.SelectMany(kp => kp.Value))
        {
            inDegree[childAssemblyName]++;
        }

        // True whenever any bundle references another bundle. With no such edges the original
        // command order is returned unchanged and SortWasPerformed stays false.
        var hasDependencies = inDegree.Any(x => x.Value > 0);

        if (!hasDependencies)
        {
            return new TopologicalSortResult { SortedCommands = schema.JitAssemblyCompilerCommands };
        }

        // Continuing the example: the queue starts with C; removing C drops B to 0, removing B
        // drops A to 0, giving C, B, A.
        var queue = new Queue<string>(inDegree.Where(degree => degree.Value == 0)
            .Select(degree => degree.Key));

        var orderedList = new List<string>();

        while (queue.Count > 0)
        {
            var cur = queue.Dequeue();
            orderedList.Add(cur);

            foreach (var next in graph[cur])
            {
                inDegree[next]--;

                if (inDegree[next] == 0)
                {
                    queue.Enqueue(next);
                }
            }
        }

        // Vertices on a cycle, or depending on one, never reach in-degree zero, so the ordered
        // list comes up short.
        var isSortOk = orderedList.Count == graph.Count;

        IReadOnlyList<string> cycle;
        
        if (!isSortOk)
        {
            cycle = FindCycle();
        }
        else
        {
            cycle = [];
        }

        var resultSortedCommands =
            orderedList.Select(assemblyName => map[assemblyName])
                .ToList();

        if (!isSortOk)
        {
            var orderedSet = orderedList.ToHashSet();
            // Unsorted bundle commands keep their original schema order after the sorted ones.
            resultSortedCommands.AddRange(bundleCommands.Where(b => !orderedSet.Contains(b.EntityAssemblyKey.AssemblyName)));
        }

        // Non-bundle commands go last in original order, so a performed sort returns every
        // command.
        resultSortedCommands.AddRange(otherCommands);

        return new TopologicalSortResult
        {
            SortedCommands = resultSortedCommands,
            Cycle = cycle,
            SortWasPerformed = true,
            ErrorMessage = cycle.Count == 0 ? null : "Bundle commands contain circular references"
        };

        // SortWasPerformed stays false, letting callers tell a validation error from a cycle.
        TopologicalSortResult CreateResultError(string message) => new()
        {
            SortedCommands = schema.JitAssemblyCompilerCommands.ToList(),
            ErrorMessage = message
        };

        IReadOnlyList<string> FindCycle()
        {
            // The reversed graph maps each bundle to the bundles it references; vertices with no
            // references are not keys.
            var invGraph = new Dictionary<string, List<string>>();

            foreach (var (parentVertex, neighbors) in graph)
            {
                foreach (var neighbor in neighbors)
                {
                    if (!invGraph.TryGetValue(neighbor, out var list))
                    {
                        list = [];
                        invGraph[neighbor] = list;
                    }

                    list.Add(parentVertex);
                }
            }

            var visited = new HashSet<string>();
            var onStack = new HashSet<string>();
            var firstCycle = new List<string>();
            var parents = new Dictionary<string, string?>();

            // Visiting keys in sorted order makes the reported cycle the same from run to run.
            foreach (var vertex in invGraph.Keys.OrderBy(key => key))
            {
                if (!visited.Contains(vertex) && Dfs(vertex))
                {
                    return firstCycle;
                }
            }

            return [];

            bool Dfs(string vertex, string? parent = null)
            {
                visited.Add(vertex);
                onStack.Add(vertex);
                parents[vertex] = parent;

                if (invGraph.TryGetValue(vertex, out var children))
                {
                    foreach (var childVertex in children)
                    {
                        // onStack holds the current search path, so reaching a vertex on it is a
                        // back edge that closes a cycle.
                        if (onStack.Contains(childVertex))
                        {
                            FixCycle(start: childVertex, end: vertex);
                            return true;
                        }

                        if (!visited.Contains(childVertex) && Dfs(childVertex, vertex))
                        {
                            return true;
                        }
                    }
                }

                onStack.Remove(vertex);
                return false;
            }

            // Walks parents from end back to start, adding start at both ends, then reverses.
            // Example: path X, Y, Z with Z pointing to X collects X, Z, Y, X and reverses to X, Y,
            // Z, X.
            void FixCycle(string start, string? end)
            {
                firstCycle.Add(start);

                while (end != null && end != start)
                {
                    firstCycle.Add(end);
                    end = parents[end];
                }

                firstCycle.Add(start);
                firstCycle.Reverse();
            }
        }
    }

    public record TopologicalSortResult
    {
        internal static readonly TopologicalSortResult Empty = new();
            
        public string? ErrorMessage { get; init; }
        /// <summary>
        /// A detected cycle sets ErrorMessage, so Success is false even though SortWasPerformed is
        /// true and SortedCommands is filled.
        /// </summary>
        public bool Success => ErrorMessage is null;

        public bool SortWasPerformed { get; init; }
        public IReadOnlyList<string> Cycle { get; init; } = [];

        public IReadOnlyList<JitAssemblyCompilerCommand> SortedCommands { get; init; } = [];
    }
}
