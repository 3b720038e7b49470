/*
 * Round-trips the JIT state files through JSON. A BundleArchivedState is written with camel-case
 * names and read back, and a dictionary of WorkflowStateJitInfo is written and read through its
 * own converter.
 */
using System.Text.Json;
using UiPath.StudioCommon.CustomEntities;
using UiPath.StudioWeb.StudioCommon.Serialization;

namespace StudioCommon.Tests;

public class StateFilesTests
{
    [Fact]
    public void BundleArchivedState_RoundTripsInCamelCase()
    {
        var state = new BundleArchivedState
        {
            AssemblyStates = new() { ["Orders"] = new AssemblyState { Namespace = "N", ProviderName = "P", Key = new EntityAssemblyKey { Name = "K", Hash = "H", AssemblyName = "A" } } }
        };

        var json = state.Serialize();
        var read = BundleArchivedState.Deserialize(json).AssemblyStates["Orders"];

        Assert.Contains("\"assemblyStates\"", json);
        // The space after the colon shows that the output is indented.
        Assert.Contains("\"providerName\": \"P\"", json);
        Assert.Equal(("N", "P", "A"), (read.Namespace, read.ProviderName, read.Key.AssemblyName));
        Assert.Equal(state.AssemblyStates["Orders"].Key, read.Key);
    }

    [Fact]
    public void WorkflowStateJitInfoDictConverter_WritesInCreatedAtOrderAndReadsBack()
    {
        var options = new JsonSerializerOptions { Converters = { new WorkflowStateJitInfoDictConverter() } };
        var infos = new Dictionary<string, WorkflowStateJitInfo>
        {
            ["b.json"] = new() { CreatedAt = new DateTime(2026, 3, 1) },
            ["c.json"] = new() { CreatedAt = new DateTime(2026, 1, 1) },
            ["a.json"] = new() { CreatedAt = new DateTime(2026, 2, 1) }
        };

        var json = JsonSerializer.Serialize(infos, options);
        var read = JsonSerializer.Deserialize<Dictionary<string, WorkflowStateJitInfo>>(json, options)!;

        // The converter writes entries by CreatedAt, not by insertion order: c.json (January),
        // then a.json (February), then b.json (March).
        Assert.Equal(["c.json", "a.json", "b.json"], JsonDocument.Parse(json).RootElement.EnumerateObject().Select(p => p.Name));
        // Both sides are sorted by key, so only the content is compared and not the order of the
        // read-back dictionary.
        Assert.Equal(infos.OrderBy(p => p.Key), read.OrderBy(p => p.Key));
    }
}
