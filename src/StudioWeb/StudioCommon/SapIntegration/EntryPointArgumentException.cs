using System.Runtime.Serialization;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Exception that occurs due to an invalid argument of an entry point.
/// </summary>
[Serializable]
public class EntryPointArgumentException : SchemaFactoryException
{
    /// <summary>
    /// Without an explicit message the text is "entryPoint:argument", which the base class then
    /// follows with the error code in parentheses.
    /// </summary>
    public EntryPointArgumentException(string entryPointName, string argumentName, SchemaFactoryErrorCode errorCode, string message = null)
        : base(message ?? $"{entryPointName}:{argumentName}", errorCode)
    {
        EntryPointName = entryPointName;
        ArgumentName = argumentName;
    }

    /// <summary>
    /// Serialization constructor.
    /// </summary>
    protected EntryPointArgumentException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Both names start empty so that data with missing or non-string entries never leaves them
        // null.
        ArgumentName = string.Empty;
        EntryPointName = string.Empty;
        if (info.GetValue(nameof(ArgumentName), typeof(string)) is string argumentName)
        {
            ArgumentName = argumentName;
        }

        if (info.GetValue(nameof(EntryPointName), typeof(string)) is string entryPointName)
        {
            EntryPointName = entryPointName;
        }
    }

    /// <summary>
    /// Name of the argument that triggered the exception.
    /// </summary>
    public string ArgumentName { get; }

    /// <summary>
    /// Name of the entry point that triggered the exception.
    /// </summary>
    public string EntryPointName { get; }

    /// <inheritdoc />
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(EntryPointName), EntryPointName);
        info.AddValue(nameof(ArgumentName), ArgumentName);
    }
}
