/*
 * Tests building entity bundles from a JSON sample and from a JSON Schema, and the errors for
 * samples the factory refuses. Each nested object shape becomes its own entity type, named after
 * the property that holds it. The factory's message localizer is shared, so parallel test runs are
 * turned off. The localization test also builds a default factory afterwards so later tests see
 * the default messages.
 */
using System.Activities.DesignViewModels;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UiPath.StudioCommon.JitCustomTypes.Services;

// The factory's message localizer is shared by every factory, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StudioCommon.Tests;

public class EntitiesBundleFactoryTests
{
    /// <summary>
    /// The sample has one value of each JSON kind, plus a nested object, an array of objects, a
    /// name with a space, and an object whose only property has the same name as the object.
    /// </summary>
    private const string Sample = """
        {
          "name": "Ada", "age": 36, "score": 1.5, "vip": true, "since": "2024-01-02T00:00:00", "nothing": null,
          "tags": ["a", "b"], "first name": "x",
          "address": { "city": "Paris" },
          "orders": [{ "id": 1, "total": 2.5 }, { "id": 2, "total": null }],
          "level": { "level": 1 }
        }
        """;

    /// <summary>
    /// Gives a property's CLR type name or entity name, with [] added for collections, for example
    /// "orders[]".
    /// </summary>
    private static string Shape(EntityProperty p) =>
        (p.Type.ClrType?.Name ?? p.Type.DefinitionName) + (p.IsCollection ? "[]" : "");

    [Fact]
    public void FromJToken_GivesOneTypePerObjectShape()
    {
        var bundle = new EntitiesBundleFactory().FromJToken(JToken.Parse(Sample), "Customer");

        var types = bundle.Types.ToDictionary(t => t.Name, t => t.Properties.ToDictionary(p => p.Name));
        // The "level" object has a property also named level, and its type is named levelClrType.
        Assert.Equal(["Customer", "address", "orders", "levelClrType"], types.Keys);
        // Scalar values become Nullable`1, a null value becomes Object, and the tags array becomes
        // a String collection.
        Assert.Equal(["String", "Nullable`1", "Nullable`1", "Nullable`1", "Nullable`1", "Object", "String[]", "String", "address", "orders[]", "levelClrType"],
            types["Customer"].Values.Select(Shape));
        Assert.Equal([typeof(int?), typeof(double?), typeof(bool?), typeof(DateTime?)],
            new[] { "age", "score", "vip", "since" }.Select(n => types["Customer"][n].Type.ClrType));
        // total is 2.5 in one order and null in the other, and it still maps to double?.
        Assert.Equal(typeof(double?), types["orders"]["total"].Type.ClrType);
        Assert.Equal(typeof(int?), types["levelClrType"]["level"].Type.ClrType);

        // The space makes the name invalid, so the property is renamed first_20_name. Both
        // attributes keep the original JSON name.
        var renamed = types["Customer"]["first_20_name"];
        Assert.Equal([typeof(JsonPropertyAttribute), typeof(DisplayNameAttribute)], renamed.Attributes.Select(a => a.Type.ClrType));
        Assert.All(renamed.Attributes, a => Assert.Equal("first name", a.ConstructorArguments.Single().Value));

        // A root array of objects merges all their properties into one type. With no bundle name,
        // that type is named Json plus six hexadecimal digits.
        var unnamed = new EntitiesBundleFactory().FromJToken(JToken.Parse("""[{ "a": 1 }, { "a": 2, "b": "x" }]"""));
        var root = Assert.Single(unnamed.Types);
        Assert.Matches("^Json[0-9a-f]{6}$", root.Name);
        Assert.Equal(["a", "b"], root.Properties.Select(p => p.Name));
    }

    /// <summary>
    /// Each sample triggers one refusal. A bare number gives the same empty-root message as an
    /// empty object.
    /// </summary>
    [Theory]
    [InlineData("5", "Root JSON element must not be empty, at least one child element is required.")]
    [InlineData("{}", "Root JSON element must not be empty, at least one child element is required.")]
    [InlineData("""[{ "a": 1 }, 2]""", "The root JSON element must be a uniform array of objects.")]
    [InlineData("""[{ "a": 1 }, { "a": "x" }]""", "Property '[0].a' has conflicting property types.")]
    [InlineData("""{ "a": [1, "x"] }""", "Property 'a' of array type is not uniform. Some array items have conflicting types.")]
    [InlineData("""{ "a": [[1]] }""", "Property 'a[0]': nested arrays are not supported.")]
    public void FromJToken_RefusesUnsupportedSamples(string json, string message)
    {
        var error = Assert.Throws<FormatException>(() => new EntitiesBundleFactory().FromJToken(JToken.Parse(json), "Bundle"));

        Assert.Equal(message, error.Message);
    }

    [Fact]
    public void FromJToken_LocalizesMessagesThroughTheFactorysLocalizer()
    {
        // The localizer maps a message code to a format string in which {0} is the bundle name.
        // Returning null falls back to the built-in English message, as the second assertion
        // shows.
        var factory = new EntitiesBundleFactory(code => code == "EntitiesBundleFactory_EmptyRootElement" ? "Vide: {0}" : null);
        try
        {
            Assert.Equal("Vide: Bundle", Assert.Throws<FormatException>(() => factory.FromJToken(new JObject(), "Bundle")).Message);
            Assert.StartsWith("The root JSON element must be",
                Assert.Throws<FormatException>(() => factory.FromJToken(JToken.Parse("""[{ "a": 1 }, 2]"""), "Bundle")).Message);
        }
        finally
        {
            // Building a factory without a localizer replaces the shared one, so later tests get
            // the default messages again.
            _ = new EntitiesBundleFactory();
        }
    }

    [Fact]
    public void FromJsonSchema_MapsTitleAndPropertyTypes()
    {
        const string schema = """
            {
              "title": "Order", "type": "object",
              "properties": {
                "id": { "type": "integer" }, "total": { "type": "number" }, "note": { "type": "string" },
                "paid": { "type": "boolean" }, "meta": { "type": "object" }, "codes": { "type": "array", "items": { "type": "integer" } },
                "grid": { "type": "array", "items": { "type": "array" } }, "any": { }
              }
            }
            """;
        var factory = new EntitiesBundleFactory();

        var order = Assert.Single(factory.FromJsonSchema(schema).Types);

        Assert.Equal("Order", order.Name);
        // The base type is object, not null.
        Assert.Equal(typeof(object), order.BaseType.ClrType);
        // integer, number, string, boolean and object map directly. An array of integers gives
        // int[], an array of untyped arrays gives object[][], and a property with no type gives
        // object.
        Assert.Equal([typeof(int), typeof(double), typeof(string), typeof(bool), typeof(object), typeof(int[]), typeof(object[][]), typeof(object)],
            order.Properties.Select(p => p.Type.ClrType));
        // A bundle name overrides the schema's title.
        Assert.Equal("Purchase", factory.FromJsonSchema(schema, "Purchase").Types.Single().Name);
        // The space in the title is renamed the same way as in sample property names.
        Assert.Equal("Order_20_Line", factory.FromJsonSchema("""{ "title": "Order Line" }""").Types.Single().Name);
        // A schema with neither a title nor a bundle name is refused with MissingMemberException.
        Assert.Throws<MissingMemberException>(() => factory.FromJsonSchema("""{ "type": "object" }"""));
    }
}
