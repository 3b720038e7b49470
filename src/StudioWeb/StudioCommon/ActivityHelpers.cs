/*
 * Looks a type name up in three places in turn: Type.GetType, the given activity assembly, then
 * every assembly in the default load context. It throws ArgumentException when none of them finds
 * the name.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;

namespace UiPath.StudioWeb.StudioCommon;

public static class ActivityHelpers
{
    public static Type GetType(string name, Assembly activityAssembly)
    {
        var type = Type.GetType(name, false);
        if (type is not null)
            return type;

        type = activityAssembly.GetType(name);
        if (type is not null)
            return type;

        foreach (var lib in AssemblyLoadContext.Default.Assemblies)
        {
            type = lib.GetType(name, false);

            if (type is not null)
                return type;
        }

        throw new ArgumentException("Cannot find type " + name);
    }
}
