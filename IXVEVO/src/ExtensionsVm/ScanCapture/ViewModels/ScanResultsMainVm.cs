/*
 * Runs the text-extraction (OCR) path of the scan results view model. A tap turns on text-extract
 * mode, turns off redact and scribble, sends UI and tracking events, loads the installed OCR
 * language list and then shows the language selection. ProcessandNavigateToOcrPage branches on
 * EnableRedact, sets the busy overlays and hands processing to ProcessAndLaunchDocProviderWebApp.
 * SetSelectedLanguage turns a language display name into an OcrLanguages value and then into an
 * SDK language code. The methods share state through the bindable Show* and Enable* flags and the
 * selected language.
 */
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.DataCollection;
using IXVEVO.DevicePortal.Exceptions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.ScanCapture;
using IXVEVO.ExtensionsVm.ScanCapture.Constants;
using IXVEVO.ExtensionsVm.ScanCapture.DataClasses;
using IXVEVO.ExtensionsVm.ScanCapture.Logging;
using IXVEVO.ExtensionsVm.ScanCapture.Managers;
using IXVEVO.ExtensionsVm.ScanCapture.ScanImages;
using IXVEVO.ExtensionsVm.ScanCapture.Services.DiagLog;
using IXVEVO.ExtensionsVm.ScanCapture.Utils;
using IXVEVO.ExtensionsVm.ScanCapture.ViewModels;
using IXVEVO.ExtensionsVm.SmartTasks.DataClasses;
using IXVEVO.ExtensionsVm.SmartTasks.FileProvider.DataClasses;
using IXVEVO.ExtensionsVm.SmartTasks.Properties;
using IXVEVO.ExtensionsVm.SmartTasks.Utils;
using IXVEVO.ExtensionsVm.SmartTasks.WebPages;
using IXVEVO.GothamDevPortalServices.Exceptions;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.DocProvider.Objects;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.HpSysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.WebView;
using IXVEVO.ProcessingPipeline.Constants;
using IXVEVO.ProcessingPipeline.DataClasses;
using IXVEVO.ProcessingPipeline.Interface;
using IXVEVO.SDKWrapper;
using IXVEVO.SDKWrapper.DataClasses;
using IXVEVO.SDKWrapper.Interface;
using IXVEVO.SDKWrapper.Utils;
using IXVEVO.SmartAppChimera.Abstractions;
using RalmeZo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using static IXVEVO.AppTracking.Abstractions.Constants.ConstantValues;
using static IXVEVO.ExtensionsVm.ScanCapture.Constants.ConstantValues;
using static IXVEVO.ExtensionsVm.ScanCapture.Logging.ScanCaptureEventId;
using static IXVEVO.ExtensionsVm.ScanCapture.Utils.ConversionUtils;
using static IXVEVO.ExtensionsVm.ScanCapture.Utils.ObjectDumpExtension;
using static IXVEVO.ExtensionsVm.SmartTasks.WebPages.WebAppInfo;
using static IXVEVO.ExtensionsVm.SmartTasks.WebPages.WebAppInfo.WebAppType;
using static IXVEVO.ProcessingPipeline.Constants.ConstantValues;
using Color = Xamarin.Forms.Color;
using CoreWebViewNavigationFailedEventArgs = IXVEVO.Jarvis.WebView.CoreWebViewNavigationFailedEventArgs;
using CoreWebViewNavigationRequestedEventArgs = IXVEVO.Jarvis.WebView.CoreWebViewNavigationRequestedEventArgs;
using CoreWebViewNavigationStartingEventArgs = IXVEVO.Jarvis.WebView.CoreWebViewNavigationStartingEventArgs;
using CoreWebViewRawMessageEventArgs = IXVEVO.Jarvis.WebView.CoreWebViewRawMessageEventArgs;
using Image = System.Drawing.Image;

namespace IXVEVO.ExtensionsVm.ScanCapture.ViewModels
{
    public partial class ScanResultsMainVm : BindableBase
    {
        /// <summary>
        /// Leaves text extract as the only enabled edit mode, so a later
        /// ProcessandNavigateToOcrPage call takes its OCR branch rather than the redact branch. The
        /// OCR language list is awaited before the language selection is shown.
        /// </summary>
        public async Task TextextractTapped()
        {
            this.ShowFeaturesAndFileTypes = false;
            this.ShowPopupContentBorder = false;
            this.EnableRedact = false;
            this.EnableScribble = false;
            this.EnableTextExtract = true;
            // Resets the cancel flag from any earlier processing-page run before a new extraction
            // starts.
            this._isProcessingPageCancelClicked = false;
            // The extra event data is a key=value string built from the current document type.
            string text = "singleScanType=" + this.GetDocumentType();
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "Preview", "Scan-v01", "/", this.GetScreenModeForSimpleUi(), "TextExtract", "", text);
            await this.LoadOCRInstalledLanguageList();
            this.ShowLanguageSelection();
            this.CancelledDocProviderLaunch = false;
            // The tracker singleton is null-checked once through a local, but the call still reads
            // TrackerSingleton.Instance.AppFlow a second time.
            TrackerSingleton instance;
            if ((instance = TrackerSingleton.Instance) != null)
            {
                await instance.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow, null, this.GetCaptureFlow(), null, "TextExtractClicked", null, null);
            }
            if (this.SettingsViewModel != null)
            {
                // Any exception while building the report dictionary or sending the report is only
                // logged, so the tap itself still completes.
                try
                {
                    Dictionary<string, string> pas = new Dictionary<string, string>();
                    pas.Add(PRESET, this.GetPresetstring());
                    // The source entry is added only when the collection has items and the
                    // selection index is not negative. For example, Count 2 with
                    // UserSourceSelection -1 leaves out the SOURCE key.
                    if (this.SettingsViewModel.SourceCollection != null && this.SettingsViewModel.SourceCollection.Count > 0 && this.SettingsViewModel.UserSourceSelection >= 0)
                    {
                        pas.Add(SOURCE, this.SettingsViewModel.SourceCollection[this.SettingsViewModel.UserSourceSelection]);
                    }
                    // If ImageManager is null, the null-conditional makes the value null;
                    // Dictionary accepts null values, so the key is still added.
                    pas.Add("resolution", this.ImageManager?.ScanResolution.ToString());
                    pas.Add("Is_Detect_Edges_Checked", this.SettingsViewModel?.IsEdgeDetectChecked.ToString());
                    TrackerSingleton tracker;
                    if ((tracker = TrackerSingleton.Instance) != null)
                    {
                        await tracker.PdsmqApi.ReportGeneratedAsync("cscr", "gotham", "textextractreport", "1.0", pas, null, null);
                    }
                }
                catch (Exception innerException)
                {
                    this._logger?.LogException("SelectLangContinueTappedAsync - Failed to get Dictonary", innerException, false, null, "TextextractTapped");
                }
            }
        }
        private async Task ProcessandNavigateToOcrPage()
        {
            try
            {
                // In redact mode the language picker and close button are hidden. The
                // text-extraction flags and the tracking event are skipped.
                if (this.EnableRedact)
                {
                    this.ShowSelectLanguage = false;
                    this.ShowFlyoutCloseBtn = false;
                    // The processing-pages popup appears only when there is more than one image. A
                    // null manager or null list makes the comparison false, so the popup is
                    // hidden, just as it is for one page.
                    if (this.ImageManager?.ImageObjs?.Count > 1)
                    {
                        this.ShowPopUp = true;
                        this.ShowBusyGridWithoutSpinner = true;
                        this.ShowProcessingPages = true;
                    }
                    else
                    {
                        this.ShowPopUp = false;
                    }
                }
                else
                {
                    this.ShowExtractingText = true;
                    this.ShowBusyGridWithoutSpinner = true;
                    this.ShowSelectLanguage = false;
                    this.ShowFlyoutCloseBtn = false;
                    TrackerSingleton instance;
                    if ((instance = TrackerSingleton.Instance) != null)
                    {
                        // Strips every character that is not an ASCII letter from the selected
                        // language before it is reported as the page value, so "zh-CN" becomes
                        // "zhCN".
                        string page = Regex.Replace(this._selectedLanguage, "[^a-zA-Z]", "");
                        await instance.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow, null, PageId.ScanResults.ToString(), page, "SelectedLangugeForTextExtract", null, null);
                    }
                }
                // Waits 100 ms after the overlay flags change and before processing and the doc
                // provider launch begin.
                await Task.Delay(100);
                await this.ProcessAndLaunchDocProviderWebApp(null);
                // These flags are cleared here when processing returns normally; if it throws, the
                // catch logs the error and clears them.
                this.ShowProcessingPages = false;
                this.ShowBusyGridWithoutSpinner = false;
            }
            catch (Exception innerException)
            {
                this._logger?.LogException("SelectLangContinueTappedAsync - Failed to get OCRd file", innerException, false, null, "SelectLangContinueTappedAsync");
                // On failure ShowExtractingText is reset as well; the normal path leaves it set.
                this.ShowExtractingText = false;
                this.ShowProcessingPages = false;
                this.ShowBusyGridWithoutSpinner = false;
            }
        }
        /// <summary>
        /// Two steps produce the SDK code: GetValueFromName maps the display name to an
        /// OcrLanguages value, and that value's enum name goes to ConvertLangCodeFromOcrToSDK. If
        /// either step throws, the error is logged and SelectedLanguage keeps its previous value.
        /// </summary>
        private async Task SetSelectedLanguage(string selectedName)
        {
            try
            {
                OcrLanguages valueFromName = this.GetValueFromName<OcrLanguages>(selectedName);
                this.SelectedLanguage = this.ConvertLangCodeFromOcrToSDK(valueFromName.ToString());
            }
            catch (Exception innerException)
            {
                this._logger?.LogException("SetSelectedLanguage failed", innerException, false, null, "SetSelectedLanguage");
            }
        }
    }
}
