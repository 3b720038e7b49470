/*
 * Builds a FormatException from one catalogued error. Callers set the node name, path and type
 * names fluently, then call Build. Build picks the localized or default message and fills in the
 * location and the types.
 */
namespace UiPath.StudioWeb.StudioCommon.JitCustomTypes.Models;

internal sealed class EntitiesBundleFactoryExceptionBuilder
{
    private readonly EntitiesBundleFactoryError _error;
    private string _nodeName;
    private string _nodePath;
    private IEnumerable<string> _nodeTypeNames = Array.Empty<string>();

    /// <summary>
    /// Shared by all builders; when it is null, or returns null for a code, the default message is
    /// used.
    /// </summary>
    public static Func<string, string> MessageLocalizer { get; set; }

    public EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError error)
    {
        _error = error;
    }

    public EntitiesBundleFactoryExceptionBuilder WithNodeName(string nodeName)
    {
        _nodeName = nodeName;
        return this;
    }

    public EntitiesBundleFactoryExceptionBuilder WithNodePath(string nodePath)
    {
        _nodePath = nodePath;
        return this;
    }

    public EntitiesBundleFactoryExceptionBuilder WithNodeTypes(IEnumerable<string> nodeTypeNames)
    {
        _nodeTypeNames = nodeTypeNames;
        return this;
    }

    public FormatException Build()
    {
        var message = MessageLocalizer?.Invoke(_error.ErrorCode) ?? _error.DefaultErrorMessage;
        // A non-empty path wins over the name; with name "total", path "order.total" and types
        // ["String", "Number"], the placeholders become "order.total" and "String, Number".
        var path = string.IsNullOrEmpty(_nodePath)
            ? _nodeName
            : _nodePath;

        return new FormatException(string.Format(message, path, string.Join(", ", _nodeTypeNames)));
    }
}
