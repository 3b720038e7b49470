/*
 * Raw bindings file before expansion, holding file-wide defaults that are copied onto each
 * binding.
 */
using System.Text.Json.Serialization;

namespace UiPath.StudioWeb.StudioCommon.Bindings.Json;

internal class ActivityBindingsDef
{
    [JsonConverter(typeof(ValueSourceConverter))]
    public ValueSource DefaultValueSource { get; set; }

    public List<BindingDef> ActivityBindings { get; set; }
    public bool PublishNullValues { get; set; }
}
