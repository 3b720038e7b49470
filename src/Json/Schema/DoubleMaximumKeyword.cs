using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Json.Schema.Generation;
using Json.Schema.Generation.Intents;

namespace Json.Schema;

/// <summary>
/// Numeric maximum keyword with a floating point value
/// </summary>
[SchemaKeyword(Name)]
[SchemaSpecVersion(SpecVersion.Draft6)]
[SchemaSpecVersion(SpecVersion.Draft7)]
[SchemaSpecVersion(SpecVersion.Draft201909)]
[SchemaSpecVersion(SpecVersion.Draft202012)]
[SchemaSpecVersion(SpecVersion.DraftNext)]
[Vocabulary(Vocabularies.Validation201909Id)]
[Vocabulary(Vocabularies.Validation202012Id)]
[Vocabulary(Vocabularies.ValidationNextId)]
[JsonConverter(typeof(DoubleMaximumKeywordJsonConverter))]
public sealed class DoubleMaximumKeyword : IJsonSchemaKeyword, IEquatable<DoubleMaximumKeyword>
{
    /// <summary>
    /// The JSON name of the keyword.
    /// </summary>
    public const string Name = "maximum";

     /// <summary>
     /// The value of the maximum.
     /// </summary>
     public double Value { get; }

    /// <summary>
    /// Creates a new <see cref="DoubleMaximumKeyword"/>.
    /// </summary>
    /// <param name="value">The value of the maximum.</param>
    public DoubleMaximumKeyword(double value)
    {
        // The value is kept as a double so fractional limits such as 0.5 reach the schema without
        // being rounded.
        Value = value;
    }

    /// <summary>
    /// Provides validation for the keyword.
    /// </summary>
    /// <param name="context">Contextual details for the validation process.</param>
    public void Evaluate(EvaluationContext context)
    {
        // Validation is not supported, so this keyword must stay out of any schema that gets
        // evaluated; it exists only to be written out.
        throw new NotImplementedException("this keyword is used for write maximum value only");
    }

    /// <summary>
    /// Builds the constraint for evaluation, which this keyword does not support either.
    /// </summary>
    public KeywordConstraint GetConstraint(SchemaConstraint schemaConstraint,
        ReadOnlySpan<KeywordConstraint> localConstraints, EvaluationContext context)
    {
        throw new NotImplementedException("this keyword is used for write maximum value only");
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    public bool Equals(DoubleMaximumKeyword? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Exact double comparison: 0.1 + 0.2 and 0.3 count as different maxima.
        return Value == other.Value;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object. </param>
    public override bool Equals(object? obj)
    {
        return Equals(obj as DoubleMaximumKeyword);
    }

    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }
}

/// <summary>
/// Writes only the keyword's value; the schema writer writes the "maximum" name before it.
/// </summary>
internal class DoubleMaximumKeywordJsonConverter : JsonConverter<DoubleMaximumKeyword>
{
    public override DoubleMaximumKeyword Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Reading is not supported; deserializing a schema that contains this keyword throws.
        throw new NotImplementedException();
    }

    public override void Write(Utf8JsonWriter writer, DoubleMaximumKeyword value,
        JsonSerializerOptions options)
    {
        // A value of 1.5 is written as 1.5, after the "maximum" name.
        writer.WriteNumberValue(value.Value);
    }
}

[SchemaKeyword(Name)]
[SchemaSpecVersion(SpecVersion.Draft6)]
[SchemaSpecVersion(SpecVersion.Draft7)]
[SchemaSpecVersion(SpecVersion.Draft201909)]
[SchemaSpecVersion(SpecVersion.Draft202012)]
[SchemaSpecVersion(SpecVersion.DraftNext)]
[Vocabulary(Vocabularies.Validation201909Id)]
[Vocabulary(Vocabularies.Validation202012Id)]
[Vocabulary(Vocabularies.ValidationNextId)]
[JsonConverter(typeof(DoubleMinimumKeywordJsonConverter))]
public sealed class DoubleMinimumKeyword : IJsonSchemaKeyword, IEquatable<DoubleMinimumKeyword>
{
    /// <summary>
    /// The JSON name of the keyword.
    /// </summary>
    public const string Name = "minimum";

    /// <summary>
    /// The value of the minimum.
    /// </summary>
    public double Value { get; }
        
    /// <summary>
    /// Same contract as the maximum keyword: it holds a double and is only written, never
    /// evaluated.
    /// </summary>
    public DoubleMinimumKeyword(double value)
    {
        Value = value; 
    }

    /// <summary>
    /// Provides validation for the keyword.
    /// </summary>
    /// <param name="context">Contextual details for the validation process.</param>
    public void Evaluate(EvaluationContext context)
    {
        // Validation is not supported, so this keyword must stay out of any schema that gets
        // evaluated.
        throw new NotImplementedException("this keyword is used for write minimum value only");
    }

    /// <summary>
    /// Builds the constraint for evaluation, which this keyword does not support either.
    /// </summary>
    public KeywordConstraint GetConstraint(SchemaConstraint schemaConstraint,
        ReadOnlySpan<KeywordConstraint> localConstraints, EvaluationContext context)
    {
        throw new NotImplementedException("this keyword is used for write minimum value only");
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    public bool Equals(DoubleMinimumKeyword? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Value == other.Value;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object. </param>
    public override bool Equals(object? obj)
    {
        return Equals(obj as DoubleMinimumKeyword);
    }

    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }
}

internal class DoubleMinimumKeywordJsonConverter : JsonConverter<DoubleMinimumKeyword>
{
    public override DoubleMinimumKeyword Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Reading is not supported; deserializing a schema that contains this keyword throws.
        throw new NotImplementedException();
    }

    public override void Write(Utf8JsonWriter writer, DoubleMinimumKeyword value,
        JsonSerializerOptions options)
    {
        // A value of -0.25 is written as -0.25, after the "minimum" name.
        writer.WriteNumberValue(value.Value);
    }
}
/// <summary>
/// Numeric value less than or equal to the specified value
/// </summary>
public class DoubleMaximumIntent : ISchemaKeywordIntent
{
    /// <summary>
    /// The value of the maximum.
    /// </summary>
    public double Value { get; set; }

    public DoubleMaximumIntent(double value)
    {
        Value = value; 
    }

    /// <summary>
    /// Adds a fractional maximum to the schema being built; the value is read when Apply runs, not
    /// when the intent is created.
    /// </summary>
    public void Apply(JsonSchemaBuilder builder)
    {
        builder.Add(new DoubleMaximumKeyword(Value));
    }
}

/// <summary>
/// Numeric value greater than or equal to the specified value
/// </summary>
public class DoubleMinimumIntent : ISchemaKeywordIntent
{
    /// <summary>
    /// The value of the minimum.
    /// </summary>
    public double Value { get; set; }
        
    public DoubleMinimumIntent(double value)
    {
        Value = value; 
    }

    /// <summary>
    /// Adds a fractional minimum to the schema being built; the value is read when Apply runs, not
    /// when the intent is created.
    /// </summary>
    public void Apply(JsonSchemaBuilder builder)
    {
        builder.Add(new DoubleMinimumKeyword(Value));
    }
}
