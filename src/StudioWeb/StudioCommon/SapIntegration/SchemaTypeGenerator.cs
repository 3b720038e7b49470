/*
 * Builds CLR types at runtime that mirror an automation's entry points for schema generation. Root
 * has a mainEntryPoint string and an entryPoints object, with one property per entry point. Each
 * entry point has inputs and outputs objects, with one property per argument. Child types are
 * finished with CreateType before a parent uses them, and Root is finished last.
 */
using System.Activities;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json.Serialization;
using UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

internal static class SchemaTypeGenerator
{
    public const string CollectionNamePrefix = "CollectionProperty";

    public const string EntryPointNamePrefix = "EntryPoint";

    public const string EntryPointsName = "EntryPoints";
    public const string RootName = "Root";

    public static CreateSchemaResult CreateSchemaType(UiPathAutomation automation)
    {
        var moduleBuilder = TypeBuilderHelpers.CreateModuleBuilder(nameof(SchemaTypeGenerator));

        var rootTypeBuilder = moduleBuilder.DefineType(RootName, TypeAttributes.Public);

        // Entry points are numbered in enumeration order as EntryPoint0, EntryPoint1 and so on.
        // The real Name appears only as a JSON name, so a name such as Main.xaml never becomes a
        // CLR member name.
        var count = 0;
        var entryPointsTypeBuilder = moduleBuilder.DefineType(EntryPointsName, TypeAttributes.Public);
        var entryPointTypes = new List<EntryPointTypeInfo>();

        foreach (var entryPoint in automation.EntryPoints)
        {
            var typeName = EntryPointNamePrefix + count.ToString();
            var typeInfo = CreateEntryPointType(moduleBuilder, entryPoint, typeName);
            // A null or empty Name attaches no JSON name, so the property keeps its generated name
            // EntryPointN.
            TypeBuilderHelpers.CreateProperty(entryPointsTypeBuilder, typeName, typeInfo.EntryPointType,
                entryPoint.Name);
            entryPointTypes.Add(typeInfo);
            count++;
        }

        TypeBuilderHelpers.CreateProperty(rootTypeBuilder, "mainEntryPoint", typeof(string));

        var entryPointsType = entryPointsTypeBuilder.CreateType()!;

        TypeBuilderHelpers.CreateProperty(rootTypeBuilder, "entryPoints", entryPointsType);

        return new CreateSchemaResult(rootTypeBuilder.CreateType()!, entryPointTypes);
    }

    /// <summary>
    /// InOut arguments appear under both directions. With A In, B Out and C InOut, In yields A and
    /// C, and Out yields B and C.
    /// </summary>
    internal static IList<UiPathAutomationArgument> GetArguments(UiPathAutomationEntryPoint entryPoint,
        ArgumentDirection uniqueDirection)
    {
        return entryPoint.Arguments
            .Where(a => a.Direction == uniqueDirection || a.Direction == ArgumentDirection.InOut)
            .ToList();
    }

    private static Type CreateArgumentCollectionType(ModuleBuilder moduleBuilder, string typeName,
        UiPathAutomationEntryPoint entryPoint, ArgumentDirection uniqueDirection)
    {
        // The direction is appended to the name, giving EntryPoint0In and EntryPoint0Out.
        var typeBuilder = moduleBuilder.DefineType(typeName + uniqueDirection);
        var count = 0;

        var arguments = GetArguments(entryPoint, uniqueDirection);

        foreach (var argument in arguments)
        {
            // Properties are named CollectionProperty0, 1 and so on in argument order. Each
            // carries the argument name as its JSON name, plus the default expression when there
            // is one.
            TypeBuilderHelpers.CreateProperty(typeBuilder, CollectionNamePrefix + count++,
                argument.Type,
                argument.Name,
                argument.DefaultValueExpression);
        }

        return typeBuilder.CreateType()!;
    }

    private static EntryPointTypeInfo CreateEntryPointType(ModuleBuilder moduleBuilder,
        UiPathAutomationEntryPoint entryPoint, string typeName)
    {
        var typeBuilder = moduleBuilder.DefineType(typeName);
        var inputType = CreateArgumentCollectionType(moduleBuilder, typeName, entryPoint, ArgumentDirection.In);
        TypeBuilderHelpers.CreateProperty(typeBuilder, "inputs", inputType);
        var outputType = CreateArgumentCollectionType(moduleBuilder, typeName, entryPoint, ArgumentDirection.Out);
        TypeBuilderHelpers.CreateProperty(typeBuilder, "outputs", outputType);
        return new(entryPoint, typeBuilder.CreateType()!, inputType, outputType);
    }
}

internal sealed record EntryPointTypeInfo(
    UiPathAutomationEntryPoint EntryPoint,
    Type EntryPointType,
    Type InputType,
    Type OutputType);

internal sealed record CreateSchemaResult(
    Type RootType,
    IReadOnlyCollection<EntryPointTypeInfo> EntryPointTypes);
