/*
 * Adds many items to an ObservableCollection and raises one round of notifications, not one per
 * item. It uses reflection to call the collection's non-public reentrancy check and notifiers, and
 * it writes straight into the protected inner Items list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Collections.Specialized;

namespace Chimera.Common
{
    public static class ObservableCollectionExtensions
    {
        public static void InsertRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // The input is enumerated only once, so a lazy sequence is not evaluated twice.
            var listItems = items as List<T> ?? items.ToList();

            if (collection == null || items == null || !listItems.Any())
                return;

            Type type = collection.GetType();

            // CheckReentrancy throws if a CollectionChanged handler that shares the event with
            // other subscribers tries to modify the collection.
            type.InvokeMember("CheckReentrancy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, collection, null);

            IList<T> privateItems = type.BaseType.GetProperty("Items", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).GetValue(collection) as IList<T>;

            // iterate items adding one at a time
            foreach (T item in listItems)
            {
                // Adding to the inner list skips InsertItem, so no per-item CollectionChanged or
                // PropertyChanged events are raised here.
                privateItems.Add(item);
            }

            // "Count" and "Item[]" are the property names that bindings watch for size and indexer
            // changes.
            type.InvokeMember("OnPropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, collection, new object[] { new PropertyChangedEventArgs("Count") });
            type.InvokeMember("OnPropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, collection, new object[] { new PropertyChangedEventArgs("Item[]") });

            // fire CollectionChanged to action reset once items have been added
            type.InvokeMember("OnCollectionChanged", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, collection, new object[] { new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset) });
        }
    }
}
