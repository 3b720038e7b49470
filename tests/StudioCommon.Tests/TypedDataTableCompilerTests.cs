/*
 * Compiles typed DataTable and DataRow classes with TypedDataTableCompiler against the runtime
 * reference map, then loads the bytes and uses the generated types through dynamic calls and
 * reflection. CompileV3 takes a schema, row extensions, nested extensions and a resource manager.
 * It also embeds metadata, which DataTableCodeGenerationMetadata reads back from the assembly.
 * CompileV2 and Compile take ready-made C# code, and ListLogger captures what they log when they
 * fail. The last tests cover a reference map without System.Data.Common and the Scriban templates.
 */
using System.Activities.ViewModels.Interfaces;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using Microsoft.Extensions.Logging;
using UiPath.StudioCommon;
using UiPath.StudioCommon.CustomEntities;

namespace StudioCommon.Tests;

public class TypedDataTableCompilerTests
{
    /// <summary>
    /// Keeps every entry together with its formatted message, so a test can check both the level
    /// and the text.
    /// </summary>
    private sealed class ListLogger : ILogger
    {
        public List<(LogLevel Level, string Message)> Entries { get; } = [];

        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
            Entries.Add((logLevel, formatter(state, exception)));
    }

    /// <summary>
    /// Extended properties carry per-column metadata such as a display name, a description, a
    /// category or a resource key.
    /// </summary>
    private static DataColumn Column(string name, Type type, params (string Key, string Value)[] properties)
    {
        var column = new DataColumn(name, type);
        foreach (var (key, value) in properties)
            column.ExtendedProperties[key] = value;
        return column;
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Orders")]
    public void CompileV3_GivesATypedTableWhoseMetadataReadsBack(string bundleName)
    {
        // The Name, Description and Category properties of the Name column become display
        // attributes on the row property. The NameKey of First Name is a resource key.
        DataColumn[] schema =
        [
            Column("Name", typeof(string), ("Name", "Customer name"), ("Description", "Who ordered"), ("Category", "Main")),
            Column("Count", typeof(int)),
            Column("At", typeof(DateTime)),
            Column("First Name", typeof(string), ("NameKey", "ViewModelConstructorFailed"))
        ];
        DataColumn[] rowExtensions = [Column("Note", typeof(string))];
        // A nested extension adds a column named parent plus extension, here Name + Code =
        // NameCode.
        NestedRowExtension[] nested = [new() { ParentColumnName = "Name", Extension = Column("Code", typeof(int)) }];
        var resourceManager = new ResourceManagerDto
        {
            ResourceManagerName = "UiPath.StudioWeb.StudioCommon.Properties.Resource",
            ResourceManagerAssemblyName = typeof(Templates).Assembly.GetName().Name
        };
        // The quote in Hash checks that values are escaped when written into generated code. With
        // a null bundle name the assembly is named just Typed.
        var compilerParams = new TypedDataTableCompilerParamsV3
        {
            AssemblyName = "Typed" + bundleName, Id = 7, IdRef = "ref-7", Hash = "h\"1", Schema = schema,
            RowExtensionProperties = rowExtensions, NestedRowExtensionProperties = nested, ResourceManager = resourceManager,
            Namespace = "Generated.Tables", BundleName = bundleName, DataTableName = "OrdersTable", DataRowName = "OrderRow"
        };

        var result = new TypedDataTableCompiler(new ListLogger(), RuntimeReferences.All).CompileV3(compilerParams);

        Assert.True(result.Success, string.Join("\n", result.CompilationErrors));
        var assembly = Assembly.Load(result.Bytes);
        var rowType = assembly.GetType("Generated.Tables.OrderRow")!;
        dynamic table = Activator.CreateInstance(assembly.GetType("Generated.Tables.OrdersTable")!)!;
        // Columns come in this order: schema first, then row extensions, then nested extensions.
        Assert.Equal(["Name", "Count", "At", "First Name", "Note", "NameCode"],
            ((DataTable)table).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        dynamic row = table.NewRow();
        // The space in "First Name" becomes an underscore in the property name, while the column
        // keeps its space.
        row.First_Name = "Ann";
        row.Count = 3;
        row.NameCode = 5;
        ((DataTable)table).Rows.Add(row);
        Assert.Equal(("Ann", 3, 5), ((string)table[0].First_Name, (int)table[0].Count, (int)table[0].NameCode));
        // Columns that were never set read back as default(DateTime) and null rather than failing.
        Assert.Equal(default(DateTime), (DateTime)table[0].At);
        Assert.Null((string)table[0].Note);

        var properties = TypeDescriptor.GetProperties(rowType);
        Assert.Equal(("Customer name", "Who ordered", "Main"), (properties["Name"]!.DisplayName, properties["Name"]!.Description, properties["Name"]!.Category));
        // The NameKey value is resolved through the resource manager named in ResourceManagerDto,
        // so the display name is the resource text.
        Assert.Equal("The properties view model of this activity could not be created.", properties["First_Name"]!.DisplayName);

        var metadata = new DataTableCodeGenerationMetadata(assembly);
        Assert.Equal(new Version(1, 0, 0, 0), metadata.GeneratorVersion);
        Assert.NotNull(metadata.GenerationKind);
        Assert.Equal((7, "ref-7", "h\"1"), (metadata.Id, metadata.IdRef, metadata.Hash));
        // Each stored metadata schema equals the JSON that GetSchemaJson gives for the input, so
        // it can be checked against a fresh computation.
        Assert.Equal(JitAssemblyUtils.GetSchemaJson(schema), metadata.Schema);
        Assert.Equal(JitAssemblyUtils.GetSchemaJson(rowExtensions), metadata.RowExtensionPropertiesSchema);
        Assert.Equal(JitAssemblyUtils.GetSchemaJson(nested), metadata.NestedRowExtensionPropertiesSchema);
        Assert.Equal(JitAssemblyUtils.GetSchemaJson(resourceManager), metadata.ResourceManagerSchema);
        Assert.Equal(("Generated.Tables", bundleName, "OrdersTable", "OrderRow"),
            (metadata.Namespace, metadata.BundleName, metadata.DataTableName, metadata.DataRowName));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Keywords")]
    public void CompileV3_CompilesKeywordColumnsAndAColumnNamedResources(string bundleName)
    {
        // An empty Namespace puts the generated types in System.Data, as the type lookups below
        // show.
        var compilerParams = new TypedDataTableCompilerParamsV3
        {
            AssemblyName = "Keywords" + bundleName, Namespace = "", BundleName = bundleName, DataTableName = "KeywordTable", DataRowName = "KeywordRow",
            Schema = [Column("class", typeof(string)), Column("event", typeof(int)), Column("Resources", typeof(string), ("NameKey", "ViewModelConstructorFailed"))],
            ResourceManager = new ResourceManagerDto
            {
                ResourceManagerName = "UiPath.StudioWeb.StudioCommon.Properties.Resource",
                ResourceManagerAssemblyName = typeof(Templates).Assembly.GetName().Name
            }
        };

        var result = new TypedDataTableCompiler(new ListLogger(), RuntimeReferences.All).CompileV3(compilerParams);

        Assert.True(result.Success, string.Join("\n", result.CompilationErrors));
        var assembly = Assembly.Load(result.Bytes);
        var rowType = assembly.GetType("System.Data.KeywordRow")!;
        var table = (DataTable)Activator.CreateInstance(assembly.GetType("System.Data.KeywordTable")!)!;
        var row = table.NewRow();
        // Reflection names have no C# escaping, so the keyword columns are found as class and
        // event.
        rowType.GetProperty("class")!.SetValue(row, "A");
        rowType.GetProperty("event")!.SetValue(row, 2);
        // A column named Resources is set like any other column and still gets its display name
        // from the resource manager.
        rowType.GetProperty("Resources")!.SetValue(row, "R");
        Assert.Equal(["A", 2, "R"], row.ItemArray);
        Assert.Equal("The properties view model of this activity could not be created.",
            TypeDescriptor.GetProperties(rowType)["Resources"]!.DisplayName);
    }

    [Fact]
    public void CompileV2_ReturnsBytesOrLoggedDiagnostics()
    {
        var logger = new ListLogger();
        var compiler = new TypedDataTableCompiler(logger, RuntimeReferences.All);

        // Valid code yields bytes and logs nothing.
        Assert.NotNull(compiler.Compile(new TypedDataTableCompilerParams { AssemblyName = "Ok", Code = "public class A { }" }));
        Assert.Empty(logger.Entries);

        // A syntax error gives no bytes but keeps the parsed tree and the diagnostics. It also
        // logs one Error entry that contains the id of the first diagnostic.
        var broken = compiler.CompileV2(new TypedDataTableCompilerParams { AssemblyName = "Broken", Code = "public class A { int }" });
        Assert.False(broken.Success);
        Assert.Null(broken.Bytes);
        Assert.NotNull(broken.SyntaxTree);
        Assert.Contains(broken.CompilationErrors, d => d.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error);
        var (level, message) = Assert.Single(logger.Entries);
        Assert.Equal(LogLevel.Error, level);
        Assert.Contains(broken.CompilationErrors.First().Id, message);

        // Empty code fails before any syntax tree is made.
        var empty = compiler.CompileV2(new TypedDataTableCompilerParams { AssemblyName = "Empty", Code = "" });
        Assert.False(empty.Success);
        Assert.Null(empty.SyntaxTree);
    }

    [Fact]
    public void Compile_RefusesAReferenceMissingFromTheMap()
    {
        // System.Data.Common is required from the map even for code that never uses it, and a map
        // without it makes the compiler throw ArgumentException.
        var compiler = new TypedDataTableCompiler(new ListLogger(), RuntimeReferences.Without("System.Data.Common"));

        Assert.Throws<ArgumentException>(() => compiler.CompileV2(new TypedDataTableCompilerParams { AssemblyName = "A", Code = "class A { }" }));
    }

    [Fact]
    public void Templates_AreScribanTemplates()
    {
        string[] texts = [Templates.TypedDataTable, Templates.TypedDataRow, Templates.TypedDataTableAndRowWithExtensions,
            Templates.TypedDataTableAndRowWithExtensionsV3, Templates.TypedDataTableAndRowWithExtensionsV3_WithBundle];

        // Each template must parse without Scriban errors; rendering is not checked here.
        Assert.All(texts, text => Assert.False(Scriban.Template.Parse(text).HasErrors));
    }
}
