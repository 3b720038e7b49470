using System;
using System.Activities;
using System.Linq;
using Json.Schema;
using Json.Schema.Generation;
using Json.Schema.Generation.Generators;
using Json.Schema.Generation.Intents;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration.JsonSchemaNet;

/// <summary>
/// Maps decimal to a number schema, so generated schemas accept fractional values for decimal
/// arguments, bounded by the decimal range.
/// </summary>
internal sealed class DecimalSchemaGenerator : IntegerSchemaGenerator<decimal>
{
    public DecimalSchemaGenerator()
        : base(decimal.MinValue, decimal.MaxValue)
    { }

    protected override SchemaValueType SchemaValueType => SchemaValueType.Number;
}

internal sealed class DoubleSchemaGenerator : DoubleSchemaGenerator<double>
{
    public DoubleSchemaGenerator()
        : base(double.MinValue, double.MaxValue)
    { }
}

/// <summary>
/// Base for floating-point types: emits a "number" type with bounds held as double, so float limits
/// widen to double exactly.
/// </summary>
internal abstract class DoubleSchemaGenerator<T> : ISchemaGenerator
{
    protected DoubleSchemaGenerator(double min, double max)
    {
        Min = min;
        Max = max;
    }

    public double Max { get; }
    public double Min { get; }

    public void AddConstraints(SchemaGenerationContextBase context)
    {
        // The type intent goes first so the minimum and maximum keywords describe a number rather
        // than an untyped value.
        context.Intents.Add(new TypeIntent(SchemaValueType.Number));

        context.Intents.Add(new DoubleMinimumIntent(Min));
        context.Intents.Add(new DoubleMaximumIntent(Max));
    }

    /// <summary>
    /// Matches the exact type only; nullable or derived types fall through to other generators.
    /// </summary>
    public bool Handles(Type type)
    {
        return type == typeof(T);
    }
}

internal sealed class FloatSchemaGenerator : DoubleSchemaGenerator<float>
{
    public FloatSchemaGenerator()
        : base(float.MinValue, float.MaxValue)
    { }
}

internal sealed class Int16SchemaGenerator : IntegerSchemaGenerator<short>
{
    public Int16SchemaGenerator()
        : base(short.MinValue, short.MaxValue)
    { }
}

internal sealed class Int32SchemaGenerator : IntegerSchemaGenerator<int>
{
    public Int32SchemaGenerator()
        : base(int.MinValue, int.MaxValue)
    { }
}

internal sealed class Int64SchemaGenerator : IntegerSchemaGenerator<long>
{
    public Int64SchemaGenerator()
        : base(long.MinValue, long.MaxValue)
    { }
}

/// <summary>
/// Base for integral types and decimal: bounds are held as decimal because it represents every
/// value from long.MinValue to ulong.MaxValue exactly, which double could not.
/// </summary>
internal abstract class IntegerSchemaGenerator<T> : ISchemaGenerator
{
    protected IntegerSchemaGenerator(decimal min, decimal max)
    {
        Min = min;
        Max = max;
    }

    public decimal Max { get; }
    public decimal Min { get; }

    protected virtual SchemaValueType SchemaValueType => SchemaValueType.Integer;

    public void AddConstraints(SchemaGenerationContextBase context)
    {
        // Integral types emit "integer" rather than "number", so fractional values fail validation.
        context.Intents.Add(new TypeIntent(SchemaValueType));

        context.Intents.Add(new MinimumIntent(Min));
        context.Intents.Add(new MaximumIntent(Max));
    }

    public bool Handles(Type type)
    {
        return type == typeof(T);
    }
}

/// <summary>
/// With unsigned types the minimum is 0, so negative inputs are rejected by the schema.
/// </summary>
internal sealed class UInt16SchemaGenerator : IntegerSchemaGenerator<ushort>
{
    public UInt16SchemaGenerator()
        : base(ushort.MinValue, ushort.MaxValue)
    { }
}

internal sealed class UInt32SchemaGenerator : IntegerSchemaGenerator<uint>
{
    public UInt32SchemaGenerator()
        : base(uint.MinValue, uint.MaxValue)
    { }
}

internal sealed class UInt64SchemaGenerator : IntegerSchemaGenerator<ulong>
{
    public UInt64SchemaGenerator()
        : base(ulong.MinValue, ulong.MaxValue)
    { }
}

/// <summary>
/// An intent specifying a default value as an expression.
/// </summary>
public class DefaultExpressionIntent : ISchemaKeywordIntent
{
    /// <summary>
    /// Creates a new <see cref="DefaultExpressionIntent"/>.
    /// </summary>
    /// <param name="value">The default expression value.</param>
    public DefaultExpressionIntent(string value)
    {
        Value = value;
    }

    /// <summary>
    /// The default expression value.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Applies the intent to the schema.
    /// </summary>
    /// <param name="builder">The schema builder that is being generated.</param>
    public void Apply(JsonSchemaBuilder builder)
    {
        // The expression is written as a plain string default; it is not evaluated during schema
        // generation.
        builder.Default(Value);
    }
}

/// <summary>
/// A refiner that constrains the properties that an arguments collection may have based on the arguments
/// specified in the entry point's <see cref="UiPathAutomationEntryPoint.Arguments"/>.
/// </summary>
internal sealed class ArgumentsCollectionSchemaRefiner : ISchemaRefiner
{
    private readonly Type _collectionType;
    private readonly ArgumentDirection _direction;
    private readonly UiPathAutomationEntryPoint _entryPoint;

    public ArgumentsCollectionSchemaRefiner(Type collectionType, UiPathAutomationEntryPoint entryPoint, ArgumentDirection direction)
    {
        _collectionType = collectionType;
        _entryPoint = entryPoint;
        _direction = direction;
    }

    /// <inheritdoc/>
    public void Run(SchemaGenerationContextBase context)
    {
        var requiredProps = SchemaTypeGenerator.GetArguments(_entryPoint, _direction)
            .Where(a => a.Required)
            .Select(a => a.Name)
            .ToList();

        // No required intent is added when nothing is required, avoiding an empty required array
        // in the output.
        if (requiredProps.Count > 0)
            context.Intents.Add(new RequiredIntent(requiredProps));
    }

    /// <inheritdoc/>
    public bool ShouldRun(SchemaGenerationContextBase context)
    {
        // Applies only when generating the schema for the exact collection type, not its members.
        return context.Type == _collectionType;
    }
}
