/*
 * Implements the shell title-bar contract for the Mac app, where most visual members are empty and
 * the real work is page history and event raising. NavigateTo records the previous and current
 * page, pushes the new page onto a static stack shared by every instance, and raises
 * NavigationEvent for a listener to show the page. GoBack, GoForward, CanGoBack, CanGoForward and
 * BackStackArgs all read that stack, which lists the newest push first. Registered overrides can
 * take over back handling entirely, and view models are kept per page for lookup by page id or
 * master page. The cancel flags passed to SetTitleBarElements decide whether navigation is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.OwsCommunication;
using Newtonsoft.Json.Linq;

namespace Gotham_Mac
{
    public partial class MacShellTitleBar : IShellTitleBar
    {
        private PageId _currPageId;
        private PageId _lastPageId;
        private Action _cancelActionHandler;
        /// <summary>
        /// One view model per page id. AddViewModel replaces any earlier entry for the same page,
        /// and GetViewModel returns null for pages never added.
        /// </summary>
        readonly Dictionary<PageId, IViewModel> _viewModels = new Dictionary<PageId, IViewModel>();
        /// <summary>
        /// Static, so the history is shared by all title bar instances in the process. NavigateTo
        /// pushes every visit, so a page can appear more than once.
        /// </summary>
        static Stack<PageId> _navStack = new Stack<PageId>();
        /// <summary>
        /// Multicast delegates built up by the Add and Remove methods below; null when nothing is
        /// registered.
        /// </summary>
        private ShellBackEventHandler _backEventHandlers;
        private ShellBackEventOverrideHandler _backEventOverrides;


        /// <summary>
        /// Each event starts with an empty handler, so Invoke below never finds a null delegate
        /// even with no subscribers. Removing subscribers cannot remove this handler.
        /// </summary>
        public event EventHandler<BoolNavigationEventArgs> DisableNavigationEvent = (c, d) =>
        {
        };
        public event EventHandler<BoolNavigationEventArgs> HideNavigationEvent = (c, d) =>
        {
        };
        public event EventHandler<EventArgs> NavigationBackEvent = (c, d) =>
        {
        };
        public event EventHandler<NavigationEventArgs> NavigationEvent = (c, d) =>
        {
        };
        public event EventHandler<NavigationEventArgs> DisplaySecondaryWindowEvent = (c, d) =>
        {
        };
        public event EventHandler<NavigationEventArgs> SignInUserOnboardingEvent = delegate
        {
        };

        public void SetAttentionNeeded(uint fElements, bool bState)
        { }

        /// <summary>
        /// True when the current page is in the history with an earlier page below it, so a single
        /// navigation is not enough.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                bool result = false;
                if (_navStack.Count > 0)
                {
                    // Stack.ToArray lists items in pop order, so index 0 is the newest push and
                    // the last index is the oldest. IndexOf finds the newest occurrence of the
                    // current page. Example: pushes A, B, C give [C, B, A]; with C current, i is
                    // 0, which is below 2, so there is an earlier page.
                    List<PageId> lStack = new List<PageId>(_navStack.ToArray());

                    int i = lStack.IndexOf(_currPageId);
                    result = (i >= 0 && i < lStack.Count - 1);
                }
                return result;
            }
        }

        public bool CanGoForward
        {
            get
            {
                bool result = false;
                if (_navStack.Count > 0)
                {
                    List<PageId> lStack = new List<PageId>(_navStack.ToArray());

                    int i = lStack.IndexOf(_currPageId);
                    // Compares the index with Count - 2. Example: with [C, B, A] and C current, 0
                    // <= 1 gives true.
                    result = (i <= _navStack.Count - 2);
                }
                return result;
            }
        }

        public PageId CurrentNavPageId
        {
            get { return _currPageId; }
        }

        public PageId LastNavPageId
        {
            get { return _lastPageId; }
        }

        public void ClearBackStack()
        {
            // Empties the shared history for every instance. The current and last page ids are
            // left as they were, so CanGoBack is false until new pages are pushed.
            _navStack.Clear();
        }

        public void DisableNavigation(bool disable)
        {
            DisableNavigationEvent.Invoke(this, new BoolNavigationEventArgs(disable));
        }

        public IViewModel GetViewModel(PageId pageKey)
        {
            if (_viewModels.ContainsKey(pageKey))
            {
                return _viewModels[pageKey];
            }
            return null;
        }

        public bool ShowInstallPage { get; set; }

        /// <summary>
        /// The first pop removes the current page and the second the page before it; NavigateTo
        /// pushes that page back on. Nothing is popped unless CanGoBack finds an earlier page.
        /// </summary>
        public void GoBack()
        {
            if (_backEventOverrides != null)
            {
                // Any registered override replaces the whole back action: no back handlers run,
                // the stack is not touched and NavigationBackEvent is not raised.
                _backEventOverrides(new BackEventOverrideArgs());
                return;
            }
            // Back handlers are told which page is being left before anything is popped. They run
            // whether or not there is a page to go back to.
            _backEventHandlers?.Invoke(_currPageId);
            if (CanGoBack)
            {
                
                // Example: stack [C, B, A] with C current pops C, then B. NavigateTo(B) pushes B
                // back, leaving [B, A] with B current and C as the last page.
                PageId targetpageId = _navStack.Pop();
                if (_navStack.Count > 0)
                {
                    targetpageId = _navStack.Pop();
                }
                _lastPageId = _currPageId;
                NavigateTo(targetpageId);
            }
            // Raised even when there was nothing to go back to.
            NavigationBackEvent.Invoke(this, EventArgs.Empty);
        }

        public void GoHome()
        {
            // Only raises the event. The stack, the current page and IsHome stay unchanged, unlike
            // with NavigateTo.
            RaiseNavigationEvent(PageId.ManagePrintersHome);
        }

        public void HideNavigation(bool hide)
        {
            HideNavigationEvent.Invoke(this, new BoolNavigationEventArgs(hide));
        }

        public void ShowShellTitleBar(bool show)
        { }

        public void HideSwBackButton(bool hide)
        {
            HideNavigationEvent.Invoke(this, new BoolNavigationEventArgs(hide));
        }

        public void NavigateTo(PageId pageKey)
        {
            // Order matters: the old current page becomes the last page before the new one is
            // stored and pushed, so LastNavPageId and GoBack see the page just left.
            _lastPageId = _currPageId;
            _currPageId = pageKey;
            _navStack.Push(pageKey);
            RaiseNavigationEvent(pageKey);
        }
        public void NavigateTo(PageId pageKey, object parameter)
        {
            _lastPageId = _currPageId;
            _currPageId = pageKey;
            _navStack.Push(pageKey);
            // The parameter travels only in the event. The stack stores page ids alone, so going
            // back to this page later raises the event without it.
            RaiseNavigationEvent(pageKey, parameter);
        }

        public void SetTitleBarElements(string title, string splitViewKeyName, bool showHpcLogin = false, bool showLogo = false,
            EventHandler NotificationIconHandler = null, bool showPlus = false, bool showCancel = false, bool showTitleCentered = false)
        {}

        public void SetTitleBarElements(string title, PageId pageId, bool showHpcLogin = false, bool showLogo = false, 
            EventHandler NotificationIconHandler = null, bool showPlus = false, bool showCancel = false, bool showTitleCentered = false, bool showCloudQueueSettings = false)
        {
           // Navigation is disabled whenever no cancel button is shown, and enabled when one is.
           DisableNavigation(!showCancel);
        }
        public Task UpdateHpcUserInfo()
        {
            return Task.FromResult(true);
        }

        public void SetCancelEventhandlerAction(Action handler)
        {
            // Only the latest action is kept, and a new call replaces it. Passing null leaves
            // OnCancelClick doing nothing.
            _cancelActionHandler = handler;
        }

        /// <summary>
        /// Runs the cancel action last handed to SetCancelEventhandlerAction.
        /// </summary>
        public void OnCancelClick()
        {
            _cancelActionHandler?.Invoke();
        }

        public void HideHamburger(bool disable)
        { }

        public void ClearBackStackToHome()
        {
        }

        public Task<bool> DisplaySecondaryWindow(PageId pageID, object parameter)
        {
            // Raised without touching the history, so the secondary window does not count for back
            // or forward.
            DisplaySecondaryWindowEvent.Invoke(this, new NavigationEventArgs(pageID, parameter));
            return Task.FromResult(true);
        }

        public void SetDeviceVm(object deviceVm)
        {

        }

        public void AddViewModel(PageId pageId, IViewModel viewModel)
        {
            _viewModels[pageId] = viewModel;
        }

        public string DeviceModelTitle { get; set; }
        public string CancelButtonTitle { get; set; }
        public string MnsSourceData { get; set; }

        public OwsSetupOnboardingType CallLogIn { get; set; }

        public bool CallLogOut { get; set; }

        /// <returns>Always returns true</returns>
        public bool RaiseNavigationEvent(PageId pageKey, object param = null)
        {
            // Hands the page and optional parameter to NavigationEvent listeners. History and
            // current page are not changed here.
            NavigationEvent.Invoke(this, new NavigationEventArgs(pageKey, param));
            return true;
        }

        public Task<bool> SignInUserOnboarding(OwsSetupOnboardingType onboardingType)
        {
            // The onboarding type is carried as the event parameter, with the main page as the
            // target.
            SignInUserOnboardingEvent.Invoke(this, new NavigationEventArgs(PageId.MacMainPage, onboardingType));
            return Task.FromResult(true);
        }

        public void SetAttentionNeededForTextFiles(uint fElements, bool bState)
        {

        }

        public void SetMnsSourceData(string sourceData)
        {
            MnsSourceData = sourceData;
        }

        public MasterDetailMode CurrentMasterDetailMode { get; set; }

        public bool ShowUserRemovedDlg { get; set; }

        /// <summary>
        /// When this title bar was made, in ticks.
        /// </summary>
        public long StartTime { get; } = DateTime.Now.Ticks;

        public bool IsHome
        {
            get { return _currPageId == PageId.ManagePrintersHome; }
        }

        /// <summary>
        /// The history as NavigationArgs, oldest first, so the last entry is the current page.
        /// </summary>
        public IList<NavigationArgs> BackStackArgs
        {
            get
            {
                List<PageId> lStack = new List<PageId>(_navStack.ToArray());
                lStack.Reverse();
                // The view model is null for any page never given one through AddViewModel.
                return lStack.Select(p => new NavigationArgs { PageKey = p, Navigation = this, ViewModel = GetViewModel(p) }).ToList();
            }
        }

        public IEnumerable<IViewModel> GetChildViewModels(PageId masterPageKey)
        {
            // Copies the matches into a list, so the result does not change if view models are
            // added later.
            return _viewModels.Values.Where(vm => vm.HasMasterPage && vm.MasterPageId == masterPageKey).ToList();
        }

        /// <summary>
        /// Goes to the page pushed after the current one, when there is one.
        /// </summary>
        public void GoForward()
        {
            // With the stack in pop order, index i - 1 is the page pushed just after the current
            // one. That page is not pushed again, so the stack is unchanged and only the current
            // and last ids move. Example: [C, B, A] with B current gives i = 1 and moves to C.
            List<PageId> lStack = new List<PageId>(_navStack.ToArray());
            int i = lStack.IndexOf(_currPageId);
            // i is 0 when the current page is the newest entry and -1 when it is not in the stack;
            // both leave everything as it is.
            if (i > 0)
            {
                _lastPageId = _currPageId;
                _currPageId = lStack[i - 1];
                RaiseNavigationEvent(_currPageId);
            }
        }

        public void SetTitleBarElements(string pageId)
        { }

        public void SetTitleBarElements(string pageTitle = null, PageId? backButtonPageId = null, bool showBack = false, bool showCancel = false, EventHandler cancelListener = null, bool showBackButton = false, bool showHomeButton = false, bool showCancelButton = false, bool showDoneButton = false, bool isPopUp = false, bool onlyTitle = false, Action cancelHandler = null, bool showHelpBtn = false, bool showCancelBtn = false, bool showNextBtn = false, bool showFinishBtn = false, bool cancelVisible = false, bool optionsVisible = false, PageId oobePage = PageId.None, string command = null, PageId pageId = PageId.None)
        {
            // A null handler keeps the cancel action set earlier rather than clearing it.
            if (cancelHandler != null)
            {
                SetCancelEventhandlerAction(cancelHandler);
            }
            // Any one of the four cancel flags counts as a shown cancel button and keeps
            // navigation enabled.
            DisableNavigation(!(showCancel || showCancelButton || showCancelBtn || cancelVisible));
        }

        public void SetMainPageFlag(bool showInstallPage, OwsSetupOnboardingType callLogIn = OwsSetupOnboardingType.unknown, bool callLogOut = false, bool showUserRemovedDlg = false)
        {
            // Every call sets all four flags, so omitted arguments reset them to their defaults.
            ShowInstallPage = showInstallPage;
            CallLogIn = callLogIn;
            CallLogOut = callLogOut;
            ShowUserRemovedDlg = showUserRemovedDlg;
        }

        public void SetIconDropdownList(List<BellIconDropdownListItem> dropdownList)
        { }

        /// <summary>
        /// Back handlers are called by GoBack with the page being left.
        /// </summary>
        public void AddBackEventhandler(ShellBackEventHandler handler)
        {
            // Adding the same handler twice makes it run twice, and each removal takes off one
            // instance.
            _backEventHandlers += handler;
        }

        public void RemoveBackEventhandler(ShellBackEventHandler handler)
        {
            _backEventHandlers -= handler;
        }

        public void AddBackEventOverride(ShellBackEventOverrideHandler handler)
        {
            // When several overrides are registered, GoBack calls all of them with one shared args
            // object.
            _backEventOverrides += handler;
        }

        public void RemoveBackEventOverride(ShellBackEventOverrideHandler handler)
        {
            _backEventOverrides -= handler;
        }

        public void ShowDevicePickerEntryPoint(bool show)
        { }

        public void HideForAnimation(bool hide)
        { }

        /// <summary>
        /// Marks the main page to sign the user out and goes there.
        /// </summary>
        public Task LogOutHpcUser()
        {
            CallLogOut = true;
            // CallLogOut is set first, so it is already true when listeners handle the event. The
            // main page is not added to the history.
            RaiseNavigationEvent(PageId.MacMainPage);
            return Task.CompletedTask;
        }

        public Task<bool> StartHpPlusConversionPoobeFlow(JObject data)
        {
            // Unlike LogOutHpcUser, this goes through NavigateTo. The Oobe page is pushed onto the
            // history, with the JSON data as the event parameter.
            NavigateTo(PageId.Oobe, data);
            return Task.FromResult(true);
        }

        public void ShowTenancyUserRemovedDlg()
        {
            // Only sets the flag; nothing is shown or raised here.
            ShowUserRemovedDlg = true;
        }

        public void SelectGroup(string groupId)
        { }

        public void PublishJarvisEvent(string eventName, string key, string val)
        { }

        public class BoolNavigationEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the flag for the disable and hide events: true means disable or hide.
            /// </summary>
            public bool Value { get; private set; }

            public BoolNavigationEventArgs(bool value)
                : base()
            {
                this.Value = value;
            }
        }

        public class NavigationEventArgs : EventArgs
        {
            public PageId Page { get; private set; }
            public object Param { get; private set; }

            public NavigationEventArgs(PageId pageKey, object param = null)
            {
                Page = pageKey;
                Param = param;
            }
        }
    }
}
