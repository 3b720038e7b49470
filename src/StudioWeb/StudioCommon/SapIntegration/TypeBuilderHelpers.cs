/*
 * Creates collectible dynamic assemblies and adds plain read/write properties to TypeBuilders. It
 * can decorate a property with a JSON name and a default expression, which SchemaTypeGenerator
 * uses to shape its runtime types.
 */
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json.Serialization;
using UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

internal static class TypeBuilderHelpers
{
    public static ModuleBuilder CreateModuleBuilder(string moduleName)
    {
        var assemblyName = new AssemblyName(moduleName);
        // RunAndCollect lets the runtime unload the assembly once nothing references its types.
        var assembly = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndCollect);

        return assembly.DefineDynamicModule(moduleName);
    }

    public static void CreateProperty(TypeBuilder typeBuilder, string propertyName, Type propertyType,
        string? propertyJsonName = null, string? defaultExpression = null)
    {
        // Each property is backed by a private field named with a leading underscore, for example
        // _inputs for inputs.
        var fieldBuilder = typeBuilder.DefineField($"_{propertyName}", propertyType, FieldAttributes.Private);
        var propertyBuilder = typeBuilder.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType,
            null);

        MethodBuilder getterBuilder =
            typeBuilder.DefineMethod(
                $"get_{propertyName}",
                MethodAttributes.Public | MethodAttributes.HideBySig |
                MethodAttributes.SpecialName,
                propertyType,
                Type.EmptyTypes);

        var getIl = getterBuilder.GetILGenerator();

        // Getter IL loads this, reads the backing field and returns it.
        getIl.Emit(OpCodes.Ldarg_0);
        getIl.Emit(OpCodes.Ldfld, fieldBuilder);
        getIl.Emit(OpCodes.Ret);

        MethodBuilder setterBuilder =
            typeBuilder.DefineMethod(
                $"set_{propertyName}",
                MethodAttributes.Public | MethodAttributes.HideBySig |
                MethodAttributes.SpecialName,
                null,
                new[] { propertyType });

        var setIl = setterBuilder.GetILGenerator();

        // Setter IL loads this and the value argument, then stores the value into the field.
        setIl.Emit(OpCodes.Ldarg_0);
        setIl.Emit(OpCodes.Ldarg_1);
        setIl.Emit(OpCodes.Stfld, fieldBuilder);
        setIl.Emit(OpCodes.Ret);

        // Without these links, reflection would find a property that can be neither read nor
        // written.
        propertyBuilder.SetGetMethod(getterBuilder);
        propertyBuilder.SetSetMethod(setterBuilder);

        // Null or empty strings add no attribute, so the property keeps its CLR name and has no
        // default expression.
        if (!string.IsNullOrEmpty(defaultExpression))
            ApplyStringAttribute(defaultExpression, propertyBuilder, typeof(DefaultExpressionAttribute));

        if (!string.IsNullOrEmpty(propertyJsonName))
            ApplyStringAttribute(propertyJsonName, propertyBuilder, typeof(JsonPropertyNameAttribute));
    }

    private static void ApplyStringAttribute(string value, PropertyBuilder propertyBuilder, Type attributeType)
    {
        // attributeType must have a public constructor that takes one string, and the value is
        // passed as that argument.
        var attributeBuilder = new CustomAttributeBuilder(
            attributeType.GetConstructor(new[] { typeof(string) })!,
            new object[] { value }
        );

        propertyBuilder.SetCustomAttribute(attributeBuilder);
    }
}
