/*
 * Holds a binding value together with the source it comes from. Setting Constant or Property
 * stores the value and tags its source in one step.
 */
using System.Text.Json.Serialization;

namespace UiPath.StudioWeb.StudioCommon.Bindings.Json;

public record ValueDef
{
    public string? Value { get; set; }

    [JsonConverter(typeof(ValueSourceConverter))]
    public ValueSource ValueSource { get; set; } = ValueSource.Default;

    public string Constant
    {
        set
        {
            this.Value = value;
            this.ValueSource = ValueSource.Constant;
        }
    }
    public string Property
    {
        set
        {
            this.Value = value;
            this.ValueSource = ValueSource.Property;
        }
    }
}
