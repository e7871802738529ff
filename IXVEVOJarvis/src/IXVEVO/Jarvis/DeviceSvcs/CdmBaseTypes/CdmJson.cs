using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes
{
    /// <summary>
    /// CDM resources are camelCase JSON with enums as camelCase strings. A value the program does
    /// not know is left at its default instead of failing the whole resource.
    /// </summary>
    public static class CdmJson
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) },
            NullValueHandling = NullValueHandling.Ignore,
            Error = (sender, args) => args.ErrorContext.Handled = true,
        };

        public static T ToObject<T>(JToken json)
        {
            return json == null ? default(T) : json.ToObject<T>(JsonSerializer.Create(Settings));
        }

        public static JObject FromObject(object value)
        {
            return JObject.FromObject(value, JsonSerializer.Create(Settings));
        }
    }
}
