using System;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// Marks a class as a plugin that a page's script can call. The name is what the script uses;
    /// without one the class name is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NativePluginAttribute : Attribute
    {
        public NativePluginAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
