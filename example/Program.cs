// Builds entity types from a JSON sample, compiles them and prints the compiled types.
// Usage: dotnet run --project example -- <sample.json> [bundle name]
using System.Activities.DesignViewModels;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json.Linq;
using UiPath.StudioCommon.CustomEntities;
using UiPath.StudioCommon.JitCustomTypes.Services;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: <sample.json> [bundle name]");
    // Exit code 2 marks a usage error. Exit code 1 means the sample was rejected or compilation
    // failed, and 0 means success.
    return 2;
}

var sample = JToken.Parse(File.ReadAllText(args[0]));
var factory = new EntitiesBundleFactory();
EntitiesBundle bundle;
try
{
    // The optional second argument is passed as the bundle name. A sample the factory cannot turn
    // into types throws FormatException, whose message is printed before exiting with code 1.
    bundle = args.Length > 1 ? factory.FromJToken(sample, args[1]) : factory.FromJToken(sample);
}
catch (FormatException exception)
{
    Console.Error.WriteLine(exception.Message);
    return 1;
}

// The compiler resolves references through the caller's map: here the runtime's own assemblies.
var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
    .DistinctBy(Path.GetFileNameWithoutExtension)
    .ToDictionary(Path.GetFileNameWithoutExtension, path => (MetadataReference)MetadataReference.CreateFromFile(path));
// The first generated type's name supplies both the assembly name and the namespace of the
// compiled output.
var bundleName = bundle.Types[0].Name;
var result = new CustomEntityCompilerService().Compile(bundle, new CustomDataTypesCompilerOptions
{
    AssemblyName = EntityAssemblyKey.CreateAssemblyName(bundleName),
    Namespace = JitAssemblyUtils.GetCustomEntitiesNamespace("Example", bundleName),
    AvailableReferences = references
});

// On failure, nothing is loaded and each compiler diagnostic goes to standard error.
if (!result.Success)
{
    foreach (var diagnostic in result.CompilationErrors)
        Console.Error.WriteLine(diagnostic);
    return 1;
}

// Loads the compiled image into this process so reflection can list each public type and its
// public properties, with C# type names.
var assembly = Assembly.Load(result.Bytes);
foreach (var type in assembly.GetExportedTypes())
{
    Console.WriteLine(type.FullName);
    foreach (var property in type.GetProperties())
        Console.WriteLine($"    {JitAssemblyUtils.GetCsharpFullName(property.PropertyType)} {property.Name}");
}

return 0;
