// Stand-in for DryIoc, the dependency-injection container (no registry serves it here).
// Only what the program calls: Container, Register with Reuse/Made/Setup/IfAlreadyRegistered and a
// service key, RegisterInstance, UseInstance and Resolve. It builds constructor arguments from what
// is registered (IEnumerable<T>, T[], Lazy<T> and Func<T> of a registered T included) and keeps one
// instance of each singleton registration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public interface IReuse { }

    public static class Reuse
    {
        public static readonly IReuse Transient = null;
        public static readonly IReuse Singleton = new SingletonReuse();

        private sealed class SingletonReuse : IReuse { }
    }

    public enum IfUnresolved { Throw, ReturnDefault }

    public enum IfAlreadyRegistered { AppendNotKeyed, Throw, Keep, Replace }

    /// <summary>How a service is made; null means its public constructor.</summary>
    public class Made { }

    public class Setup
    {
        public static readonly Setup Default = new Setup();

        public bool AllowDisposableTransient { get; private set; }

        public static Setup With(bool allowDisposableTransient = false)
        {
            return new Setup { AllowDisposableTransient = allowDisposableTransient };
        }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message) { }
    }

    public interface IResolver
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved);
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);

        void RegisterInstance(Type serviceType, object instance, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);
    }

    /// <summary>
    /// Unlike DryIoc's Container, which is IDisposable and disposes the singletons it created when
    /// it is disposed, this one has no Dispose, so nothing it makes is ever disposed by the
    /// container.
    /// </summary>
    public class Container : IResolver, IRegistrator
    {
        private sealed class Registration
        {
            public Type ImplementationType;
            public IReuse Reuse;
            public object ServiceKey;
            public bool HasInstance;
            public object Instance;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Registration>> _registry = new Dictionary<Type, List<Registration>>();

        /// <summary>
        /// The made argument is never read, so a Made passed here has no effect; in DryIoc, Made
        /// chooses the constructor or factory method and how its parameters are resolved.
        /// </summary>
        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            if (!serviceType.IsAssignableFrom(implementationType) || implementationType.IsAbstract)
                throw new ContainerException($"{implementationType} is not a concrete implementation of {serviceType}");
            if (reuse == null && typeof(IDisposable).IsAssignableFrom(implementationType) && !(setup?.AllowDisposableTransient ?? false))
                throw new ContainerException($"Registered disposable transient {implementationType} won't be disposed by the container; register it with Setup.With(allowDisposableTransient: true)");
            Add(serviceType, new Registration { ImplementationType = implementationType, Reuse = reuse, ServiceKey = serviceKey }, ifAlreadyRegistered);
        }

        public void RegisterInstance(Type serviceType, object instance, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            Add(serviceType, new Registration { ImplementationType = instance?.GetType() ?? serviceType, Reuse = DryIoc.Reuse.Singleton, ServiceKey = serviceKey, HasInstance = true, Instance = instance }, ifAlreadyRegistered);
        }

        /// <summary>Puts the instance in place of any registration of the type under the key.</summary>
        public void UseInstance(Type serviceType, object instance, object serviceKey = null)
        {
            RegisterInstance(serviceType, instance, IfAlreadyRegistered.Replace, serviceKey);
        }

        private void Add(Type serviceType, Registration registration, IfAlreadyRegistered? ifAlreadyRegistered)
        {
            lock (_lock)
            {
                if (!_registry.TryGetValue(serviceType, out var list))
                    _registry[serviceType] = list = new List<Registration>();
                var same = list.Where(r => Equals(r.ServiceKey, registration.ServiceKey)).ToList();
                var option = ifAlreadyRegistered ?? IfAlreadyRegistered.AppendNotKeyed;
                if (same.Count > 0)
                {
                    if (option == IfAlreadyRegistered.Keep)
                        return;
                    if (option == IfAlreadyRegistered.Replace)
                        list.RemoveAll(same.Contains);
                    else if (option == IfAlreadyRegistered.Throw || registration.ServiceKey != null)
                        throw new ContainerException($"{serviceType} with key {registration.ServiceKey ?? "(none)"} is already registered");
                }
                list.Add(registration);
            }
        }

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            lock (_lock)
            {
                if (TryResolve(serviceType, null, new Stack<Type>(), out var service))
                    return service;
            }
            if (ifUnresolved == IfUnresolved.Throw)
                throw new ContainerException($"Unable to resolve {serviceType}");
            return null;
        }

        private bool TryResolve(Type serviceType, object serviceKey, Stack<Type> path, out object service)
        {
            service = null;
            if (_registry.TryGetValue(serviceType, out var list))
            {
                var found = list.Where(r => Equals(r.ServiceKey, serviceKey)).ToList();
                if (found.Count > 1)
                    throw new ContainerException($"Expecting a single registration of {serviceType} but found {found.Count}");
                if (found.Count == 1)
                {
                    service = Create(found[0], path);
                    return true;
                }
            }
            if (serviceKey != null || !serviceType.IsGenericType && !serviceType.IsArray)
                return false;

            var itemType = serviceType.IsArray ? serviceType.GetElementType() : serviceType.GetGenericArguments()[0];
            var definition = serviceType.IsArray ? null : serviceType.GetGenericTypeDefinition();
            if (serviceType.IsArray || definition == typeof(IEnumerable<>) || definition == typeof(IList<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(ICollection<>))
            {
                var all = ResolveAll(itemType, path);
                var array = Array.CreateInstance(itemType, all.Count);
                for (var i = 0; i < all.Count; i++)
                    array.SetValue(all[i], i);
                service = array;
                return true;
            }
            if (definition == typeof(Lazy<>) || definition == typeof(Func<>))
            {
                if (!CanResolve(itemType))
                    return false;
                var factory = typeof(Container).GetMethod(definition == typeof(Lazy<>) ? nameof(MakeLazy) : nameof(MakeFunc), BindingFlags.NonPublic | BindingFlags.Instance)
                    .MakeGenericMethod(itemType);
                service = factory.Invoke(this, null);
                return true;
            }
            return false;
        }

        private List<object> ResolveAll(Type itemType, Stack<Type> path)
        {
            var result = new List<object>();
            if (_registry.TryGetValue(itemType, out var list))
            {
                foreach (var registration in list.ToList())
                    result.Add(Create(registration, path));
            }
            else if (itemType.IsGenericType && (itemType.GetGenericTypeDefinition() == typeof(Lazy<>) || itemType.GetGenericTypeDefinition() == typeof(Func<>))
                && _registry.TryGetValue(itemType.GetGenericArguments()[0], out var inner))
            {
                foreach (var registration in inner.ToList())
                {
                    var r = registration;
                    var valueType = itemType.GetGenericArguments()[0];
                    Func<object> make = () => { lock (_lock) return Create(r, new Stack<Type>()); };
                    var method = typeof(Container).GetMethod(itemType.GetGenericTypeDefinition() == typeof(Lazy<>) ? nameof(WrapLazy) : nameof(WrapFunc), BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(valueType);
                    result.Add(method.Invoke(null, new object[] { make }));
                }
            }
            return result;
        }

        private Lazy<T> MakeLazy<T>() => new Lazy<T>(() => (T)Resolve(typeof(T)));

        private Func<T> MakeFunc<T>() => () => (T)Resolve(typeof(T));

        private static Lazy<T> WrapLazy<T>(Func<object> make) => new Lazy<T>(() => (T)make());

        private static Func<T> WrapFunc<T>(Func<object> make) => () => (T)make();

        private bool CanResolve(Type type)
        {
            return _registry.ContainsKey(type) && _registry[type].Any(r => r.ServiceKey == null);
        }

        private object Create(Registration registration, Stack<Type> path)
        {
            if (registration.HasInstance)
                return registration.Instance;
            var type = registration.ImplementationType;
            if (path.Contains(type))
                throw new ContainerException("Recursive dependency detected: " + string.Join(" <- ", path.Reverse().Concat(new[] { type })));
            path.Push(type);
            try
            {
                var instance = Construct(type, path);
                if (registration.Reuse != null)
                {
                    registration.Instance = instance;
                    registration.HasInstance = true;
                }
                return instance;
            }
            finally
            {
                path.Pop();
            }
        }

        /// <summary>
        /// Uses the public constructor; where there are several, the one with the most parameters
        /// that can all be resolved. A parameter with a default value takes it when unresolved.
        /// </summary>
        private object Construct(Type type, Stack<Type> path)
        {
            // This stub picks among several public constructors for every type. DryIoc by default
            // throws for a type with more than one public constructor and picks the one with the
            // most resolvable parameters only under its constructor-with-resolvable-arguments rule
            // or a Made that asks for it.
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (constructors.Count == 0)
                throw new ContainerException($"{type} has no public constructor");
            string missing = null;
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var args = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    if (TryResolve(parameters[i].ParameterType, null, path, out var arg))
                        args[i] = arg;
                    else if (parameters[i].HasDefaultValue)
                        args[i] = parameters[i].DefaultValue;
                    else
                    {
                        ok = false;
                        missing = missing ?? $"{parameters[i].ParameterType} for parameter '{parameters[i].Name}' of {type}";
                    }
                }
                if (ok)
                    return constructor.Invoke(args);
            }
            throw new ContainerException("Unable to resolve " + missing);
        }
    }

    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null, Made made = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
            where TImplementation : TService
        {
            registrator.Register(typeof(TService), typeof(TImplementation), reuse, made, setup, ifAlreadyRegistered, serviceKey);
        }
    }

    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return (TService)resolver.Resolve(typeof(TService), ifUnresolved);
        }
    }
}
