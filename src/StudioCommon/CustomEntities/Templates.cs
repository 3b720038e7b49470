/*
 * Exposes embedded code-template resources as UTF-8 text. Each property decodes the resource bytes
 * again on every read and returns a new string, so callers that need a template repeatedly should
 * keep the result rather than read the property again.
 */
using System.Text;
using UiPath.StudioWeb.StudioCommon;

namespace UiPath.StudioCommon.CustomEntities;

public static class Templates
{
    public static string TypedDataRow => Encoding.UTF8.GetString(UiPath.StudioWeb.StudioCommon.Resource.TypedDataRow);

    public static string TypedDataTable => Encoding.UTF8.GetString(UiPath.StudioWeb.StudioCommon.Resource.TypedDataTable);

    public static string TypedDataTableAndRowWithExtensions => Encoding.UTF8.GetString(UiPath.StudioWeb.StudioCommon.Resource.TypedDataTableAndRowWithExtensions);

    public static string TypedDataTableAndRowWithExtensionsV3 => Encoding.UTF8.GetString(UiPath.StudioWeb.StudioCommon.Resource.TypedDataTableAndRowWithExtensionsV3);
    
    public static string TypedDataTableAndRowWithExtensionsV3_WithBundle => Encoding.UTF8.GetString(UiPath.StudioWeb.StudioCommon.Resource.TypedDataTableAndRowWithExtensionsV3_withBundle);
}
