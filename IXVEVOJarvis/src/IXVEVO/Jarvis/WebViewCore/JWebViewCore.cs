using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// The part of a web view that does not draw: it takes the messages that the page's script
    /// posts, calls the plugin method they name with their JSON arguments and sends the answer back
    /// as JSON; it sends events to the page and serves the page's intercepted requests.
    /// </summary>
    public class JWebViewCore : IJWebView
    {
        public const string InterceptionScheme = "jweb-intercept";

        readonly Func<string, Task> _sendToWeb;
        readonly Dictionary<string, Plugin> _plugins = new Dictionary<string, Plugin>();
        readonly Dictionary<string, Func<string, JWebViewDataSource>> _interceptionHandlers = new Dictionary<string, Func<string, JWebViewDataSource>>();

        /// <param name="owner">The web view that the plugins see as theirs.</param>
        /// <param name="sendToWeb">Hands a JSON message to the page's script.</param>
        public JWebViewCore(IJWebView owner, Func<string, Task> sendToWeb)
        {
            Owner = owner ?? this;
            _sendToWeb = sendToWeb;
        }

        public IJWebView Owner { get; }

        public string PageSource { get; set; }

        public IReadOnlyDictionary<string, Plugin> Plugins => _plugins;

        /// <summary>
        /// When set, each message of the page is handed to it with its plugin id, to run it when the
        /// application is ready for it; otherwise messages run as they come.
        /// </summary>
        public Func<string, Func<Task>, Task> MessageDispatcher { get; set; }

        public static string GetPluginName(Type pluginType)
        {
            return pluginType.GetCustomAttribute<NativePluginAttribute>()?.Name ?? pluginType.Name;
        }

        public void AddPlugin(Plugin plugin)
        {
            plugin.WebView = Owner;
            _plugins[GetPluginName(plugin.GetType())] = plugin;
        }

        /// <summary>
        /// Creates one of every class marked [NativePlugin] in the program's assemblies.
        /// </summary>
        public void AddNativePlugins()
        {
            foreach (var type in FindNativePluginTypes())
            {
                if (!_plugins.ContainsKey(GetPluginName(type)))
                {
                    AddPlugin((Plugin)Activator.CreateInstance(type));
                }
            }
        }

        /// <summary>
        /// A message is {"pluginId", "methodName", "callbackId", "options"}; the answer names the
        /// same callback id. A plugin or method that is not there, or a method that throws, is
        /// answered with an error.
        /// </summary>
        public Task HandleMessage(string json)
        {
            var message = JObject.Parse(json);
            var dispatcher = MessageDispatcher;
            return dispatcher == null ? Run(message) : dispatcher((string)message["pluginId"], () => Run(message));
        }

        async Task Run(JObject message)
        {
            var pluginId = (string)message["pluginId"];
            var methodName = (string)message["methodName"];
            var callbackId = (string)message["callbackId"];
            var options = message["options"] as JObject;
            var call = new PluginCall(pluginId, methodName, callbackId, options == null ? null : new JSObject(options), Send);

            if (pluginId == null || !_plugins.TryGetValue(pluginId, out var plugin))
            {
                await call.Error($"Plugin {pluginId} is not implemented");
                return;
            }

            var method = plugin.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName
                    && m.GetCustomAttribute<PluginMethodAttribute>() != null
                    && m.GetParameters().Length == 1
                    && m.GetParameters()[0].ParameterType == typeof(PluginCall));
            if (method == null)
            {
                await call.Error($"Method {methodName} is not implemented by plugin {pluginId}");
                return;
            }

            try
            {
                if (method.Invoke(plugin, new object[] { call }) is Task task)
                {
                    await task;
                }
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                await call.Error(error.Message, error);
            }
        }

        public void DispatchEventToWeb(string eventName, JSObject data)
        {
            Send(new JObject
            {
                ["eventName"] = eventName,
                ["data"] = data ?? new JSObject()
            });
        }

        public string RegisterInterceptionHandler(string handlerId, Func<string, JWebViewDataSource> handler)
        {
            _interceptionHandlers[handlerId] = handler;
            return $"{InterceptionScheme}://{handlerId}";
        }

        public void UnregisterInterceptionHandler(string handlerId)
        {
            _interceptionHandlers.Remove(handlerId);
        }

        /// <summary>
        /// Answers a request of the page for an address under a registered base address; null when
        /// no handler serves it.
        /// </summary>
        public JWebViewDataSource GetInterceptedData(string url)
        {
            var uri = new Uri(url);
            if (uri.Scheme != InterceptionScheme || !_interceptionHandlers.TryGetValue(uri.Host, out var handler))
            {
                return null;
            }
            return handler(url);
        }

        Task Send(JObject message)
        {
            return _sendToWeb?.Invoke(message.ToString(Newtonsoft.Json.Formatting.None)) ?? Task.CompletedTask;
        }

        static readonly Lazy<List<Type>> NativePluginTypes = new Lazy<List<Type>>(() => ProgramAssemblies()
            .SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    return ex.Types.Where(t => t != null).ToArray();
                }
            })
            .Where(t => !t.IsAbstract && typeof(Plugin).IsAssignableFrom(t)
                && t.GetCustomAttribute<NativePluginAttribute>() != null
                && t.GetConstructor(Type.EmptyTypes) != null)
            .ToList());

        static IEnumerable<Type> FindNativePluginTypes()
        {
            return NativePluginTypes.Value;
        }

        /// <summary>
        /// The loaded assemblies and those that ship beside the program and use the plugin base,
        /// so a plugin assembly that no code has touched yet is found too.
        /// </summary>
        static IEnumerable<Assembly> ProgramAssemblies()
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .GroupBy(a => a.GetName().Name).ToDictionary(g => g.Key, g => g.First());
            var coreName = typeof(Plugin).Assembly.GetName().Name;
            foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (found.ContainsKey(name.Name))
                    {
                        continue;
                    }
                    var assembly = Assembly.Load(name);
                    if (assembly.GetReferencedAssemblies().Any(r => r.Name == coreName))
                    {
                        found[name.Name] = assembly;
                    }
                }
                catch (Exception)
                {
                    // Not an assembly of this program (a native library, another runtime).
                }
            }
            return found.Values.Where(a => a == typeof(Plugin).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == coreName)).ToList();
        }
    }
}
