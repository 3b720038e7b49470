using System.Runtime.Serialization;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Exception that occurs when attempting to build a JSON Schema.
/// </summary>
[Serializable]
public class SchemaFactoryException : Exception
{
    /// <param name="message">
    /// Value of the Message property.
    /// </param>
    /// <param name="errorCode">
    /// Value of the ErrorCode property.
    /// </param>
    /// <param name="innerException">
    /// Instance of an exception that represents the underlying reason for this exception being thrown.
    /// </param>
    public SchemaFactoryException(string message, SchemaFactoryErrorCode errorCode, Exception innerException = null)
        : base($"{message} ({errorCode})", innerException)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Serialization constructor.
    /// </summary>
    protected SchemaFactoryException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // The code is only restored when present and of the expected type; otherwise it keeps the
        // enum's default value.
        if (info.GetValue(nameof(ErrorCode), typeof(SchemaFactoryErrorCode)) is SchemaFactoryErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// Indicates why the exception occurred.
    /// </summary>
    public SchemaFactoryErrorCode ErrorCode { get; }

    /// <inheritdoc />
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(ErrorCode), ErrorCode);
    }
}
