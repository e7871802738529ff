// Stands in for Xamarin.Mac (Foundation): dictionaries, arrays, sets and index paths, kept in
// memory with Foundation's equality (IsEqual) for keys and members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
	sealed class NSObjectComparer : IEqualityComparer<NSObject>
	{
		public static readonly NSObjectComparer Instance = new NSObjectComparer ();
		public bool Equals (NSObject x, NSObject y) => x is null ? y is null : x.Equals (y);
		public int GetHashCode (NSObject obj) => obj.GetHashCode ();
	}

	public class NSDictionary : NSObject, IDictionary, IDictionary<NSObject, NSObject>
	{
		internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject> (NSObjectComparer.Instance);

		public NSDictionary () { }

		public NSDictionary (IntPtr handle) : base (handle) { }

		public NSDictionary (NSObject key, NSObject value, params NSObject [] keysAndValues)
		{
			items [key] = value;
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
				items [keysAndValues [i]] = keysAndValues [i + 1];
		}

		public NSDictionary (object key, object value, params object [] keysAndValues)
		{
			items [FromObject (key)] = FromObject (value);
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
				items [FromObject (keysAndValues [i])] = FromObject (keysAndValues [i + 1]);
		}

		public NSDictionary (NSDictionary other)
		{
			foreach (var kv in other.items)
				items [kv.Key] = kv.Value;
		}

		public static NSDictionary FromObjectsAndKeys (NSObject [] objects, NSObject [] keys) => Fill (new NSDictionary (), objects, keys);

		public static NSDictionary FromObjectsAndKeys (object [] objects, object [] keys) => Fill (new NSDictionary (), objects.Select (FromObject).ToArray (), keys.Select (FromObject).ToArray ());

		public static NSDictionary FromObjectAndKey (NSObject obj, NSObject key) => Fill (new NSDictionary (), new [] { obj }, new [] { key });

		internal static T Fill<T> (T dict, NSObject [] objects, NSObject [] keys) where T : NSDictionary
		{
			if (objects.Length != keys.Length)
				throw new ArgumentException ("objects and keys arrays have different sizes");
			for (int i = 0; i < keys.Length; i++)
				dict.items [keys [i]] = objects [i];
			return dict;
		}

		public nuint Count => (nuint) items.Count;

		public NSObject [] Keys => items.Keys.ToArray ();

		public NSObject [] Values => items.Values.ToArray ();

		public virtual NSObject this [NSObject key] {
			get => key != null && items.TryGetValue (key, out var v) ? v : null;
			set => throw new NotSupportedException ("NSDictionary is immutable");
		}

		public virtual NSObject this [NSString key] {
			get => this [(NSObject) key];
			set => this [(NSObject) key] = value;
		}

		public virtual NSObject this [string key] {
			get => this [(NSObject) new NSString (key)];
			set => this [(NSObject) new NSString (key)] = value;
		}

		public NSObject ObjectForKey (NSObject key) => this [key];

		public bool ContainsKey (NSObject key) => key != null && items.ContainsKey (key);

		public bool ContainsKey (string key) => ContainsKey ((NSObject) new NSString (key));

		public bool TryGetValue (NSObject key, out NSObject value) => items.TryGetValue (key, out value);

		public override NSObject ValueForKey (NSString key) => this [key];

		public override string Description => "{" + string.Join ("; ", items.Select (kv => $"{kv.Key} = {kv.Value}")) + "}";

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () => items.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => items.GetEnumerator ();

		#region IDictionary

		ICollection<NSObject> IDictionary<NSObject, NSObject>.Keys => items.Keys;
		ICollection<NSObject> IDictionary<NSObject, NSObject>.Values => items.Values;
		int ICollection<KeyValuePair<NSObject, NSObject>>.Count => items.Count;
		bool ICollection<KeyValuePair<NSObject, NSObject>>.IsReadOnly => !(this is NSMutableDictionary);
		void IDictionary<NSObject, NSObject>.Add (NSObject key, NSObject value) => this [key] = value;
		bool IDictionary<NSObject, NSObject>.Remove (NSObject key) => this is NSMutableDictionary && items.Remove (key);
		void ICollection<KeyValuePair<NSObject, NSObject>>.Add (KeyValuePair<NSObject, NSObject> item) => this [item.Key] = item.Value;
		void ICollection<KeyValuePair<NSObject, NSObject>>.Clear () { if (this is NSMutableDictionary) items.Clear (); }
		bool ICollection<KeyValuePair<NSObject, NSObject>>.Contains (KeyValuePair<NSObject, NSObject> item) => ((ICollection<KeyValuePair<NSObject, NSObject>>) items).Contains (item);
		void ICollection<KeyValuePair<NSObject, NSObject>>.CopyTo (KeyValuePair<NSObject, NSObject> [] array, int arrayIndex) => ((ICollection<KeyValuePair<NSObject, NSObject>>) items).CopyTo (array, arrayIndex);
		bool ICollection<KeyValuePair<NSObject, NSObject>>.Remove (KeyValuePair<NSObject, NSObject> item) => this is NSMutableDictionary && items.Remove (item.Key);
		bool IDictionary.IsFixedSize => !(this is NSMutableDictionary);
		bool IDictionary.IsReadOnly => !(this is NSMutableDictionary);
		ICollection IDictionary.Keys => items.Keys;
		ICollection IDictionary.Values => items.Values;
		int ICollection.Count => items.Count;
		bool ICollection.IsSynchronized => false;
		object ICollection.SyncRoot => items;
		object IDictionary.this [object key] {
			get => this [FromObject (key)];
			set => this [FromObject (key)] = FromObject (value);
		}
		void IDictionary.Add (object key, object value) => this [FromObject (key)] = FromObject (value);
		void IDictionary.Clear () { if (this is NSMutableDictionary) items.Clear (); }
		bool IDictionary.Contains (object key) => ContainsKey (FromObject (key));
		IDictionaryEnumerator IDictionary.GetEnumerator () => ((IDictionary) items).GetEnumerator ();
		void IDictionary.Remove (object key) { if (this is NSMutableDictionary) items.Remove (FromObject (key)); }
		void ICollection.CopyTo (Array array, int index) => ((ICollection) items).CopyTo (array, index);

		#endregion
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary () { }

		public NSMutableDictionary (NSDictionary other) : base (other) { }

		public NSMutableDictionary (IntPtr handle) : base (handle) { }

		public static new NSMutableDictionary FromObjectsAndKeys (NSObject [] objects, NSObject [] keys) => Fill (new NSMutableDictionary (), objects, keys);

		public static new NSMutableDictionary FromObjectsAndKeys (object [] objects, object [] keys) => Fill (new NSMutableDictionary (), objects.Select (FromObject).ToArray (), keys.Select (FromObject).ToArray ());

		/// <summary>
		/// This stub stores a null value as it is; Foundation takes no nil object in a dictionary
		/// and raises an exception when setObject:forKey: gets one.
		/// </summary>
		public override NSObject this [NSObject key] {
			get => base [key];
			set => items [key] = value;
		}

		public void Add (NSObject key, NSObject value) => items [key] = value;

		public void SetValueForKey (NSObject value, NSObject key) => items [key] = value;

		public override void SetValueForKey (NSObject value, NSString key) => items [key] = value;

		public void Remove (NSObject key) => items.Remove (key);

		public void RemoveObjectForKey (NSObject key) => items.Remove (key);

		public void Clear () => items.Clear ();

		public void RemoveAllObjects () => items.Clear ();
	}

	public class NSDictionary<TKey, TValue> : NSDictionary where TKey : class where TValue : class
	{
		public NSDictionary () { }

		public NSDictionary (TKey key, TValue value)
		{
			items [FromObject (key)] = FromObject (value);
		}

		public NSDictionary (TKey [] keys, TValue [] values)
		{
			Fill (this, values.Select (FromObject).ToArray (), keys.Select (FromObject).ToArray ());
		}

		public TValue this [TKey key] => base [FromObject (key)] as TValue;

		public static NSDictionary<TKey, TValue> FromObjectsAndKeys (TValue [] objects, TKey [] keys) => new NSDictionary<TKey, TValue> (keys, objects);

		public new TKey [] Keys => items.Keys.OfType<TKey> ().ToArray ();

		public new TValue [] Values => items.Values.OfType<TValue> ().ToArray ();
	}

	public class NSMutableDictionary<TKey, TValue> : NSMutableDictionary where TKey : class where TValue : class
	{
		public TValue this [TKey key] {
			get => base [FromObject (key)] as TValue;
			set => items [FromObject (key)] = FromObject (value);
		}
	}

	public class NSArray : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> list = new List<NSObject> ();

		public NSArray () { }

		public NSArray (IntPtr handle) : base (handle) { }

		internal NSArray (IEnumerable<NSObject> items) { list.AddRange (items); }

		public static NSArray FromNSObjects (params NSObject [] items) => new NSArray (items ?? Array.Empty<NSObject> ());

		public static NSArray FromNSObjects<T> (params T [] items) where T : NSObject => new NSArray (items ?? Array.Empty<T> ());

		public static NSArray FromObjects (params object [] items) => new NSArray (items.Select (FromObject));

		public static NSArray FromStrings (params string [] items) => new NSArray (items.Select (s => (NSObject) new NSString (s)));

		public static NSArray From (NSObject [] items) => new NSArray (items);

		public static T [] FromArray<T> (NSArray weakArray) where T : NSObject => weakArray?.list.OfType<T> ().ToArray ();

		public static T [] ArrayFromHandle<T> (IntPtr handle) where T : class => (Runtime.GetNSObject (handle) as NSArray)?.list.OfType<T> ().ToArray ();

		public static T [] ArrayFromHandle<T> (IntPtr handle, Func<IntPtr, T> creator) => (Runtime.GetNSObject (handle) as NSArray)?.list.Select (o => creator (o.Handle)).ToArray ();

		public static string [] StringArrayFromHandle (IntPtr handle) => (Runtime.GetNSObject (handle) as NSArray)?.list.Select (o => o?.ToString ()).ToArray ();

		public nuint Count => (nuint) list.Count;

		public T GetItem<T> (nuint index) where T : class => list [(int) index] as T;

		public IntPtr ValueAt (nuint index) => list [(int) index]?.Handle ?? IntPtr.Zero;

		/// <summary>
		/// An index past the end throws ArgumentOutOfRangeException from List in this stub; in
		/// Foundation, objectAtIndex: past the end raises a range exception instead.
		/// </summary>
		public NSObject this [nuint index] => list [(int) index];

		public bool Contains (NSObject obj) => list.Contains (obj, NSObjectComparer.Instance);

		public override string Description => "(" + string.Join (", ", list) + ")";

		public IEnumerator<NSObject> GetEnumerator () => list.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => list.GetEnumerator ();
	}

	public class NSMutableArray : NSArray
	{
		public NSMutableArray () { }

		public void Add (NSObject obj) => list.Add (obj);

		public void Insert (NSObject obj, nint index) => list.Insert ((int) index, obj);

		public void RemoveObject (nint index) => list.RemoveAt ((int) index);

		public void RemoveAllObjects () => list.Clear ();
	}

	public class NSSet : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> items = new List<NSObject> ();

		public NSSet () { }

		public NSSet (params NSObject [] objs)
		{
			foreach (var o in objs)
				AddItem (o);
		}

		public NSSet (params object [] objs) : this (objs.Select (FromObject).ToArray ()) { }

		public NSSet (NSSet other) : this (other.items.ToArray ()) { }

		internal void AddItem (NSObject o)
		{
			if (o != null && !items.Contains (o, NSObjectComparer.Instance))
				items.Add (o);
		}

		internal bool RemoveItem (NSObject o)
		{
			var i = items.FindIndex (x => NSObjectComparer.Instance.Equals (x, o));
			if (i < 0)
				return false;
			items.RemoveAt (i);
			return true;
		}

		public nuint Count => (nuint) items.Count;

		/// <summary>
		/// This stub gives the earliest added member still held, or null when the set is empty;
		/// Foundation's anyObject makes no promise about which member it picks, so code should not
		/// count on this choice.
		/// </summary>
		public NSObject AnyObject => items.FirstOrDefault ();

		public bool Contains (NSObject obj) => items.Contains (obj, NSObjectComparer.Instance);

		public bool Contains (object obj) => Contains (FromObject (obj));

		public T [] ToArray<T> () where T : class => items.OfType<T> ().ToArray ();

		public NSObject [] ToArray () => items.ToArray ();

		/// <summary>
		/// This stub walks a copy of the members, so adding or removing inside the loop does not
		/// throw; Foundation raises an exception when a mutable set changes during fast
		/// enumeration.
		/// </summary>
		public IEnumerator<NSObject> GetEnumerator () => items.ToList ().GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSSet<TKey> : NSSet, IEnumerable<TKey> where TKey : class
	{
		public NSSet () { }

		public NSSet (params TKey [] objs) : base (objs.Select (FromObject).ToArray ()) { }

		public NSSet (NSSet<TKey> other) : base (other) { }

		public NSSet (NSMutableSet<TKey> other) : base (other) { }

		public bool Contains (TKey obj) => base.Contains (FromObject (obj));

		public new TKey AnyObject => base.AnyObject as TKey;

		public new TKey [] ToArray () => items.OfType<TKey> ().ToArray ();

		public new IEnumerator<TKey> GetEnumerator () => items.OfType<TKey> ().ToList ().GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSMutableSet : NSSet
	{
		public NSMutableSet () { }

		public NSMutableSet (params NSObject [] objs) : base (objs) { }

		public void Add (NSObject obj) => AddItem (obj);

		public void Remove (NSObject obj) => RemoveItem (obj);

		public void RemoveAll () => items.Clear ();
	}

	public class NSMutableSet<TKey> : NSMutableSet, IEnumerable<TKey> where TKey : class
	{
		public NSMutableSet () { }

		public NSMutableSet (params TKey [] objs) : base (objs.Select (FromObject).ToArray ()) { }

		public NSMutableSet (NSSet<TKey> other) : base (other.ToArray ().Select (FromObject).ToArray ()) { }

		public NSMutableSet (NSMutableSet<TKey> other) : base (other.ToArray ().Select (FromObject).ToArray ()) { }

		public void Add (TKey obj) => AddItem (FromObject (obj));

		public void Remove (TKey obj) => RemoveItem (FromObject (obj));

		public bool Contains (TKey obj) => base.Contains (FromObject (obj));

		public new TKey AnyObject => base.AnyObject as TKey;

		public new TKey [] ToArray () => items.OfType<TKey> ().ToArray ();

		public new IEnumerator<TKey> GetEnumerator () => items.OfType<TKey> ().ToList ().GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSOrderedSet : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> items = new List<NSObject> ();

		public NSOrderedSet () { }

		public NSOrderedSet (params NSObject [] objs)
		{
			foreach (var o in objs)
				if (o != null && !items.Contains (o, NSObjectComparer.Instance))
					items.Add (o);
		}

		public NSOrderedSet (params object [] objs) : this (objs.Select (FromObject).ToArray ()) { }

		public nint Count => items.Count;

		public NSObject this [nint idx] => items [(int) idx];

		public bool Contains (NSObject obj) => items.Contains (obj, NSObjectComparer.Instance);

		public T [] ToArray<T> () where T : class => items.OfType<T> ().ToArray ();

		public IEnumerator<NSObject> GetEnumerator () => items.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => items.GetEnumerator ();
	}

	public class NSIndexPath : NSObject
	{
		readonly nint [] indexes;

		NSIndexPath (nint [] indexes) { this.indexes = indexes; }

		public static NSIndexPath Create (params int [] indexes) => new NSIndexPath (indexes.Select (i => (nint) i).ToArray ());

		public static NSIndexPath Create (params nint [] indexes) => new NSIndexPath ((nint []) indexes.Clone ());

		public static NSIndexPath Create (params uint [] indexes) => new NSIndexPath (indexes.Select (i => (nint) i).ToArray ());

		public static NSIndexPath Create (params nuint [] indexes) => new NSIndexPath (indexes.Select (i => (nint) i).ToArray ());

		public static NSIndexPath FromIndex (nuint index) => Create (index);

		public static NSIndexPath FromItemSection (nint item, nint section) => new NSIndexPath (new [] { section, item });

		public nint Length => indexes.Length;

		public nint Section => indexes.Length > 0 ? indexes [0] : 0;

		public nint Item => indexes.Length > 1 ? indexes [1] : 0;

		public nint Row => Item;

		/// <summary>
		/// A position past the end throws IndexOutOfRangeException in this stub; Foundation's
		/// indexAtPosition: returns NSNotFound there instead.
		/// </summary>
		public nuint IndexAtPosition (nint position) => (nuint) indexes [position];

		public nuint [] GetIndexes () => indexes.Select (i => (nuint) i).ToArray ();

		public override bool IsEqual (NSObject anObject) => anObject is NSIndexPath p && p.indexes.SequenceEqual (indexes);

		public override bool Equals (object obj) => obj is NSIndexPath p && p.indexes.SequenceEqual (indexes);

		public override int GetHashCode () => indexes.Aggregate (17, (h, i) => h * 31 + i.GetHashCode ());

		public override string Description => "{length = " + indexes.Length + ", path = " + string.Join (" - ", indexes) + "}";
	}

	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		readonly SortedSet<nuint> set = new SortedSet<nuint> ();

		public NSIndexSet () { }

		public NSIndexSet (nuint value) { set.Add (value); }

		public NSIndexSet (nint value) { set.Add ((nuint) value); }

		public NSIndexSet (int value) { set.Add ((nuint) value); }

		public static NSIndexSet FromArray (int [] items)
		{
			var s = new NSIndexSet ();
			foreach (var i in items)
				s.set.Add ((nuint) i);
			return s;
		}

		public nuint Count => (nuint) set.Count;

		/// <summary>
		/// An empty set gives nuint.MaxValue in this stub; Foundation's firstIndex gives
		/// NSNotFound, which is the largest signed integer (nint.MaxValue), so a test against
		/// NSNotFound does not match this stub's value.
		/// </summary>
		public nuint FirstIndex => set.Count == 0 ? nuint.MaxValue : set.Min;

		/// <summary>
		/// As with FirstIndex, an empty set gives nuint.MaxValue in this stub, where Foundation's
		/// lastIndex gives NSNotFound.
		/// </summary>
		public nuint LastIndex => set.Count == 0 ? nuint.MaxValue : set.Max;

		public bool Contains (nuint index) => set.Contains (index);

		/// <summary>
		/// When no index is at or above the argument, this stub gives nuint.MaxValue; Foundation's
		/// indexGreaterThanOrEqualToIndex: gives NSNotFound.
		/// </summary>
		public nuint IndexGreaterThanOrEqual (nuint index) => set.Where (i => i >= index).DefaultIfEmpty (nuint.MaxValue).Min ();

		public delegate void EnumerateIndexesCallback (nuint idx, ref bool stop);

		public void EnumerateIndexes (EnumerateIndexesCallback enumerator)
		{
			var stop = false;
			foreach (var i in set.ToArray ()) {
				enumerator (i, ref stop);
				if (stop)
					break;
			}
		}

		public nuint [] ToArray () => set.ToArray ();

		public IEnumerator<nuint> GetEnumerator () => set.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => set.GetEnumerator ();
	}
}
