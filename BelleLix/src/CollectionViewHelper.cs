/*
 * Connects an NSCollectionView to a data source, a delegate and a flow layout, and tracks the
 * selection as a set of index paths. The item size for the layout comes from the first
 * NSCollectionViewItem found in the nib named by cviName. The delegate reports selections,
 * deselections and drops; the helper updates the selection set, which it shares with the data
 * source, and raises its own events. Mutating methods change the data source and then reload the
 * view. The view is held weakly, so most methods do nothing, or return false, once it has been
 * collected.
 */
using System;
using System.Collections.Generic;

using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;

namespace BelleLix
{
    public class CollectionViewHelper<TS, TI, TC>
    {
        /// <summary>
        /// Chooses how selection works: when true, the selection handler toggles index paths and
        /// deselection events are ignored; when false, index paths are only added on selection and
        /// removed on deselection.
        /// </summary>
        public bool _multipleSelection;
        /// <summary>
        /// Passed on to the delegate as Isdraggable; the helper itself does not read it again.
        /// </summary>
        public bool _isdraggable;
        public string _cvName;

        /// <summary>
        /// Raised once for each data item collected from a selection batch, after the whole batch
        /// has been processed, with the helper as sender.
        /// </summary>
        public event EventHandler<TI> OnItemSelected;
        /// <summary>
        /// Passes on the delegate's ordered set of dropped index paths unchanged, with the helper
        /// as sender.
        /// </summary>
        public event EventHandler<NSOrderedSet> OnItemDropped;
        /// <summary>
        /// Passed on from the data source's ItemTriggered, with the helper as sender.
        /// </summary>
        public event EventHandler<ItemViewModel<TI, TC>> ItemTriggered;

        /// <summary>
        /// Receives the size of the selection set after each change the helper reports.
        /// </summary>
        public delegate void SelectionsChangedDelegate(nuint count);
        public SelectionsChangedDelegate SelectionsChanged;

        public NSIndexPath[] Selections
        {
            // Builds a new array from the set on every read, so the order follows the unordered
            // NSMutableSet and is not guaranteed.
            get { return this._selections.ToArray<NSIndexPath>(); }
        }

        /// <summary>
        /// The same set instance is handed to the data source in the constructor, so both objects
        /// see every add and remove made here.
        /// </summary>
        private readonly NSMutableSet<NSIndexPath> _selections;
        /// <summary>
        /// Every method that needs the view calls TryGetTarget first and skips its view work if the
        /// view has been collected.
        /// </summary>
        private readonly WeakReference<NSCollectionView> _weakCollectionView;
        private readonly CollectionViewDataSource<TS, TI, TC> _dataSource;
        private readonly CollectionViewDelegate<TC> _delegate;

        public CollectionViewHelper(NSCollectionView collectionView,
                                    List<TS> sections,
                                    Func<TS, List<TI>> sectionLookup,
                                    string cviName,
                                    bool multipleSelection = false,
                                    Func<NSViewController> headerViewControllerFactory = null,
                                    Func<CGSize, NSCollectionViewFlowLayout> layoutFunc = null,
                                    bool IsDraggable = false)
        {
            // Starts as a no-op so RaiseSelectionsChanged can call it without a null check.
            SelectionsChanged = n => {; };

            _cvName = cviName;
            _multipleSelection = multipleSelection;
            _isdraggable = IsDraggable;
            _weakCollectionView = new WeakReference<NSCollectionView>(collectionView);
            _selections = new NSMutableSet<NSIndexPath>();
            // NSColllectionViewDelegate
            _delegate = new CollectionViewDelegate<TC>(headerViewControllerFactory);
            // The delegate gets the same selection and drag flags, and its events are routed to
            // the private handlers below.
            _delegate.MultipleSelectionAvailabe = _multipleSelection;
            _delegate.Isdraggable = _isdraggable;
            _delegate.OnItemsSelected += Cvdelegate_OnItemsSelected;
            _delegate.OnItemsDeselected += Cvdelegate_OnItemsDeselected;
            _delegate.OnItemDropped += Cvdelegate_OnItemDropped;

            // Fallback item size, used when the nib loads but has no top-level
            // NSCollectionViewItem.
            var layoutSize = new CGSize(200, 100);

            // Default to the default cviName xib, otherwise throw an exception.
            NSArray viewItems;
            // The nib must load and contain at least one top-level object; otherwise the
            // constructor throws before any data source or layout is set.
            if (NSBundle.MainBundle.LoadNibNamed(cviName, null, out viewItems) && viewItems.Count > 0)
            {
                for (nuint i = 0; i < viewItems.Count; i++)
                {
                    var viewItem = viewItems.GetItem<NSObject>(i);
                    // Uses the first top-level object that is an NSCollectionViewItem (the break
                    // stops the search) and takes its view's frame size as the item size.
                    if (viewItem.IsKindOfClass(cvKlass))
                    {
                        layoutSize = (viewItem as NSCollectionViewItem).View.Frame.Size;
                        break;
                    }
                }
            }
            else
            {
                throw new ArgumentException("CollectionViewHelper ctor - " +
                                            "Unable to resolve CollectionViewItem named : " +
                                            cviName);
            }

            // A custom layoutFunc receives the nib-derived size and builds its own layout;
            // otherwise a flow layout with 5-point spacing and 5/10 insets is used.
            var layout = layoutFunc == null
                       ? new NSCollectionViewFlowLayout()
                        {
                            ItemSize = layoutSize,
                            SectionInset = new NSEdgeInsets(5, 10, 5, 10),
                            MinimumInteritemSpacing = 5,
                            MinimumLineSpacing = 5
                        }
                       : layoutFunc(layoutSize);
            // A header factory gives a non-zero header size of 1x1; without one the size is zero.
            layout.HeaderReferenceSize = headerViewControllerFactory != null
                                       ? new CGSize(1, 1)
                                       : CGSize.Empty;

            // The data source shares _selections and uses cviName, sectionLookup and the header
            // factory to supply items and headers.
            _dataSource = new CollectionViewDataSource<TS, TI, TC>(sections,
                                                                   this._selections,
                                                                   cviName,
                                                                   sectionLookup,
                                                                   headerViewControllerFactory);

            _dataSource.ItemTriggered += DataSource_ItemTriggered;
            _dataSource.MultipleSelectionAvailabe = multipleSelection;

            // The data source, delegate and layout are assigned only after all of them are
            // configured.
            collectionView.DataSource = _dataSource;
            collectionView.Delegate = _delegate;
            collectionView.CollectionViewLayout = layout;
        }

        /// <summary>
        /// Objective-C class handle used by the IsKindOfClass test when the nib is scanned.
        /// </summary>
        static Class cvKlass = new Class(typeof(NSCollectionViewItem));

        // Lookup
        private void DataSource_ItemTriggered(object sender, ItemViewModel<TI, TC> itemVm)
        {
            if (ItemTriggered != null)
            {
                ItemTriggered(this, itemVm);
            }
        }

        private void Cvdelegate_OnItemDropped(object sender, NSOrderedSet indexPaths) => OnItemDropped?.Invoke(this, indexPaths);

        // Marshalling events
        private void Cvdelegate_OnItemsSelected(object sender, NSSet indexPaths)
        {
            // Handles a batch of newly selected index paths; a null or empty set changes nothing
            // and raises no events.
            if (indexPaths != null)
            {
                var selectedItemIndexPaths = indexPaths.ToArray<NSIndexPath>();
                if (selectedItemIndexPaths.Length > 0)
                {
                    var selectedItems = new List<TI>();
                    foreach (var selectedItemIndexPath in selectedItemIndexPaths)
                    {
                        // Multiple selection: an index path in the batch that is already in
                        // _selections is removed, otherwise added. If the view has been collected,
                        // the index path is skipped entirely.
                        if (_multipleSelection)
                        {
                            NSCollectionView collectionView;
                            if(this._weakCollectionView.TryGetTarget(out collectionView))
                            {
                                // With multiple selection an item that was already selected before this
                                // call is toggled off instead of being selected again.
                                if (!_selections.Contains(selectedItemIndexPath))
                                {
                                    _selections.Add(selectedItemIndexPath);
                                }
                                else
                                {
                                    _selections.Remove(selectedItemIndexPath);
                                }
                            
                                // If the item has no ItemViewModel as its represented object, for
                                // example when it is out of view, the item object comes from the data source.
                                var item = collectionView.GetItem(selectedItemIndexPath);
                                var viewModel = item?.RepresentedObject as ItemViewModel<TI, TC>;
                                // A data item already collected in this batch is removed rather
                                // than added. If two index paths map to the same item X, X is
                                // added and then removed, so no OnItemSelected is raised for it.
                                var dataItem = viewModel != null ? viewModel.ItemObject : _dataSource.GetDataItem(selectedItemIndexPath);
                                if (!selectedItems.Contains(dataItem))
                                {
                                    selectedItems.Add(dataItem);
                                }
                                else
                                {
                                    selectedItems.Remove(dataItem);
                                }
                            }
                        }
                        else
                        {
                            // Single selection: an item is always added to the selections if it isn't there yet.
                            if (!_selections.Contains(selectedItemIndexPath))
                            {
                                _selections.Add(selectedItemIndexPath);
                            }

                            // Cache for an individual lookup of a TI object.
                            var item = _dataSource.GetDataItem(selectedItemIndexPath);
                            // Items equal to default(TI), such as null for reference types, are
                            // not reported. Other entries in _selections are left untouched, so
                            // earlier selections stay in the set until a deselection event removes
                            // them.
                            if (!object.Equals(item, default(TI)))
                            {
                                selectedItems.Add(item);
                            }

                        }
                    }
                    // Events are raised after the whole batch is processed, in the order the items
                    // were collected, followed by a single SelectionsChanged.
                    foreach (var dataItem in selectedItems)
                    {
                        OnItemSelected?.Invoke(this, dataItem);
                    }
                    RaiseSelectionsChanged();
                }
            }
        }

        /// <summary>
        /// Handles a batch of deselected index paths. SelectionsChanged is raised for any non-empty
        /// batch, even when nothing was removed.
        /// </summary>
        private void Cvdelegate_OnItemsDeselected(object sender, NSSet indexPaths)
        {
            if (indexPaths != null)
            {
                var deselectedItemIndexPaths = indexPaths.ToArray<NSIndexPath>();
                if (deselectedItemIndexPaths.Length > 0)
                {
                    foreach (var deselectedItemIndexPath in deselectedItemIndexPaths)
                    {
                        // With multiple selection, deselection is handled by the toggle in Cvdelegate_OnItemsSelected.
                        if (_selections.Contains(deselectedItemIndexPath) && !_multipleSelection)
                        {
                            _selections.Remove(deselectedItemIndexPath);
                        }
                    }
                    RaiseSelectionsChanged();
                }
            }
        }

        //-------- Custom Methods.

        public ItemViewModel<TI, TC> GetCollectionViewItemViewModel(NSIndexPath indexPath)
        {
            // A null index path returns null without querying the data source.
            if (indexPath == null)
            {
                return null;
            }
            return _dataSource.GetViewModel(indexPath);
        }

        public NSIndexPath GetItemIndexPath(TI item)
        {
            // An item equal to default(TI) returns null without querying the data source.
            if (object.Equals(item, default(TI)))
            {
                return null;
            }
            return _dataSource.GetItemIndexPath(item);
        }

        public NSOrderedSet GetChangedIndexes()
        {
            // Returns the delegate's ChangedIndexes object itself, as held by the delegate.
            return _delegate.ChangedIndexes;
        }

        public NSSet<NSIndexPath> GetSelections()
        {
            return new NSSet<NSIndexPath>(_selections);
        }

        public int GetTotalNumberofItems()
        {
            return _dataSource.GetTotalNumberofItems();
        }

        /// <summary>
        /// Lets the callback change the view model at indexPath, or at a selected index path when
        /// indexPath is null, and then reloads the whole view.
        /// </summary>
        public void UpdateCollectionViewItemViewModel(Action<CollectionViewItemViewModel<TC>> callback,
                                                             NSIndexPath indexPath)
        {
            if (indexPath == null && _selections.Count > 0)
            {
                // Falls back to an arbitrary member of the selection, because the set has no
                // defined order.
                indexPath = _selections.ToArray()[0];
            }
            if (indexPath == null)
            {
                return;
            }

            var viewModel = this.GetCollectionViewItemViewModel(indexPath);
            if (viewModel != null)
            {
                // The callback receives the ItemViewModel from the data source, seen as its
                // CollectionViewItemViewModel base type.
                callback?.Invoke(viewModel);

                // Reassign the view model to the item in case it was replaced.
                NSCollectionView collectionView;
                if(this._weakCollectionView.TryGetTarget(out collectionView))
                {
                    var cviItem = collectionView.GetItem(indexPath);
                    if (cviItem != null)
                    {
                        cviItem.RepresentedObject = viewModel;
                    }
                    // Reloads every item, not just the updated one, so that all visible cells
                    // rebind.
                    collectionView.ReloadData();
                }
            }
        }

        public void UpdateSelectedCollectionViewItemViewModel(Action<CollectionViewItemViewModel<TC>> callback)
        {
            NSCollectionView collectionView;
            if(this._weakCollectionView.TryGetTarget(out collectionView))
            {
                if (_selections.Count > 0)
                {
                    // Iterates over a snapshot array. Each call reloads the whole view, so three
                    // selected items give three full reloads.
                    foreach (var indexPath in _selections.ToArray())
                    {
                        UpdateCollectionViewItemViewModel(callback, indexPath);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the selection.
        /// For use if user has chosen to retain selection on empty.  
        /// </summary>
        /// <param name="_prevSelections">_previous selections.</param>
        public void UpdateSelection(NSMutableSet<NSIndexPath> _prevSelections)
        {
            // Merges the given index paths into _selections, marks visible items as selected
            // through the delegate and their view models, then reports the data items like a
            // selection batch.
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView))
            {
                var selectedItems = new List<TI>();
                foreach (var selectedItemIndexPath in _prevSelections.ToArray())
                {
                    // Adding an index path that is already in the set leaves the set unchanged.
                    _selections.Add(selectedItemIndexPath);
                    var item = collectionView.GetItem(selectedItemIndexPath);
                    if (item != null)
                    {
                        // Only items the view currently returns are marked; for index paths
                        // without an item, only the set and the events are updated.
                        _delegate.UpdateThumbnailSelection(collectionView, selectedItemIndexPath);
                        var viewmodel = item?.RepresentedObject as CollectionViewItemViewModel<TC>;
                        viewmodel.IsSelected = true;
                        item.RepresentedObject = viewmodel;
                    }
                    var dataItem = _dataSource.GetDataItem(selectedItemIndexPath);
                    // As in the selection handler, a data item reached twice is added and then
                    // removed, so it raises no event.
                    if (!selectedItems.Contains(dataItem))
                    {
                        selectedItems.Add(dataItem);
                    }
                    else
                    {
                        selectedItems.Remove(dataItem);
                    }
                }
                foreach (var dataItem in selectedItems)
                {
                    OnItemSelected?.Invoke(this, dataItem);
                }
                RaiseSelectionsChanged();
            }
        }

        /// <summary>
        /// Removes every gesture recognizer from the views of selected items that the given view
        /// returns. It works on the collectionView argument rather than the weakly held view.
        /// </summary>
        public void ClearGestures(NSCollectionView collectionView)
        {
            if (_selections != null)
            {
                // Clear gestures first.
                foreach (var selectedItemIndexPath in _selections.ToArray())
                {
                    var item = collectionView.GetItem(selectedItemIndexPath);
                    // A selected index path with no visible item is skipped, since GetItem then
                    // returns null.
                    if (item == null)
                    {
                        continue;
                    }
                    foreach (var gesture in item.View.GestureRecognizers)
                    {
                        item.View.RemoveGestureRecognizer(gesture);
                    }
                }
            }
        }
        /// <summary>
        /// Removes every gesture recognizer from each item view in section 0 only. The _selections
        /// check only gates the loop.
        /// </summary>
        public void ClearAllGestures(NSCollectionView collectionView)
        {
            if (_selections != null)
            {
                // Clear gestures first.
                for (int i = 0; i < collectionView.GetNumberOfItems(0); i++)
                {
                    var selectedItemIndexPath = NSIndexPath.Create(0, i);
                    var item = collectionView.GetItem(selectedItemIndexPath);
                    if (item == null)
                    {
                        continue;
                    }
                    foreach (var gesture in item.View.GestureRecognizers)
                    {
                        item.View.RemoveGestureRecognizer(gesture);
                    }
                }
            }
        }
        /// <summary>
        /// Marks visible selected items' view models as not selected and empties the set. Unlike
        /// RemoveAllSelection, it does not raise SelectionsChanged.
        /// </summary>
        public void ClearSelection()
        {
            NSCollectionView collectionView;
            if (_weakCollectionView.TryGetTarget(out collectionView) && _selections != null)
            {
                // Clear selected.
                foreach (var selectedItemIndexPath in _selections.ToArray())
                {
                    var item = collectionView.GetItem(selectedItemIndexPath);
                    if (item != null)
                    {
                        var viewModel = item?.RepresentedObject as CollectionViewItemViewModel<TC>;
                        viewModel.IsSelected = false;
                        item.RepresentedObject = viewModel;
                    }
                }

                // Clear selections.
                _selections.RemoveAll();
            }
        }

        /// <summary>
        /// Because of the &amp;&amp; short-circuit, the data source is not changed at all when the
        /// view has been collected. The result is false then, or when the data source reports
        /// failure.
        /// </summary>
        public bool DeleteSelected()
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView) &&
                _dataSource.DeleteSelected())
            {
                collectionView.ReloadData();
                RaiseSelectionsChanged();
                return true;
            }
            return false;
        }

        public bool DeleteAll()
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView) &&
                _dataSource.DeleteAll())
            {
                collectionView.ReloadData();
                RaiseSelectionsChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as DeleteSelected: the data source is changed only while the
        /// view is alive, and a false result from either check returns false.
        /// </summary>
        public bool DeleteAllInSection(int nSection)
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView) &&
                _dataSource.DeleteAllInSection(nSection))
            {
                collectionView.ReloadData();
                RaiseSelectionsChanged();
                return true;
            }
            return false;
        }

        public bool ReplaceAllInSection(int nSection, List<TI> items)
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView) &&
                _dataSource.ReplaceAllInSection(nSection, items))
            {
                collectionView.ReloadData();
                RaiseSelectionsChanged();
                return true;
            }
            return false;
        }

        public bool DeleteSection(int nSection)
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView) &&
                _dataSource.DeleteSection(nSection))
            {
                collectionView.ReloadData();
                RaiseSelectionsChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The data source's result is not checked: while the view is alive this always reloads and
        /// returns true.
        /// </summary>
        public bool DeleteItem(TI item)
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView))
            {
                _dataSource.DeleteDataItem(item);
                collectionView.ReloadData();
                RaiseSelectionsChanged();
                return true;
            }
            return false;
        }

        public void AddItem(int nSection, TI item)
        {
            // The data source is changed even when the view has been collected; only the reload
            // depends on the view.
            _dataSource.AddDataItem(nSection, item);

            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView))
            {
                collectionView.ReloadData();
            }
        }

        public void InsertItem(int nSection, TI item)
        {
            _dataSource.InsertDataItem(nSection, item);

            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView))
            {
                collectionView.ReloadData();
            }
        }

        /// <summary>
        /// Reloads just this item's cell. If the data source has no index path for the item, or the
        /// view is gone, nothing happens.
        /// </summary>
        public void Update(TI item)
        {
            NSCollectionView collectionView;
            if (this._weakCollectionView.TryGetTarget(out collectionView))
            {
                var indexPath = _dataSource.GetItemIndexPath(item);
                if (indexPath != null)
                {
                    collectionView.ReloadItems(new NSSet<NSIndexPath>(indexPath));
                }
            }
        }

        /// <summary>
        /// SelectionsChanged is raised even when the index path was already present. The collection
        /// view's own selection is not touched.
        /// </summary>
        public void AddSelection(NSIndexPath indexPath)
        {
            if (!_selections.Contains(indexPath))
            {
                _selections.Add(indexPath);
            }
            RaiseSelectionsChanged();
        }

        public void RemoveSelection(NSIndexPath indexPath)
        {
            if (_selections.Contains(indexPath))
            {
                _selections.Remove(indexPath);
            }
            RaiseSelectionsChanged();
        }

        /// <summary>
        /// Empties the set and raises SelectionsChanged with a count of 0, without changing any
        /// view model.
        /// </summary>
        public void RemoveAllSelection()
        {
            if (_selections != null)
            {
                _selections.RemoveAll();
            }
            RaiseSelectionsChanged();
        }

        /// <summary>
        /// Reports the current count, so a batch that adds one path and toggles off another reports
        /// the same number as before.
        /// </summary>
        private void RaiseSelectionsChanged() => SelectionsChanged(_selections.Count);
    }

    /// <summary>
    /// Derives from NSObject so instances can be stored as an item's RepresentedObject, which is
    /// how the helper reads and writes them.
    /// </summary>
    public class CollectionViewItemViewModel<TC> : NSObject
    {
        public bool IsSelected { get; set; }
        public bool AlreadySelected { get; set; }

        public TC ViewModel { get; set; }
        public event EventHandler<TC> Triggered;
        /// <summary>
        /// Raises Triggered with this view model as sender and its ViewModel value as the argument.
        /// </summary>
        public void Trigger()
        {
            Triggered?.Invoke(this, ViewModel);
        }

        public CollectionViewItemViewModel() : base()
        {
        }
    }

    /// <summary>
    /// Adds the data item and its index path. This is the type the selection handler looks for in
    /// RepresentedObject before falling back to the data source.
    /// </summary>
    public class ItemViewModel<TI, TC> : CollectionViewItemViewModel<TC>
    {
        public TI ItemObject { get; set; }
        public NSIndexPath IndexPath { get; set; }

        public ItemViewModel() : base()
        {
        }
    }

    /// <summary>
    /// Pairs a section object with its list of items and an index path.
    /// </summary>
    public class SectionViewModel<TS, TI> : NSObject
    {
        public List<TI> Items { get; set; }
        public TS SectionObject { get; set; }
        public NSIndexPath IndexPath { get; set; }

        public SectionViewModel() : base()
        {
        }
    }
}
