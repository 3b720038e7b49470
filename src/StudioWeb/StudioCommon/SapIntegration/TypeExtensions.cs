/*
 * Reports whether a type is a ref struct, such as Span<T>.
 */
namespace UiPath.StudioWeb.StudioCommon.SapIntegration;

internal static class TypeExtensions
{
    public static bool IsRefStruct(this Type type)
    {
        return type.IsByRefLike;
    }
}
