/*
 * Defines the catalogue of errors for entity generation from JSON samples, as pairs of an error
 * code and a default English message. The messages are format strings: {0} takes the node path or
 * name and {1} takes the comma-joined type names, both filled in by
 * EntitiesBundleFactoryExceptionBuilder.
 */
namespace UiPath.StudioWeb.StudioCommon.JitCustomTypes.Models;

internal sealed class EntitiesBundleFactoryError
{
    /// <summary>
    /// Private, so instances come only from the static properties below.
    /// </summary>
    private EntitiesBundleFactoryError()
    {
    }

    /// <summary>
    /// Used by the exception builder as the key for the localized message; DefaultErrorMessage is
    /// the fallback when no localized text is found.
    /// </summary>
    public string ErrorCode;
    public string DefaultErrorMessage;

    /// <summary>
    /// Each property is expression-bodied and creates a new instance on every read, so a caller
    /// that changes the public fields does not affect anyone else.
    /// </summary>
    public static EntitiesBundleFactoryError UnknownError =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_UnknownError",
            DefaultErrorMessage = "Entity generation failed due to an unexpected error.",
        };

    public static EntitiesBundleFactoryError RootElementArrayNotUniform =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_RootElementArrayNotUniform",
            DefaultErrorMessage = "The root JSON element must be a uniform array of objects.",
        };

    /// <summary>
    /// For example, path "items" with type name "Number" gives "The root JSON element 'items' can
    /// not be value type 'Number'. ..."
    /// </summary>
    public static EntitiesBundleFactoryError RootElementValueTypeNotSupported =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_RootElementValueTypeNotSupported",
            DefaultErrorMessage = "The root JSON element '{0}' can not be value type '{1}'. It must be either an object or an array of objects.",
        };

    public static EntitiesBundleFactoryError RootElementTokenNotRecognized =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_RootElementTokenNotRecognized",
            DefaultErrorMessage = "The root JSON element '{0}' must be either an object or an array of objects. The current type '{1}' is not recognized or supported.",
        };

    public static EntitiesBundleFactoryError PropertyConflictingTypes =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_PropertyConflictingTypes",
            DefaultErrorMessage = "Property '{0}' has conflicting property types.",
        };

    public static EntitiesBundleFactoryError PropertyArrayNotUniform =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_PropertyArrayNotUniform",
            DefaultErrorMessage = "Property '{0}' of array type is not uniform. Some array items have conflicting types.",
        };

    /// <summary>
    /// With path "order.total" and types "String", this reads "Property 'order.total' does not
    /// match its type 'String'."
    /// </summary>
    public static EntitiesBundleFactoryError PropertyTypeMismatch =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_PropertyTypeMismatch",
            DefaultErrorMessage = "Property '{0}' does not match its type '{1}'.",
        };

    public static EntitiesBundleFactoryError PropertyStructureNotSupported =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_PropertyStructureNotSupported",
            DefaultErrorMessage = "Structure of property '{0}' is not supported.",
        };

    public static EntitiesBundleFactoryError PropertyUnknownType =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_PropertyUnknownType",
            DefaultErrorMessage = "Property '{0}' is of unknown type '{1}'.",
        };

    /// <summary>
    /// Messages with only {0} still format cleanly, because string.Format ignores the extra
    /// type-name argument.
    /// </summary>
    public static EntitiesBundleFactoryError PropertyNestedArrays =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_PropertyNestedArrays",
            DefaultErrorMessage = "Property '{0}': nested arrays are not supported.",
        };

    public static EntitiesBundleFactoryError EmptyRootElement =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_EmptyRootElement",
            DefaultErrorMessage = "Root JSON element must not be empty, at least one child element is required.",
        };

    /// <summary>
    /// The message text states the naming rule checked for each property name in the sample.
    /// </summary>
    public static EntitiesBundleFactoryError InvalidPropertyName =>
        new()
        {
            ErrorCode = "EntitiesBundleFactory_InvalidPropertyName",
            DefaultErrorMessage =
                "Cannot parse the sample because property name '{0}' violates C# naming rules. Property names must start with a letter or underscore (_) and can only contain Unicode letters, underscore or decimal digits.",
        };
}
