namespace UiPath.StudioWeb.StudioCommon.Bindings.Json;

/// <summary>
/// Where a binding value comes from; Default takes the source of the enclosing definition.
/// </summary>
public enum ValueSource
{
    Default,
    Constant,
    Property
}
