using System;
using System.Collections.Generic;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.Linq;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Base for platform navigation services; T is the platform view type. Views are created lazily
    /// from factories registered by Configure and cached per PageId, and view models come from the
    /// resolver.
    /// </summary>
    public abstract class NavigationServiceBase<T> : INavigationService
    {
        protected readonly IResolver _resolver;
        private MasterDetailMode _curMasterDetailMode;

        protected NavigationServiceBase(IResolver resolver)
        {
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }
            _resolver = resolver;

            // Each view model gets this service as its Navigation and is indexed by ThisPageId.
            // Two view models with the same ThisPageId make Dictionary.Add throw here.
            if (_resolver.ViewModels != null)
            {
                foreach (var vm in _resolver.ViewModels)
                {
                    vm.Navigation = this;
                    vmTable.Add(vm.ThisPageId, vm);
                }
            }
        }
        
        public MasterDetailMode CurrentMasterDetailMode
        {
            get { return _curMasterDetailMode; }
            set
            {
                // Only a real change refreshes the current page, so repeated sets cost nothing.
                if (_curMasterDetailMode == value)
                {
                    return;
                }

                _curMasterDetailMode = value;

                var curViewModel = GetViewModel(GetNavCurrentPageId());
                if (curViewModel == null)
                {
                    return;
                }

                // After a mode switch the current page always leaves master-only state; it shows
                // both panes only in MasterAndDetail mode.
                curViewModel.ShowMasterOnly = false;
                curViewModel.ShowMasterAndDetail = (CurrentMasterDetailMode == MasterDetailMode.MasterAndDetail);
            }
        }

        public bool CanGoBack
        {
            get
            {
                return ExecuteCanGoBack();
            }
        }

        public bool CanGoForward
        {
            get
            {
                return ExecuteCanGoForward();
            }
        }

        public bool IsHome
        {
            get
            {
                return GetNavCurrentPageId() == PageId.Main;
            }
        }

        public PageId CurrentNavPageId
        {
            get
            {
                return GetNavCurrentPageId();
            }
        }

        public PageId LastNavPageId { get; set; }

        public abstract IList<NavigationArgs> BackStackArgs
        {
            get;
        }

        /// <summary>
        /// Navigating to None does nothing. Navigating to the current page only clears
        /// ShowMasterOnly, so no duplicate entry is pushed onto the stack.
        /// </summary>
        public void NavigateTo(PageId pageKey, object parameter = null)
        {
            if (pageKey == PageId.None)
            {
                return;
            }

            IViewModel curVm = GetViewModel(GetNavCurrentPageId());
            if (curVm != null)
            {
                if (pageKey == curVm.ThisPageId)
                {
                    curVm.ShowMasterOnly = false;
                    return; // don't navigate to self
                }
            }

            IViewModel vm = GetViewModel(pageKey);
            if (vm != null)
            {
                // In MasterOrDetail mode, a page that comes from a different master (or from no
                // current page) opens showing its master first. A sibling under the same master
                // opens straight to its detail.
                vm.ShowMasterOnly = ((CurrentMasterDetailMode == MasterDetailMode.MasterOrDetail) &&
                    (vm.HasMasterPage) && 
                    (vm.MasterPageId != curVm?.MasterPageId) );

                vm.ShowMasterAndDetail = (CurrentMasterDetailMode == MasterDetailMode.MasterAndDetail);
            }

            NavigationArgs args = CreateNavigationArgs(pageKey, vm, parameter);
            // This throws InvalidOperationException when no factory is configured for pageKey, and
            // it runs before any navigation happens.
            T page = GetPage(pageKey);

            var masterPageVm = vm?.MasterPageVm;
            // When the master must be rebuilt, navigation runs asynchronously after
            // InitMasterDetail, so NavigateTo returns before the page is shown. Exceptions from
            // that task are not observed here.
            if (masterPageVm?.NeedsUpdateMasterDetail == true)
            {
                InitAndNavigate(masterPageVm, page, args).ConfigureAwait(false);
                return; 
            }

            masterPageVm?.UpdateMasterSelection(pageKey);
            ExecuteNavigateTo(page, args);
        }


        /// <summary>
        /// The master is initialised, then selected, then navigated to. Selection and navigation
        /// must wait for InitMasterDetail so the master's list exists.
        /// </summary>
        private async Task InitAndNavigate(IViewModel masterPageVm, T page, NavigationArgs args)
        {
            await masterPageVm.InitMasterDetail(args);
            masterPageVm.UpdateMasterSelection(args.PageKey);
            ExecuteNavigateTo(page, args);
        }

        public void GoHome()
        {
            ExecuteGoHome();
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                return;
            }

            IViewModel curVm = GetViewModel(GetNavCurrentPageId());
            IViewModel prevVm = GetViewModel(GetNavPreviousPageId());

            bool goBackOneMore = false;
            // In MasterOrDetail mode, a previous page under the same master is skipped. Otherwise
            // a detail page falls back to its own master view first, and no stack pop happens.
            if ((curVm != null) && (curVm.HasMasterPage))
            {
                if (CurrentMasterDetailMode == MasterDetailMode.MasterOrDetail)
                {
                    if ((prevVm != null) && (curVm.MasterPageId == prevVm.MasterPageId))
                    {
                        // skipping prev page (which has no detail page), so set prev as master-only and go back again
                        prevVm.ShowMasterOnly = false; // give prevVm an extra good kick -in case it had ShowMasterOnly set (the 1st time it was created)
                        goBackOneMore = true;
                    }
                    else if (!curVm.ShowMasterOnly)
                    {
                        curVm.ShowMasterOnly = true;
                        return; // don't do ExecuteGoBack()
                    }
                }
                else //CurrentMasterDetailMode == MasterDetailMode.MasterAndDetail)
                {
                    // In MasterAndDetail mode, a sibling under the same master is skipped because
                    // it is already reachable in the master pane. Wizards keep every step.
                    if ((prevVm != null) && (!curVm.IsPageTypeWizard) &&
                        (curVm.MasterPageId == prevVm.MasterPageId))
                    { 
                        // skipping prev page (which has no detail page), so go back again
                        // (except in wizards which always want Master + Detail visible, as the master page has only wizard steps listed, eg. Deeplinks etc.)
                        goBackOneMore = true;
                    }
                }
            }

            // Call master vm for selection update
            prevVm?.MasterPageVm?.UpdateMasterSelection(prevVm.ThisPageId);

            ExecuteGoBack();
            // The recursion stops because each pass pops one entry, and CanGoBack ends it at the
            // bottom of the stack.
            if (goBackOneMore)
            {
                GoBack();
            }
        }

        public void GoForward()
        {
            if (!CanGoForward)
            {
                return;
            }

            IViewModel curVm = GetViewModel(GetNavCurrentPageId());
            IViewModel prevVm = GetViewModel(GetNavPreviousPageId());
            if (CurrentMasterDetailMode == MasterDetailMode.MasterOrDetail)
            {
                if ((curVm!= null) && (curVm.HasMasterPage))
                {
                    // A page left master-only after entering from a different master is first
                    // switched to detail view; that consumes this forward step.
                    if (curVm.MasterPageId != prevVm?.MasterPageId)
                    {
                        // normalize cur (when ShowMasterPageOnly could have been set erroniously in cases where pgs with and without Master were interspersed)
                        if (curVm.ShowMasterOnly)
                        {
                            curVm.ShowMasterOnly = false;
                            return;
                        }
                    }
                }
            }

            ExecuteGoForward();
        }
        
        /// <summary>
        /// Registering the same key again replaces the factory. A view already cached in
        /// pageViewTable is not recreated.
        /// </summary>
        public void Configure(PageId pageKey, Func<T> viewFactory)
        {
            lock (pageViewFactory)
            {
                if (pageViewFactory.ContainsKey(pageKey))
                {
                    // Overwrite for unit test purposes.
                    pageViewFactory[pageKey] = viewFactory;
                    return;
                }

                pageViewFactory.Add(pageKey, viewFactory);
            }
        }

        public IViewModel GetViewModel(PageId pageKey)
        {
            if (pageKey == PageId.None)
            {
                return null;
            }
            // None and unregistered pages both return null, so callers must handle null.
            if (!vmTable.ContainsKey(pageKey))
            {
                return null;
            }
            return vmTable[pageKey];
        }

        /// <summary>
        /// Returns null for None, never an empty sequence. The result is lazy and reads vmTable
        /// each time it is enumerated.
        /// </summary>
        public IEnumerable<IViewModel> GetChildViewModels(PageId masterPageKey)
        {
            if (masterPageKey == PageId.None)
            {
                return null;
            }

            // Collect any view models that point to the master view model we are trying to clear
            var viewModels = vmTable.Where(kv => kv.Value.MasterPageId == masterPageKey).Select(kv => kv.Value);
            return viewModels;
        }

        public NavigationArgs CreateNavigationArgs(PageId pageKey, IViewModel vm, object parameter)
        {
            return new NavigationArgs()
            {
                PageKey = pageKey,
                Parameter = parameter,
                Navigation = this,
                Resolver = _resolver,
                ViewModel = vm
            };
        }

        // Gets or creates the view (UI) but doesn't necessarily navigate to it.
        // This is used by internal navigation functions (and overriding Navigate
        // functions that need to get the view associated with a page).
        public T GetPage(PageId pageKey)
        {
            // The locks are always taken in the order factory table, then view table. Any other
            // code that takes both locks must use the same order to avoid deadlock.
            lock (pageViewFactory)
            {
                lock (pageViewTable)
                {
                    // Does the page already exist?
                    if (pageViewTable.ContainsKey(pageKey))
                    {
                        return pageViewTable[pageKey];
                    }

                    // Is there a factory to create the page?
                    if (!pageViewFactory.ContainsKey(pageKey))
                    {
                        throw new InvalidOperationException(string.Format("No such page: {0}. Did you forget to call NavigationService.Configure?", pageKey));
                    }

                    // The factory runs at most once per key while the view stays cached, and it
                    // runs inside both locks.
                    var page = pageViewFactory[pageKey]();
                    pageViewTable.Add(pageKey, page);
                    return page;
                }
            }
        }

        protected abstract void ExecuteGoHome();
        protected abstract void ExecuteGoBack();
        protected abstract void ExecuteGoForward();
        protected abstract bool ExecuteCanGoBack();
        protected abstract bool ExecuteCanGoForward();
        protected abstract void ExecuteNavigateTo(T page, NavigationArgs args);
        
        protected abstract PageId GetNavPreviousPageId();
        protected abstract PageId GetNavNextPageId();
        protected abstract PageId GetNavCurrentPageId();

        public abstract void ClearBackStack();
        public abstract void ClearBackStackToHome();
        public abstract Task<bool> DisplaySecondaryWindow(PageId pageID, object parameter);

        protected readonly Dictionary<PageId, Func<T>> pageViewFactory = new Dictionary<PageId, Func<T>>();
        protected readonly Dictionary<PageId, T> pageViewTable = new Dictionary<PageId, T>();
        protected readonly Dictionary<PageId, IViewModel> vmTable = new Dictionary<PageId, IViewModel>();
    }
}
