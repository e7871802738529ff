using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// The printer's own sign-in prompts (password, PIN, button press, and the error pages around
    /// them). A request shows one prompt by its Show…Ui property; the views open the page of the
    /// property that turns true and close it when it turns false. Confirm and continue answer the
    /// request with true, cancel with false.
    /// </summary>
    public class DeviceAuthenticationVm : BindableBase
    {
        /// <summary>
        /// The prompts, by the names of their properties.
        /// </summary>
        public static readonly string[] PromptProperties =
        {
            nameof(ShowPasswordUi), nameof(ShowPinLabelUi), nameof(ShowPushButtonUi), nameof(ShowPushButtonSessionBlockedUi),
            nameof(ShowPushButtonCancelConfirmUi), nameof(ShowTryAgainUi), nameof(ShowFatalErrorUi), nameof(ShowLockOutUi),
            nameof(ShowAcceptUnvalidatedCertUi), nameof(ShowCreateAdminPasswordUi), nameof(ShowEnterAdminPasswordUi),
        };

        private TaskCompletionSource<bool> _pending;
        private string _pendingPrompt;
        private bool _showPasswordUi;
        private bool _showPinLabelUi;
        private bool _showPushButtonUi;
        private bool _showPushButtonSessionBlockedUi;
        private bool _showPushButtonCancelConfirmUi;
        private bool _showTryAgainUi;
        private bool _showFatalErrorUi;
        private bool _showLockOutUi;
        private bool _showAcceptUnvalidatedCertUi;
        private bool _showCreateAdminPasswordUi;
        private bool _showEnterAdminPasswordUi;
        private string _user;
        private string _password;
        private bool _retrying;
        private bool _networkError;
        private readonly IResourceInstance _resourceInstance;

        public DeviceAuthenticationVm()
        {
            ConfirmCommand = new BindableCommand(() => Answer(true));
            ContinueCommand = new BindableCommand(() => Answer(true));
            CancelCommand = new BindableCommand(() =>
            {
                ResetCredentials();
                Answer(false);
            });
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.DeviceAuthenticationVM);
            IncorrectPasswordText = _resourceInstance?.GetString("IncorrectPassword.Text");
            IncorrectPinText = _resourceInstance?.GetString("IncorrectPin.Text");
            // The label on the printer that carries its PIN, the lock beside the field, and the lock-out's icon.
            var assets = new CommonUiHelper();
            PrinterImage = assets.GetGraphicAsset(Asset.Sticker);
            LockIcon = assets.GetGraphicAsset(Asset.Lock);
            ErrorIcon = assets.GetGraphicAsset(Asset.Recoverable);
        }

        public ILogHelper Logger { get; set; }

        /// <summary>
        /// While set, requests for the administrator password are answered false without a prompt.
        /// </summary>
        public bool SuppressAdminPasswordPrompt { get; set; }

        #region Prompts
        public bool ShowPasswordUi { get { return _showPasswordUi; } set { SetPrompt(ref _showPasswordUi, value); } }

        public bool ShowPinLabelUi { get { return _showPinLabelUi; } set { SetPrompt(ref _showPinLabelUi, value); } }

        public bool ShowPushButtonUi { get { return _showPushButtonUi; } set { SetPrompt(ref _showPushButtonUi, value); } }

        public bool ShowPushButtonSessionBlockedUi { get { return _showPushButtonSessionBlockedUi; } set { SetPrompt(ref _showPushButtonSessionBlockedUi, value); } }

        public bool ShowPushButtonCancelConfirmUi { get { return _showPushButtonCancelConfirmUi; } set { SetPrompt(ref _showPushButtonCancelConfirmUi, value); } }

        public bool ShowTryAgainUi { get { return _showTryAgainUi; } set { SetPrompt(ref _showTryAgainUi, value); } }

        public bool ShowFatalErrorUi { get { return _showFatalErrorUi; } set { SetPrompt(ref _showFatalErrorUi, value); } }

        public bool ShowLockOutUi { get { return _showLockOutUi; } set { SetPrompt(ref _showLockOutUi, value); } }

        public bool ShowAcceptUnvalidatedCertUi { get { return _showAcceptUnvalidatedCertUi; } set { SetPrompt(ref _showAcceptUnvalidatedCertUi, value); } }

        public bool ShowCreateAdminPasswordUi { get { return _showCreateAdminPasswordUi; } set { SetPrompt(ref _showCreateAdminPasswordUi, value); } }

        public bool ShowEnterAdminPasswordUi { get { return _showEnterAdminPasswordUi; } set { SetPrompt(ref _showEnterAdminPasswordUi, value); } }

        public bool IsAnyDialogShowing => PromptProperties.Any(IsShowing);

        private bool IsShowing(string prompt)
        {
            return (bool)GetType().GetProperty(prompt).GetValue(this);
        }

        private void SetPrompt(ref bool storage, bool value, [System.Runtime.CompilerServices.CallerMemberName] string prompt = null)
        {
            if (SetProperty(ref storage, value, prompt))
            {
                OnPropertyChanged(nameof(IsAnyDialogShowing));
            }
        }
        #endregion

        #region What the prompts show
        public string TitleText { get; set; }

        public string DetailText { get; set; }

        public string PlaceHolderText { get; set; }

        public string IncorrectPasswordText { get; set; }

        public string IncorrectPinText { get; set; }

        public string NetworkErrorText { get; set; }

        public string LeftButtonText { get; set; }

        public string ErrorButtonText { get; set; }

        public Stream PrinterImage { get; set; }

        public Stream LockIcon { get; set; }

        public Stream ErrorIcon { get; set; }

        public Stream AnimationStream { get; set; }

        public Stream AnimationStream2 { get; set; }

        public bool ShowSecondImage { get; set; }

        public bool ShowLangWarningForSMBPrinter { get; set; }
        #endregion

        #region What the user gives
        public string User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (SetProperty(ref _password, value))
                {
                    OnPropertyChanged(nameof(EnableButton));
                }
            }
        }

        /// <summary>
        /// The prompt can be confirmed once something is entered.
        /// </summary>
        public bool EnableButton => !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Set when the printer refused what was entered, and the prompt asks again.
        /// </summary>
        public bool Retrying
        {
            get { return _retrying; }
            set { SetProperty(ref _retrying, value); }
        }

        public bool NetworkError
        {
            get { return _networkError; }
            set { SetProperty(ref _networkError, value); }
        }

        public BindableCommand ConfirmCommand { get; }

        public BindableCommand CancelCommand { get; }

        public BindableCommand ContinueCommand { get; }
        #endregion

        /// <summary>
        /// Shows the prompt of the named property and waits for the user: true when confirmed or
        /// continued, false when cancelled or the session is cleared. Asking again for the prompt
        /// that was just confirmed means the printer refused it, so the prompt shows it is a retry.
        /// </summary>
        public Task<bool> RequestAsync(string promptProperty)
        {
            if (!PromptProperties.Contains(promptProperty))
            {
                return Task.FromResult(false);
            }
            if (SuppressAdminPasswordPrompt && (promptProperty == nameof(ShowPasswordUi) || promptProperty == nameof(ShowEnterAdminPasswordUi)))
            {
                Logger?.LogInfo(LogLevel.Info, () => $"{promptProperty} suppressed");
                return Task.FromResult(false);
            }
            _pending?.TrySetResult(false);
            bool retrying = promptProperty == _pendingPrompt && !string.IsNullOrEmpty(Password);
            _pendingPrompt = promptProperty;
            _pending = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var request = _pending.Task;
            ClearUiPage();
            // The PIN and password prompts say what the printer asks for, the lock-out prompt that it
            // takes no more tries for now; the other prompts are given no texts here.
            string texts = promptProperty == nameof(ShowPinLabelUi) ? "Pin" : promptProperty == nameof(ShowPasswordUi) ? "Password"
                : promptProperty == nameof(ShowLockOutUi) ? "LockOut" : null;
            TitleText = texts == null ? null : _resourceInstance?.GetString(texts + "Title.Text");
            DetailText = texts == null ? null : _resourceInstance?.GetString(texts + "Detail.Text");
            GetType().GetProperty(promptProperty).SetValue(this, true);
            // Told once the prompt is open and listens, so that it shows a retry's error.
            _retrying = retrying;
            OnPropertyChanged(nameof(Retrying));
            return request;
        }

        /// <summary>
        /// Asks for what the printer refused a request for want of: the lock-out prompt when it
        /// locked out (its answer says when to try again), else the PIN prompt when its challenge
        /// names the PIN and the password prompt when it names another. Answers the Basic
        /// credentials entered, or null when there is nothing to ask or the user cancelled (the
        /// lock-out prompt only cancels).
        /// </summary>
        public async Task<string> CredentialsForAsync(StringResponseResult refused)
        {
            refused.Headers.TryGetValue("WWW-Authenticate", out string challenge);
            string prompt = refused.Headers.ContainsKey("Retry-After") ? nameof(ShowLockOutUi)
                : challenge == null ? null
                : challenge.Contains("PIN") ? nameof(ShowPinLabelUi) : nameof(ShowPasswordUi);
            if (!await RequestAsync(prompt))
            {
                return null;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes((User ?? "admin") + ":" + Password));
        }

        private void Answer(bool confirmed)
        {
            ClearUiPage();
            var pending = _pending;
            _pending = null;
            if (!confirmed)
            {
                _pendingPrompt = null;
            }
            pending?.TrySetResult(confirmed);
        }

        /// <summary>
        /// Closes whatever prompt is showing.
        /// </summary>
        public void ClearUiPage()
        {
            foreach (var prompt in PromptProperties.Where(IsShowing).ToList())
            {
                GetType().GetProperty(prompt).SetValue(this, false);
            }
        }

        public void ResetCredentials()
        {
            User = null;
            Password = null;
        }

        /// <summary>
        /// Ends the sign-in with the printer: prompts closed, what was entered forgotten, and a
        /// request still waiting answered false.
        /// </summary>
        public void ClearAuthenticationSession()
        {
            ResetCredentials();
            Retrying = false;
            NetworkError = false;
            Answer(false);
        }
    }
}
