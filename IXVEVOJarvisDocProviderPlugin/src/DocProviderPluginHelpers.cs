using System;
using System.ComponentModel;
using System.Reflection;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    static class DocProviderPluginHelpers
    {
        /// <summary>
        /// The running doc service instance that the plugin's web view shows, when it is a T.
        /// </summary>
        public static bool TryGetDocProviderServiceInstance<T>(this WebViewCore.Plugin plugin, out T serviceInstance)
            where T : DocProviderServiceInstance
        {
            serviceInstance = ServiceManager.ServiceManagerActive.Instance.GetServiceInstance(plugin.WebView) as T;
            return serviceInstance != null;
        }

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The value's [Description], or its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
