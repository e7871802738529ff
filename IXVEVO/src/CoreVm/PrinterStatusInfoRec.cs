/*
 * Builds and holds the display state of one printer alert for a bound view: its title and text,
 * severity look, priority, read flag and which action buttons show. The main constructor resolves
 * an IORefRec from the numeric reference, loads strings from a lazily fetched, process-wide
 * resource instance, and folds two button bit masks into the Has…Btn flags. Text is assembled by
 * BuildText, which calls GetAlertStringData for each resource record and then unescapes and trims
 * the result. The static helpers GetIORefString and GetIORefSeverity reuse the same lookups
 * without building a record. Severity icon streams and the resource instance are static, so they
 * are shared by every instance.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.IO;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Newtonsoft.Json.Linq;
using HPResourceInstance.Abstractions;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// Bindable alert record. Most setters go through SetProperty so bound views are notified. The
    /// …Visible, foreground and glyph properties are computed on each read and have no setters.
    /// </summary>
    public class PrinterStatusInfoRec : BindableBase
    {
        public uint XrefID { get; set; }    // Xref = cross reference: for those alert display recs whose text and behavior are context dependendent (like Surf Lock), which XREF bundle/selector should be used when tapping their buttons

        /// <summary>
        /// The constructor sets this from the resolved record's ioRef, not directly from its ioRef
        /// argument.
        /// </summary>
        public uint IORef { 
            get 
            {
                return (_ioRef);
            }
            set
            {
                SetProperty(ref _ioRef, value);
            }
        }
        public bool ExpandedView {
            get
            {
                return (_expandedView);
            }
            set
            {
                SetProperty(ref _expandedView, value);
            }
        }
        public AlertSeverity Severity {
            get
            {
                return (_severity);
            }
            set {
                SetProperty(ref _severity, value);
            }        } // High - red, Medium - yellow, Low - yellow, PopupOnly - black, Info - blue
        /// <summary>
        /// The constructor uses its priority argument unless it is 0, in which case the record's
        /// own priority is used.
        /// </summary>
        public uint Priority {
            get
            {
                return (_priority);
            }
            set
            {
                SetProperty(ref _priority, value);
            }
        }
        /// <summary>
        /// Holds one of the shared streams from SeverityIconStreams, so every record with the same
        /// severity points at the same Stream object.
        /// </summary>
        public Stream SeverityIcon {
            get
            {
                return (_severityIcon);
            }
            set {
                SetProperty(ref _severityIcon, value);
            }
        }        // status icon image should have a white background with whatever shadow we normally give standard call-to-action buttons to give it separation as a selectable item
        /// <summary>
        /// False when no icon stream was ever loaded, for example when the constructor got a null
        /// ICommonUiHelper.
        /// </summary>
        public bool SeverityIconVisible { 
            get 
            {
                return(null != SeverityIcon);
            }
        }   // if we have nothing to show, don't show it at all so text can move further to the left. 
        public string TitleText {
            get
            {
                return (_titleText);
            }
            set {
                SetProperty(ref _titleText, value);
            }
        }
        public string SubtitleText
        {
            get
            {
                return (_subTitleText);
            }
            set
            {
                SetProperty(ref _subTitleText, value);
            }
        } // bound through CallToActionSeries
        /// <summary>
        /// True only for a non-empty subtitle. A null subtitle counts as hidden.
        /// </summary>
        public bool SubtitleTextVisible { 
            get 
            {
                return(!string.IsNullOrEmpty(_subTitleText) && _subTitleText.Length > 0);
            }
        }
        public String TestDisplay
        {
            get
            {
                return (_testDisplay);
            }
            set {
                SetProperty(ref _testDisplay, value);
            }
        }

        /// <summary>
        /// Reset clears this list. Nothing else in this class adds to it.
        /// </summary>
        public List<String> LinksPresent { get; set; } = new List<string>();

        /// <summary>
        /// Reads Length directly, so it relies on CartridgeListText holding a string. Reset and the
        /// constructor assign one.
        /// </summary>
        public bool HasCartridgeList { get { return (CartridgeListText.Length > 0); } }
        public string CartridgeListText
        {
            get
            {
                return (_cartridgeListText);
            }
            set {
                SetProperty(ref _cartridgeListText, value);
            }
        }
        /// <summary>
        /// The initializer sets true, but both constructors call Reset, which sets it false. The
        /// main constructor then turns it on only for eInfo severity. There is no setter, so it
        /// changes without a notification.
        /// </summary>
        bool _deleteButtonVisible = true;
        public bool DeleteButtonVisible {
            get { return _deleteButtonVisible; }
        }
        /// <summary>
        /// Filled by the main constructor straight into the field from IORefRec.AlertIDString(),
        /// bypassing change notification.
        /// </summary>
        string _alertIDString = string.Empty;
        public String AlertIDString
        {
            get
            {
                return (_alertIDString);
            }
            set
            {
                SetProperty(ref _alertIDString, value);
            }
        }

        public string FullText
        {
            get 
            {
                return (_fullText);
            }
            set
            {
                SetProperty(ref _fullText, value);
            }
        } // for support to know exactly what report this is, when speaking with the customer; not shown to customer
        public bool HasOKBtn
        {
            get
            {
                return (_hasOKBtn);
            }
            set
            {
                SetProperty(ref _hasOKBtn, value);
            }
        }    // OK
        public Boolean HasCancelBtn
        {
            get
            {
                return (_hasCancelBtn);
            }
            set {
                SetProperty(ref _hasCancelBtn, value);
            }
        } // Cancel
        public Boolean HasCloseBtn
        {
            get
            {
                return (_hasCloseBtn);
            }
            set
            {
                SetProperty(ref _hasCloseBtn, value);
            }
        }  // Close
        public Boolean HasViewInformationBtn
        {
            get
            {
                return (_hasViewInformationBtn);
            }
            set
            {
                SetProperty(ref _hasViewInformationBtn, value);
            }
        }    // View Information
        public Boolean HasYesBtn
        {
            get
            {
                return (_hasYesBtn);
            }
            set
            {
                SetProperty(ref _hasYesBtn, value);
            }
        }        // Yes or "No, i Fixed It" // red
        public Boolean HasNoBtn
        {
            get
            {
                return (_hasNoBtn);
            }
            set
            {
                SetProperty(ref _hasNoBtn, value);
            }
        }      // No
        public Boolean HasSendInkNowBtn
        {
            get
            {
                return (_hasSendInkNowBtn);
            }
            set
            {
                SetProperty(ref _hasSendInkNowBtn, value);
            }
        } // Send Ink Now // blue
        public Boolean HasShopForSuppliesBtn
        {
            get
            {
                return (_hasShopForSuppliesBtn);
            }
            set
            {
                SetProperty(ref _hasShopForSuppliesBtn, value);
            }
        } // Shop for Supplies
        public Boolean HasEstInkLevelsBtn
        {
            get
            {
                return (_hasEstInkLevelsBtn);
            }
            set
            {
                SetProperty(ref _hasEstInkLevelsBtn, value);
            }
        }    // Estimated Ink Levels // gray button
        public Boolean HasBuyNowBtn
        {
            get
            {
                return (_hasBuyNowBtn);
            }
            set
            {
                SetProperty(ref _hasBuyNowBtn, value);
            }
        } // Buy Now
        public Boolean HasGetSuppliesBtn
        {
            get
            {
                return (_hasGetSuppliesBtn);
            }
            set
            {
                SetProperty(ref _hasGetSuppliesBtn, value);
            }
        }    // Get Supplies | takes supply desk extension default selector if the extension doesn't define different behavior for some specific accessories - right button of the two
        public Boolean HasHelpBtn
        {
            get
            {
                return (_hasHelpBtn);
            }
            set
            {
                SetProperty(ref _hasHelpBtn, value);
            }
        }        // Help
        public Boolean HasUseBlackOnlyBtn
        {
            get
            {
                return (_hasUseBlackOnlyBtn);
            }
            set
            {
                SetProperty(ref _hasUseBlackOnlyBtn, value);
            }
        }  // Use Black Only // button also turns on the disable-color switch when tapped
        public Boolean HasUseColorOnlyBtn
        {
            get
            {
                return (_hasUseColorOnlyBtn);
            }
            set
            {
                SetProperty(ref _hasUseColorOnlyBtn, value);
            }
        }  // Use Color Only
        public Boolean HasAlignBtn
        {
            get
            {
                return (_hasAlignBtn);
            }
            set
            {
                SetProperty(ref _hasAlignBtn, value);
            }
        }   // Align
        public Boolean HasNoSkipBtn
        {
            get
            {
                return (_hasNoSkipBtn);
            }
            set
            {
                SetProperty(ref _hasNoSkipBtn, value);
            }
        }   // No, Skip It // red
        public Boolean HasFixBtn
        {
            get
            {
                return (_hasFixBtn);
            }
            set
            {
                SetProperty(ref _hasFixBtn, value);
            }
        }   // Fix 
        public Boolean HasNoLaterBtn
        {
            get
            {
                return (_hasNoLaterBtn);
            }
            set
            {
                SetProperty(ref _hasNoLaterBtn, value);
            }
        }   // No, Later
        public Boolean HasYesAlignBtn
        {
            get
            {
                return (_hasYesAlignBtn);
            }
            set
            {
                SetProperty(ref _hasYesAlignBtn, value);
            }
        }    // Yes, Align // blue
        public Boolean HasYesRetryBtn
        {
            get
            {
                return (_hasYesRetryBtn);
            }
            set
            {
                SetProperty(ref _hasYesRetryBtn, value);
            }
        }    // Yes, Retry // blue
        public Boolean HasContinueBtn
        {
            get
            {
                return (_hasContinueBtn);
            }
            set
            {
                SetProperty(ref _hasContinueBtn, value);
            }
        }    // Continue // blue
        public Boolean HasClaimMyRewardBtn
        {
            get
            {
                return (_hasClaimMyRewardBtn);
            }
            set
            {
                SetProperty(ref _hasClaimMyRewardBtn, value);
            }
        }   // Claim My Reward
        public Boolean HasNoThankYouBtn
        {
            get
            {
                return (_hasNoThankYouBtn);
            }
            set
            {
                SetProperty(ref _hasNoThankYouBtn, value);
            }
        }  // No Thank You
        public Boolean HasNextBtn
        {
            get
            {
                return (_hasNextBtn);
            }
            set
            {
                SetProperty(ref _hasNextBtn, value);
            }
        } // Next
        /// <summary>
        /// A bit set of the eHasBeenRead and eIsSelected constants below. The constructor sets it
        /// to eHasBeenRead or 0 from the record's read state.
        /// </summary>
        public uint DisplayFlags 
        {   // note: these are app owned flags, just for SmartApp services - NOT device owned flags
            get
            {
                return (_displayFlags);
            }
            set
            {
                // Only when SetProperty reports that a new value was stored does the setter also
                // announce SeverityIconDynamicForeground, so views bound to that name re-read it.
                if (SetProperty(ref _displayFlags, value))
                    RaisePropertyChanged(() => SeverityIconDynamicForeground);
            }
        }

        /// <summary>
        /// Set by the main constructor when the resolved IORefRec reports hasBeenRead. Test it as
        /// (DisplayFlags &amp; eHasBeenRead) != 0.
        /// </summary>
        public const uint eHasBeenRead = 0x0001; // SmartApp Services call to get the active alerts, will include all active, but some may be flagged as already read
        public const uint eIsSelected = 0x0002; // not used for now, in the future we'll support multiple simultaneous alerts on at a time and this is how we'll keep track of which ones the user has flagged for action

        /// <summary>
        /// Color resource names per severity, shared by the two foreground properties. A severity
        /// missing from this map falls back to "Black" in both getters.
        /// </summary>
        static Dictionary<AlertSeverity, string> SeverityIconForegrounds = new Dictionary<AlertSeverity, string>()
        {
            {AlertSeverity.ePopupOnly, "Black" },
            {AlertSeverity.eInfo, "HPBlue" },
            {AlertSeverity.eAgentMedium, "HPYellow" },
            {AlertSeverity.eAgentLow, "HPYellow" },
            {AlertSeverity.eAgentHigh, "HPRed" },
        };
        /// <summary>
        /// Looks up the current Severity on each read. With Severity eAgentLow, the getter finds
        /// the key and returns the yellow entry. An unmapped severity keeps the "Black" default.
        /// </summary>
        public string SeverityIconDynamicForeground {
            get
            {
                string foreground = "Black";
                if (SeverityIconForegrounds.ContainsKey(this.Severity))
                {
                    foreground = SeverityIconForegrounds[this.Severity];
                }
                return foreground;
            }
        }

        /// <summary>
        /// Computes exactly what SeverityIconDynamicForeground computes. Only the dynamic one is
        /// re-announced when DisplayFlags changes.
        /// </summary>
        public string SeverityIconStaticForeground {
            get
            {
                string foreground = "Black";
                if (SeverityIconForegrounds.ContainsKey(this.Severity))
                {
                    foreground = SeverityIconForegrounds[this.Severity];
                }
                return foreground;
            }
        }

        /// <summary>
        /// Icon font glyph per severity. ePopupOnly maps to an empty string, so popup-only alerts
        /// show no glyph.
        /// </summary>
        static Dictionary<AlertSeverity, string> SeverityIconMap = new Dictionary<AlertSeverity, string>()
        {
            {AlertSeverity.ePopupOnly, "" },
            {AlertSeverity.eAgentHigh, "\ue857" },
            {AlertSeverity.eAgentMedium, "\ue85F" },
            {AlertSeverity.eAgentLow, "\ue85F" },
            {AlertSeverity.eInfo, "\ue856" },
        };
        /// <summary>
        /// Returns an empty string both for ePopupOnly and for any severity not in SeverityIconMap.
        /// </summary>
        public string SeverityIconGlyph
        {
            get
            {
                string strIcon = string.Empty;
                if (SeverityIconMap.ContainsKey(this.Severity))
                {
                    strIcon = SeverityIconMap[this.Severity];
                }
                return strIcon;
            }
        }

        /// <summary>
        /// One text substitution pair used by CheckEscapeSeqs: occurrences of From are replaced by
        /// To.
        /// </summary>
        class EscapeSeq
        {
            public string From;
            public string To;
            public EscapeSeq(string from, string to)
            {
                From = from;
                To = to;
            }
        }

        /// <summary>
        /// Each From is the literal six-character text of a backslash escape, such as a backslash
        /// followed by u202A. Each To is the single character that escape names. This lets resource
        /// text that carries the escapes as plain text end up holding the real characters.
        /// </summary>
        static List<EscapeSeq> EscapeSeqs = new List<EscapeSeq>()
        {
            new EscapeSeq("\\u202A", "\u202A"), new EscapeSeq("\\u202B", "\u202B"), new EscapeSeq("\\u202C", "\u202C")
        };

        /// <summary>
        /// Taken from the resolved record's primaryButton in the main constructor. Reset puts it
        /// back to eNone.
        /// </summary>
        public IORefRec.availButtons PrimaryBtn
        {
            get 
            {
                return (_primaryBtn);
            }
            set {
                SetProperty(ref _primaryBtn, value);
            }
        }

        /// <summary>
        /// Every severity starts with a null stream. Init fills all five entries the first time it
        /// gets a non-null helper, and later records reuse them. Because it is public static, a
        /// change made here affects all records.
        /// </summary>
        public static Dictionary<AlertSeverity, Stream> SeverityIconStreams = new Dictionary<AlertSeverity, Stream>()
        {
            {AlertSeverity.eAgentHigh, null },
            {AlertSeverity.eAgentMedium, null },
            {AlertSeverity.eAgentLow, null },
            {AlertSeverity.eInfo, null },
            {AlertSeverity.ePopupOnly, null }
        };

        /// <summary>
        /// Produces the reference and title, for example "42: Low ink" for IORef 42 and that title.
        /// </summary>
        public override string ToString()
        {
            return(IORef.ToString() + ": " + TitleText);
        }

        /// <summary>
        /// Fetched once from the resource module registry, by this method or by Init, and then
        /// cached for every instance and static call. While the registry returns null, each call
        /// tries the lookup again.
        /// </summary>
        private static IResourceInstance _resourceInstance;
        /// <summary>
        /// Returns one localized string for a reference without building a PrinterStatusInfoRec. It
        /// gives an empty string when no resource instance is registered, when the IORefRec does
        /// not report the requested ioRef, or when the id is not one of the three handled cases.
        /// </summary>
        public static string GetIORefString(int ioRef, IORefStringEnum id)
        {
            string retStr = string.Empty;
            if (_resourceInstance == null)
            {
                _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.SmartAppServices);
            }
            if(_resourceInstance != null)
            {
                IORefRec ioRefRec = new IORefRec(ioRef);
                // Text is read only from a record whose ioRef equals the requested value. Any
                // other result leaves retStr empty.
                if(ioRefRec.ioRef == ioRef)
                {
                    switch (id)
                    {
                    case IORefStringEnum.Title:
                        // A title with no resource ID stays empty instead of calling GetString.
                        if(!string.IsNullOrEmpty(ioRefRec.titleTextResID))
                        {
                            retStr = _resourceInstance.GetString(ioRefRec.titleTextResID);
                        }
                        break;
                    case IORefStringEnum.Subtitle:
                        // The subtitle is reduced to its first non-blank line, as in the
                        // constructor. Body text keeps every line.
                        retStr = BuildText(ioRefRec.summaryTextResIDs, _resourceInstance, true);
                        break;
                    case IORefStringEnum.BodyText:
                        retStr = BuildText(ioRefRec.fullTextResIDs, _resourceInstance);
                        break;
                    }
                }
            }
            return retStr;
        }

        /// <summary>
        /// Returns the record's severity only when the resolved IORefRec reports the requested
        /// ioRef. Otherwise it returns ePopupOnly.
        /// </summary>
        public static AlertSeverity GetIORefSeverity(int ioRef)
        {
            IORefRec ioRefRec = new IORefRec(ioRef);
            AlertSeverity severity = AlertSeverity.ePopupOnly;
            if(ioRefRec.ioRef == ioRef)
            {
                severity = ioRefRec.severity;
            }
            return severity;
        }

        /// <summary>
        /// Gives an empty record: blank strings, all button flags cleared, severity ePopupOnly. No
        /// resource or icon loading happens here.
        /// </summary>
        public PrinterStatusInfoRec() {
            Reset();
        }

        /// <summary>
        /// Arguments left at their defaults mean "take it from the IORefRec": ePopupOnly severity,
        /// priority 0 and devUserActions 0. devUserActions is a device-supplied button mask that
        /// the code below merges with the record's own buttons mask before both set the Has…Btn
        /// flags.
        /// </summary>
        public PrinterStatusInfoRec(uint ioRef, uint xrefID, ICommonUiHelper commonUiHelper, AlertSeverity severity = AlertSeverity.ePopupOnly, uint priority = 0x0000, uint devUserActions = 0x0000) {
            uint buttons = 0;
            Reset();
            // Must run before the icon and text steps below: it may fill _resourceInstance and
            // SeverityIconStreams, which those steps read.
            Init(commonUiHelper);
            IORefRec rec = new IORefRec((int)ioRef);
            this.XrefID = xrefID;
            this.IORef = rec.ioRef;
            this.ExpandedView = rec.expandedView;
            this.PrimaryBtn = rec.primaryButton;
            this.DisplayFlags = rec.hasBeenRead ? eHasBeenRead : 0;
            _alertIDString = rec.AlertIDString();
            buttons = rec.buttons;
            // An explicit ePopupOnly cannot override the record, because that value is taken to
            // mean "use rec.severity".
            this.Severity = severity != AlertSeverity.ePopupOnly ? severity : rec.severity;
            this.Priority = priority != 0x0000 ? priority : rec.priority;
            // With no device actions given, the record's buttons mask stands in for them, so the
            // merge below works from one mask.
            if (devUserActions == 0x0000)
            {
                devUserActions = rec.buttons;
            }
            // Uses the resolved Severity, so the record's eInfo severity also enables delete when
            // no severity was passed in.
            this._deleteButtonVisible = Severity == AlertSeverity.eInfo;
            // Falls back to the ePopupOnly stream when Severity has no entry. That stream is null
            // if Init never loaded icons.
            this.SeverityIcon = SeverityIconStreams.ContainsKey(Severity) ? SeverityIconStreams[Severity] : SeverityIconStreams[AlertSeverity.ePopupOnly];
            this.CartridgeListText = rec.cartridgeListText;
            // If no resource instance was registered, _resourceInstance is still null here, and
            // the text stays empty.
            this.SubtitleText = _resourceInstance == null ? string.Empty : BuildText(rec.summaryTextResIDs, _resourceInstance, true);
            this.FullText = _resourceInstance == null ? string.Empty : BuildText(rec.fullTextResIDs, _resourceInstance);
            if(_resourceInstance != null && !string.IsNullOrEmpty(rec.titleTextResID))
            {
                // The title keeps the empty value from Reset when there is no resource instance or
                // the record has no title resource ID.
                this.TitleText = _resourceInstance.GetString(rec.titleTextResID);
            }
            // Bit 1 is the OK action. If OK is requested and the record offers 16384 (Continue),
            // 4096 or 8192, OK is dropped and one of those bits is added, checked in that order.
            // Example: devUserActions 1 and buttons 4096|16384 gives devUserActions 16384, so
            // HasOKBtn is false and HasContinueBtn is true.
            if (BIT_SET(devUserActions, 1))
            {
                if (BIT_SET(buttons, 16384) || BIT_SET(buttons, 4096) || BIT_SET(buttons, 8192))
                {
                    devUserActions &= 0xFFFFFFFE;
                    // Only 16384 feeds a flag from devUserActions. If 4096 or 8192 is the one
                    // picked, the effect is only that OK is hidden, since the UseBlackOnly and
                    // UseColorOnly flags are read from buttons.
                    devUserActions |= (uint)(BIT_SET(buttons, 16384) ? 16384 : (BIT_SET(buttons, 4096) ? 4096 : (BIT_SET(buttons, 8192) ? 8192 : 0)));
                }
            }
            else
            {
                // When OK was not requested, it is still added if the record's buttons mask offers
                // it.
                devUserActions |= (uint)(BIT_SET(buttons, 1) ? 1 : 0);
            }
            // Bit 1024 is Yes. When it is requested and the record offers 524288 (Yes, Align) or
            // 8388608 (Yes, Retry), plain Yes is swapped for the first one found. Example:
            // devUserActions 1024 and buttons 8388608 gives devUserActions 8388608, so only Yes,
            // Retry shows.
            if (BIT_SET(devUserActions, 1024))
            {
                if (BIT_SET(buttons, 524288) || BIT_SET(buttons, 8388608))
                {
                    devUserActions &= 0xFFFFFBFF;
                    devUserActions |= (uint)(BIT_SET(buttons, 524288) ? 524288 : (BIT_SET(buttons, 8388608) ? 8388608 : 0));
                }
            }
            else
            {
                devUserActions |= (uint)(BIT_SET(buttons, 1024) ? 1024 : 0);
            }
            // Bit 2048 is No, swapped the same way for 1048576 (No, Skip It) or then 4194304 (No,
            // Later). Without a request, No comes from the record's buttons.
            if (BIT_SET(devUserActions, 2048))
            {
                if (BIT_SET(buttons, 1048576) || BIT_SET(buttons, 4194304))
                {
                    devUserActions &= 0xFFFFF7FF;
                    devUserActions |= (uint)(BIT_SET(buttons, 1048576) ? 1048576 : (BIT_SET(buttons, 4194304) ? 4194304 : 0));
                }
            }
            else
            {
                devUserActions |= (uint)(BIT_SET(buttons, 2048) ? 2048 : 0);
            }
            // These flags depend only on the record's buttons mask. The device actions cannot add
            // or remove them.
            this.HasCloseBtn = BIT_SET(buttons, 4);
            this.HasSendInkNowBtn = BIT_SET(buttons, 8);
            this.HasShopForSuppliesBtn = BIT_SET(buttons, 16);
            this.HasEstInkLevelsBtn = BIT_SET(buttons, 32);
            this.HasBuyNowBtn = BIT_SET(buttons, 64);
            this.HasGetSuppliesBtn = BIT_SET(buttons, 65536);
            this.HasNoThankYouBtn = BIT_SET(buttons, 128);
            this.HasNextBtn = BIT_SET(buttons, 262144);
            this.HasClaimMyRewardBtn = BIT_SET(buttons, 256);
            this.HasHelpBtn = BIT_SET(buttons, 512);
            this.HasUseBlackOnlyBtn = BIT_SET(buttons, 4096);
            this.HasUseColorOnlyBtn = BIT_SET(buttons, 8192);
            this.HasAlignBtn = BIT_SET(buttons, 32768);
            this.HasViewInformationBtn = BIT_SET(buttons, 131072);
            this.HasFixBtn = BIT_SET(buttons, 2097152);

            // These flags come from the merged devUserActions, so at most one button of each of
            // the OK/Continue, Yes and No groups is produced by the substitutions above. Bit 2
            // (Cancel) is copied through unchanged.
            this.HasOKBtn = BIT_SET(devUserActions, 1);
            this.HasContinueBtn = BIT_SET(devUserActions, 16384);

            this.HasCancelBtn = BIT_SET(devUserActions, 2);

            this.HasYesBtn = BIT_SET(devUserActions, 1024);
            this.HasYesRetryBtn = BIT_SET(devUserActions, 8388608);
            this.HasYesAlignBtn = BIT_SET(devUserActions, 524288);

            this.HasNoBtn = BIT_SET(devUserActions, 2048);
            this.HasNoSkipBtn = BIT_SET(devUserActions, 1048576);
            this.HasNoLaterBtn = BIT_SET(devUserActions, 4194304);
        }

        /// <summary>
        /// Writes most backing fields directly, so it raises no change notifications. XrefID and
        /// IORef go through their setters. Both constructors run it first.
        /// </summary>
        private void Reset() {
            XrefID = 0;
            IORef = 0;
            _expandedView = false;
            _severityIcon = null;
            _titleText = "";
            _subTitleText = "";
            _testDisplay = "";
            _cartridgeListText = "";
            _fullText = "";
            _deleteButtonVisible = false;
            _hasOKBtn = false;
            _hasCancelBtn = false;
            _hasYesBtn = false;
            _hasNoBtn = false;
            _hasCloseBtn = false;
            _hasSendInkNowBtn = false;
            _hasShopForSuppliesBtn = false;
            _hasEstInkLevelsBtn = false;
            _hasBuyNowBtn = false;
            _hasGetSuppliesBtn = false;
            _hasHelpBtn = false;
            _hasClaimMyRewardBtn = false;
            _hasNoThankYouBtn = false;
            _hasViewInformationBtn = false;
            _primaryBtn = IORefRec.availButtons.eNone;
            _displayFlags = 0;
            _severity = AlertSeverity.ePopupOnly;
            LinksPresent.Clear();
        }

        /// <summary>
        /// True only when every bit of Bit is set in Mask. Every caller passes a single bit.
        /// Example: Mask 0x3000 and Bit 4096 (0x1000) gives true, and Bit 1 gives false.
        /// </summary>
        private bool BIT_SET(uint Mask, uint Bit)
        {
            return ((Mask & Bit) == Bit);
        }

        /// <summary>
        /// Applies each EscapeSeqs pair in list order with string.Replace, so all occurrences of
        /// each escape text are converted. Text with none of them comes back unchanged.
        /// </summary>
        private static string CheckEscapeSeqs(string source)
        {
            string lastCheck = source;
            foreach(EscapeSeq seq in EscapeSeqs)
            {
                lastCheck = lastCheck.Replace(seq.From, seq.To);
            }
            return lastCheck;
        }

        /// <summary>
        /// Fetches one resource string and, when the record asks for alert details, formats them
        /// into it as {0}. For an enum detail, a key of the form "Name_Value" is built from the
        /// enum's name and its integer value, then looked up in turn. A missing key is inserted as
        /// that key followed by ": string not found".
        /// </summary>
        private static string GetAlertStringData(ResRec rec, IResourceInstance resourceInstance)
        {
            string alertString = string.Empty;
            string resourceString = resourceInstance.GetString(rec.resID);
            // With no details object, or None requested, the resource string is returned as is,
            // with no formatting, so braces in it are kept literally.
            if (null != rec.alertDetails && rec.alertDetailsNeeded != AlertDetailsEnum.None)
            {
                try
                {
                    IXVEVO.Jarvis.DeviceSvcs.Definitions.AlertDetails details = rec.alertDetails;
                    object alertDetail = null;
                    List<string> detailObjects = new List<string>();
                    switch (rec.alertDetailsNeeded)
                    {
                        case AlertDetailsEnum.DoorCoverLocation:
                            alertDetail = details.AlertDetailsDoorCoverLocationType;
                            break;
                        case AlertDetailsEnum.JamLocation:
                            alertDetail = details.AlertDetailsJamLocationType;
                            break;
                        case AlertDetailsEnum.JamClearAccessLocation:
                            alertDetail = details.AlertDetailsJamClearAccessLocationType;
                            break;
                        case AlertDetailsEnum.OutputBin:
                            alertDetail = details.AlertDetailsOutputBinType;
                            break;
                        case AlertDetailsEnum.InputBin:
                            alertDetail = details.AlertDetailsInputBinType;
                            break;
                        case AlertDetailsEnum.MediaType:
                            alertDetail = details.AlertDetailsMediaType;
                            break;
                        case AlertDetailsEnum.MediaSize:
                            alertDetail = details.AlertDetailsMediaSize;
                            break;
                        case AlertDetailsEnum.LocationString:
                            // The string-type details skip the enum key lookup and are inserted
                            // directly. The marker cases use only the first array entry.
                            detailObjects.Add(details.AlertDetailLocationString);
                            break;
                        case AlertDetailsEnum.MarkerColorString:
                            detailObjects.Add(details.AlertDetailsMarkerColor[0]);
                            break;
                        case AlertDetailsEnum.MarkerLocationString:
                            detailObjects.Add(details.AlertDetailsMarkerLocation[0]);
                            break;
                        case AlertDetailsEnum.SupportMsgCode:
                            detailObjects.Add(details.AlertDetailsSupportMsgCode.ToString());
                            break;
                        // These three cases add nothing, so string.Format runs with no arguments.
                        // A resource that contains {0} then throws, and the catch returns the raw
                        // string.
                        case AlertDetailsEnum.None:
                            break;
                        case AlertDetailsEnum.UserActionList:
                            break;
                        case AlertDetailsEnum.ConsumableType:
                            break;
                    }
                    if (null != alertDetail)
                    {
                        // Example: an enum detail whose name is A and whose integer value is 3
                        // gives the lookup key "A_3".
                        string enumString = (alertDetail.ToString() + "_" + ((int)(alertDetail)).ToString());
                        string detailString = resourceInstance.GetString(enumString);
                        if (!string.IsNullOrEmpty(detailString))
                        {
                            detailObjects.Add(detailString);
                        }
                        else
                        {
                            detailObjects.Add(enumString + ": string not found");
                        }
                    }

                    // Every detail is placed as argument {0}. Each switch case adds at most one
                    // item.
                    alertString = string.Format(resourceString, detailObjects.ToArray());
                }
                catch (Exception e)
                {
                    // Any failure here (a format mismatch, a missing array entry, a null detail)
                    // falls back to the unformatted resource string instead of propagating.
                    alertString = resourceString;
                }
            }
            else
            {
                alertString = resourceString;
            }
            return alertString;
        }
        /// <summary>
        /// Joins each record's prefix with its resolved resource text. A record with an empty resID
        /// contributes only its prefix. The result is then trimmed at the end, unescaped, and, for
        /// bSingleLineOnly, cut to its first line.
        /// </summary>
        private static string BuildText(List<ResRec> resRecList, IResourceInstance resourceInstance, bool bSingleLineOnly = false)
        {
            string fulltext = string.Empty;
            foreach (ResRec rec in resRecList)
            {
                fulltext += rec.prefix;
                if (!string.IsNullOrEmpty(rec.resID)) // if we have a res ID 
                {
                    string alertString = GetAlertStringData(rec, resourceInstance);
                    fulltext += alertString;
                }
            }
            char[] lstFromChars = new[] { '\n', '\r', ' '};   // we don't want to do an escape sequence replace on the \r\n coming out of the SS DLL
            if (!string.IsNullOrEmpty(fulltext))
            {
                // Trimming happens before CheckEscapeSeqs, so only raw newline, carriage return
                // and space characters are removed, never escape text.
                fulltext = fulltext.TrimEnd(lstFromChars);
            }
            fulltext = CheckEscapeSeqs(fulltext);
            // Example: "\r\nLow ink\r\nReplace soon" trims its start to "Low ink\r\nReplace soon".
            // Splitting on '\n' keeps "Low ink\r", and the final trim leaves "Low ink".
            if (bSingleLineOnly)
            {
                fulltext = fulltext.TrimStart(lstFromChars);
                fulltext = fulltext.Split(new[] { '\n' })[0];
                fulltext = fulltext.TrimEnd(lstFromChars);
            }
            return (fulltext);
        }

        /// <summary>
        /// Caches the shared resource instance and, the first time a non-null helper is given,
        /// loads one icon stream for each severity. Medium and low severities share the warning
        /// asset.
        /// </summary>
        void Init(ICommonUiHelper commonUiHelper)
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.SmartAppServices);
            }
            // The eAgentHigh entry acts as the "already loaded" marker. Once set, later helpers
            // are ignored and all records reuse the first streams.
            if (commonUiHelper != null && SeverityIconStreams[AlertSeverity.eAgentHigh] == null)
            {
                SeverityIconStreams[AlertSeverity.eAgentHigh] = commonUiHelper.GetGraphicAsset(IXVEVO.ExtensionViewModels.CommonUi.Asset.NotificationError);
                SeverityIconStreams[AlertSeverity.eAgentMedium] = commonUiHelper.GetGraphicAsset(IXVEVO.ExtensionViewModels.CommonUi.Asset.NotificationWarning);
                SeverityIconStreams[AlertSeverity.eAgentLow] = commonUiHelper.GetGraphicAsset(IXVEVO.ExtensionViewModels.CommonUi.Asset.NotificationWarning);
                SeverityIconStreams[AlertSeverity.eInfo] = commonUiHelper.GetGraphicAsset(IXVEVO.ExtensionViewModels.CommonUi.Asset.NotificationInfo);
                SeverityIconStreams[AlertSeverity.ePopupOnly] = commonUiHelper.GetGraphicAsset(IXVEVO.ExtensionViewModels.CommonUi.Asset.GreenCheckIcon);
            }
        }

        /// <summary>
        /// Backing fields for the bindable properties above. Reset and the main constructor write
        /// several of them directly, without notification.
        /// </summary>
        private uint _ioRef;
        private bool _expandedView;
        private AlertSeverity _severity;
        private uint _priority;
        private Stream _severityIcon;
        private string _titleText;
        private string _subTitleText;
        private String _testDisplay;
        private string _cartridgeListText;
        private string _fullText;
        private Boolean _hasOKBtn;
        private Boolean _hasCancelBtn;
        private Boolean _hasCloseBtn;
        private Boolean _hasViewInformationBtn;
        private Boolean _hasYesBtn;
        private Boolean _hasNoBtn;
        private Boolean _hasSendInkNowBtn;
        private Boolean _hasShopForSuppliesBtn;
        private Boolean _hasEstInkLevelsBtn;
        private Boolean _hasBuyNowBtn;
        private Boolean _hasGetSuppliesBtn;
        private Boolean _hasHelpBtn;
        private Boolean _hasUseBlackOnlyBtn;
        private Boolean _hasUseColorOnlyBtn;
        private Boolean _hasAlignBtn;
        private Boolean _hasNoSkipBtn;
        private Boolean _hasFixBtn;
        private Boolean _hasNoLaterBtn;
        private Boolean _hasYesAlignBtn;
        private Boolean _hasYesRetryBtn;
        private Boolean _hasContinueBtn;
        private Boolean _hasClaimMyRewardBtn;
        private Boolean _hasNoThankYouBtn;
        private Boolean _hasNextBtn;

        private uint _displayFlags;
        private IORefRec.availButtons _primaryBtn;
    }
}
