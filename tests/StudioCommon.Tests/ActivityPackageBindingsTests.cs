/*
 * Tests loading activity bindings from an assembly, a serialize and deserialize round trip, and
 * merging JSON into an existing binding definition. Describe flattens a BindingDef into one
 * string, sub-bindings included, so each test can compare a whole tree with a single assertion.
 * The first two tests read the bindings LoadFrom finds in this test assembly, so their expected
 * strings depend on that data.
 */
using System.Text;
using UiPath.StudioWeb.StudioCommon.Bindings;
using UiPath.StudioWeb.StudioCommon.Bindings.Json;

namespace StudioCommon.Tests;

public class ActivityPackageBindingsTests
{
    /// <summary>
    /// The format is type, default value source, publish-null flag, then key value and key source,
    /// then the sub-bindings in brackets, described the same way. A null SubBindings prints as
    /// empty brackets, as in "folder Constant False Inbox:Constant []".
    /// </summary>
    private static string Describe(BindingDef b) =>
        $"{b.Type} {b.DefaultValueSource} {b.PublishNullValues} {b.Key.Value}:{b.Key.ValueSource} [{string.Join(" ", b.SubBindings?.Select(Describe) ?? [])}]";

    [Fact]
    public void LoadFrom_GivesTheBindingsOfEachActivityWithDefaultsApplied()
    {
        var bindings = ActivityPackageBindings.LoadFrom(typeof(ActivityPackageBindingsTests).Assembly)!;

        Assert.Equal(["Mail.Read", "Mail.Send"], bindings.ActivityBindings.Keys);
        // The expected strings fix the order of each activity's bindings and show the defaults
        // already applied. For example, the "any" sub-binding reads Property and True, the same as
        // its parent.
        Assert.Equal(["mail Property True Account:Property [any Property True Common:Property []]", "folder Constant False Inbox:Constant []"],
            bindings.ActivityBindings["Mail.Read"].Select(Describe));
        var send = Assert.Single(bindings.ActivityBindings["Mail.Send"]);
        Assert.Equal("mail Property True Account:Property [smtp Constant True Server:Constant [] any Property True Common:Property []]", Describe(send));
        Assert.Null(send.Activities);
        Assert.Equal(("Mail account", ValueSource.Constant), (send.Description.Value, send.Description.ValueSource));
        Assert.Equal(["Folder=FolderName:Property", "Limit=10:Constant"], send.Values.Select(v => $"{v.Key}={v.Value.Value}:{v.Value.ValueSource}"));
        // Arguments is turned into a dictionary so the "To" argument can be looked up by name.
        Assert.Equal(("Recipient", ValueSource.Property), (send.Arguments.ToDictionary()["To"].Value, send.Arguments.ToDictionary()["To"].ValueSource));

        // An assembly that carries no bindings, such as the core library, gives null rather than
        // an empty result.
        Assert.Null(ActivityPackageBindings.LoadFrom(typeof(object).Assembly));
    }

    [Fact]
    public void SerializeThenDeserialize_ReturnsTheSameBindings()
    {
        var bindings = ActivityPackageBindings.LoadFrom(typeof(ActivityPackageBindingsTests).Assembly)!;
        using var written = new MemoryStream();
        bindings.Serialize(written);
        var text = Encoding.UTF8.GetString(written.ToArray());

        // The UTF-8 byte order mark is put in front to check that Deserialize accepts input that
        // starts with one.
        using var withBom = new MemoryStream([.. Encoding.UTF8.GetPreamble(), .. written.ToArray()]);
        var read = ActivityPackageBindings.Deserialize(withBom);

        using var again = new MemoryStream();
        read.Serialize(again);
        // The second serialization must match the first text exactly, so nothing was lost or
        // changed on the way through.
        Assert.Equal(text, Encoding.UTF8.GetString(again.ToArray()));
        Assert.Equal(["Mail.Read", "Mail.Send"], read.ActivityBindings.Keys);
    }

    [Fact]
    public void LoadAndMergeFrom_KeepsTheInstancesActivitiesAndInheritsOnlyDefaults()
    {
        var instance = new BindingDef { Activities = ["Mail.Send"], DefaultValueSource = ValueSource.Constant, PublishNullValues = true };

        // The instance's Activities win over the JSON's "Other". The sub-binding "s" takes the
        // instance's Constant and True defaults.
        var inherited = instance.LoadAndMergeFrom("""{ "Activities": ["Other"], "Key": "k", "SubBindings": [{ "Key": "s" }] }""");
        // Values stated in the JSON override the instance's defaults, and this applies to the key
        // as well.
        var explicitly = instance.LoadAndMergeFrom("""{ "DefaultValueSource": "Property", "PublishNullValues": false, "Key": "k" }""");

        Assert.Equal(["Mail.Send"], inherited.Activities);
        Assert.Equal(" Constant True k:Constant [ Constant True s:Constant []]", Describe(inherited));
        // Type prints as empty because the JSON sets none, and the missing sub-bindings print as
        // empty brackets.
        Assert.Equal(" Property False k:Property []", Describe(explicitly));
    }
}
