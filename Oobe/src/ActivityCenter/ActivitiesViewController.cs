/*
 * Shows the activity center: a one-section collection view of activity records, with the selected
 * record's detail page in ContentView. ViewWillAppear builds the view model and collection view
 * helper once. ViewDidAppear subscribes to the view model, initializes it on first appearance and
 * polls job status every five seconds; ViewDidDisappear removes the subscriptions and the timer.
 * Changes to the view model's list drive the rest: additions, removals and resets are mirrored
 * into _activityCenterList and the helper. Selection history is kept as entry IDs on the back and
 * forward stacks, which clicks, toolbar navigation, deletions and resets all rewrite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using DryIoc;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using BelleLix;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.RemotePrintAC;
using IXVEVO.ExtensionsVm.SupportVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;

namespace ActivityCenter
{
    /// <summary>
    /// One collection view section; the helper reads its records through Items, and this controller
    /// only ever creates one section, with an empty title.
    /// </summary>
    public class Section
    {
        public string Title { get; set; }
        public List<ActivityViewRec> Items { get; set; } = new List<ActivityViewRec>();
    }

    [Register("ActivitiesViewController")]
    public class ActivitiesViewController : BaseViewController
    {
        #region Constructors

        public ActivitiesViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ActivitiesViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ActivitiesViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Called by every constructor; loads the display name from the main resource module and
        /// sets the toolbar to navigation, home and a flexible space.
        /// </summary>
        void Initialize()
        {
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.MAIN);

            Name = _resourceInstance.GetString("ActivityCenterExtDisplayNameId");

            ToolbarItems = new List<ToolbarItem>()
            {
                ToolbarItem.Navigation,
                ToolbarItem.Home,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
            };
            _selectedActivity = null;
   
        }

        #endregion

        /// <summary>
        /// Static, so it is shared by every controller instance; it holds indices of selected
        /// activities, each pushed at most once by the selection handler.
        /// </summary>
        static public Stack SelectionStack = new Stack();

        private bool _appeared = false;
        private IResourceInstance _resourceInstance = null;
        private const int NO_ACTIVITY_INDEX = -1;

        /// <summary>
        /// Returns -1 when nothing is selected, and also when the selected record is no longer in
        /// _activityCenterList, because IndexOf then returns -1.
        /// </summary>
        private int SelectedActivityIndex
        {
            get
            {
                if (_selectedActivity == null)
                {
                    return NO_ACTIVITY_INDEX;
                }
                return _activityCenterList.IndexOf(_selectedActivity);
            }
        }

        /// <summary>
        /// Records in the order they were handed to the helper; an index into this list is used as
        /// the item index in section 0, and the reverse.
        /// </summary>
        private List<ActivityViewRec> _activityCenterList = new List<ActivityViewRec>();
        private ActivityViewRec _selectedActivity = null;

        private MacShellTitleBar _navService;
        /// <summary>
        /// True until the first record ever arrives; after that, only a reset with a saved
        /// selection reselects a record automatically.
        /// </summary>
        private bool _1stEntry = true;

        /// <summary>
        /// Holds an entry ID, not a list index, saved at a reset; -1 means there is nothing to
        /// restore.
        /// </summary>
        private int _ioRefSelectedBeforeReset = NO_ACTIVITY_INDEX;
        private RemotePrintACViewModel _vm;

        /// <summary>
        /// Entry IDs currently shown; RecreateNavStack keeps only the history entries found in this
        /// set.
        /// </summary>
        private HashSet<uint> _entriesInActivityCenter = new HashSet<uint>();
        /// <summary>
        /// Copies of the back and forward stacks saved at a reset, oldest entry on top. Selecting
        /// or navigating clears them, which stops any later rebuild.
        /// </summary>
        private Stack<uint> _reversedBackStack = new Stack<uint>();
        private Stack<uint> _reversedForwardStack = new Stack<uint>();

        /// <summary>
        /// Five-second status poll, created in ViewDidAppear and disposed in ViewDidDisappear.
        /// </summary>
        private Timer _statusTimer = null;
        private TimerCallback _statusTimerDelegate = null;

        private bool _waitingForData = true;
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get => _waitingForData;
            set
            {
                // The KVO notices let bindings to WaitingForData see the change, and the spinner
                // is started or stopped to match. ViewDidAppear writes the field directly, which
                // skips both.
                this.WillChangeValue("WaitingForData");
                _waitingForData = value;
                this.DidChangeValue("WaitingForData");
                if (_waitingForData)
                {
                    WaitingProgress.StartAnimation(this);
                }
                else
                {
                    WaitingProgress.StopAnimation(this);
                }
            }
        }

        #region Overrides

        private BelleLix.CollectionViewHelper<Section, ActivityViewRec, ActivitiesCollectionViewItemViewModel> _cvHelper = null;
        private List<Section> _sections;

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Runs only until the first ViewDidAppear sets _appeared, so the view model, the
            // section list and the helper are built once per controller.
            if (!_appeared)
            {
                var info = DryIoc.Resolver.Resolve<ISystemInfo>(TheContainer);
                _vm = new RemotePrintACViewModel(_deviceManager,  _fileSystem, info, _logHelper);

                {
                    // Setup some more properties on collection view so it looks pretty
                    CollectionView.WantsLayer = true;
                    CollectionView.Layer.BackgroundColor = NSColor.White.CGColor;
                    CollectionView.EnclosingScrollView.BorderType = NSBorderType.NoBorder;
                    CollectionView.BackgroundColors = new NSColor[] { NSColor.Clear };

                    Section initialSection = new Section()
                    {
                        Title = string.Empty,
                        Items = new List<ActivityViewRec>() { }
                    };
                    _sections = new List<Section>() { initialSection };
                    // All items live in the single section, which is why every selection call
                    // below uses section 0.
                    _cvHelper = new CollectionViewHelper<Section, ActivityViewRec, ActivitiesCollectionViewItemViewModel>(
                        CollectionView,
                        _sections,
                        (s) => s.Items, // How to access the list of items per section
                        "ActivitiesCollectionViewItem",
                        false,
                        null,
                        (itemSize) =>// Create layout object
                        {
                            // Flow layout with no spacing or insets, so cells sit edge to edge at
                            // the size the helper passes in.
                            NSCollectionViewLayout layout = new NSCollectionViewFlowLayout()
                            {
                                MinimumInteritemSpacing = 0, // X space between items
                                MinimumLineSpacing = 0, // Y space between items
                                SectionInset = new NSEdgeInsets(0, 0, 0, 0), // Insets around each section
                                ItemSize = itemSize
                            };
                            return layout as NSCollectionViewFlowLayout;
                        },
                        false
                        );

                    // A click moves the previous selection onto the back stack and shows the new
                    // record. It then empties the forward stack and any saved reset history, so
                    // the toolbar's forward control is turned off.
                    _cvHelper.OnItemSelected += (object sender, ActivityViewRec activity) =>
                                   {
                                       if (_selectedActivity != null)
                                       {
                                           _backStack.Push(_selectedActivity.EntryID);
                                       }
                                       _selectedActivity = activity;
                                       // The helper's index path item is used to index
                                       // _activityCenterList, which relies on both holding the
                                       // records in the same order.
                                       var ndx = (int)_cvHelper.GetItemIndexPath(activity).Item;
                                       _vm.LastSelectedItem = _activityCenterList[ndx];
 
                                       _vm.LastSelectedIndex = ndx;
                                       DisplayContentForIndex(ndx);
                                       CollectionView.ReloadData();
                                       _forwardStack.Clear();
                                       _reversedBackStack.Clear();
                                       _reversedForwardStack.Clear();

                                       RaiseSubViewCommandEvent(SubViewCommand.SetNavControl, new NavControlArguments(true, true, false));

                                       // SelectionStack holds each index at most once; selecting
                                       // an index already present leaves the stack unchanged.
                                       if (!SelectionStack.Contains(SelectedActivityIndex))
                                       {
                                           SelectionStack.Push(SelectedActivityIndex);
                                       }
                                   };

                    // Delete clicks from a cell arrive here through the item view model's trigger.
                    _cvHelper.ItemTriggered += OnItemDeleted;

                }

                // Minimum content size: 650 wide by 550 high.
                _minWidth = 650;
                _minHeight = 550;
            }

        }

        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (View.Window != null)
            {
                // Clears the Resizable bit of the window's style mask each time the view appears.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }

            // Subscribed on every appearance and removed in ViewDidDisappear. This comes before
            // Init below, so records added during initialization already reach
            // ActivityCenterList_CollectionChanged.
            _vm.PropertyChanged += ActivityCenterVm_PropertyChanged;
            _vm.ActivityCenterList.CollectionChanged += ActivityCenterList_CollectionChanged;

            if (!_appeared)
            {
                _appeared = true;
                // Sets the field, not the property, so no KVO notice is sent and the spinner is
                // not started here.
                _waitingForData = true;
                IResourceInstance headerInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Header);
                if (View.Window != null)
                {
                    View.Window.Title = headerInstance.GetString("RemotePrintACDropdown");
                }
                var systemInfo = DryIoc.Resolver.Resolve<ISystemInfo>(TheContainer);
                var commonUiHelper = DryIoc.Resolver.Resolve<ICommonUiHelper>(TheContainer);
                var hpLauncher = DryIoc.Resolver.Resolve<IHPLauncher>(TheContainer);

                SupportInfoViewModel supportVm = new SupportInfoViewModel(_deviceManager, DryIoc.Resolver.Resolve<IHttpProvider>(TheContainer), _appSettings, hpLauncher, _logHelper, _connectionHelper, _sysUtils)
                {
                    AppSettingsXml = "HPSmartSettings.xml",
                    OptInSettingName = "AppUsageDataOptin"
                };

                // Awaited only on first appearance; later appearances reuse the initialized view
                // model.
                await _vm.Init(commonUiHelper, supportVm, hpLauncher, _resourceInstance, _navService, null);
            }
            _statusTimerDelegate = (state) =>
            {
                // The timer fires off the main thread, so the status update is sent to the main
                // thread, where this controller's handlers for the view model's events run.
                InvokeOnMainThread(async () =>
                {
                   await _vm.UpdateJobStatus();
                });
            };
            // The first tick comes at once, and the following ones every 5000 ms.
            _statusTimer = new Timer(_statusTimerDelegate, this, 0, 5000);
        }

        public override async void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // The handlers are removed only after this await, so any list changes it makes still
            // reach ActivityCenterList_CollectionChanged.
            await _vm.RemoveExpiredJobs();
            _vm.PropertyChanged -= ActivityCenterVm_PropertyChanged;
            _vm.ActivityCenterList.CollectionChanged -= ActivityCenterList_CollectionChanged;

            if (_statusTimer != null)
            {
                _statusTimer.Dispose();
                _statusTimer = null;
            }
        }

        /// <summary>
        /// Only these two property names are acted on; every other change is ignored.
        /// </summary>
        private void ActivityCenterVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "WaitingForData":
                    {
                        // Assigned through the property so the KVO notice and the spinner follow.
                        WaitingForData = _vm.WaitingForData;
                        break;
                    }
                case "ShowNoJobsMessage":
                    {
                        // Shows the no-activity page over the whole View with the view model
                        // attached, unlike the ContentView version in DisplayContentForIndex.
                        NoActivityViewController controller = (NoActivityViewController)NSStoryboard.FromName("ActivityCenter", NSBundle.MainBundle).InstantiateControllerWithIdentifier("NoActivityViewID");
                        controller.VM = _vm;
                        controller.ResourceInstance = _resourceInstance;
                        controller.SelectedDevice = SelectedDevice;
                        DisplaySubview(controller, PageId.UnknownPageId, View, true);
                        break;
                    }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Mirrors the view model's list into _activityCenterList, the helper and
        /// _entriesInActivityCenter; actions other than Add, Remove and Reset are ignored.
        /// </summary>
        private void ActivityCenterList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ActivityViewRec viewRec in e.NewItems)
                {
                    _activityCenterList.Add(viewRec);
                    _cvHelper.AddItem(0, viewRec);

                    // A record whose entry ID matches the one saved at a reset is reselected and
                    // shown. The saved ID is then cleared, so later records cannot match it.
                    if (_ioRefSelectedBeforeReset != NO_ACTIVITY_INDEX && (int)viewRec.EntryID == _ioRefSelectedBeforeReset)
                    {
                        _selectedActivity = viewRec;
                        _cvHelper.AddSelection(NSIndexPath.FromItemSection(SelectedActivityIndex, 0));
                        DisplayContentForIndex(SelectedActivityIndex);
                        _ioRefSelectedBeforeReset = NO_ACTIVITY_INDEX;
                    }
                    else if (_1stEntry)
                    {
                        // The very first record is selected and shown; it sits at index 0 because
                        // the list was empty before it.
                        _1stEntry = false;
                        _selectedActivity = viewRec;
                        _cvHelper.AddSelection(NSIndexPath.FromItemSection(SelectedActivityIndex, 0));
                        DisplayContentForIndex(0);
                    }
                    _entriesInActivityCenter.Add(viewRec.EntryID);

                }

                // While history saved at a reset is still pending, the stacks are rebuilt after
                // every batch of additions, so only entries that exist again are kept. With saved
                // [A, B] and only B coming back, the back stack becomes [B].
                if (_reversedBackStack.Count > 0 || _reversedForwardStack.Count > 0)
                {
                    RecreateNavStack(_backStack, _reversedBackStack);
                    RecreateNavStack(_forwardStack, _reversedForwardStack);
                }

                // Forward navigation stays enabled only while the forward stack has entries.
                RaiseSubViewCommandEvent(SubViewCommand.SetNavControl, new NavControlArguments(true, true, (_forwardStack.Count > 0)));
                
            }
            else if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ActivityViewRec viewRec in e.OldItems)
                {
                    // The flag tells DeleteRec whether the removed record was the selection, so it
                    // can clear it.
                    DeleteRec(viewRec, viewRec == _selectedActivity);
                    _entriesInActivityCenter.Remove(viewRec.EntryID);
                }
            }
            else if(e.Action == NotifyCollectionChangedAction.Reset)
            {
                //Mac reset didn't work quite like we hoped.
                //Fake it by remembering current selection, clearing everything we know about, and
                //asking for a new dataset.
                _ioRefSelectedBeforeReset = (_selectedActivity != null) ? (int)_selectedActivity.EntryID : NO_ACTIVITY_INDEX;

                // Saved before the stacks are cleared. For a back stack with B on top of A, the
                // copy has A on top, and the Add branch rebuilds from it.
                _reversedBackStack = GetReversedStack(_backStack);
                _reversedForwardStack = GetReversedStack(_forwardStack);

                _backStack.Clear();
                _forwardStack.Clear();
                _entriesInActivityCenter.Clear();

                // The selection is removed while SelectedActivityIndex still points into the list,
                // before the list is emptied below.
                if (Subview != null)
                {
                    _cvHelper.RemoveSelection(NSIndexPath.FromItemSection(SelectedActivityIndex, 0));
                    Subview.RemoveFromSuperview();
                    Subview = null;
                }

                _activityCenterList.Clear();
                _cvHelper.DeleteAll();

                _selectedActivity = null;
            }
        }

        /// <summary>
        /// Rebuilds navStack from the saved copy, oldest entry first, so the original order comes
        /// back. Entries not currently shown are skipped and equal neighbors collapse. A top entry
        /// equal to the current selection is dropped. For example, saved [A, B, B, C] with C
        /// selected and all present gives [A, B].
        /// </summary>
        private void RecreateNavStack(Stack navStack, Stack<uint> reversedIORefStack)
        {
            navStack.Clear();
            // Building a Stack from another reverses it, and doing it twice gives a copy in the
            // same order; the caller's saved stack stays intact for the next batch.
            reversedIORefStack = new Stack<uint>(new Stack<uint>(reversedIORefStack));
            while(reversedIORefStack.Count > 0)
            {
                uint ioRef = reversedIORefStack.Pop();

                if (_entriesInActivityCenter.Contains(ioRef))
                {
                    if (navStack.Count == 0 || ((uint)navStack.Peek() != ioRef))
                    {
                        navStack.Push(ioRef);
                    }
                }
            }

            if((_selectedActivity != null) &&
                (navStack.Count > 0) &&
                ((uint)navStack.Peek() == _selectedActivity.EntryID))
            {
                navStack.Pop();
            }
        }

        /// <summary>
        /// Returns the entries with the oldest on top; it pops from a clone, so inputStack itself
        /// is not emptied.
        /// </summary>
        private Stack<uint> GetReversedStack(Stack inputStack)
        {
            inputStack = (Stack)inputStack.Clone();

            Stack <uint> reversedOut = new Stack<uint>();
            while (inputStack.Count > 0)
            {
                reversedOut.Push((uint)inputStack.Pop());
            }
            return reversedOut;
        }

        /// <summary>
        /// Acts on the controller's current selection; the close button that starts this is shown
        /// only on the selected cell.
        /// </summary>
        private async void OnItemDeleted(object sender, ItemViewModel<ActivityViewRec, ActivitiesCollectionViewItemViewModel> itemVm)
        {
            if (itemVm.ViewModel.TriggerState.Equals("DeleteClicked"))
            {
                await _vm.ClearNotification(_selectedActivity.EntryID);
            }
        }

        /// <summary>
        /// Removes a record from the helper, the list and both history stacks. If it was selected,
        /// the selection is cleared. With no records left, SelectedActivityIndex is -1 and the
        /// no-activity page is shown; otherwise the detail view is simply removed.
        /// </summary>
        private void DeleteRec(ActivityViewRec viewRec, bool selected)
        {
            _cvHelper.DeleteItem(viewRec);
            _activityCenterList.Remove(viewRec);
            RemoveEntryIDFromStack(viewRec.EntryID, _backStack);
            RemoveEntryIDFromStack(viewRec.EntryID, _forwardStack);

            CollectionView.ReloadData();
            if (selected)
            {
                _selectedActivity = null;
                if (_activityCenterList.Count == 0)
                {
                    DisplayContentForIndex(SelectedActivityIndex);
                }
                else
                {
                    Subview?.RemoveFromSuperview();
                }
            }
            CollectionView.ReloadData();
            // Keeps whatever the helper still has selected centered after the reload.
            CollectionView.ScrollToItems(_cvHelper.GetSelections(), NSCollectionViewScrollPosition.CenteredVertically);
        }

        /// <summary>
        /// Removes every occurrence of inputEntryID, keeps the order and collapses neighbors that
        /// become equal; [A, B, A] without B gives [A].
        /// </summary>
        private void RemoveEntryIDFromStack(uint inputEntryID, Stack inputStack)
        {
            Stack<uint> tempStack = new Stack<uint>();
            while(inputStack.Count > 0)
            {
                 tempStack.Push((uint)inputStack.Pop());
            }
            while(tempStack.Count > 0)
            {
                uint entryID = tempStack.Pop();
                if(entryID != inputEntryID)
                { 
                    if (inputStack.Count == 0 || ((uint)inputStack.Peek() != entryID))
                    {
                        inputStack.Push(entryID);
                    }
                }
            }
        }

        /// <summary>
        /// Back pops the previous entry and pushes the current selection onto the forward stack,
        /// and forward does the mirror image. A push is skipped when the same ID is already on top.
        /// When the needed stack is empty, the method changes nothing and returns false.
        /// </summary>
        public async override Task<bool> HandleToolbarNavigation(NavDirection direction)
        {
            bool handled = false;
            await Task.Delay(0);

            if (direction == NavDirection.Back)
            {
                if (_backStack.Count > 0)
                {
                    handled = true;
                    if (_selectedActivity != null)
                    {
                        _cvHelper.RemoveSelection(NSIndexPath.FromItemSection(SelectedActivityIndex, 0));

                        if (_forwardStack.Count == 0 ||
                            ((uint)_forwardStack.Peek() != _selectedActivity.EntryID))
                        {
                            _forwardStack.Push(_selectedActivity.EntryID);
                        }
                    }

                    uint entryID = (uint)_backStack.Pop();
                    _selectedActivity = GetActivityForEntryID(entryID);
                    _cvHelper.AddSelection(NSIndexPath.FromItemSection(SelectedActivityIndex, 0));
                    DisplayContentForIndex(SelectedActivityIndex);
                }
            }
            else
            {
                if (_forwardStack.Count > 0)
                {
                    handled = true;
                    if (_selectedActivity != null)
                    {
                        int removeIndex = SelectedActivityIndex;
                        uint IORef = _selectedActivity.EntryID;
                        _cvHelper.RemoveSelection(NSIndexPath.FromItemSection(removeIndex, 0));

                        if (_backStack.Count == 0 || ((uint)_backStack.Peek() != IORef))
                        {
                            _backStack.Push(IORef);
                        }
                    }

                    uint entryID = (uint)_forwardStack.Pop();
                    _selectedActivity = GetActivityForEntryID(entryID);
                    _cvHelper.AddSelection(NSIndexPath.FromItemSection(SelectedActivityIndex, 0));
                    DisplayContentForIndex(SelectedActivityIndex);
                }
            }
            if (handled)
            {
                // A navigation step makes the reset-time copies out of date, so they are dropped
                // and later additions do not rebuild from them.
                _reversedBackStack.Clear();
                _reversedForwardStack.Clear();
                RaiseSubViewCommandEvent(SubViewCommand.SetNavControl, new NavControlArguments(true, true, (_forwardStack.Count > 0)));

                CollectionView.ReloadData();
                CollectionView.ScrollToItems(_cvHelper.GetSelections(), NSCollectionViewScrollPosition.CenteredVertically);
            }
            return handled;
        }

        /// <summary>
        /// Linear search by entry ID; returns null when no shown record has that ID.
        /// </summary>
        private ActivityViewRec GetActivityForEntryID(uint ioRef)
        {
            for (int i = 0; i < _activityCenterList.Count; i++)
            {
                ActivityViewRec viewRec = _activityCenterList[i];
                if(viewRec.EntryID == ioRef)
                {
                    return viewRec;
                }
            }
            return null;
        }

        /// <summary>
        /// A valid index shows that record's ActivityViewController in ContentView, and a negative
        /// index shows the no-activity page. An index at or past the end shows nothing and returns
        /// false.
        /// </summary>
        private bool DisplayContentForIndex(int ndx)
        {
            bool handled = false;
            if (ndx >= 0)
            {
                if(ndx < _activityCenterList.Count)
                {
                    handled = true;

                    // clear out previous content
                    foreach (var subview in ContentView.Subviews)
                    {
                        subview.RemoveFromSuperview();
                    }

                    ActivityViewController controller = (ActivityViewController)NSStoryboard.FromName("ActivityCenter", NSBundle.MainBundle).InstantiateControllerWithIdentifier("ActivityViewID");
                    controller.VM = _vm;
                    controller.ResourceInstance = _resourceInstance;
                    controller.ActivityViewRec = _activityCenterList[ndx];
                    controller.SelectedDevice = SelectedDevice;
                    DisplaySubview(controller, PageId.UnknownPageId, ContentView, false);
                }
            }
            else
            {
                handled = true;
                // This no-activity page gets no view model, unlike the one opened for
                // ShowNoJobsMessage.
                NoActivityViewController controller = (NoActivityViewController)NSStoryboard.FromName("ActivityCenter", NSBundle.MainBundle).InstantiateControllerWithIdentifier("NoActivityViewID");
                controller.ResourceInstance = _resourceInstance;
                controller.SelectedDevice = SelectedDevice;
                DisplaySubview(controller, PageId.UnknownPageId, ContentView, true);
            }
            return handled;
        }
        #endregion

        #region Outlets

        [Outlet]
        private NSCollectionView CollectionView { get; set; }

        [Outlet]
        private NSView ContentView { get; set; }

        [Outlet]
        private NSView MainView { get; set; }

        [Outlet]
        private NSBox SeparatorLine { get; set; }

        [Outlet]
        private ProgressIndicator WaitingProgress { get; set; }
        #endregion
        #region Cleanup

        /// <summary>
        /// Disposes each of the five outlets and sets it to null; the null checks make a repeated
        /// call harmless.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (CollectionView != null)
            {
                CollectionView.Dispose();
                CollectionView = null;
            }
            if (ContentView != null)
            {
                ContentView.Dispose();
                ContentView = null;
            }
            if (MainView != null)
            {
                MainView.Dispose();
                MainView = null;
            }
            if (SeparatorLine != null)
            {
                SeparatorLine.Dispose();
                SeparatorLine = null;
            }
            if (WaitingProgress != null)
            {
                WaitingProgress.Dispose();
                WaitingProgress = null;

            }
        }

        #endregion

    }
}
