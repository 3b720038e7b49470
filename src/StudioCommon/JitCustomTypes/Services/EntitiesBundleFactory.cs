/*
 * Builds entity bundles that describe generated types, either from a JSON Schema text or from a
 * JSON token. The schema path makes a single entity: its name comes from the given bundle name or
 * the schema title, and each top-level schema property becomes a typed entity property. The token
 * path hands off to JsonEntitiesBundleFactory. Both paths map JSON Schema value types to .NET
 * types through the two GetJsonSchemaType overloads.
 */
using Json.Schema;
using Newtonsoft.Json.Linq;
using UiPath.StudioCommon.CustomEntities;
using System.Activities.DesignViewModels;
using System.Activities.ViewModels.Interfaces;
using System.Reflection;
using UiPath.StudioWeb.StudioCommon.JitCustomTypes.Models;
using UiPath.StudioWeb.StudioCommon.JitCustomTypes.Services;

namespace UiPath.StudioCommon.JitCustomTypes.Services
{
    public class EntitiesBundleFactory : IEntitiesBundleFactory
    {
        public EntitiesBundleFactory(Func<string, string>? messageLocalizer = null)
        {
            // The localizer is stored on a static member, so each construction replaces it for
            // every factory instance, and passing no argument sets it back to null.
            EntitiesBundleFactoryExceptionBuilder.MessageLocalizer = messageLocalizer;
        }

        public virtual EntitiesBundle FromJsonSchema(string jsonSchema)
        {
            return FromJsonSchemaInternal(jsonSchema);
        }

        public virtual EntitiesBundle FromJsonSchema(string jsonSchema, string bundleName)
        {
            return FromJsonSchemaInternal(jsonSchema, bundleName);
        }

        private static EntitiesBundle FromJsonSchemaInternal(string jsonSchema, string? bundleName = null)
        {
            JsonSchema schema = JsonSchema.FromText(jsonSchema);

            // A supplied bundle name wins over the title. With neither, a MissingMemberException
            // naming "Title" is thrown.
            var entityName = bundleName ?? schema.GetTitle()?.EnsureValidCSharpIdentifier() ?? throw new MissingMemberException("Title");
            // A schema without properties still yields an entity, just with an empty property
            // list.
            var properties = schema.GetProperties() ?? new Dictionary<string, JsonSchema>();

            // An untyped root schema gets no base type, while a root of type "object" gets object
            // as its base.
            EntityTypeReference? GetBaseType(Type? baseType) => baseType == null? null : new EntityTypeReference(baseType);

            return new([
                new()
                {
                    Name = entityName,
                    BaseType = GetBaseType(GetJsonSchemaType(schema)),
                    Properties = properties.Select(property => new EntityProperty()
                            {
                                Name = property.Key.EnsureValidCSharpIdentifier(),
                                Type = GetJsonSchemaType(property.Value, typeof(object)),
                                Attributes = property.Key.AddPropertyAttributes()
                            }).ToList()
                }
            ]);
        }

        public virtual EntitiesBundle FromJToken(JToken source)
        {
            // The "N" format gives 32 hex digits, and the slice keeps the last 6, so names look
            // like "Json" followed by six hex characters.
            string bundleName = $"Json{Guid.NewGuid().ToString("N")[26..]}";
            return FromJTokenInternal(source, bundleName);
        }

        public virtual EntitiesBundle FromJToken(JToken source, string bundleName)
        {
            return FromJTokenInternal(source, bundleName);
        }
            
        private static EntitiesBundle FromJTokenInternal(JToken jToken, string bundleName)
        {
            return JsonEntitiesBundleFactory.GenerateEntitiesBundle(jToken, bundleName);
        }

        internal static Type? GetJsonSchemaType(JsonSchema schema, Type? defaultType = null)
        {
            // An array maps to an array of its item type. For example, items of "integer" give
            // int[], and items of "array" give object[][]. If items are missing or untyped, the
            // default is used instead: object[] for properties, or null for the root.
            return schema.GetJsonType() != SchemaValueType.Array
                ? GetJsonSchemaType(schema.GetJsonType(), defaultType)
                : GetJsonSchemaType(schema.GetItems()?.GetJsonType(), defaultType)?.MakeArrayType();
        }

        internal static Type? GetJsonSchemaType(SchemaValueType? jSchemaType, Type? defaultType)
            => jSchemaType switch
            {
                SchemaValueType.Boolean => typeof(bool),
                SchemaValueType.Integer => typeof(int),
                SchemaValueType.Number => typeof(double),
                SchemaValueType.String => typeof (string),
                SchemaValueType.Array => typeof(object[]),
                SchemaValueType.Object => typeof (object),
                _ => defaultType
            };
    }
}
