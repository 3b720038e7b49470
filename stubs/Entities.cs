// Stand-in for the workflow-designer framework's custom-entity model: only the members this library calls.
using System.Reflection.Metadata;
using Newtonsoft.Json.Linq;

namespace System.Activities.DesignViewModels
{
    public class EntitiesBundle
    {
        public EntitiesBundle(IEnumerable<EntityType> types)
        {
            Types = types.ToList();
        }

        public IReadOnlyList<EntityType> Types { get; }

        public bool TryResolveType(string name, out EntityType entityType)
        {
            entityType = Types.FirstOrDefault(t => t.Name == name);
            return entityType != null;
        }
    }

    public class EntityType
    {
        public string Name { get; set; }

        public EntityTypeReference BaseType { get; set; }

        public IReadOnlyList<EntityProperty> Properties { get; set; }

        public IReadOnlyCollection<EntityAttribute> Attributes { get; set; } = [];

        public bool GenerateChangeNotifications { get; set; }

        public bool SkipEqualityCheckForChangeNotifications { get; set; }
    }

    public enum EntityMemberAccess
    {
        Public,
        Protected,
        Internal,
        ProtectedInternal,
        Private
    }

    public class EntityProperty
    {
        public string Name { get; set; }

        public EntityTypeReference Type { get; set; }

        public bool IsCollection { get; set; }

        public EntityTypeReference CollectionGenericType { get; set; }

        public IReadOnlyCollection<EntityAttribute> Attributes { get; set; }

        public EntityMemberAccess? MemberAccess { get; set; }

        public bool SkipEqualityCheckForChangeNotifications { get; set; }
    }

    /// <summary>
    /// Either a CLR type or the name of an entity type of the same bundle.
    /// </summary>
    public class EntityTypeReference
    {
        public EntityTypeReference(System.Type clrType)
        {
            ClrType = clrType;
        }

        public EntityTypeReference(string definitionName)
        {
            DefinitionName = definitionName;
        }

        public System.Type ClrType { get; }

        public string DefinitionName { get; }

        public static implicit operator EntityTypeReference(System.Type clrType) => new(clrType);

        public static implicit operator EntityTypeReference(string definitionName) => new(definitionName);

        public bool TryGetAssemblyNameWithoutLoading(out string assemblyName)
        {
            assemblyName = ClrType?.Assembly.GetName().Name;
            return assemblyName != null;
        }
    }

    public class EntityAttribute
    {
        public EntityAttribute(System.Type attributeType)
        {
            Type = attributeType;
        }

        public EntityTypeReference Type { get; }

        public IReadOnlyList<EntityAttributeArgumentValue> ConstructorArguments { get; init; } = [];

        public IReadOnlyList<EntityAttributeNamedArgumentValue> NamedArguments { get; init; } = [];
    }

    /// <summary>
    /// A type argument is typed as EntityTypeReference; its value is the Type or its assembly-qualified name.
    /// </summary>
    public class EntityAttributeArgumentValue
    {
        public EntityAttributeArgumentValue(object value)
        {
            Value = value;
            Type = value is System.Type ? typeof(EntityTypeReference) : value?.GetType() ?? typeof(object);
        }

        public object Value { get; }

        public EntityTypeReference Type { get; init; }

        private bool IsTypeName => Type.ClrType == typeof(EntityTypeReference) && Value is string;

        public bool TryResolveValue(out object value)
        {
            value = IsTypeName ? System.Type.GetType((string)Value, false) : Value;
            return !IsTypeName || value != null;
        }

        public bool TryGetAssemblyNameWithoutLoading(out string assemblyName)
        {
            assemblyName = Value switch
            {
                System.Type type => type.Assembly.GetName().Name,
                string typeName when IsTypeName && TypeName.TryParse(typeName, out var parsed) => parsed.AssemblyName?.Name,
                _ => null
            };
            return assemblyName != null;
        }
    }

    public class EntityAttributeNamedArgumentValue
    {
        public string Name { get; init; }

        public EntityAttributeArgumentValue Value { get; init; }
    }

    public class BundleOptions
    {
        public string Hash { get; init; }

        public string BundleName { get; init; }

        public Func<Task<EntitiesBundle>> CreateBundle { get; init; }
    }

    public interface IEntitiesBundleFactory
    {
        EntitiesBundle FromJsonSchema(string jsonSchema);

        EntitiesBundle FromJsonSchema(string jsonSchema, string bundleName);

        EntitiesBundle FromJToken(JToken source);

        EntitiesBundle FromJToken(JToken source, string bundleName);
    }
}
