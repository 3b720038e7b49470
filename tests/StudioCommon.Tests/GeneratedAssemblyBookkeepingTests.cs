/*
 * Tests the commands that load and discard generated assemblies, type lookup in a loaded assembly,
 * the change arguments, and invoking an AsyncEventHandler chain.
 */
using Newtonsoft.Json.Linq;
using UiPath.StudioCommon.CustomEntities;

namespace StudioCommon.Tests;

public class GeneratedAssemblyBookkeepingTests
{
    /// <summary>
    /// An empty provider, needed only so that Source is not null.
    /// </summary>
    private sealed class Provider : ICustomAssembliesProvider;

    [Fact]
    public void Validate_NamesTheFirstMissingField()
    {
        var load = new LoadGeneratedAssemblyCommand { Source = new Provider(), Key = new EntityAssemblyKey { AssemblyName = "A" }, Namespace = "N", Bytes = [1] };
        var discard = new DiscardGeneratedAssemblyCommand { Source = new Provider(), AssemblyName = "A" };

        load.Validate();
        discard.Validate();
        string Message(Action validate) => Assert.Throws<InvalidOperationException>(validate).Message;
        // Validate reports only the first missing field. With Source and Key both null, it names
        // Source. With Key null, it names AssemblyName, which is read from Key.
        Assert.Equal("Source is required", Message((load with { Source = null, Key = null }).Validate));
        Assert.Equal("AssemblyName is required", Message((load with { Key = null, Namespace = null }).Validate));
        // An empty string or an empty byte array counts as missing, the same as null.
        Assert.Equal("Namespace is required", Message((load with { Namespace = "" }).Validate));
        Assert.Equal("Bytes is required", Message((load with { Bytes = [] }).Validate));
        Assert.Equal("Source is required", Message((discard with { Source = null }).Validate));
        Assert.Equal("AssemblyName is required", Message((discard with { AssemblyName = "" }).Validate));
    }

    [Fact]
    public void ResolveType_AndChangedArgs()
    {
        var assembly = new CustomTypesAssembly { Assembly = typeof(JObject).Assembly, Namespace = "Newtonsoft.Json.Linq" };

        // ResolveType looks up the short name in the given namespace and gives null for an unknown
        // type instead of throwing.
        Assert.Equal(typeof(JObject), assembly.ResolveType("JObject"));
        Assert.Null(assembly.ResolveType("Nothing"));
        var args = new CustomAssembliesChangedArgs { Added = null, Discarded = [typeof(JObject).Assembly] };
        // Setting Added to null still reads back as an empty collection.
        Assert.Empty(args.Added);
        Assert.Single(args.Discarded);
    }

    [Fact]
    public async Task AsyncInvoke_RunsEveryHandlerThenAggregatesFailures()
    {
        var calls = new List<string>();
        AsyncEventHandler<string> handler = async argument => { await Task.Yield(); calls.Add("first " + argument); };
        handler += _ => throw new InvalidOperationException("second");
        handler += argument => { calls.Add("third " + argument); return ValueTask.CompletedTask; };

        // The second handler throws, yet the third still runs, and the failure comes back wrapped
        // in an AggregateException. The first handler yields before it records its call, and the
        // list still shows it before the third.
        var error = await Assert.ThrowsAsync<AggregateException>(() => handler.AsyncInvoke("x").AsTask());

        Assert.Equal(["first x", "third x"], calls);
        Assert.Equal("second", Assert.Single(error.InnerExceptions).Message);
        // Invoking a null handler completes without error.
        await ((AsyncEventHandler<string>)null).AsyncInvoke("x");
    }
}
