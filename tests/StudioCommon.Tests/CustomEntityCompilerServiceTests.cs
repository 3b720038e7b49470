/*
 * Tests compiling an EntitiesBundle into an in-memory assembly, and writing the class text for one
 * entity type. Bundle builds three types. Together they cover inheritance from another entity and
 * from a CLR class, a keyword and collection properties, member access, attributes with type and
 * named arguments, and change notifications. The first test loads the bytes and checks the types
 * by reflection and by setting properties. The second checks input that is refused and a compile
 * that fails. The third checks the exact text produced.
 */
using System.Activities.DesignViewModels;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UiPath.StudioCommon.CustomEntities;
using UiPath.StudioWeb.StudioCommon.GptIntegration;

namespace StudioCommon.Tests;

public class CustomEntityCompilerServiceTests
{
    /// <summary>
    /// A CLR base that already raises the notifications.
    /// </summary>
    public class NotifyingBase : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// NotifyingBase never raises these events itself. The Watched test checks that the
        /// generated subclass still reports its changes through them.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The namespace is "Entities." plus the assembly name, so Options("People") puts the types in
    /// Entities.People, which the lookups by name rely on.
    /// </summary>
    private static CustomDataTypesCompilerOptions Options(string name) =>
        new() { AssemblyName = name, Namespace = "Entities." + name, AvailableReferences = RuntimeReferences.All };

    private static EntityProperty Property(string name, EntityTypeReference type) => new() { Name = name, Type = type };

    private static EntitiesBundle Bundle() => new([
        new EntityType
        {
            // Party holds a C# keyword as a property name, a collection with no chosen generic
            // type, and an internal property whose DefaultValue attribute takes a Type and a
            // string. It also has a private property and a class-level attribute with an enum
            // argument.
            Name = "Party",
            Properties =
            [
                Property("Id", typeof(int)),
                Property("class", typeof(string)),
                new EntityProperty { Name = "Notes", Type = typeof(string), IsCollection = true },
                new EntityProperty
                {
                    Name = "Rank", Type = typeof(int), MemberAccess = EntityMemberAccess.Internal,
                    Attributes = [new EntityAttribute(typeof(DefaultValueAttribute)) { ConstructorArguments = [new(typeof(int)), new("3")] }]
                },
                new EntityProperty { Name = "Secret", Type = typeof(string), MemberAccess = EntityMemberAccess.Private }
            ],
            Attributes = [new EntityAttribute(typeof(EditorBrowsableAttribute)) { ConstructorArguments = [new(EditorBrowsableState.Advanced)] }]
        },
        new EntityType
        {
            Name = "Customer",
            BaseType = "Party",
            GenerateChangeNotifications = true,
            Properties =
            [
                new EntityProperty
                {
                    // The Display attribute passes a resource type as a named argument, so GetName
                    // reads its text from Resources.Display_Name.
                    Name = "Name", Type = typeof(string),
                    Attributes = [new EntityAttribute(typeof(DisplayAttribute))
                    {
                        NamedArguments = [new() { Name = "Name", Value = new("Display_Name") }, new() { Name = "ResourceType", Value = new(typeof(Resources)) }]
                    }]
                },
                new EntityProperty { Name = "Tags", Type = typeof(string), IsCollection = true },
                new EntityProperty { Name = "Codes", Type = typeof(int), IsCollection = true, CollectionGenericType = typeof(HashSet<>) },
                new EntityProperty { Name = "Score", Type = typeof(int), SkipEqualityCheckForChangeNotifications = true }
            ]
        },
        new EntityType
        {
            Name = "Watched", BaseType = typeof(NotifyingBase), GenerateChangeNotifications = true,
            Properties = [Property("Value", typeof(string))]
        }
    ]);

    /// <summary>
    /// A resource type for the DisplayAttribute's named argument.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// "Full name" is the text DisplayAttribute.GetName must return in the first test.
        /// </summary>
        public static string Display_Name => "Full name";
    }

    [Fact]
    public void Compile_GivesLoadableTypesThatNotifyTheirChanges()
    {
        var bundle = Bundle();

        var result = new CustomEntityCompilerService().Compile(bundle, Options("People"));

        // The errors are joined into the failure message so that a failed compile shows its
        // diagnostics.
        Assert.True(result.Success, string.Join("\n", result.CompilationErrors));
        var assembly = Assembly.Load(result.Bytes);
        var party = assembly.GetType("Entities.People.Party")!;
        var customerType = assembly.GetType("Entities.People.Customer")!;
        // Customer's BaseType is the name "Party" within the bundle, and it must resolve to the
        // generated Party type.
        Assert.Equal(party, customerType.BaseType);
        Assert.Equal(EditorBrowsableState.Advanced, party.GetCustomAttribute<EditorBrowsableAttribute>()!.State);
        Assert.NotNull(party.GetProperty("class"));
        Assert.Equal("Full name", customerType.GetProperty("Name")!.GetCustomAttribute<DisplayAttribute>()!.GetName());
        // Notes is on Party, which has no notifications, so it gets List<T>. Tags is on Customer,
        // which generates notifications, so it gets ObservableCollection<T>. A given
        // CollectionGenericType such as HashSet<> is used as it is.
        Assert.Equal(typeof(List<string>), party.GetProperty("Notes")!.PropertyType);
        Assert.Equal(typeof(System.Collections.ObjectModel.ObservableCollection<string>), customerType.GetProperty("Tags")!.PropertyType);
        Assert.Equal(typeof(HashSet<int>), customerType.GetProperty("Codes")!.PropertyType);
        var rank = party.GetProperty("Rank", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // Internal access shows up as a getter scoped to the assembly.
        Assert.True(rank.GetMethod!.IsAssembly);
        // DefaultValueAttribute's Type and string constructor converts "3" to the int 3, so the
        // argument must reach it as typeof(int) and "3".
        Assert.Equal(3, rank.GetCustomAttribute<DefaultValueAttribute>()!.Value);
        Assert.True(party.GetProperty("Secret", BindingFlags.Instance | BindingFlags.NonPublic)!.GetMethod!.IsPrivate);

        // dynamic lets the test set properties on a type it only knows at run time.
        dynamic customer = Activator.CreateInstance(customerType)!;
        var events = new List<string>();
        ((INotifyPropertyChanging)customer).PropertyChanging += (_, e) => events.Add($"changing {e.PropertyName} {((ITuple)e)[0]}>{((ITuple)e)[1]}");
        ((INotifyPropertyChanged)customer).PropertyChanged += (_, e) => events.Add($"changed {e.PropertyName} {((ITuple)e)[0]}>{((ITuple)e)[1]}");
        customer.Name = "Ada";
        customer.Name = "Ada";
        customer.Score = 0;
        customer.Id = 4;
        Assert.Equal(("Ada", 4), ((string)customer.Name, (int)customer.Id));
        // The first Name set goes from null, printed empty, to Ada, and the repeat raises nothing.
        // Score raises 0>0 because its equality check is skipped. Id raises nothing because Party
        // generates no notifications.
        Assert.Equal(["changing Name >Ada", "changed Name >Ada", "changing Score 0>0", "changed Score 0>0"], events);

        // Watched derives from NotifyingBase, which already declares both events, and setting
        // Value must still raise them.
        var watched = (NotifyingBase)Activator.CreateInstance(assembly.GetType("Entities.People.Watched")!)!;
        var watchedEvents = new List<string>();
        watched.PropertyChanging += (_, e) => watchedEvents.Add("changing " + e.PropertyName);
        watched.PropertyChanged += (_, e) => watchedEvents.Add($"changed {e.PropertyName} {((ITuple)e)[1]}");
        ((dynamic)watched).Value = "v";
        Assert.Equal(["changing Value", "changed Value v"], watchedEvents);

        // The generated assembly also holds a CompilerConfiguration type in the global namespace.
        // Its static methods give back the bundle and the options as JSON.
        var configuration = assembly.GetType("CompilerConfiguration")!;
        // The bundle JSON must equal Json.NET's default serialization of the same bundle.
        Assert.Equal(JsonConvert.SerializeObject(bundle), configuration.GetMethod("GetBundleJson")!.Invoke(null, null));
        Assert.Contains("\"AssemblyName\":\"People\"", (string)configuration.GetMethod("GetCompilerOptionsJson")!.Invoke(null, null)!);
    }

    [Fact]
    public void Compile_RefusesBadInputAndReportsCompileErrors()
    {
        var service = new CustomEntityCompilerService();
        // Builds a bundle with one type and one property, so each case changes only the part under
        // test.
        EntitiesBundle Single(string typeName, string propertyName, EntityTypeReference type) =>
            new([new EntityType { Name = typeName, Properties = [Property(propertyName, type)] }]);

        // A type name that starts with a digit, a property name with a hyphen, an empty bundle and
        // references without netstandard are each refused up front with ArgumentException.
        Assert.Throws<ArgumentException>(() => service.Compile(Single("1Bad", "Id", typeof(int)), Options("A")));
        Assert.Throws<ArgumentException>(() => service.Compile(Single("Good", "a-b", typeof(int)), Options("A")));
        Assert.Throws<ArgumentException>(() => service.Compile(new EntitiesBundle([]), Options("A")));
        Assert.Throws<ArgumentException>(() => service.Compile(Single("Good", "Id", typeof(int)),
            Options("A") with { AvailableReferences = RuntimeReferences.Without("netstandard") }));

        // A reference to an unknown entity name passes the checks but fails to compile. Success is
        // false, Bytes is null, CS0246 (type not found) is reported, and the generated syntax tree
        // is still returned.
        var failed = service.Compile(Single("Good", "Other", "Missing"), Options("A"));

        Assert.False(failed.Success);
        Assert.Null(failed.Bytes);
        Assert.Contains(failed.CompilationErrors, d => d.Id == "CS0246");
        Assert.Contains("public Missing Other", failed.SyntaxTree.ToString());
    }

    [Fact]
    public void GenerateEntityDefinition_GivesTheClassText()
    {
        var type = new EntityType { Name = "Point", Properties = [Property("X", typeof(int)), Property("Label", typeof(string))] };

        var text = new GptDefinitionGenerator().GenerateEntityDefinition(type);

        // The expected text has the CompilerGenerated attribute qualified with global:: and uses
        // C# keywords for int and string. Line endings are normalized so the comparison holds on
        // any platform.
        Assert.Equal("""
            [global::System.Runtime.CompilerServices.CompilerGenerated]
            public class Point
            {
                public int X { get; set; }
                public string Label { get; set; }
            }
            """, text.ReplaceLineEndings("\n"));
    }
}
