// Stands in for Xamarin.Mac (ObjCRuntime): the binding attributes, class and selector handles and
// the handle-to-object map. There is no Objective-C runtime here; handles are numbers that this
// stand-in gives out.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;

namespace ObjCRuntime
{
	public class Class
	{
		static readonly ConcurrentDictionary<string, IntPtr> handles = new ConcurrentDictionary<string, IntPtr> ();
		static long next = 0x10000;

		public Class (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public Class (Type type) : this (type.GetCustomAttribute<RegisterAttribute> (false)?.Name ?? type.Name)
		{
			Type = type;
		}

		/// <summary>
		/// An unknown handle gives a null Name and a zero Handle, where Xamarin.Mac reads the class
		/// from the Objective-C runtime.
		/// </summary>
		public Class (IntPtr handle) : this (NameOf (handle))
		{
		}

		static string NameOf (IntPtr handle)
		{
			foreach (var kv in handles)
				if (kv.Value == handle)
					return kv.Key;
			return null;
		}

		internal Type Type { get; }

		public string Name { get; }
		public IntPtr Handle { get; }

		public static IntPtr GetHandle (string name)
		{
			if (name == null)
				return IntPtr.Zero;
			return handles.GetOrAdd (name, _ => new IntPtr (Interlocked.Increment (ref next)));
		}
	}

	public class Selector
	{
		static readonly ConcurrentDictionary<string, IntPtr> handles = new ConcurrentDictionary<string, IntPtr> ();
		static readonly ConcurrentDictionary<IntPtr, string> names = new ConcurrentDictionary<IntPtr, string> ();
		static long next = 0x20000;

		public Selector (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public string Name { get; }
		public IntPtr Handle { get; }

		public static IntPtr GetHandle (string name)
		{
			return handles.GetOrAdd (name, n => {
				var h = new IntPtr (Interlocked.Increment (ref next));
				names [h] = n;
				return h;
			});
		}

		public static Selector FromHandle (IntPtr handle)
		{
			return names.TryGetValue (handle, out var n) ? new Selector (n) : null;
		}
	}

	public static class Runtime
	{
		public static NSObject GetNSObject (IntPtr handle)
		{
			return NSObject.Lookup (handle);
		}

		/// <summary>Returns the managed object for a handle, creating a wrapper of type T through
		/// its (IntPtr) constructor when there is none yet.</summary>
		public static T GetNSObject<T> (IntPtr handle) where T : NSObject
		{
			if (handle == IntPtr.Zero)
				return null;
			if (NSObject.Lookup (handle) is T known)
				return known;
			var ctor = typeof (T).GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new [] { typeof (IntPtr) }, null);
			return ctor == null ? null : (T) ctor.Invoke (new object [] { handle });
		}
	}

	public enum ArgumentSemantic
	{
		None = -1,
		Assign = 0,
		Copy = 1,
		Retain = 2,
		Weak = 3,
		Strong = Retain,
		UnsafeUnretained = Assign,
	}

	[Flags]
	public enum BindingImplOptions
	{
		GeneratedCode = 1,
		Optimizable = 2,
	}

	[AttributeUsage (AttributeTargets.All)]
	public class BindingImplAttribute : Attribute
	{
		public BindingImplAttribute (BindingImplOptions options) { Options = options; }
		public BindingImplOptions Options { get; }
	}

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
	public class BaseTypeAttribute : Attribute
	{
		public BaseTypeAttribute (Type t) { BaseType = t; }
		public Type BaseType { get; }
		public string Name { get; set; }
		public Type [] Events { get; set; }
		public string [] Delegates { get; set; }
	}

	[AttributeUsage (AttributeTargets.All)]
	public class StaticAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.All)]
	public class AbstractAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
	public class DisableDefaultCtorAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class DelegateProxyAttribute : Attribute
	{
		public DelegateProxyAttribute (Type delegateType) { DelegateType = delegateType; }
		public Type DelegateType { get; }
	}

	[AttributeUsage (AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class BlockProxyAttribute : Attribute
	{
		public BlockProxyAttribute (Type type) { Type = type; }
		public Type Type { get; }
	}

	/// <summary>A block handed to native code: the trampoline and the managed delegate it calls.</summary>
	public struct BlockLiteral
	{
		GCHandle? target;

		public Delegate Trampoline { get; private set; }

		public object Target => target?.Target;

		/// <summary>
		/// Only stores the trampoline and a GC handle to the delegate; unlike Xamarin.Mac, no
		/// native block is built.
		/// </summary>
		public void SetupBlockUnsafe (Delegate trampoline, Delegate userDelegate)
		{
			Trampoline = trampoline;
			target = GCHandle.Alloc (userDelegate);
		}

		public void SetupBlock (Delegate trampoline, Delegate userDelegate) => SetupBlockUnsafe (trampoline, userDelegate);

		public void CleanupBlock ()
		{
			if (target.HasValue && target.Value.IsAllocated)
				target.Value.Free ();
			target = null;
		}

		public T GetDelegateForBlock<T> () where T : class => Target as T;
	}
}
