/*
 * Checks the JSON Schema built for automation entry points. One shared automation has a Main.xaml
 * entry point with arguments of many types and all three directions, plus a second entry point
 * with an id, a type and one output. The test compares SchemaFactory's text and object forms, then
 * reads each argument's schema, following $ref links into $defs through Resolve.
 * EntryPointsSchemaGenerator's array form is checked separately. The last tests show which
 * argument types and argument lists are refused, and the error codes that report them.
 */
using System.Activities;
using System.Text.Json;
using System.Text.Json.Nodes;
using UiPath.StudioCommon.JitCustomTypes.Services;
using UiPath.StudioWeb.StudioCommon.EntryPoints;
using UiPath.StudioWeb.StudioCommon.SapIntegration;

namespace StudioCommon.Tests;

public class SchemaFactoryTests
{
    /// <summary>
    /// Plain class whose Obsolete property shows up as deprecated in the object schema.
    /// </summary>
    public class Customer
    {
        public string Name { get; set; }

        [Obsolete]
        public int Age { get; set; }
    }

    /// <summary>
    /// By default an argument is an optional In argument with no default expression.
    /// </summary>
    private static UiPathAutomationArgument Arg(string name, Type type, ArgumentDirection direction = ArgumentDirection.In,
        bool required = false, string defaultValue = null) => new(name, type, direction, required, defaultValue);

    /// <summary>
    /// Main.xaml mixes eight In, two Out and one InOut argument; only count and done are required.
    /// </summary>
    private static readonly UiPathAutomation Automation = new([
        new UiPathAutomationEntryPoint("Main.xaml", [
            Arg("count", typeof(int), required: true),
            Arg("total", typeof(long)),
            Arg("flag", typeof(byte), ArgumentDirection.Out),
            Arg("ratio", typeof(double), defaultValue: "1.5 * rate"),
            Arg("factor", typeof(float), ArgumentDirection.Out),
            Arg("amount", typeof(decimal)),
            Arg("done", typeof(bool), ArgumentDirection.InOut, required: true),
            Arg("label", typeof(string)),
            Arg("at", typeof(DateTime)),
            Arg("on", typeof(DateOnly)),
            Arg("customer", typeof(Customer))
        ]),
        new UiPathAutomationEntryPoint("id-2", "Other.xaml", "action", [Arg("note", typeof(string), ArgumentDirection.Out)])
    ]);

    /// <summary>
    /// A $ref such as "#/$defs/X" is cut after the "#/$defs/" prefix and looked up as
    /// root["$defs"]["X"]. Any other node is returned unchanged.
    /// </summary>
    private static JsonNode Resolve(JsonNode root, JsonNode node) =>
        node["$ref"] is { } reference ? root["$defs"]![reference.GetValue<string>()["#/$defs/".Length..]] : node;

    [Fact]
    public void Schema_DescribesEntryPointsInputsAndOutputs()
    {
        var text = SchemaFactory.GetUiPathAutomationSchemaJson(Automation);
        var root = JsonNode.Parse(text)!;
        var document = JsonSerializer.SerializeToNode(SchemaFactory.GetUiPathAutomationSchema(Automation));

        // The JSON text and the serialized schema object must be the same document.
        Assert.True(JsonNode.DeepEquals(root, document));
        Assert.Equal("https://json-schema.org/draft/2020-12/schema", (string)root["$schema"]);
        Assert.Equal("entry-points.json", (string)root["$id"]);
        var main = root["properties"]!["entryPoints"]!["properties"]!["Main.xaml"]!["properties"]!;
        var inputs = main["inputs"]!;
        var outputs = main["outputs"]!;
        JsonNode Input(string name) => Resolve(root, inputs["properties"]![name]);
        JsonNode Output(string name) => Resolve(root, outputs["properties"]![name]);

        // Inputs take the In and InOut arguments in declaration order, and outputs take the Out
        // and InOut ones, so done appears on both sides.
        Assert.Equal(["count", "total", "ratio", "amount", "done", "label", "at", "on", "customer"],
            inputs["properties"]!.AsObject().Select(p => p.Key));
        Assert.Equal(["flag", "factor", "done"], outputs["properties"]!.AsObject().Select(p => p.Key));
        // Required follows each argument's own flag on each side: done is required on both sides,
        // count only as an input.
        Assert.Equal(["count", "done"], inputs["required"]!.AsArray().Select(n => (string)n));
        Assert.Equal(["done"], outputs["required"]!.AsArray().Select(n => (string)n));

        // Integer types carry their own CLR range. For example, int gives -2147483648 to
        // 2147483647 and byte gives 0 to 255.
        Assert.Equal("""{"type":"integer","minimum":-2147483648,"maximum":2147483647}""", Input("count").ToJsonString());
        Assert.Equal("""{"type":"integer","minimum":-9223372036854775808,"maximum":9223372036854775807}""", Input("total").ToJsonString());
        Assert.Equal("""{"type":"integer","minimum":0,"maximum":255}""", Output("flag").ToJsonString());
        // Decimal and floating types are numbers bounded by their own MinValue and MaxValue;
        // float's bound reads back as a double.
        Assert.Equal("number", (string)Input("amount")["type"]);
        Assert.Equal(decimal.MaxValue, (decimal)Input("amount")["maximum"]);
        Assert.Equal("number", (string)Input("ratio")["type"]);
        Assert.Equal(double.MinValue, (double)Input("ratio")["minimum"]);
        Assert.Equal(double.MaxValue, (double)Input("ratio")["maximum"]);
        // The default expression is kept as text and is not evaluated.
        Assert.Equal("1.5 * rate", (string)Input("ratio")["default"]);
        Assert.Equal(float.MaxValue, (double)Output("factor")["maximum"]);
        Assert.Equal("boolean", (string)Output("done")["type"]);
        // A string gets no bounds and no format.
        Assert.Equal("""{"type":"string"}""", Input("label").ToJsonString());
        // DateTime and DateOnly differ only in their format keyword.
        Assert.Equal("date-time", (string)Input("at")["format"]);
        Assert.Equal("date", (string)Input("on")["format"]);
        var customer = Input("customer");
        Assert.Equal("object", (string)customer["type"]);
        Assert.Equal("string", (string)customer["properties"]!["Name"]!["type"]);
        // Obsolete on a property becomes deprecated: true.
        Assert.True((bool)customer["properties"]!["Age"]!["deprecated"]);

        // Registering the double keywords leaves schemas with bounds readable.
        Assert.Single(new EntitiesBundleFactory().FromJsonSchema("""{"title":"T","properties":{"n":{"type":"integer","minimum":0}}}""").Types);
    }

    [Fact]
    public void GenerateSchema_ListsEntryPointsWithTheirInputAndOutputSchemas()
    {
        // GenerateSchema lists the entry points as an array instead of keying them by file.
        var node = EntryPointsSchemaGenerator.GenerateSchema(Automation);
        var entryPoints = JsonNode.Parse(node.ToJsonString())!["entryPoints"]!.AsArray();

        Assert.Equal(2, entryPoints.Count);
        var main = entryPoints[0]!;
        Assert.Equal("Main.xaml", (string)main["filePath"]);
        // Main.xaml was built without an id, so uniqueId is absent and the type defaults to
        // process.
        Assert.Null(main["uniqueId"]);
        Assert.Equal("process", (string)main["type"]);
        Assert.Equal(["count", "done"], main["input"]!["required"]!.AsArray().Select(n => (string)n));
        Assert.Equal(double.MaxValue, (double)main["input"]!["properties"]!["ratio"]!["maximum"]);
        // TimeOnly maps to the time format.
        Assert.Equal("time", (string)EntryPointsSchemaGenerator.GenerateSchema(new([new UiPathAutomationEntryPoint("T", [Arg("t", typeof(TimeOnly))])]))
            ["entryPoints"]![0]!["input"]!["properties"]!["t"]!["format"]);
        Assert.Equal(["flag", "factor", "done"], main["output"]!["properties"]!.AsObject().Select(p => p.Key));
        // Unlike SchemaFactory's output schema, this output object has no required list, even
        // though done is required.
        Assert.Null(main["output"]!["required"]);
        var other = entryPoints[1]!;
        Assert.Equal(("id-2", "action"), ((string)other["uniqueId"], (string)other["type"]));
        // An entry point with only Out arguments gets no input object but still gets an output
        // object.
        Assert.Null(other["input"]);
        Assert.NotNull(other["output"]);
    }

    [Theory]
    [InlineData(typeof(object))]
    [InlineData(typeof(Array))]
    public void UnsupportedArgumentType_IsRefused(Type type)
    {
        // The valid int argument comes first, so the error shows it names the failing argument
        // rather than the first one.
        var automation = new UiPathAutomation([new UiPathAutomationEntryPoint("Main.xaml", [Arg("ok", typeof(int)), Arg("bad", type)])]);

        var error = Assert.Throws<ArgumentTypeNotSupportedException>(() => SchemaFactory.GetUiPathAutomationSchema(automation));

        // TypeName is the short Type.Name, such as Object or Array.
        Assert.Equal(("Main.xaml", "bad", type.Name), (error.EntryPointName, error.ArgumentName, error.TypeName));
        Assert.Equal(SchemaFactoryErrorCode.ArgumentTypeNotSupported, error.ErrorCode);
    }

    [Fact]
    public void DuplicateArguments_AndOtherFailures_AreReportedWithTheirCodes()
    {
        // Reusing a name is refused even when the second use has a different direction and type.
        var duplicate = new UiPathAutomation([new UiPathAutomationEntryPoint("Main.xaml", [Arg("a", typeof(int)), Arg("a", typeof(string), ArgumentDirection.Out)])]);
        var broken = new UiPathAutomation([new UiPathAutomationEntryPoint("Main.xaml", null)]);

        var error = Assert.Throws<EntryPointArgumentException>(() => SchemaFactory.GetUiPathAutomationSchemaJson(duplicate));
        Assert.Equal(SchemaFactoryErrorCode.DuplicateArguments, error.ErrorCode);
        Assert.Equal(("Main.xaml", "a"), (error.EntryPointName, error.ArgumentName));

        // A null argument list fails with code Unknown, and the original exception is kept as
        // InnerException.
        var unknown = Assert.Throws<SchemaFactoryException>(() => SchemaFactory.GetUiPathAutomationSchemaJson(broken));
        Assert.Equal(SchemaFactoryErrorCode.Unknown, unknown.ErrorCode);
        Assert.NotNull(unknown.InnerException);
    }
}
