namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Why a JSON Schema could not be built.
/// </summary>
public enum SchemaFactoryErrorCode
{
    Unknown,
    ArgumentTypeNotSupported,
    DuplicateArguments
}
