/*
 * Builds an object schema for any type by reflecting over its members and emitting type,
 * properties and required intents. AddConstraints gathers public instance properties (minus
 * indexers, with hidden base properties collapsed by Sanitize), public instance fields, and
 * non-public ones marked with JsonInclude. It then drops ref-struct members, orders the rest by
 * configuration and turns each non-ignored member into a child context keyed by its resolved JSON
 * name. The extension class reaches into library internals by reflection: it swaps this generator
 * into the registry and borrows a protected comparer and a non-public constructor.
 * ReplaceBrokenStandardSchemaGenerator has to run before any schema is generated, or the library's
 * own object generator stays in use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using Json.Schema.Generation;
using Json.Schema.Generation.Generators;
using Json.Schema.Generation.Intents;
using UiPath.StudioWeb.StudioCommon.SapIntegration;

namespace Json.Schema.Generation.Generators;

/// <summary>
/// Base class to build properties based on the type of object.
/// </summary>
[ExcludeFromCodeCoverage]
internal class SafeObjectSchemaGenerator : ISchemaGenerator
{
    /// <summary>
    /// Handles every type.
    /// </summary>
    /// <param name="type"></param>
    public bool Handles(Type type) => true;

    /// <summary>
    /// Adds constraints to this instance based on the provided type.
    /// </summary>
    /// <param name="context"></param>
    public void AddConstraints(SchemaGenerationContextBase context)
    {
        // The object type intent is added for every type, so a type with no usable members still
        // yields an object schema, just without properties.
        context.Intents.Add(new TypeIntent(SchemaValueType.Object));

        var properties = new Dictionary<string, SchemaGenerationContextBase>();
        var requiredProperties = new List<string>();

        // GetProperties returns both a base property and a derived property that hides it with
        // new, so Sanitize keeps one per name; indexers are removed first because they have index
        // parameters.
        var publicProperties =
            Sanitize(context.Type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0));

        // Fields are not passed through Sanitize, so a public field hidden by a derived field of
        // the same name is kept twice and fails later at properties.Add.
        var publicFields =
            context.Type.GetFields(BindingFlags.Public | BindingFlags.Instance);

        var nonPublicPropertiesWithInclude =
            context.Type.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<JsonIncludeAttribute>() is not null);
        var nonPublicFieldsWithInclude =
            context.Type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<JsonIncludeAttribute>() is not null);

        var members =
            publicProperties.Cast<MemberInfo>()
                .Concat(publicFields)
                .Concat(nonPublicPropertiesWithInclude)
                .Concat(nonPublicFieldsWithInclude);

        members = members.Where(m => m.GetMemberType().IsRefStruct() == false);

        // With PropertyOrder.AsDeclared the comparer is read from the context through reflection;
        // any other value keeps the Concat order: public properties, public fields, then included
        // non-public properties and fields.
        members = SchemaGeneratorConfiguration.Current.PropertyOrder switch
        {
            PropertyOrder.AsDeclared => members.OrderBy(m => m, context.GetDeclarationOrderComparer()),
            PropertyOrder.ByName => members.OrderBy(m => m.Name),
            _ => members
        };

        foreach (var member in members)
        {
            var attributes = member.GetCustomAttributes().ToList();
            // Only JsonIgnore with Condition Always excludes a member; a conditional JsonIgnore
            // such as WhenWritingNull keeps it in the schema, while any JsonExclude removes it.
            var ignore = attributes.OfType<JsonIgnoreAttribute>()
                             .FirstOrDefault(a => a.Condition == JsonIgnoreCondition.Always) as Attribute ??
                         attributes.OfType<JsonExcludeAttribute>().FirstOrDefault();

            if (ignore == null)
            {
                // The marker is added only when none is present, so an explicit ReadOnly or
                // WriteOnly attribute on the member takes precedence; the list is updated before
                // the cache lookup so the child context receives it.
                if (member.IsReadOnly() && attributes.OfType<ReadOnlyAttribute>().Any() == false)
                    attributes.Add(new ReadOnlyAttribute(true));

                if (member.IsWriteOnly() && attributes.OfType<WriteOnlyAttribute>().Any() == false)
                    attributes.Add(new WriteOnlyAttribute(true));

                var childContext = SchemaGenerationContextCache.Get(member.GetMemberType(), attributes);
                // The configured resolver gives the default name, and a JsonPropertyName attribute
                // replaces it, for example "id" replacing a resolved "Id".
                var propertyName = SchemaGeneratorConfiguration.Current.PropertyNameResolver(member);
                var propertyNameAttribute = attributes.OfType<JsonPropertyNameAttribute>().FirstOrDefault();
                if (propertyNameAttribute != null)
                    propertyName = propertyNameAttribute.Name;

                if (attributes.OfType<ObsoleteAttribute>().Any())
                {
                    // The deprecated intent is put on a fresh member context, not on the type
                    // context the cache returned.
                    if (childContext is TypeGenerationContext)
                        childContext = SafeObjectSchemaGeneratorExtensions.MakeNewMemberContext(childContext, new List<Attribute>());

                    childContext.Intents.Add(new DeprecatedIntent(true));
                }

                // Dictionary.Add throws ArgumentException when two members end up with the same
                // JSON name, for instance through JsonPropertyName.
                properties.Add(propertyName!, childContext);

                if (attributes.OfType<RequiredAttribute>().Any())
                    requiredProperties.Add(propertyName!);
            }
        }

        // Properties and required intents are emitted only if at least one member survived, and
        // required only if some member carries RequiredAttribute.
        if (properties.Count > 0)
        {
            context.Intents.Add(new PropertiesIntent(properties));

            if (requiredProperties.Count > 0)
                context.Intents.Add(new RequiredIntent(requiredProperties));
        }
    }

    private PropertyInfo[] Sanitize(IEnumerable<PropertyInfo> enumerable)
    {
        var sanitizedProps = new List<PropertyInfo>();
        sanitizedProps.AddRange(enumerable.GroupBy(g => g.Name).Select(SelectDerivedMember));
        return sanitizedProps.ToArray();
    }

    /// <summary>
    /// Resolving inheritance issue with changing types of properties in inherited class
    /// </summary>
    /// <param name="g">collection of properties with same name</param>
    /// <returns>non-base class property if only one exists, or most derived</returns>
    private static PropertyInfo SelectDerivedMember(IGrouping<string, PropertyInfo> g)
    {
        // A lone property is returned as is. Example: Base.Id as int and Derived.Id redeclared as
        // string form a group of two, and the fold keeps Derived.Id because Base is assignable
        // from Derived.
        if (g.Count() == 1)
            return g.First();
        //assuming no interfaces in hierarchy, this must be the most derived one
        return g.Aggregate((best, candidate) =>
            best.DeclaringType.IsAssignableFrom(candidate.DeclaringType) ? candidate : best);
    }
}

/// <summary>
/// Helpers for the SafeObjectSchemaGenerator class
/// </summary>
[ExcludeFromCodeCoverage]
internal static class SafeObjectSchemaGeneratorExtensions
{
    /// <summary>
    /// Reads the library's private static generator list and replaces the first entry whose full
    /// type name matches the object generator, keeping its index. If the field or list is not
    /// found, nothing changes.
    /// </summary>
    public static void ReplaceBrokenStandardSchemaGenerator()
    {
        // hack to remove object generator
        var generatorsField = typeof(GeneratorRegistry).GetField("_generators", BindingFlags.Static | BindingFlags.NonPublic);
        if (generatorsField != null)
        {
            var generatorsBase = generatorsField.GetValue(null) as List<ISchemaGenerator>;
            if (generatorsBase != null)
            {
                for (var i = 0; i < generatorsBase.Count; i++)
                {
                    if (generatorsBase[i].GetType().FullName == "Json.Schema.Generation.Generators.ObjectSchemaGenerator")
                    {
                        generatorsBase[i] = new SafeObjectSchemaGenerator();
                        break;
                    }
                }
            }
        }
    }

    //get access to protected object from base object instance
    internal static IComparer<MemberInfo> GetDeclarationOrderComparer(this SchemaGenerationContextBase context) => (IComparer<MemberInfo>)typeof(SchemaGenerationContextBase)
        .GetProperty("DeclarationOrderComparer", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(context)!;

    /// <summary>
    /// Only fields and properties reach these helpers from AddConstraints; any other member kind
    /// throws NotSupportedException.
    /// </summary>
    internal static Type GetMemberType(this MemberInfo info) => info switch
    {
        FieldInfo fieldInfo => fieldInfo.FieldType,
        PropertyInfo propInfo => propInfo.PropertyType,
        _ => throw new NotSupportedException($"Cannot get type of {info.GetType()}")
    };

    /// <summary>
    /// A field counts as read-only when declared readonly, and a property when it has no setter.
    /// </summary>
    internal static bool IsReadOnly(this MemberInfo info) => info switch
    {
        FieldInfo fieldInfo => fieldInfo.IsInitOnly,
        PropertyInfo propInfo => !propInfo.CanWrite,
        _ => throw new NotSupportedException($"Cannot get readability of {info.GetType()}")
    };

    /// <summary>
    /// Fields are never write-only; a property is write-only when it lacks a getter.
    /// </summary>
    internal static bool IsWriteOnly(this MemberInfo info) => info switch
    {
        FieldInfo _ => false,
        PropertyInfo propInfo => !propInfo.CanRead,
        _ => throw new NotSupportedException($"Cannot get writability of {info.GetType()}")
    };

    /// <summary>
    /// Builds the context through the non-public constructor that takes a base context and an
    /// attribute list.
    /// </summary>
    internal static MemberGenerationContext MakeNewMemberContext(SchemaGenerationContextBase basedOn,
        List<Attribute> attributes)
    {
        return (MemberGenerationContext)typeof(MemberGenerationContext).GetConstructor(
            BindingFlags.NonPublic | BindingFlags.Instance, null,
            new[] { typeof(SchemaGenerationContextBase), typeof(List<Attribute>) }, null)!.Invoke(new object[] {
                basedOn, new List<Attribute>()
            });
    }
}
