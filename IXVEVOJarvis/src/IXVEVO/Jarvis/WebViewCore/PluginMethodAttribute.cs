using System;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// Marks a plugin method that a page's script can call by name; the return type tells the
    /// script how the answer comes back ("promise": one answer per call).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PluginMethodAttribute : Attribute
    {
        public PluginMethodAttribute(string returnType)
        {
            ReturnType = returnType;
        }

        public string ReturnType { get; }
    }
}
