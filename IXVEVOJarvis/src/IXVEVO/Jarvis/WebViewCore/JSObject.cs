using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// A JSON object passed between a page's script and native code.
    /// </summary>
    public class JSObject : JObject
    {
        public JSObject()
        {
        }

        public JSObject(JObject other) : base(other ?? new JObject())
        {
        }

        public JSObject(string json) : base(JObject.Parse(json))
        {
        }

        /// <summary>
        /// Sets the key and returns this object, so puts can be chained.
        /// </summary>
        public JSObject Put(string key, object value)
        {
            this[key] = value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);
            return this;
        }
    }
}
