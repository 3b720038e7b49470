using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Represents errors that occur when the type of argument is not supported.
/// </summary>
[Serializable]
public sealed class ArgumentTypeNotSupportedException : EntryPointArgumentException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ArgumentTypeNotSupportedException"/> class.
    /// </summary>
    public ArgumentTypeNotSupportedException(string typeName, string entryPointName, string argumentName)
        : base(entryPointName, argumentName, SchemaFactoryErrorCode.ArgumentTypeNotSupported, $"{entryPointName}:{argumentName}, {typeName} not supported")
    {
        // The message joins all three parts, for example "Main.xaml:items, Span`1 not supported".
        TypeName = typeName;
    }

    [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Object validated by base constructor")]
    private ArgumentTypeNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Falls back to empty when the stored value is missing or not a string, so TypeName is
        // never null.
        TypeName = string.Empty;
        if (info.GetValue(nameof(TypeName), typeof(string)) is string typeName)
        {
            TypeName = typeName;
        }
    }

    /// <summary>
    /// Gets the type name of the unsupported type.
    /// </summary>
    public string TypeName { get; }

    /// <summary>
    /// Stores the type name along with the base exception data.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Base data comes first, then TypeName under the same key the deserializing constructor
        // reads.
        base.GetObjectData(info, context);
        info.AddValue(nameof(TypeName), TypeName);
    }

}
