/*
 * Pins down the naming and hashing helpers used for JIT-compiled entity and typed DataTable
 * assemblies. GetSignature turns a set of strings, or a single JSON string, into an alphanumeric
 * digest. GetTypedDataTableObjectHash joins such digests with '|' after an id and a type name. The
 * naming test fixes each string format by example, and the last test shows how EntityAssemblyKey
 * names are made and how keys are compared.
 */
using System.Data;
using UiPath.StudioCommon.CustomEntities;

namespace StudioCommon.Tests;

public class JitAssemblyUtilsTests
{
    /// <summary>
    /// Nested type used to show that GetCsharpFullName joins nesting levels with a dot rather than
    /// the reflection '+'.
    /// </summary>
    public class Outer
    {
        public class Inner;
    }

    [Fact]
    public void GetSignature_IgnoresOrderAndRefusesAnEmptySet()
    {
        // The same members in another order give the same signature, so the input is treated as a
        // set.
        Assert.Equal(JitAssemblyUtils.GetSignature(["b", "a"]), JitAssemblyUtils.GetSignature(["a", "b"]));
        Assert.NotEqual(JitAssemblyUtils.GetSignature(["a"]), JitAssemblyUtils.GetSignature(["a", "b"]));
        Assert.Matches("^[A-Za-z0-9]+$", JitAssemblyUtils.GetSignature(["a"]));
        // An empty set is refused with ArgumentNullException instead of being hashed.
        Assert.Throws<ArgumentNullException>(() => JitAssemblyUtils.GetSignature(Array.Empty<string>()));
    }

    [Fact]
    public void GetTypedDataTableObjectHash_WritesPositionalSegments()
    {
        DataColumn[] schema = [new("a", typeof(int))];
        DataColumn[] rows = [new("x", typeof(string))];
        var schemaDtos = schema.Select(DataColumnDto.FromDataColumn).ToArray();
        var rowDtos = rows.Select(DataColumnDto.FromDataColumn).ToArray();
        var resources = new ResourceManagerDto { ResourceManagerName = "R", ResourceManagerAssemblyName = "A" };
        NestedRowExtensionDto[] nested = [new() { ParentColumnName = "a", Extension = rowDtos[0] }];
        string Sign(string json) => JitAssemblyUtils.GetSignature(json);
        // Every hash starts with the id, the short type name and the schema signature. Later
        // segments follow in fixed positions.
        var head = "id|DataTable|" + Sign(JitAssemblyUtils.GetSchemaJson(schemaDtos));

        Assert.Equal(head, JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schema));
        // An empty rows array with nothing after it adds no segment, so the result matches the
        // three-argument call.
        Assert.Equal(head, JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schema, []));
        Assert.Equal($"{head}|{Sign(JitAssemblyUtils.GetSchemaJson(rowDtos))}", JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schema, rows));
        // When a later segment is present, a missing earlier one is written as the signature of
        // the text "null" so positions stay aligned. For example, absent rows with resources given
        // gives head|S(null)|S(resources).
        Assert.Equal($"{head}|{Sign("null")}|{Sign(JitAssemblyUtils.GetSchemaJson(resources))}",
            JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schema, null, resources));
        // Here an empty rows array counts as missing and writes the same "null" signature.
        Assert.Equal($"{head}|{Sign("null")}|{Sign("null")}|{Sign(JitAssemblyUtils.GetSchemaJson(nested))}",
            JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schemaDtos, [], null, nested));
        // The DataColumn and DTO overloads agree, and an empty nested array hashes the same as
        // null.
        Assert.Equal(JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schemaDtos, rowDtos, resources, []),
            JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schema, rows, resources, null));
        Assert.Equal(JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schemaDtos, rowDtos, resources, nested),
            JitAssemblyUtils.GetTypedDataTableObjectHash("id", typeof(DataTable), schema, rows, resources, nested));
    }

    [Fact]
    public void Names_FollowTheNamingConventions()
    {
        // The entity name is trimmed before ".SWEntities." and the name are appended to the
        // prefix.
        Assert.Equal("App.VM.SWEntities.Orders", JitAssemblyUtils.GetCustomEntitiesAssemblyKeyName("App.VM", " Orders "));
        Assert.Equal("App.VM.SWEntities.Orders.Bundle", JitAssemblyUtils.GetCustomEntitiesNamespace("App.VM", "Orders"));
        // Directory and archive names both embed the hash, with different separators and an added
        // extension.
        Assert.Equal("EntitiesBundle_h1", JitAssemblyUtils.GetDirectoryName("h1"));
        Assert.Equal("EntitiesBundle.h1.zip", CustomTypesConstants.GetEntitiesBundleName("h1"));
        // Only the type name and the assembly simple name remain at every level, including inside
        // the generic argument brackets.
        Assert.Equal("System.Collections.Generic.List`1[[System.Int32, System.Private.CoreLib]], System.Private.CoreLib",
            JitAssemblyUtils.GetAssemblyQualifiedNameWithoutVersion(typeof(List<int>)));
        // DataTypeNameHelper gives the same version-free "type, assembly" form.
        Assert.Equal("System.Int32, System.Private.CoreLib", DataTypeNameHelper.GetName(typeof(int)));
        // Type arguments are written with C# keywords, while the outer type keeps its namespace
        // and drops the `2 arity suffix.
        Assert.Equal("System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>",
            JitAssemblyUtils.GetCsharpFullName(typeof(Dictionary<string, List<int>>)));
        Assert.Equal("StudioCommon.Tests.JitAssemblyUtilsTests.Outer.Inner", JitAssemblyUtils.GetCsharpFullName(typeof(Outer.Inner)));
        // The quote, the backslash and the newline each become a backslash escape.
        Assert.Equal("a\\\"b\\\\c\\n", JitAssemblyUtils.EscapeJson("a\"b\\c\n"));
        Assert.Equal("a\\\"b\\t", JitAssemblyUtils.GetUnquotedCsharpStringLiteral("a\"b\t"));
        // A null input comes back as null.
        Assert.Null(JitAssemblyUtils.GetUnquotedCsharpStringLiteral(null));
    }

    [Fact]
    public void EntityAssemblyKey_NamesAreFreshAndKeysCompareByNameAndHash()
    {
        // The trimmed name is cut to its first 20 characters ("A bundle name longer"), then gets a
        // dot and a suffix that differs on each call.
        var first = EntityAssemblyKey.CreateAssemblyName("  A bundle name longer than twenty ");
        var second = EntityAssemblyKey.CreateAssemblyName("  A bundle name longer than twenty ");

        Assert.StartsWith("A bundle name longer.", first);
        Assert.NotEqual(first, second);
        // A null bundle name falls back to the NoName prefix.
        Assert.StartsWith("NoName.", EntityAssemblyKey.CreateAssemblyName(null));
        var key = new EntityAssemblyKey { Name = "N", Hash = "H", AssemblyName = first };
        // Equality uses only Name and Hash, so the two different assembly names don't matter.
        Assert.True(key == new EntityAssemblyKey { Name = "N", Hash = "H", AssemblyName = second });
        // The copy with AssemblyName cleared has the same hash code, so the hash code also ignores
        // AssemblyName.
        Assert.Equal(key.GetHashCode(), new EntityAssemblyKey(key) { AssemblyName = null }.GetHashCode());
        Assert.True(key != new EntityAssemblyKey { Name = "N", Hash = "other" });
    }
}
