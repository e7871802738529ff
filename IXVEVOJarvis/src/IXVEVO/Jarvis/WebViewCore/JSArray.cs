using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// A JSON array passed between a page's script and native code.
    /// </summary>
    public class JSArray : JArray
    {
    }
}
