namespace UiPath.StudioCommon.CustomEntities;

/// <summary>
/// A source of generated assemblies, named by the commands that load and discard them.
/// </summary>
public interface ICustomAssembliesProvider
{
}
