/*
 * Returns a type's assembly-qualified name without version information, rejecting a null type with
 * ArgumentNullException.
 */
namespace UiPath.StudioCommon.CustomEntities;

using System;

public static class DataTypeNameHelper
{
    public static string GetName(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        return JitAssemblyUtils.GetAssemblyQualifiedNameWithoutVersion(type);
    }
}
