using Json.Schema;

namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

/// <summary>
/// Set of lookup tables used to translate .NET types and their properties to tags and properties of JSON Schema.
/// </summary>
internal static class SchemaMaps
{
    /// <summary>
    /// Types that are not supported as inputs / outputs of an entry point.
    /// </summary>
    public static readonly Type[] UnsupportedTypes = { typeof(object), typeof(Array) };

    /// <summary>
    /// Maps .NET numeric types to their range of allowed values that are of the type <see cref="decimal"/>.
    /// </summary>
    public static readonly Dictionary<Type, (decimal Min, decimal Max)> DecimalRanges = new Dictionary<Type, (decimal Min, decimal Max)>
    {
        [typeof(byte)] = (decimal.Zero, new decimal(byte.MaxValue)),
        [typeof(short)] = (new decimal(short.MinValue), new decimal(short.MaxValue)),
        [typeof(ushort)] = (decimal.Zero, new decimal(ushort.MaxValue)),
        [typeof(int)] = (new decimal(int.MinValue), new decimal(int.MaxValue)),
        [typeof(uint)] = (decimal.Zero, new decimal(uint.MaxValue)),
        [typeof(long)] = (new decimal(long.MinValue), new decimal(long.MaxValue)),
        [typeof(ulong)] = (decimal.Zero, new decimal(ulong.MaxValue)),
        [typeof(decimal)] = (decimal.MinValue, decimal.MaxValue),
    };

    /// <summary>
    /// Maps .NET numeric types to their range of allowed values that are of the type <see cref="double"/>.
    /// </summary>
    public static readonly Dictionary<Type, (double Min, double Max)> DoubleRanges = new Dictionary<Type, (double Min, double Max)>
    {
        // These bounds are the largest finite values, so infinities and NaN fall outside the
        // range.
        [typeof(float)] = (float.MinValue, float.MaxValue),
        [typeof(double)] = (double.MinValue, double.MaxValue),
    };

    /// <summary>
    /// Maps .NET types representing string values to format that is allowed to be present in a tag "format" on JSON Schema.
    /// </summary>
    public static readonly Dictionary<Type, Format> FormatsMap = new Dictionary<Type, Format>
    {
        [typeof(DateTime)] = Formats.DateTime,
        [typeof(DateTimeOffset)] = Formats.DateTime,
        [typeof(DateOnly)] = Formats.Date,
        [typeof(TimeOnly)] = Formats.Time,
    };

    /// <summary>
    /// Set of known .NET numeric types that are of the type <see cref="decimal"/>.
    /// </summary>
    public static readonly Type[] IntegerTypes =
    {
        typeof(byte),
        typeof(short), typeof(ushort),
        typeof(int), typeof(uint),
        typeof(long), typeof(ulong),
        typeof(decimal),
    };

    /// <summary>
    /// Set of known .NET numeric types that are of the type <see cref="double"/>.
    /// </summary>
    public static readonly Type[] NumberTypes =
    {
        typeof(float),
        typeof(double),
    };

    /// <summary>
    /// Set of known .NET types that are of the type <see cref="string"/>.
    /// </summary>
    public static readonly Type[] StringTypes =
    {
        typeof(string),
        typeof(DateTime),
        typeof(DateTimeOffset), typeof(DateOnly), typeof(TimeOnly),
    };

    /// <summary>
    /// Returns null for types without a format tag, such as plain string.
    /// </summary>
    public static Format GetFormat(Type type)
    {
        return FormatsMap.TryGetValue(type, out var format) ? format : null;
    }
}
