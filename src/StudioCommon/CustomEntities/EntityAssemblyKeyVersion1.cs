/*
 * Splits a full assembly name at its last dot into Name and Hash, after dropping a trailing ".dll"
 * in any letter case. FullName joins the two again.
 */
namespace UiPath.StudioCommon.CustomEntities;

internal record EntityAssemblyKeyVersion1
{
    public string Name { get; init; }
    public string Hash { get; init; }
    public string FullName => Hash == null ? Name : $"{Name}.{Hash}";

    public EntityAssemblyKeyVersion1(string fullName)
    {
        if (fullName == null)
        {
            throw new ArgumentNullException(nameof(fullName));
        }

        if (fullName.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
        {
            fullName = fullName[..^4];
        }
        // "Orders.Bundle.abc.dll" gives Name "Orders.Bundle" and Hash "abc". A trailing dot leaves
        // Hash null, and a name with no dot throws.
        var lastDotIndex = fullName.LastIndexOf('.');
        if (lastDotIndex == -1)
        {
            throw new ArgumentException("Name is not a valid identifier", nameof(fullName));
        }

        if (lastDotIndex == fullName.Length - 1)
        {
            // Last character is the dot
            Name = fullName[..lastDotIndex];
            Hash = null;
        }
        else
        {
            Name = fullName[..lastDotIndex];
            Hash = fullName[(lastDotIndex + 1)..];
        }
    }
}
