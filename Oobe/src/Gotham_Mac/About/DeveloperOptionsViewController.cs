/*
 * Developer tools window controller that shows and edits developer settings through Cocoa
 * key-value bindings. Construction resolves IDeveloperSettings and ILogHelper from the container,
 * then writes their current values back as a settings XML file without waiting for the write.
 * ViewWillAppear fills the title, log path, log size and log-level combo box once. The exported
 * properties wrap the settings and call WillChangeValue/DidChangeValue so bound controls refresh.
 * Button actions clear, zip, share or open the log, open the Alpaca consents window, or save the
 * version override and close. Several steps start tasks that are not awaited, so their effects can
 * land after the action method has returned.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_Mac.UpgradeApp;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreGraphics;
using ObjCRuntime;
using Gotham_CustomControls;
using Gotham_Mac;
using DryIoc;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Http;
using IXVEVO.ExtensionsVm.Agreements;
using IXVEVO.ExtensionsVm.Agreements.Consents;

namespace Gotham_Mac.About
{
    [Register ("DeveloperOptionsViewController")]
    public class DeveloperOptionsViewController : BaseViewController
    {
        /// <summary>
        /// Set on the first ViewWillAppear, so the title and combo box are filled only once per
        /// controller even if the window appears again.
        /// </summary>
        private bool _appeared;
        private IDeveloperSettings _developerSettings;
        private ILogHelper _logger;
        private string _logFilePathText;
        private string _logFileSizeText;


        /// <summary>
        /// Exported for key-value coding. The setter wraps the assignment in
        /// WillChangeValue/DidChangeValue so bound controls pick up the new text.
        /// </summary>
        [Export("LogFilePathText")]
        public string LogFilePathText
        {
            get
            {
                return _logFilePathText;
            }

            set
            {
                WillChangeValue("LogFilePathText");
                _logFilePathText = value;
                DidChangeValue("LogFilePathText");
            }
        }

        /// <summary>
        /// Holds the text built by UpdateLogFileSizeDisplay, such as "12 KB". It is set through
        /// this property so bindings are notified.
        /// </summary>
        [Export("LogFileSizeText")]
        public string LogFileSizeText
        {
            get
            {
                return _logFileSizeText;
            }

            set
            {
                WillChangeValue("LogFileSizeText");
                _logFileSizeText = value;
                DidChangeValue("LogFileSizeText");
            }
        }

        /// <summary>
        /// Has no stored value and checks the disk on every read.
        /// </summary>
        [Export("LogFileExists")]
        public bool LogFileExists
        {
            get
            {
                return File.Exists(_logFilePath);
            }
        }

        /// <summary>
        /// The getter returns false until the settings object has been resolved.
        /// </summary>
        [Export("IsLoggingEnabled")]
        public bool IsLoggingEnabled
        {
            get
            {
                if (_developerSettings != null)
                {
                    return _developerSettings.IsLoggingEnabled;
                }

                return false;
            }

            // The setter starts the update and returns at once. Bindings are told of the change
            // only after the awaited write finishes.
            set
            {
                UpdateLoggingEnabledAsync(value).ConfigureAwait(false);
            }
        }

        [Export("IsDebugOutputEnabled")]
        public bool IsDebugOutputEnabled
        {
            get
            {
                if (_developerSettings != null)
                {
                    return _developerSettings.IsDebugOutputEnabled;
                }

                return false;
            }

            set
            {
                UpdateDebugOutputEnabledAsync(value).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Empty when either dependency is missing. Otherwise it is the logger's file name joined
        /// to the developer settings folder.
        /// </summary>
        private string _logFilePath
        {
            get
            {
                if ((_developerSettings == null) || (_logger == null))
                {
                    return "";
                }

                return Path.Combine(_developerSettings.GetDeveloperSettingsFolder(), _logger.LogFileName);
            }
        }

        /// <summary>
        /// Stored through UpgradeAppModelUtils rather than in a field. A null stored value reads
        /// back as an empty string.
        /// </summary>
        [Export("OverrideAppVersionString")]
        public string OverrideAppVersionString
        {
            get
            {
                return UpgradeAppModelUtils.GetDevOverrideAppVersionString() ?? "";
            }

            set
            {
                WillChangeValue("OverrideAppVersionString");
                UpgradeAppModelUtils.SetDevOverrideAppVersionString(value);
                DidChangeValue("OverrideAppVersionString");
            }
        }

        [Outlet]
        private NSButton EnableOCRBtn { get; set; }

        [Outlet]
        private NSComboBox LogLevelCombo { get; set; }

        [Outlet]
        private NSTextField OverrideAppVersionStringTextField { get; set; }

        #region Constructors

        // Called when created from unmanaged code
        public DeveloperOptionsViewController(IntPtr handle) :
            base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DeveloperOptionsViewController(NSCoder coder) :
            base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public DeveloperOptionsViewController() :
            base("DeveloperOptionsView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        // Shared initialization code
        void Initialize()
        {
            // InitializeAsync runs synchronously up to its first await, so both dependencies are
            // resolved before the constructor returns; only the XML write may finish later.
            InitializeAsync().ConfigureAwait(false);
        }

        async Task InitializeAsync()
        {
            _developerSettings =
                    DryIoc.Resolver.Resolve<IDeveloperSettings>(TheContainer);

            _logger =
                    DryIoc.Resolver.Resolve<ILogHelper>(TheContainer);

            // Copies the current developer settings into a DevSettings structure, grouped into
            // logging, misc and server sections, ready to be written as the settings XML.
            var xmlFileAsStructure = new DevSettings()
            {
                DebugOutput = _developerSettings.IsDebugOutputEnabled,

                Logging = new DevSettingsLogging()
                {
                    Enabled = _developerSettings.IsLoggingEnabled,
                    MaxLogLevel = _developerSettings.MaxLogLevel,
                    OobeLogging = _developerSettings.IsOobeLoggingEnabled
                },

                Misc = new DevSettingsMisc()
                {
                    TestMode = _developerSettings.IsTestMode,
                    PhoneMode = _developerSettings.IsPhoneMode,
                    PrototypeMode = _developerSettings.IsPrototypeMode,
                    MnsTestServerMode = _developerSettings.IsMnsTestServerMode,
                    ArsTestServerMode = _developerSettings.IsArsTestServerMode,
                    CustomFeatures = _developerSettings.EnabledCustomFeatures
                },

                Servers = new DevSettingsServers()
                {
                    ServerStack = _developerSettings.StackSetting
                }
            };

            await _developerSettings.CreateSettingsXmlFromDevSettings(xmlFileAsStructure);
        }

        // Shortcut to the designer defined subclass of NSView
        public new DeveloperOptionsView View
        {
            get
            {
                return (DeveloperOptionsView)base.View;
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (!_appeared)
            {
                _appeared = true;

                string title = "Developer Tools";
                // The suffix is fixed, so the title is always "Developer Tools (PROD)".
                title += " (PROD)";

                View.Window.Title = title;

                LogFilePathText = _logFilePath;
                UpdateLogFileSizeDisplay();

                // Clears the list and refills it with the levels 0 through 10, eleven entries in
                // all. Each item's index therefore equals its level, which lets SelectItem use
                // MaxLogLevel directly as an index.
                LogLevelCombo.RemoveAll();
                for (var i = 0; i <= 10; i++)
                {
                    LogLevelCombo.Add(new NSString($"{i}"));
                }
                LogLevelCombo.SelectItem(_logger.MaxLogLevel);
                // The delegate passes the chosen value through Convert.ToInt32 and stores it as
                // the new maximum log level. That save is not awaited.
                LogLevelCombo.Delegate = new ComboDelegate(lvl =>
                {
                    _developerSettings.UpdateMaxLogLevelValue(Convert.ToInt32(lvl)).
                        ConfigureAwait(false);
                });
            }
        }

        /// <summary>
        /// Records whether the HAR logger was running before the zip, so it is re-initialised
        /// afterwards only in that case. The zip call receives png and jpg as its extension list.
        /// </summary>
        private async Task SaveZip()
        {
            try
            {
                //check to see if har logging is on and close it .
                var harLogging = HarLogger.Singleton.IsInit;
                if (harLogging)
                {
                    HarLogger.Singleton.Close();
                }
                await _appStorage.SaveZip(null, new string[] { "png", "jpg" });
                //re initialize har logger 
                if (harLogging)
                {
                    await HarLogger.Singleton.Init(_fileSystem, _developerSettings);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes the size text only after the clear has completed.
        /// </summary>
        private async Task ClearLogAsync()
        {
            await _logger.ClearLog(false);
            UpdateLogFileSizeDisplay();
        }


        /// <summary>
        /// Assigning through the property stores the text via UpgradeAppModelUtils and notifies
        /// bindings.
        /// </summary>
        private void ClosingDialog()
        {
            OverrideAppVersionString = OverrideAppVersionStringTextField.StringValue;
        }

        /// <summary>
        /// Shifting the byte length right by 10 divides by 1024 and drops the remainder. For
        /// example, 5000 bytes shows as "4 KB", and a file under 1024 bytes shows as "0 KB".
        /// </summary>
        private void UpdateLogFileSizeDisplay()
        {
            if (LogFileExists)
            {
                FileInfo info = new FileInfo(_logFilePath);
                // Guess we're not doing anything with MB, GB, TB, etc.
                LogFileSizeText = string.Format("{0} KB", info.Length >> 10);
            }
            else
            {
                LogFileSizeText = "";
            }
        }

        /// <summary>
        /// Wraps the awaited settings write in change notifications, so the IsLoggingEnabled
        /// binding re-reads the getter after the new value is stored.
        /// </summary>
        private async Task UpdateLoggingEnabledAsync(bool value)
        {
            WillChangeValue("IsLoggingEnabled");
            await _developerSettings?.UpdateLoggingEnabledValue(value);
            DidChangeValue("IsLoggingEnabled");
        }


        /// <summary>
        /// Same pattern as UpdateLoggingEnabledAsync, applied to the debug output flag.
        /// </summary>
        private async Task UpdateDebugOutputEnabledAsync(bool value)
        {
            WillChangeValue("IsDebugOutputEnabled");
            await _developerSettings?.UpdateDebugOutputEnabledValue(value);
            DidChangeValue("IsDebugOutputEnabled");
        }

        /// <summary>
        /// Creates a new consents controller on each click, so its ViewDidAppear builds a fresh
        /// ConsentsVm every time.
        /// </summary>
        [Action("AlpacaResponseClick:")]
        private void AlpacaResponseClick(NSObject sender)
        {
            var consentsController = new AlpacaConsentsViewController();
            PresentViewControllerAsModalWindow(consentsController);
        }

        [Action("OnClear_Click:")]
        private void OnClear_Click(NSObject sender)
        {
            ClearLogAsync().ConfigureAwait(false);
        }

        [Action("OnCopy_Click:")]
        private void OnCopy_Click(NSObject sender)
        {
            SaveZip().ConfigureAwait(false);
        }

        [Action("OnDismiss_Click:")]
        private void OnDismiss_Click(NSObject sender)
        {
            // Saves the version override before dismissing, so text typed into the field is stored
            // only when the window is closed through this button.
            ClosingDialog();
            DismissViewController(this);
        }

        [Action("OnRefresh_Click:")]
        private void OnRefresh_Click(NSObject sender)
        {
            // An empty will/did pair makes bindings re-evaluate LogFileExists, which has no setter
            // that could raise the notifications.
            WillChangeValue("LogFileExists");
            DidChangeValue("LogFileExists");
            UpdateLogFileSizeDisplay();
        }

        [Action("OnShare_Click:")]
        private void OnShare_Click(NSObject sender)
        {
            // The clicked button is needed as the picker's anchor. Any other sender, or a missing
            // log file, means nothing happens.
            var button = sender as NSButton;
            if (button != null && LogFileExists)
            {
                var items = new List<NSObject>();
                items.Add(NSUrl.FromFilename(_logFilePath));

                // The share title is the app name followed by " Log File".
                var picker = new NSSharingServicePicker(items.ToArray())
                {
                    Delegate = new SharingServicePickerDelegate(AppName + " Log File")
                };
                picker.ShowRelativeToRect(new CGRect(0, 0, 0, 0), button, NSRectEdge.MinYEdge);
            }
        }

        [Action("OnView_Click:")]
        private void OnView_Click(NSObject sender)
        {
            if (LogFileExists)
            {
                // Opens the log in the default application for its file type and disposes the
                // NSWorkspace instance after the call.
                using (var workspace = new NSWorkspace())
                {
                    workspace.OpenFile(_logFilePath);
                }
            }
        }

        /// <summary>
        /// Disposes each outlet that is set and nulls it, so repeated calls do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (EnableOCRBtn != null)
            {
                EnableOCRBtn.Dispose();
                EnableOCRBtn = null;
            }

            if (LogLevelCombo != null)
            {
                LogLevelCombo.Dispose();
                LogLevelCombo = null;
            }

            if (OverrideAppVersionStringTextField != null)
            {
                OverrideAppVersionStringTextField.Dispose();
                OverrideAppVersionStringTextField = null;
            }
        }
    }
}
