/*
 * Key, raw bytes and namespace of an entity assembly. AssemblyName is read from Key.
 */
namespace UiPath.StudioCommon.CustomEntities;

public record RawCustomTypesAssembly
{
    public EntityAssemblyKey Key { get; init; }
    public byte[] Bytes { get; init; }
    public string AssemblyName => Key.AssemblyName;
    public string Namespace { get; init; }
}
