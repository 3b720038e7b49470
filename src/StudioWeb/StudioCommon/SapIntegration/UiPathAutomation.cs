using System.Activities;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Represents a UiPath automation.
/// </summary>
/// <param name="EntryPoints">The entry points defined in the automation.</param>
public sealed record UiPathAutomation(IReadOnlyCollection<UiPathAutomationEntryPoint> EntryPoints)
{
}

/// <summary>
/// Represents a UiPath automation entry point.
/// </summary>
public sealed record UiPathAutomationEntryPoint
{
    /// <summary>
    /// Gets the unique id of the entry point, may be <see langword="null"/>.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Get the name of the entry point, for example <c>Main.xaml</c>.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets the type of the entry point e.g. process, action.
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// Gets the arguments of the entry point.
    /// </summary>
    public IReadOnlyCollection<UiPathAutomationArgument>? Arguments { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UiPathAutomationEntryPoint"/> record.
    /// </summary>
    /// <param name="id">The unique identifier you can use for updating entry point arguments. <see langword="null"/> if the entry point isn't deployed yet.</param>
    /// <param name="name">The name of the entry point e.g <c>Main.xaml</c>.</param>
    /// <param name="contentType">The content type or type of the entrypoint e.g <c>process</c> or <c>action</c>.</param>
    /// <param name="arguments">The arguments of the entry point.</param>

    public UiPathAutomationEntryPoint(string? id, string? name, string? contentType,
        IReadOnlyCollection<UiPathAutomationArgument>? arguments)
    {
        // Type holds the content type; the two-argument constructor passes "process" and a null
        // id.
        Id = id;
        Name = name;
        Type = contentType;
        // Arguments may be null, but schema generation enumerates it unchecked and throws on null.
        Arguments = arguments;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UiPathAutomationEntryPoint"/> record.
    /// </summary>
    /// <param name="name">The name of the entry point e.g <c>Main.xaml</c>.</param>
    /// <param name="arguments">The arguments of the entry point.</param>
    public UiPathAutomationEntryPoint(string? name, IReadOnlyCollection<UiPathAutomationArgument>? arguments) :
        this(null, name, "process", arguments)
    {
    }
}

/// <summary>
/// Represents the argument of an entry point.
/// </summary>
public sealed record UiPathAutomationArgument
{
    /// <summary>
    /// Initialzes a new instance of the <see cref="UiPathAutomationArgument"/> record.
    /// </summary>
    public UiPathAutomationArgument(string Name, Type Type, 
        ArgumentDirection Direction, bool Required,
        string? DefaultValueExpression = default)
    {
        // Name and Type are assigned without null checks; they become the JSON property name and
        // the emitted property type.
        this.Name = Name;
        this.Type = Type;
        // In and Out place the argument in one collection; InOut places it in both inputs and
        // outputs.
        this.Direction = Direction;
        this.Required = Required;
        // A null or empty expression leaves the emitted property without a DefaultExpression
        // attribute.
        this.DefaultValueExpression = DefaultValueExpression;
    }

    /// <summary>
    /// Gets the name of the argument.
    /// </summary>
    public string Name { get; init; } = null!;

    /// <summary>
    /// Gets the type of the argument.
    /// </summary>
    public Type Type { get; init; } = null!;

    /// <summary>
    /// Gets the direction of the argument.
    /// </summary>
    public ArgumentDirection Direction { get; init; }

    /// <summary>
    /// Gets whether the argument is required for the entry point.
    /// </summary>
    public bool Required { get; init; }

    /// <summary>
    /// Gets the default value expression of the argument.
    /// </summary>
    public string? DefaultValueExpression { get; init; }
}
