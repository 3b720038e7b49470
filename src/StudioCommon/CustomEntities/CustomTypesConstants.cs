/*
 * Gathers the fixed names for entity assemblies, a configuration class and its methods, the JIT
 * state and schema files, and zipped entity bundles.
 */
namespace UiPath.StudioCommon.CustomEntities;

public static class CustomTypesConstants
{
    public const string EntityAssemblyNameSuffix = "SWEntities";
    public const string EntitiesNamespaceSuffix = ".Bundle";
    public const string CompilerConfigurationClassName = "CompilerConfiguration";
    public const string GetBundleJsonMethodName = "GetBundleJson";
    public const string GetCompilerOptionsJsonMethodName = "GetCompilerOptionsJson";

    public const string JitStateFileName = "JitCustomTypes.json";
    public const string JitAssemblySchemaFileName = "JitCustomTypesSchema.json";
    public const string EntitiesBundlePrefix = "EntitiesBundle";
    public const string EntitiesBundleExtension = ".zip";
    public const string BundleStateEntryName = "BundleState.json";

    /// <summary>
    /// Hash "abc" gives "EntitiesBundle.abc.zip", built from the prefix and extension above.
    /// </summary>
    public static string GetEntitiesBundleName(string bundleHash) =>
        $"{EntitiesBundlePrefix}.{bundleHash}{EntitiesBundleExtension}";
}
