// Stand-in for the Objective-C runtime (libobjc) that generated bindings message: objc_msgSend to
// native classes and instances, and block copies. The native classes are managed stand-ins marked
// [ObjCClass]; their methods marked [ObjCSelector] answer the selectors. A native instance lives
// beside the managed wrapper that has its handle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace LibObjc
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ObjCClassAttribute : Attribute
    {
        public ObjCClassAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ObjCSelectorAttribute : Attribute
    {
        public ObjCSelectorAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    public class ObjCException : Exception
    {
        public ObjCException(string message) : base(message) { }
    }

    public static class Runtime
    {
        private static readonly ConcurrentDictionary<IntPtr, object> Instances = new ConcurrentDictionary<IntPtr, object>();
        private static readonly ConcurrentDictionary<IntPtr, Type> Classes = new ConcurrentDictionary<IntPtr, Type>();
        private static readonly ConcurrentDictionary<Assembly, bool> Scanned = new ConcurrentDictionary<Assembly, bool>();

        /// <summary>Makes the native classes of an assembly known, by their Objective-C names.</summary>
        public static void Load(Assembly assembly)
        {
            if (!Scanned.TryAdd(assembly, true))
                return;
            foreach (var type in assembly.GetTypes())
            {
                var name = type.GetCustomAttribute<ObjCClassAttribute>()?.Name;
                if (name != null)
                    Classes[Class.GetHandle(name)] = type;
            }
        }

        /// <summary>dlopen: loads the stand-in of a native library by its assembly name.</summary>
        public static void LoadLibrary(string name)
        {
            Load(Assembly.Load(new AssemblyName(name)));
        }

        /// <summary>
        /// objc_msgSend: a class handle gets the class's static method for the selector, any other
        /// handle the method of its native instance, which is made on the first message (alloc).
        /// An init selector answers the receiver, or nil when the method answers false.
        /// </summary>
        public static object Send(IntPtr receiver, IntPtr selector, params object[] args)
        {
            var name = Selector.FromHandle(selector)?.Name ?? throw new ObjCException("Unknown selector " + selector);
            object target = null;
            if (!Classes.TryGetValue(receiver, out var type))
            {
                target = Instances.GetOrAdd(receiver, Alloc);
                type = target.GetType();
            }
            MethodInfo method = null;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttribute<ObjCSelectorAttribute>()?.Selector == name && m.IsStatic == (target == null));
            if (method == null && name == "init")
                return receiver;
            if (method == null)
                throw new ObjCException($"-[{type.GetCustomAttribute<ObjCClassAttribute>()?.Name} {name}]: unrecognized selector sent to instance");
            var parameters = method.GetParameters();
            var values = parameters.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            var result = method.Invoke(target, values);
            if (name.StartsWith("init", StringComparison.Ordinal))
                return method.ReturnType == typeof(bool) && !(bool)result ? IntPtr.Zero : receiver;
            return result;
        }

        private static object Alloc(IntPtr handle)
        {
            var wrapper = ObjCRuntime.Runtime.GetNSObject(handle) ?? throw new ObjCException("Message sent to a deallocated object " + handle);
            if (!Classes.TryGetValue(wrapper.ClassHandle, out var type))
                throw new ObjCException("No native class for " + wrapper.GetType().FullName);
            return Activator.CreateInstance(type, true);
        }

        /// <summary>The native instance behind a handle, if it has one.</summary>
        public static T GetNative<T>(IntPtr handle) where T : class
        {
            return Instances.TryGetValue(handle, out var native) ? native as T : null;
        }

        /// <summary>
        /// A new native instance of the class's stand-in, handed to managed code through a new
        /// wrapper of the type registered under the class's name.
        /// </summary>
        public static T Create<T>(object native, string className) where T : NSObject
        {
            var wrapperType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && t.GetCustomAttribute<RegisterAttribute>(false)?.Name == className)
                ?? throw new ObjCException("No managed wrapper for " + className);
            var ctor = wrapperType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
            var wrapper = (T)ctor.Invoke(new object[] { IntPtr.Zero });
            Instances[wrapper.Handle] = native;
            return wrapper;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// A message from native code to a managed object: its method exported under the
        /// selector, with the arguments converted to the parameters' types.
        /// </summary>
        public static object SendManaged(NSObject target, string selector, params object[] args)
        {
            var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>(true).Any(e => e.Selector == selector))
                ?? throw new ObjCException($"-[{target.GetType().Name} {selector}]: unrecognized selector sent to instance");
            var parameters = method.GetParameters();
            return method.Invoke(target, parameters.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
        }

        /// <summary>Block_copy: keeps the block's delegate; the copy is a handle to it.</summary>
        public static unsafe IntPtr BlockCopy(IntPtr block)
        {
            if (block == IntPtr.Zero)
                return IntPtr.Zero;
            var target = ((BlockLiteral*)block)->Target;
            return target == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(target));
        }

        /// <summary>The delegate of a copied block.</summary>
        public static Delegate BlockTarget(IntPtr copy)
        {
            return copy == IntPtr.Zero ? null : GCHandle.FromIntPtr(copy).Target as Delegate;
        }

        private static object Convert(object arg, Type type)
        {
            if (arg is IntPtr handle && typeof(NSObject).IsAssignableFrom(type))
                return ObjCRuntime.Runtime.GetNSObject(handle);
            if (arg == null || type.IsInstanceOfType(arg))
                return arg;
            if (type.IsEnum)
                return Enum.ToObject(type, arg);
            return System.Convert.ChangeType(arg, type);
        }
    }
}
