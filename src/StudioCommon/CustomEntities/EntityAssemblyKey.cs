/*
 * Identifies an entity assembly by Name and Hash and creates unique assembly names. AssemblyName
 * is carried along but left out of equality: Equals, GetHashCode and both operators use only Name
 * and Hash, so keys that differ only in AssemblyName compare equal and hash alike.
 */
using System.Text;

namespace UiPath.StudioCommon.CustomEntities;

public sealed class EntityAssemblyKey: IEquatable<EntityAssemblyKey>
{
    /// <summary>
    /// 62 symbols; ToBase62 divides by 62, so every index stays in range.
    /// </summary>
    private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
    
    public string Name { get; init; }
    public string Hash { get; init; }
    public string AssemblyName { get; init; }

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    public EntityAssemblyKey()
    {
    }
    
    public EntityAssemblyKey(EntityAssemblyKey source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        Name = source.Name;
        Hash = source.Hash;
        AssemblyName = source.AssemblyName;
    }

    /// <summary>
    /// Returns "name.suffix". The name is the bundle name, or NoName when it is null, trimmed and
    /// then cut to 20 characters. The suffix is the 16 bytes of a fresh GUID read as four 32-bit
    /// values, each written in base 62, so repeated calls with the same bundle name give different
    /// results.
    /// </summary>
    public static string CreateAssemblyName(string bundleName)
    {
        string ToBase62(uint value)
        {
            var builder = new StringBuilder();
            do
            {
                // Digits come out least significant first: 63 gives "11" and 61 gives "z". The
                // do-while still emits "0" for zero.
                uint remainder =  value % 62;
                value /= 62;
                builder.Append(Digits[(int)remainder]);
               
            } while (value > 0);
                
            return builder.ToString();
        }
        
        bundleName ??= "NoName";
        bundleName = bundleName.Trim();
        if (bundleName.Length > 20)
        {
            bundleName = bundleName[..20];
        }
        var bytes = Guid.NewGuid().ToByteArray();
        var sb = new StringBuilder();
        
        for (int index = 0; index < 4; index++)
        {
            uint number = BitConverter.ToUInt32(bytes, index * 4);
            sb.Append(ToBase62(number));
        }
        
        return $"{bundleName}.{sb}";
    }
    
    public bool Equals(EntityAssemblyKey other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        return Name == other.Name && Hash == other.Hash;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        // The type check is exact, so only another EntityAssemblyKey reaches the Name and Hash
        // comparison.
        return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((EntityAssemblyKey) obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Hash);
    }

    public static bool operator ==(EntityAssemblyKey left, EntityAssemblyKey right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(EntityAssemblyKey left, EntityAssemblyKey right)
    {
        return !Equals(left, right);
    }
}
