using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

#pragma warning disable CA1416 // Validate platform compatibility
namespace BelleLix
{
    /// <summary>
    /// CollectionView Datasource
    /// </summary>
    public class CollectionViewDataSource<TS, TI, TC> : NSCollectionViewDataSource
    {
        // collection of sections
        private readonly List<TS> _sections;

        // Name of the cell in collection (defined in storyboard)
        private readonly string _collectionViewItemName;

        // Returns the collection of items for a given section object
        private readonly Func<TS, List<TI>> _sectionLookup;

        // Returns the viewcontroller for a section header
        private readonly Func<NSViewController> _hvcFactory;

        // Holds list of index paths that have been selected
        private readonly NSMutableSet<NSIndexPath> _selections;

        // Mapping between all data items and their corresponding viewmodel
        private readonly Dictionary<TI, ItemViewModel<TI, TC>> _viewModels;

        // Raised when a viewmodel of an item is triggered
        public event EventHandler<ItemViewModel<TI, TC>> ItemTriggered;

        public bool MultipleSelectionAvailabe = false;


        /// <summary>
        /// Creates a new datasource (manages sections, model and controllers)
        /// </summary> 
        /// <param name="sections">A full list of all sections in collection</param>
        /// <param name="selections">Index of item(s) selected in zero based index</param>
        /// <param name="cviName">Name of cell in storyboard</param>
        /// <param name="sectionLookup">A collection that maps between the section and the data</param>
        /// <param name="headerViewControllerFactory">collectionview section header.</param>
        public CollectionViewDataSource(List<TS> sections, NSMutableSet<NSIndexPath> selections, string cviName,
            Func<TS, List<TI>> sectionLookup, Func<NSViewController> headerViewControllerFactory)
        {
            // The sections list is held by reference, not copied, so the caller and every add,
            // insert and delete here share and mutate the same list.
            _sections = sections;
            _collectionViewItemName = cviName;
            _hvcFactory = headerViewControllerFactory;
            _sectionLookup = sectionLookup;
            // The selection set is shared with the caller too; DeleteDataItem edits it in place so
            // both sides see shifted index paths.
            _selections = selections;

            // Create viewmodel mapping dictionary
            _viewModels = new Dictionary<TI, ItemViewModel<TI, TC>>();
            // Items are dictionary keys, so an item appearing twice across sections keeps only one
            // viewmodel, the last one created.
            foreach (TS s in _sections)
                foreach (TI i in _sectionLookup(s))
                    _viewModels[i] = CreateItemViewModel(i);
        }

        /// <summary>
        /// Gets the total amount of sections
        /// </summary>
        /// <param name="collectionView"></param>
        /// <returns></returns>
        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return _sections.Count;
        }

        /// <summary>
        /// Gets the total number of items in a section
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            // The lookup runs on every call, so it should return the live list rather than
            // building a new one, otherwise adds and deletes here are lost.
            return _sectionLookup(_sections[(int)section]).Count();
        }

        /// <summary>
        /// Gets the total number of items in collectionview
        /// </summary>
        /// <returns></returns>
        public int GetTotalNumberofItems()
        {
            int total = 0;
            for (int i = 0; i < _sections.Count; i++)
            {
                var items = _sectionLookup(_sections[i]);
                total += items.Count();
            }

            return total;
        }

        /// <summary>
        /// Retrieves the collection view item for given index path
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexPath"></param>
        /// <returns></returns>
        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            // MakeItem may reuse a recycled item, so every field set below must be reassigned on
            // each call rather than assumed fresh.
            var item = collectionView.MakeItem(_collectionViewItemName, indexPath);
            try
            {
                if (item != null)
                {
                    // With no sections the item is returned unconfigured, keeping whatever
                    // represented object a recycled item last held.
                    if (_sections?.Count > 0)
                    {
                        // If turned off, removes all click events on thumbnails, though we did not explicitly create them, MakeItem seems to create 5 click gestures for each thumbnail
                        if (MultipleSelectionAvailabe == false)
                        {
                            // The loop removes from the collection it is iterating; it depends on
                            // GestureRecognizers handing back a snapshot array.
                            foreach (var gesture in item.View.GestureRecognizers)
                            {
                                item.View.RemoveGestureRecognizer(gesture);
                            }
                        }

                        // A stale index path throws here; the catch below swallows it and the item
                        // comes back without a represented object.
                        TS section = _sections[(int)indexPath.Section];
                        TI i = _sectionLookup(section).ElementAt((int)indexPath.Item);

                        // Get the viewmodel for this object
                        if (!_viewModels.ContainsKey(i))
                        {
                            // add new viewmodel on the fly
                            var viewModel = new ItemViewModel<TI, TC>
                            {
                                ItemObject = i,
                                ViewModel = (TC)Activator.CreateInstance(typeof(TC))
                            };

                            // A viewmodel made on the fly is not subscribed to Triggered, so
                            // ItemTriggered never fires for it, unlike those from
                            // CreateItemViewModel.
                            _viewModels[i] = viewModel;
                        }

                        // Keeps track of this object's indexpath
                        _viewModels[i].IndexPath = indexPath;

                        // Configure selection
                        _viewModels[i].IsSelected = _selections.Contains(indexPath);

                        // Update the represented object (the viewmodel)
                        item.RepresentedObject = _viewModels[i];

                        // Every visible item re-sends the whole selection set on each GetItem
                        // call, so the view's selection tracks _selections as cells scroll in.
                        if (_selections.Count > 0)
                        {
                            collectionView.SelectItems(_selections, NSCollectionViewScrollPosition.None);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
            
            return item;
        }

        /// <summary>
        /// Retrieves a view for the view collection based on section
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="kind"></param>
        /// <param name="indexPath"></param>
        /// <returns></returns>
        public override NSView GetView(NSCollectionView collectionView, NSString kind, NSIndexPath indexPath)
        {
            // The supplementary view identifier must be registered as "HeaderView" and be a
            // HeaderView subclass, or null is returned and no header is drawn.
            if (collectionView.MakeSupplementaryView(kind, "HeaderView", indexPath) is HeaderView headerView)
            {
                if (_sections?.Count > 0)
                {
                    TS section = _sections[(int)indexPath.Section];

                    // Get the items for this subsection
                    List<TI> items = _sectionLookup(section);
                    // Recycled header views keep their controller, so only the represented object
                    // changes per section.
                    headerView.SubViewController ??= _hvcFactory?.Invoke(); // only create the section view one time

                    // Sets the represented object
                    if (headerView.SubViewController != null)
                    {
                        headerView.SubViewController.RepresentedObject = new SectionViewModel<TS, TI>
                        {
                            Items = items,
                            SectionObject = section,
                            IndexPath = indexPath
                        };

                        return headerView;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes data items that represent the selected item(s)
        /// </summary>
        /// <returns></returns>
        public bool DeleteSelected()
        {
            if (_selections.Count > 0)
            {
                var selectedItemList = new List<TI>();
                // Items are collected before any delete because each delete shifts later positions
                // and rewrites _selections; deleting by index in one pass would hit the wrong
                // items.
                foreach (var index in _selections.ToArray())
                {
                    var items = _sectionLookup(_sections[(int)index.Section]);
                    selectedItemList.Add(items.ElementAt((int)index.Item));
                }

                foreach (var selectedItem in selectedItemList)
                {
                    DeleteDataItem(selectedItem);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes all the data items from a given section
        /// </summary>
        /// <param name="nSection"></param>
        /// <returns></returns>
        public bool DeleteAllInSection(int nSection)
        {
            var items = _sectionLookup(_sections[nSection]);
            // Computed before deleting, so the result reports whether the section had items, not
            // whether anything was removed.
            bool retVal = items.Any();
            // ToArray snapshots the list because DeleteDataItem removes from the same list.
            foreach (TI i in items.ToArray())
            {
                DeleteDataItem(i);
            }

            return retVal;
        }

        /// <summary>
        /// Removes all data items from all sections
        /// </summary>
        /// <returns></returns>
        public bool DeleteAll()
        {
            bool retVal = false;
            // Non-short-circuit |= makes every section get cleared even after one returns true.
            for (int section = 0; section < _sections.Count; section++)
                retVal |= DeleteAllInSection(section);

            return retVal;
        }

        /// <summary>
        /// Replaces all data items in a given section with a new set of data
        /// </summary>
        /// <param name="nSection"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool ReplaceAllInSection(int nSection, List<TI> items)
        {
            // Returns whether old items existed; an empty replacement list still clears the
            // section.
            bool retVal = DeleteAllInSection(nSection);
            foreach (TI i in items.ToArray())
            {
                AddDataItem(nSection, i);
            }

            return retVal;
        }

        /// <summary>
        /// Adds a data item to a given section
        /// </summary>
        /// <param name="nSection"></param>
        /// <param name="item"></param>
        public void AddDataItem(int nSection, TI item)
        {
            _sectionLookup(_sections[nSection]).Add(item);
            // Adding an item already present elsewhere replaces its viewmodel, dropping selection
            // state and leaving the old one still subscribed.
            _viewModels[item] = CreateItemViewModel(item);
        }
        
        /// <summary>
        /// Inserts a data item to the beginning of a given section
        /// </summary>
        /// <param name="nSection"></param>
        /// <param name="item"></param>
        public void InsertDataItem(int nSection, TI item)
        {
            // Inserting at index 0 shifts every later item, so selections in this section are
            // shifted one item later too.
            _sectionLookup(_sections[nSection]).Insert(0, item);
            var shifted = _selections.ToArray().Where(p => p.Section == nSection).ToArray();
            foreach (var p in shifted)
                _selections.Remove(p);
            foreach (var p in shifted)
                _selections.Add(NSIndexPath.Create(new int[] { nSection, (int)p.Item + 1 }));
            _viewModels[item] = CreateItemViewModel(item);
        }

        /// <summary>
        /// Get the represented data items
        /// </summary>
        /// <param name="indexPath"></param>
        /// <returns></returns>
        public TI GetDataItem(NSIndexPath indexPath)
        {
            // Negative section or item values are not rejected by these checks.
            if (indexPath != null && indexPath.Section < _sections.Count)
            {
                List<TI> dataItems = _sectionLookup(_sections[(int)indexPath.Section]);

                int itemIndex = (int)indexPath.Item;
                if (itemIndex < dataItems.Count)
                {
                    return dataItems.ElementAt(itemIndex);
                }
            }

            return default(TI);
        }

        /// <summary>
        /// Removes the section: viewmodels for its items stay in the dictionary, its selections
        /// are dropped and selections in later sections move down one section.
        /// </summary>
        public bool DeleteSection(int nSection)
        {
            if (nSection < _sections.Count)
            {
                _sections.RemoveAt(nSection);
                var stale = _selections.ToArray().Where(p => p.Section >= nSection).ToArray();
                foreach (var p in stale)
                    _selections.Remove(p);
                foreach (var later in stale.Where(q => q.Section > nSection))
                    _selections.Add(NSIndexPath.Create(new int[] { (int)later.Section - 1, (int)later.Item }));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes a data item from controller (section, index path, and viewmodels)
        /// </summary>
        /// <param name="itemToDelete"></param>
        public void DeleteDataItem(TI itemToDelete)
        {
            foreach (TS s in _sections)
            {
                var objects = _sectionLookup(s);
                foreach (TI obj in objects)
                {
                    // Equals on a null item throws, so sections must not hold null entries.
                    if (obj.Equals(itemToDelete))
                    {
                        int nSection = _sections.IndexOf(s);
                        int nItem = objects.IndexOf(obj);

                        // For example, deleting item 2 with items 3 and 5 selected moves those
                        // selections to 2 and 4.
                        var indexPath = NSIndexPath.Create(new int[] { nSection, nItem });
                        if (_selections.Contains(indexPath))
                        {
                            // remove selection
                            _selections.Remove(indexPath);
                        }

                        // Shift all selected items after by one
                        for (int i = nItem + 1; i < objects.Count; i++)
                        {
                            indexPath = NSIndexPath.Create(new int[] { nSection, i });
                            if (_selections.Contains(indexPath))
                            {
                                _selections.Remove(indexPath);
                                _selections.Add(NSIndexPath.Create(new int[] { nSection, i - 1 }));
                            }
                        }

                        objects.Remove(obj);
                        _viewModels.Remove(obj);
                        // Only the first match in each section is removed; the break leaves the
                        // foreach before it sees the modified list, avoiding an enumeration
                        // exception.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the viewmodel for an item based on its index path
        /// </summary>
        /// <param name="indexPath"></param>
        /// <returns></returns>
        public ItemViewModel<TI, TC> GetViewModel(NSIndexPath indexPath)
        {
            // Get the represented data items
            if (indexPath != null && indexPath.Section < _sections.Count)
            {
                List<TI> dataItems = _sectionLookup(_sections[(int)indexPath.Section]);

                int itemIndex = (int)indexPath.Item;
                if (itemIndex < dataItems.Count)
                {
                    TI dataItem = dataItems.ElementAt(itemIndex);
                    // Throws KeyNotFoundException if the item has no viewmodel, such as one added
                    // to the section list outside this class.
                    return _viewModels[dataItem];
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the indexpath for an item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public NSIndexPath GetItemIndexPath(TI item)
        {
            // A default item, such as null or zero for value types, is never looked up and gives
            // null.
            if (Equals(item, default(TI)))
            {
                return null;
            }

            // Find item's section + zero based item index
            foreach (TS s in _sections)
            {
                List<TI> objects = _sectionLookup(s);
                if (objects.Contains(item))
                {
                    int nSection = _sections.IndexOf(s);
                    int nItem = objects.IndexOf(item);
                    return NSIndexPath.Create(nSection, nItem);
                }
            }

            return null;
        }


        /// <summary>
        /// Creates a new viewmodel and listens for triggers
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private ItemViewModel<TI, TC> CreateItemViewModel(TI item)
        {
            // create an (TI, TC) pair and subscribe for changes
            var model = new ItemViewModel<TI, TC>
            {
                ItemObject = item,
                ViewModel = (TC)Activator.CreateInstance(typeof(TC)),
                IsSelected = false
            };
            
            // Each viewmodel keeps this data source alive via the handler; it is not unsubscribed
            // on delete.
            model.Triggered += OnItemViewTrigger;
            return model;
        }

        /// <summary>
        /// Listens for viewmodel triggered on corresponding item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="vm"></param>
        private void OnItemViewTrigger(object sender, TC vm)
        {
            // Find viewmodel kv pair
            var obj = _viewModels.FirstOrDefault(kv => kv.Value.ViewModel.Equals(vm));
            // A KeyValuePair default has null key and value, so a miss is detected by comparing
            // against it rather than null.
            if (obj.Equals(default(KeyValuePair<TI, ItemViewModel<TI, TC>>)))
            {
                return;
            }

            ItemTriggered?.Invoke(this, obj.Value);
        }
    }
}
