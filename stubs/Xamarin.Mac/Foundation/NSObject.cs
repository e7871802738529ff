// Stands in for Xamarin.Mac (Foundation.NSObject): every object gets a handle from this stand-in
// and is found again by it; main-thread calls go through the one main-thread queue.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public class NSObject : IDisposable, IEquatable<NSObject>
	{
		static readonly ConcurrentDictionary<IntPtr, WeakReference<NSObject>> objects = new ConcurrentDictionary<IntPtr, WeakReference<NSObject>> ();
		/// <summary>
		/// Handles come from this counter rather than from the Objective-C runtime, so they point
		/// at no native object.
		/// </summary>
		static long nextHandle = 0x100000;

		IntPtr handle;

		public NSObject ()
		{
			InitializeHandle (NewHandle ());
		}

		public NSObject (IntPtr handle)
		{
			InitializeHandle (handle == IntPtr.Zero ? NewHandle () : handle);
		}

		public NSObject (IntPtr handle, bool alloced) : this (handle)
		{
		}

		protected NSObject (NSObjectFlag x)
		{
			InitializeHandle (NewHandle ());
		}

		internal static IntPtr NewHandle () => new IntPtr (Interlocked.Increment (ref nextHandle));

		internal static NSObject Lookup (IntPtr handle)
		{
			return handle != IntPtr.Zero && objects.TryGetValue (handle, out var w) && w.TryGetTarget (out var o) ? o : null;
		}

		public IntPtr Handle {
			get => handle;
			set {
				if (handle != IntPtr.Zero)
					objects.TryRemove (handle, out _);
				handle = value;
				if (value != IntPtr.Zero)
					objects [value] = new WeakReference<NSObject> (this);
			}
		}

		public IntPtr SuperHandle => handle;

		public virtual IntPtr ClassHandle => Class.GetHandle (GetType ().GetCustomAttribute<RegisterAttribute> (false)?.Name ?? GetType ().Name);

		protected bool IsDirectBinding { get; set; } = true;

		protected void InitializeHandle (IntPtr handle)
		{
			InitializeHandle (handle, "init*");
		}

		protected void InitializeHandle (IntPtr handle, string initSelector)
		{
			if (handle == IntPtr.Zero)
				throw new Exception ($"Could not initialize an instance of the type '{GetType ().FullName}': the native '{initSelector}' method returned nil.");
			Handle = handle;
		}

		public NSObject Self => this;

		public Class Class => new Class (GetType ());

		/// <summary>True when this object is of the class or a subclass of it.</summary>
		public virtual bool IsKindOfClass (Class aClass) => aClass?.Type != null ? aClass.Type.IsInstanceOfType (this) : aClass != null && ClassHandle == aClass.Handle;

		public virtual bool IsMemberOfClass (Class aClass) => aClass?.Type == GetType ();

		#region Key-value observing

		sealed class KeyObserver
		{
			public NSObject Observer;
			public string KeyPath;
			public NSKeyValueObservingOptions Options;
			public IntPtr Context;
			public Action<NSObservedChange> Handler;
		}

		System.Collections.Generic.List<KeyObserver> keyObservers;

		/// <summary>
		/// Observers are notified only when DidChangeValue or DidChange is called, not
		/// automatically when a compliant property is set as Cocoa key-value observing does.
		/// </summary>
		public virtual void AddObserver (NSObject observer, NSString keyPath, NSKeyValueObservingOptions options, IntPtr context)
		{
			(keyObservers ??= new System.Collections.Generic.List<KeyObserver> ()).Add (new KeyObserver { Observer = observer, KeyPath = keyPath, Options = options, Context = context });
		}

		public IDisposable AddObserver (NSString key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
		{
			var o = new KeyObserver { KeyPath = key, Options = options, Handler = observer };
			(keyObservers ??= new System.Collections.Generic.List<KeyObserver> ()).Add (o);
			return new Unsubscriber (() => keyObservers.Remove (o));
		}

		public virtual void RemoveObserver (NSObject observer, NSString keyPath) => keyObservers?.RemoveAll (o => o.Observer == observer && o.KeyPath == keyPath);

		/// <summary>
		/// The context is ignored, so every registration of the observer for the key path is
		/// removed, where Foundation removes only the one with the matching context.
		/// </summary>
		public virtual void RemoveObserver (NSObject observer, NSString keyPath, IntPtr context) => RemoveObserver (observer, keyPath);

		public virtual void ObserveValue (NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context) { }

		/// <summary>
		/// No prior notification or old value is produced, so the Prior and Old options have no
		/// effect here.
		/// </summary>
		public virtual void WillChangeValue (string forKey) { }

		/// <summary>Tells the key's observers that it changed.</summary>
		public virtual void DidChangeValue (string forKey)
		{
			if (keyObservers == null)
				return;
			foreach (var o in keyObservers.ToArray ()) {
				if (o.KeyPath != forKey)
					continue;
				var change = new NSDictionary (new NSString ("kind"), new NSNumber ((int) NSKeyValueChange.Setting));
				if (o.Options.HasFlag (NSKeyValueObservingOptions.New) && ValueForKey (new NSString (forKey)) is NSObject value)
					change = new NSDictionary (new NSString ("kind"), new NSNumber ((int) NSKeyValueChange.Setting), new NSString ("new"), value);
				if (o.Handler != null)
					o.Handler (new NSObservedChange (change));
				else
					o.Observer.ObserveValue (new NSString (forKey), this, change, o.Context);
			}
		}

		public virtual void WillChange (NSKeyValueChange changeKind, NSIndexSet indexes, NSString forKey) { }
		public virtual void DidChange (NSKeyValueChange changeKind, NSIndexSet indexes, NSString forKey) => DidChangeValue (forKey);
		public virtual void WillChange (NSString forKey, NSKeyValueSetMutationKind mutationKind, NSSet objects) { }
		public virtual void DidChange (NSString forKey, NSKeyValueSetMutationKind mutationKind, NSSet objects) => DidChangeValue (forKey);
		public virtual void CommitEditing (NSObject delegateObject, Selector didCommitSelector, IntPtr contextInfo) { }
		public virtual bool CommitEditing () => true;

		sealed class Unsubscriber : IDisposable
		{
			readonly Action dispose;
			public Unsubscriber (Action dispose) { this.dispose = dispose; }
			public void Dispose () => dispose ();
		}

		#endregion

		public virtual string Description => $"<{GetType ().Name}: 0x{handle.ToInt64 ():x}>";

		public virtual string DebugDescription => Description;

		public virtual void AwakeFromNib ()
		{
		}

		public void InvokeOnMainThread (Action action) => MainThread.Invoke (action);

		public void BeginInvokeOnMainThread (Action action) => MainThread.BeginInvoke (action);

		public void InvokeOnMainThread (Selector sel, NSObject obj) => MainThread.Invoke (() => PerformSelector (sel, obj));

		public void BeginInvokeOnMainThread (Selector sel, NSObject obj) => MainThread.BeginInvoke (() => PerformSelector (sel, obj));

		public static bool IsMainThread => MainThread.IsMain;

		/// <summary>Calls the method exported under the selector, on this object.</summary>
		public virtual NSObject PerformSelector (Selector sel, NSObject obj)
		{
			var m = FindExport (GetType (), sel.Name);
			var result = m?.Invoke (this, m.GetParameters ().Length == 0 ? null : new object [] { obj });
			return result as NSObject;
		}

		public virtual void PerformSelector (Selector sel, NSObject obj, double delay)
		{
			// The call is queued on the main thread after the delay, where Foundation runs it on
			// the calling thread's run loop.
			System.Threading.Tasks.Task.Delay (TimeSpan.FromSeconds (delay)).ContinueWith (_ => MainThread.BeginInvoke (() => PerformSelector (sel, obj)));
		}

		public virtual bool RespondsToSelector (Selector sel) => sel != null && FindExport (GetType (), sel.Name) != null;

		internal static MethodInfo FindExport (Type type, string selector)
		{
			return type.GetMethods (BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault (m => m.GetCustomAttributes<ExportAttribute> (true).Any (e => e.Selector == selector));
		}

		/// <summary>Key-value coding over the properties exported (or named) as the key.</summary>
		public virtual NSObject ValueForKey (NSString key)
		{
			var p = FindKey (key.ToString ());
			return p == null ? null : FromObject (p.GetValue (this));
		}

		public virtual void SetValueForKey (NSObject value, NSString key)
		{
			var p = FindKey (key.ToString ());
			if (p == null || !p.CanWrite)
				throw new InvalidOperationException ($"[<{GetType ().Name}> setValue:forKey:]: this class is not key value coding-compliant for the key {key}.");
			p.SetValue (this, value is NSNumber n && p.PropertyType != typeof (NSNumber) ? Convert.ChangeType (n.Value, p.PropertyType) : value is NSString s && p.PropertyType == typeof (string) ? s.ToString () : value);
		}

		PropertyInfo FindKey (string key)
		{
			var props = GetType ().GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return props.FirstOrDefault (p => p.GetCustomAttributes<ExportAttribute> (true).Any (e => e.Selector == key))
				?? props.FirstOrDefault (p => string.Equals (p.Name, key, StringComparison.OrdinalIgnoreCase));
		}

		public static NSObject FromObject (object obj)
		{
			switch (obj) {
			case null: return null;
			case NSObject o: return o;
			case string s: return new NSString (s);
			case bool b: return NSNumber.FromBoolean (b);
			case int i: return NSNumber.FromInt32 (i);
			case long l: return NSNumber.FromInt64 (l);
			case float f: return NSNumber.FromFloat (f);
			case double d: return NSNumber.FromDouble (d);
			case byte [] bytes: return NSData.FromArray (bytes);
			case IntPtr p: return Runtime.GetNSObject (p);
			default:
				if (obj.GetType ().IsEnum || obj is IConvertible)
					return new NSNumber (Convert.ToDouble (obj));
				return null;
			}
		}

		public override int GetHashCode () => handle.GetHashCode ();

		public override bool Equals (object obj) => obj is NSObject o && Equals (o);

		public virtual bool Equals (NSObject obj) => obj is not null && (ReferenceEquals (this, obj) || IsEqual (obj));

		public virtual bool IsEqual (NSObject anObject) => ReferenceEquals (this, anObject);

		public override string ToString () => Description;

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
		}

		~NSObject ()
		{
			if (handle != IntPtr.Zero && objects.TryGetValue (handle, out var w) && !w.TryGetTarget (out _))
				objects.TryRemove (handle, out _);
			Dispose (false);
		}

		public virtual void DangerousRelease () { }
		public virtual NSObject DangerousRetain () => this;
	}

	public class NSObservedChange
	{
		readonly NSDictionary dict;
		public NSObservedChange (NSDictionary change) { dict = change; }
		public NSKeyValueChange Change => (NSKeyValueChange) ((dict ["kind"] as NSNumber)?.Int32Value ?? 1);
		public NSObject NewValue => dict ["new"];
		public NSObject OldValue => dict ["old"];
	}
}
