/*
 * Checks how JIT assembly compile commands are ordered by the assemblies their entity bundles
 * reference. The Bundle and Command helpers build one-property bundles and commands whose key name
 * and assembly name are the same. The first test compiles a real bundle, so that a second bundle
 * can use its type directly and a third can name it in an assembly-qualified string, and then
 * sorts them all. The second test gives a two-command cycle and malformed names, then reads the
 * failure fields.
 */
using System.Activities.DesignViewModels;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UiPath.StudioCommon.CustomEntities;

namespace StudioCommon.Tests;

public class JitAssemblySchemaHelperTests
{
    /// <summary>
    /// Each bundle holds one type with one property named Value, so its references come only from
    /// propertyType and from the attribute types and arguments.
    /// </summary>
    private static EntitiesBundle Bundle(string name, EntityTypeReference propertyType, params EntityAttribute[] attributes) =>
        new([new EntityType { Name = name, Properties = [new EntityProperty { Name = "Value", Type = propertyType, Attributes = attributes }] }]);

    /// <summary>
    /// Commands built without a bundle get null BundleOptions and so carry no references of their
    /// own.
    /// </summary>
    private static JitAssemblyCompilerCommand Command(string assemblyName, EntitiesBundle bundle = null) => new()
    {
        EntityAssemblyKey = new EntityAssemblyKey { Name = assemblyName, AssemblyName = assemblyName },
        BundleOptions = bundle is null ? null : new BundleOptionsDto { BundleName = assemblyName, Hash = "h", EntitiesBundle = bundle }
    };

    [Fact]
    public void SortCommands_PutsABundleAfterTheBundleItsTypesComeFrom()
    {
        var baseBundle = Bundle("Address", typeof(string));
        // Base.Entities has to exist as a loadable assembly so that Base.Address can be used as a
        // real Type in the next bundle.
        var compiled = new CustomEntityCompilerService().Compile(baseBundle,
            new CustomDataTypesCompilerOptions { AssemblyName = "Base.Entities", Namespace = "Base", AvailableReferences = RuntimeReferences.All });
        var address = Assembly.Load(compiled.Bytes).GetType("Base.Address")!;
        var byType = Bundle("Customer", address);
        // The Order bundle reaches Base.Entities only through the string "Base.AddressConverter,
        // Base.Entities", so the sorter must take the assembly name out of that text.
        var byTypeName = Bundle("Order", typeof(int), new EntityAttribute(typeof(TypeConverterAttribute))
        {
            ConstructorArguments = [new("Base.AddressConverter, Base.Entities") { Type = typeof(EntityTypeReference) }]
        });
        var coreLib = typeof(int).Assembly.GetName().Name!;
        JitAssemblyCompilerCommand[] commands = [Command("Orders", byTypeName), Command("Other"), Command("Customers", byType), Command("Base.Entities", baseBundle), Command(coreLib)];

        var result = JitAssemblySchemaHelper.SortCommandsByDependencies(new JitAssemblySchema { JitAssemblyCompilerCommands = [.. commands] });

        Assert.True(result.Success);
        Assert.True(result.SortWasPerformed);
        // Base.Entities moves to the front and its two dependents keep their input order. The
        // bundle-less Other and coreLib commands follow, and coreLib stays last even though the
        // Order bundle's property is an int.
        Assert.Equal(["Base.Entities", "Orders", "Customers", "Other", coreLib], result.SortedCommands.Select(c => c.EntityAssemblyKey.AssemblyName));
        // Order() compares the two sets regardless of sequence. The converter string, the int
        // property and the attribute type each supply one name.
        Assert.Equal(new[] { "Base.Entities", coreLib, typeof(TypeConverterAttribute).Assembly.GetName().Name }.Order(),
            JitAssemblySchemaHelper.GetReferencedAssemblyNamesWithoutLoading(byTypeName).Order());
        // Asserts that converting the options and creating the bundle hands back the very instance
        // that was put in.
        Assert.Same(byType, commands[2].BundleOptions.ConvertToBundleOptions().CreateBundle().Result);
    }

    [Fact]
    public void SortCommands_ReportsCyclesAndInvalidNames()
    {
        var coreLib = typeof(int).Assembly.GetName().Name!;
        var json = typeof(JObject).Assembly.GetName().Name!;
        JitAssemblyCompilerCommand[] cyclic = [Command(json, Bundle("A", typeof(int))), Command(coreLib, Bundle("B", typeof(JObject))), Command("Other")];

        var result = JitAssemblySchemaHelper.SortCommandsByDependencies(new JitAssemblySchema { JitAssemblyCompilerCommands = [.. cyclic] });

        Assert.False(result.Success);
        // The cycle path repeats its start. json needs coreLib for its int property, and coreLib
        // needs json for JObject.
        Assert.Equal([json, coreLib, json], result.Cycle);
        // On failure the commands come back in their input order.
        Assert.Equal([json, coreLib, "Other"], result.SortedCommands.Select(c => c.EntityAssemblyKey.AssemblyName));

        var empty = JitAssemblySchemaHelper.SortCommandsByDependencies(new JitAssemblySchema { JitAssemblyCompilerCommands = [Command("A"), Command("")] });
        // The index in the message is zero-based, so index 1 is the second command, the one with
        // the empty name.
        Assert.Equal("Empty assembly name for JIT command with index 1", empty.ErrorMessage);
        // A duplicate name stops the helper before any sorting, so SortWasPerformed stays false.
        var duplicate = JitAssemblySchemaHelper.SortCommandsByDependencies(new JitAssemblySchema { JitAssemblyCompilerCommands = [Command("A"), Command("A")] });
        Assert.Equal("Duplicate assembly name in JIT commands: A", duplicate.ErrorMessage);
        Assert.False(duplicate.SortWasPerformed);
    }
}
