using System.Activities.DesignViewModels;
using Newtonsoft.Json.Linq;
using UiPath.StudioCommon.CustomEntities;
using UiPath.StudioWeb.StudioCommon.JitCustomTypes.Models;
using EntityType = System.Activities.DesignViewModels.EntityType;

namespace UiPath.StudioWeb.StudioCommon.JitCustomTypes.Services;

internal static class JsonEntitiesBundleFactory
{
    public static EntitiesBundle GenerateEntitiesBundle(JToken jToken, string bundleName)
    {
        if (jToken == null)
            throw new ArgumentNullException(nameof(jToken));

        // A root with no children (an empty object or array, or a bare value) is reported as an
        // empty root before the bundle name is checked.
        if (!jToken.HasValues)
            throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.EmptyRootElement)
                .WithNodeName(bundleName)
                .WithNodePath(jToken.Path)
                .WithNodeTypes([
                    jToken.Type.ToString()
                ])
                .Build();

        if (string.IsNullOrEmpty(bundleName))
            throw new ArgumentNullException(nameof(bundleName));

        return new EntitiesBundle(GenerateEntitiesBundleInternal(jToken, bundleName));
    }

    // recursively parse the json tree until there are no more objects to parse (behavior takes place in
    // GenerateEntityTypeEnumerable) and flatten it into a list containing the children of the root element
    // generated children of the root element could have their own children so it operates recursively, triggering
    // the parsing of the children of the children gathered in the first 'parse tree'
    // flow: each leaf element of the root element json tree gets added to a JProperty list and then parsed into
    // EntityTypes and EntityProperties
    private static IEnumerable<EntityType> GenerateEntitiesBundleInternal(JToken jToken, string parentName)
    {
        switch (jToken)
        {
            case JObject jObject:
            {
                // Descendants flattens the whole tree, so nested objects at any depth end up in
                // the same property list, grouped later by their owning type name.
                return GenerateEntityTypeEnumerable(jObject.Descendants(), parentName);
            }
            case JArray jArray:
            {
                // Every element of a root array must be an object; the first non-object element
                // fails the whole bundle.
                return GenerateEntityTypeEnumerable(jArray.SelectMany
                        (token =>
                    {
                        return token switch
                        {
                            JObject jObject => jObject.Descendants(),
                            _ => throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError
                                    .RootElementArrayNotUniform)
                                .WithNodeName(parentName)
                                .WithNodePath(token.Path)
                                .WithNodeTypes([
                                    token.Type.ToString()
                                ])
                                .Build()
                        };
                    })
                    , parentName);
            }
            case JValue:
                throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError
                        .RootElementValueTypeNotSupported)
                    .WithNodeName(parentName)
                    .WithNodePath(jToken.Path)
                    .WithNodeTypes([
                        jToken.Type.ToString()
                    ])
                    .Build();
        }

        throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.RootElementTokenNotRecognized)
            .WithNodeName(parentName)
            .WithNodePath(jToken.Path)
            .WithNodeTypes([
                jToken.Type.ToString()
            ])
            .Build();
    }

    private static IEnumerable<EntityType> GenerateEntityTypeEnumerable(IEnumerable<JToken> flattenedObjects,
        string parentName)
    {
        // Evaluated lazily, so for a root array this check also runs the element validation in the
        // SelectMany above.
        if (!flattenedObjects.Any())
            throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.EmptyRootElement)
                .WithNodeName(parentName)
                .Build();

        // Groups each property by the name of the type that owns it (see PropertyFilter); the
        // root's direct properties go under parentName.
        var jObjects = flattenedObjects
            .OfType<JProperty>()
            .GroupBy(property => PropertyFilter(property, parentName));

        // we check if any of the objects that have sibling properties named after it
        // if so, we will name their ClrTypes ObjectNameClrType
        // to avoid naming a class the same as their properties
        var selfReferencingObjectsNames =
            jObjects
                .Where(propertyGroup => propertyGroup.Any(property => property.Name == propertyGroup.Key))
                .Select(propertyGroup => propertyGroup.Key);

        // A property name that never owns properties of its own maps to object; otherwise it maps
        // to the same identifier its EntityType gets, including the ClrType suffix when that
        // applies.
        EntityTypeReference GetTypeName(string objectName)
        {
            if (!jObjects.Any(propertyGroup => propertyGroup.Key == objectName))
            {
                return typeof(object);
            }

            return selfReferencingObjectsNames.Any(flaggedObjectName => flaggedObjectName == objectName)
                ? EntityHelpers.EnsureValidCSharpIdentifier(objectName + "ClrType")
                : EntityHelpers.EnsureValidCSharpIdentifier(objectName);
        }

        // jObjects is a deferred query, so GetTypeName and selfReferencingObjectsNames enumerate
        // and regroup it on each call.
        foreach (var obj in jObjects)
        {
            // we could call this function for each property and mutate a new list of entity types accordingly
            // it would complicate partial class generation
            IEnumerable<EntityProperty> properties =
                obj.GroupBy(property => property.Name)
                    // we will now need to flatten properties that have array values into a IEnumerable<EntityProperty>
                    // and also properties that do not have array values into just a non-collection EntityProperty
                    .Select(propertyGroup => GenerateEntityProperties(propertyGroup, GetTypeName));

            // For example a "Sublevel" type that has its own "Sublevel" property is emitted as
            // SublevelClrType, so the class name differs from its member name.
            var typeName = selfReferencingObjectsNames.Any(flaggedObjectName => flaggedObjectName == obj.Key)
                ? obj.Key + "ClrType"
                : obj.Key;

            // same as PropertyFilter, we take into account the parentName situation for typeName so that
            // we can validate the name for properties to prevent building EntityProperty(classProperty) with a name
            // that already exists in a graph branch
            // not validating the root name/generated jObjects names
            if (typeName != parentName)
            {
                typeName = EntityHelpers.EnsureValidCSharpIdentifier(typeName);
            }

            yield return new EntityType
            {
                Name = typeName,
                Properties = properties.ToList()
            };
        }
    }

    private static EntityProperty GenerateEntityProperties(IGrouping<string, JProperty> propertyGroup,
        Func<string, EntityTypeReference> getTypeName)
    {
        var collection = false;

        // Once any occurrence of the name holds an array, every occurrence must hold one; mixing
        // array and scalar values for the same name is rejected.
        if (propertyGroup.Any(property => property.Value.Type == JTokenType.Array))
        {
            collection = true;

            foreach (var propertyGroupValue in propertyGroup)
            {
                if (propertyGroupValue.Value.Type != JTokenType.Array)
                {
                    throw new
                            EntitiesBundleFactoryExceptionBuilder(
                                EntitiesBundleFactoryError.PropertyConflictingTypes)
                        .WithNodeName(propertyGroupValue.Name)
                        .WithNodePath(propertyGroupValue.Path)
                        .WithNodeTypes([
                            propertyGroupValue.Type.ToString(),
                            JTokenType.Array.ToString()
                        ])
                        .Build();
                }
            }
        }

        // Null and empty-array values are left out, so { "a": null } and { "a": 1 } together still
        // give a single Integer type.
        var propertyTypes = propertyGroup
            .Select(GetJPropertyType)
            .Where(propertyType => propertyType != JTokenType.Null && propertyType != JTokenType.Undefined)
            .Distinct();

        var propertyTypeCount = propertyTypes
            .Count();

        var firstPropertyValue = propertyGroup.First();

        // Every occurrence was null, undefined or an empty array, so the type falls back to
        // object.
        if (propertyTypeCount == 0)
        {
            return new EntityProperty
            {
                Name = EntityHelpers.EnsureValidCSharpIdentifier(propertyGroup.Key),
                IsCollection = collection,
                Type = typeof(object),
                Attributes = EntityHelpers.AddPropertyAttributes(propertyGroup.Key)
            };
        }

        if (propertyTypeCount == 1)
        {
            return new EntityProperty
            {
                Name = EntityHelpers.EnsureValidCSharpIdentifier(propertyGroup.Key),
                IsCollection = collection,
                Type = GetPropertyTypeReference(propertyTypes.First(), propertyGroup.Key, getTypeName),
                Attributes = EntityHelpers.AddPropertyAttributes(propertyGroup.Key)
            };
        }

        // Two or more distinct non-null types for the same name, for example Integer and String,
        // cannot be merged into one property.
        throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.PropertyConflictingTypes)
            .WithNodeName(firstPropertyValue.Name)
            .WithNodePath(firstPropertyValue.Path)
            .WithNodeTypes(propertyTypes
                .Select(type => type.ToString()))
            .Build();
    }

    // transforms JProperty into the essential information for the entity is going to be constructed
    // JProperty can be of several types including for example JArray (we need to take into account uniformity in it)
    // and Null/Undefined
    // in case the property has value (be it JArray or other type)
    // we also return the associated JToken type from that value
    private static JTokenType GetJPropertyType(JProperty property)
    {
        // A JProperty always holds exactly one value token, so HasValues is false only in edge
        // cases, which are treated as null.
        if (!property.HasValues)
            return JTokenType.Null;

        if (property.Value.Type != JTokenType.Array)
            return property.Value.Type;

        if (property.Value is JArray jArray)
        {
            if (!jArray.HasValues)
                // by convention, if there is an empty array "empty": [], EF Core makes it List<dynamic>
                return JTokenType.Null;

            // A uniform array reports its element type, so [1, 2] gives Integer and IsCollection
            // is set by the caller; the element check throws instead of returning false.
            if (CheckJArrayUniform(jArray, property.Name))
                return jArray[0].Type;
        }

        throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.PropertyTypeMismatch)
            .WithNodeName(property.Name)
            .WithNodePath(property.Path)
            .WithNodeTypes([
                property.Type.ToString()
            ])
            .Build();
    }

    // sample json:
    // {
    //     "Root": [{
    //         "Levels": [{
    //             "Sublevel": [{
    //                 "Type1": [
    //                     {
    //                         "Age": 1
    //                     }
    //                 ],
    //                 "Type2": [
    //                     {
    //                         "Name": "hdajd",
    //                         "Surname": "dalskdjfa"
    //                     }
    //                 ]
    //             }],
    //             "Foo": [{
    //                 "Bar": 1
    //             }]
    //         }],
    //         "Foo": [{
    //             "Bar": 1
    //         }]
    //     }]
    // }
    // we expect EF Core to generate types for:
    // Root.Levels.Sublevel.Type1 and Root.Levels.Sublevel.Type2
    // Root.Levels.Sublevel contains both a Type1 and a Type2 class; name must be Sublevel
    // Root.Levels contains the Sublevel class; name must be Levels
    // Root contains the Levels class; name must be Root
    // Root.Levels.Sublevel.Type1 will be called Type1 because its parent is Sublevel
    // Root.Levels.Sublevel.Type2 will be called Type2 because its parent is Sublevel
    // Root.Levels corresponds to an instance of class Sublevel; name must be Sublevel, but it is prevented
    // because it contains a Sublevel property itself
    // Root corresponds to an instance of class Levels; name must be Levels, but it is prevented
    // because it contains a Levels property itself
    // Therefore, we have to get the grandparent if it is a JObject with a type 'skip' factor of 4
    // We then return the generated the object type names as there are no conflicts by prefixing with a 'ClrType'
    // if the name of the object generated is the same as one of its properties
    // root element behaves differently
    private static string PropertyFilter(JProperty property, string typeName)
    {
        // The direct properties of the root object, or of the objects of a root array, belong to
        // the bundle type itself.
        if (property.Parent is {Type: JTokenType.Object, Parent: null or {Type: JTokenType.Array, Parent: null}})
            return typeName;

        // A property inside an object that is a property value, as in "Foo": { "Bar": 1 }, belongs
        // to the type named Foo.
        if (property.Parent?.Parent is {Type: JTokenType.Property} && property.Parent.Parent is JProperty objectOwner)
            return objectOwner.Name;

        // A property inside an object that is an array element, as in "Foo": [{ "Bar": 1 }], also
        // belongs to the type named Foo.
        if (property.Parent?.Parent is {Type: JTokenType.Array} &&
            property.Parent.Parent.Parent is JProperty arrayOwner)
            return arrayOwner.Name;

        // Any other placement, such as objects inside an array that is not a property value, is
        // not supported.
        throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.PropertyStructureNotSupported)
            .WithNodeName(property.Name)
            .WithNodePath(property.Path)
            .WithNodeTypes([
                property.Type.ToString()
            ])
            .Build();
    }

    private static EntityTypeReference GetPropertyTypeReference(JTokenType type, string propertyName,
        Func<string, EntityTypeReference> getTypeName)
    {
        return type switch
        {
            JTokenType.Object => getTypeName.Invoke(propertyName),
            JTokenType.Array => getTypeName.Invoke(propertyName),
            // this should be typeof(long?), but due to the type being interpreted as 'int64'
            // by the javascript data tool, and thus also by the csharp deserializer
            // we use int? to define the value
            // types larger than int cannot be deserialized
            JTokenType.Integer => typeof(int?),
            JTokenType.Float => typeof(double?),
            JTokenType.String => typeof(string),
            JTokenType.Boolean => typeof(bool?),
            JTokenType.Null => typeof(object),
            // Undefined type is not part of the JSON spec and should not happen
            JTokenType.Undefined => typeof(object),
            JTokenType.Date => typeof(DateTime?),
            JTokenType.Raw => typeof(string),
            JTokenType.Bytes => typeof(byte?[]),
            JTokenType.Guid => typeof(Guid?),
            JTokenType.Uri => typeof(Uri),
            JTokenType.TimeSpan => typeof(TimeSpan?),
            _ => throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.PropertyUnknownType)
                .WithNodeName(propertyName)
                .WithNodeTypes([
                    type.ToString()
                ])
                .Build()
        };
    }

    private static bool CheckJArrayUniform(JArray jArray, string propertyName)
    {
        // Callers check that the array is not empty first, so index 0 always exists here.
        var firstType = jArray[0].Type;

        return jArray.All(element =>
        {
            // Arrays of arrays are rejected even when all the inner arrays would match each other.
            if (element.Type == JTokenType.Array)
                throw new
                        EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError
                            .PropertyNestedArrays)
                    .WithNodeName(propertyName)
                    .WithNodePath(element.Path)
                    .WithNodeTypes([
                        JTokenType.Array.ToString()
                    ])
                    .Build();

            // Every element must have the same JToken type as the first; for example [1, "a"]
            // fails, and so does [1, 1.5], because Integer and Float are different types.
            if (element.Type != firstType)
                throw new EntitiesBundleFactoryExceptionBuilder(EntitiesBundleFactoryError.PropertyArrayNotUniform)
                    .WithNodeName(propertyName)
                    .WithNodePath(jArray.Path)
                    .WithNodeTypes([
                        element.Type.ToString(),
                        firstType.ToString()
                    ])
                    .Build();

            return true;
        });
    }
}
