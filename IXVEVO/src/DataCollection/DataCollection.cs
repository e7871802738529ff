/*
 * Turns UI clicks, screen views, print queues and other typed details into events and publishes
 * each on the CdmEvent channel, together with valve controller metadata for the app, account and
 * selected printer. Initialize and the login and printer-change handlers keep that metadata and a
 * shared ValueStore current, and the UI and detail send methods first check AppUsageDataOptin. The
 * three Filter methods turn the shared service's callbacks into awaitable calls capped at five
 * seconds. A USB path reads a printer's identification postcard, bootstraps its identity,
 * registers the printer and stores per-device flags in app settings, so setup and consent checks
 * are not repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.ExtensionsVm;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.PaaS;
using System.Threading;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.PrinterInformation;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.Jarvis.DeviceSvcs.CdmTelemetryTypes;
using static IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer;

namespace IXVEVO.DataCollection
{
	using static IXVEVO.Jarvis.DataCollection.DataCollectionService.ControlledData;

	public partial class DataCollection : IDataCollectionServiceConfigurationProvider, IDeviceDataValveClient
	{
		/// <summary>
		/// Fixed event template per ClickEvent. ClickEventAction sends nothing for a click that has
		/// no entry here.
		/// </summary>
		private readonly Dictionary<ClickEvent, DataCollectionService.SimpleUiEvent> _clickEventDataMap;

		/// <summary>
		/// Maps command analytics labels to click events. It is static and filled once in the
		/// static constructor, so every instance shares it.
		/// </summary>
		private static Dictionary<string, ClickEvent> _clickEventAnalyticsDataMap;

		/// <summary>
		/// UI event templates keyed by page name, each describing a ScreenDisplayed action for that
		/// page.
		/// </summary>
		private readonly Dictionary<string, DataCollectionService.SimpleUiEvent> _screenDisplayedEventDataMap;

		/// <summary>
		/// Schema identifier sent with each event of a category. GetTelemetrySchemas throws for a
		/// category that is not listed here.
		/// </summary>
		private readonly Dictionary<CDMTelemetryEventCategory, string> _simpleUIschemasDataMap;

		/// <summary>
		/// Version text stamped onto typed event details before they are converted. It has no
		/// simpleUi entry; simpleUi events carry their own fixed version from
		/// CreateSimpleUiCDMEventData.
		/// </summary>
		private readonly Dictionary<CDMTelemetryEventCategory, string> _simpleUIschemasVersionMap;

		/// <summary>
		/// Cached service configuration. It is built on the first read of
		/// DataCollectionServiceConfiguration and rebuilt while its ingress client id is null or
		/// empty.
		/// </summary>
		private Configuration _configuration;

		private IDeveloperSettings _developerSettings;

		private ILogHelper _logHelper;

		private string _appId;

		private string _ingressClientId;

		private string _valveClientId;

		private string _assetUnit;

		private string _assetType;

        private string _currentScreen;

		private string _currentFlow;

		/// <summary>
		/// Server stack chosen by GetStack from the current server convention.
		/// </summary>
		private Configuration.Stack _stack;

		/// <summary>
		/// Metadata attached to every published event and passed to the filter calls. Initialize,
		/// SetupLoginHandler, LoginChangedHandler and PrinterChangedAction each replace it with a
		/// new object.
		/// </summary>
		private DataCollectionService.ValveControllerMetaData _valveControllerMetaData;

		private ValueStoreService _valueStoreService;

		/// <summary>
		/// Shared ValueStore instance. It receives the reserved keys for app instance id, program
		/// level, correlation id and selected printer.
		/// </summary>
		private ValueStore _valueStore;

		private string _acctIdDefault;

		/// <summary>
		/// Account user id from the logon service, null while logged out.
		/// DataCollectionServiceAccountId returns it.
		/// </summary>
		private string _acctId;

		/// <summary>
		/// Set only when Initialize receives a usable app id.
		/// </summary>
		private bool _initialized;

		private string _lastError;

		private string _stratusId;

		/// <summary>
		/// Static, so one lock serializes login changes across all instances of this class.
		/// </summary>
		private static readonly AsyncLock _loginLock;

		public List<Dictionary<object, object>> SimpleUiEventDataArray;

		public List<Dictionary<object, object>> PerformanceEventDataArray;

		private Subscriber _subscriber;

		/// <summary>
		/// Postcard text set by the identification callback in PerformInitForCDMOverUsb and handed
		/// to PerformRegistrationStep1.
		/// </summary>
		private string _postcard;

		/// <summary>
		/// Entity configuration returned by the identity bootstrap. It is sent back to the printer
		/// as the postcard acknowledgement.
		/// </summary>
		private string _entityConfig;

		private List<string> _subscriptionIds;

        //Print Queue Retrival
        public void CreatePrintQueueInfoTemeletry(IList<DiscoveredDevice> devices)
        {

            // Builds one PrintQueueInfo per discovered device and sends them all in a single
            // printQueueInfo telemetry call. devices must not be null, and each device needs at
            // least one SystemDevices entry because index 0 is read. An empty list still reaches
            // SendCDMTelemetryEventDetails and is published as an empty event list.
            _logHelper?.LogEnter();

            List<PrintQueueInfo> printQueues = new List<PrintQueueInfo>();

            foreach (DiscoveredDevice device in devices)
            {

                PrintQueueInfo printQueue = new PrintQueueInfo();

                if (device.Uuid != null && !String.IsNullOrEmpty(device.Uuid))
                {
                    try
                    {
                        int uuidColonIndex = device.Uuid.LastIndexOf(':');
                        string uuidOnly = uuidColonIndex >= 0 ? device.Uuid.Substring(uuidColonIndex + 1) : device.Uuid;

                        if (TrackerSingleton.Instance != null)
                        {
                            Guid systemDevicesGuid = new Guid(uuidOnly);
                            var id = TrackerSingleton.Instance.ToBiid(systemDevicesGuid);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                
                // A device with a null or empty Uuid gets a fixed constant instead, so DevUuid is
                // never empty.
                printQueue.DevUuid = !String.IsNullOrEmpty(device.Uuid) ? device.Uuid : "00000000-0000-0000-0000-000000000000";
                printQueue.PrintQueueContainerId = device.SystemDevices[0].ContainerId;
                printQueue.PrintQueueModelName = device.ModelName;
                printQueue.PrintQueueManufacturer = device.Manufacturer;


                // The connection type is chosen in priority order: network, then USB, then
                // Bluetooth. A device that reports none leaves the property at its default value.
                if (device.IsNetworkConnected)
                {
                    printQueue.PrintQueueConnectionType = PrintQueueInfoPrintQueueConnectionType.Network;
                }
                else if(device.IsUsbConnected)
                {
                    printQueue.PrintQueueConnectionType = PrintQueueInfoPrintQueueConnectionType.Usb;
                }
                else if (device.IsBluetoothConnected)
                {
                    printQueue.PrintQueueConnectionType = PrintQueueInfoPrintQueueConnectionType.Bluetooth;
                }

                //set printqueue attr
                printQueue.IsPrintQueueOnline = device.IsOnline;
                // Driver version, port monitor and default flag are fixed values here; they are
                // not read from the device.
                printQueue.PrintQueueDriverVersion = "";
                printQueue.PrintQueuePortMon = PrintQueueInfoPrintQueuePortMon.Prl;

                printQueue.IsPrintQueueDefault = false;

                printQueues.Add(printQueue);

            }

            
            // The list goes through the same opt-in check and schema version stamping as any other
            // typed detail.
            SendCDMTelemetryEventDetails(printQueues, CDMTelemetryEventCategory.printQueueInfo);

            _logHelper?.LogExit();

        }

        /// <summary>
        /// Reads and writes the stored app id. Initialize assigns it only when the id passes its
        /// check, but this setter stores any value and does not refresh the ValueStore or the
        /// metadata.
        /// </summary>
        public string AlpacaId
		{
			get
			{
				return _appId;
			}
			set
			{
				_appId = value;
			}
		}

		public string CurrentScreen
		{
			get
			{
				return _currentScreen;
			}
			set
			{
				_currentScreen = value;
			}
		}

		public string CurrentFlow
		{
			get
			{
				return _currentFlow;
			}
			set
			{
				_currentFlow = value;
			}
		}

		public string LastError()
		{
			return _lastError;
		}

		public bool Initialized()
		{
			return _initialized;
		}

		/// <summary>
		/// Created in Initialize from the app name and reused on later calls. It is null until
		/// then, and the UI and detail send methods use ?. so they publish nothing in that state.
		/// </summary>
		public Publisher Publisher { get; private set; }

		public IDeveloperSettings DeveloperSettings
		{
			get
			{
				return _developerSettings;
			}
			set
			{
				_developerSettings = value;
			}
		}

		/// <summary>
		/// Supplies the device operation and connected services for the USB setup and consent
		/// checks. The methods that need it return false or null when it is unset.
		/// </summary>
		public IDeviceManager DeviceManager { get; set; }

		/// <summary>
		/// Store for the per-device flags and the consent URL setting. When it is null, the flag
		/// getters report false, the setters report not saved, and the consent URL is null.
		/// </summary>
		public IAppSettings AppSettings { get; set; }

		/// <summary>
		/// Passed to SaveAppSetting with every flag that is written.
		/// </summary>
		public string VersionString { get; set; }

		/// <summary>
		/// Fills the lookup maps used by the send methods, sets state defaults and registers this
		/// instance as the shared service's configuration provider. No account, app id or publisher
		/// exists until Initialize runs.
		/// </summary>
		public DataCollection()
		{
			// Entries with an empty ControlName, such as OrderDetails and CompleteSetup, get it
			// filled in ClickEventAction from the PaaS order passed with the click.
			_clickEventDataMap = new Dictionary<ClickEvent, DataCollectionService.SimpleUiEvent>
			{
				{
					ClickEvent.AddPrinter,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlButtonClicked}", "Home", "AddPrinter-v01", "/", null, "AddPrinter", null, null)
				},
				{
					ClickEvent.InstantInkTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "InstantInk-v01", "/", null, "InstantInkTile", null, null)
				},
				{
					ClickEvent.SuppliesTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "GetSupplies-v01", "/", null, "GetSuppliesTile", null, null)
				},
				{
					ClickEvent.PrintablesTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "Printables-v01", "/", null, "PrintablesTile", null, null)
				},
				{
					ClickEvent.ShortcutsTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "Shortcuts-v01", "/", null, "ShortcutsTile", null, null)
				},
				{
					ClickEvent.SoftFaxTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "MobileFax-v01", "/", null, "MobileFaxTile", null, null)
				},
				{
					ClickEvent.PrintPhotosTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "Print-v01", "/", null, "PrintPhotosTile", null, null)
				},
				{
					ClickEvent.PrintDocumentsTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "Print-v01", "/", null, "PrintDocumentsTile", null, null)
				},
				{
					ClickEvent.ScanTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "Scan-v01", "/", null, "ScanTile", null, null)
				},
				{
					ClickEvent.HelpTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "HelpCenter-v01", "/", null, "HelpAndSupportTile", null, null)
				},
				{
					ClickEvent.SettingsTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "PrinterSettings-v01", "/", null, "PrinterSettingsTile", null, null)
				},
				{
					ClickEvent.SmartClickTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "Print-v01", "/", null, "PrintTile", "SmartClick", null)
				},
				{
					ClickEvent.ScanPrintButton,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Preview", "Print-v01", "/", null, "PrintButton", null, null)
				},
				{
					ClickEvent.PrintButton,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "PrintPreview", "Print-v01", "/", null, "PrintButton", null, null)
				},
				{
					ClickEvent.PaasCard,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ModuleDisplayed}", "Carousel", "PaasOrderTracking-v01", "/Home/", "OrderPlaced", null, null, null)
				},
				{
					ClickEvent.OrderDetails,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlHyperLinkClicked}", "Carousel", "PaasOrderTracking-v01", "/Home/", "", "", null, null)
				},
				{
					ClickEvent.CompleteSetup,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlHyperLinkClicked}", "Carousel", "PaasOrderTracking-v01", "/Home/", "", "", null, null)
				},
				{
					ClickEvent.FeatureUnavailable,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ModalWindowDisplayed}", "FeatureNotAvailable", "PaasOrderTracking-v01", "/Home/", "", null, null, null)
				},
				{
					ClickEvent.FeatureUnavailableOk,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlButtonClicked}", "FeatureNotAvailable", "PaasOrderTracking-v01", "/Home/", "", "Done", null, null)
				},
                { ClickEvent.DynamicSupplyTile, new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "DynamicSupplies-v01", "/", "", "DynamicSuppliesTile", null, null) },
                { ClickEvent.DynamicSupplyTileDisplayed, new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlDisplayed}", "Home", "DynamicSupplies-v01", "/", "", "DynamicSuppliesTile", null, null) },
                {
					ClickEvent.GetSupportButton,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlButtonClicked}", "Carousel", "GetSupport-v01", "/Home/", "", "GetSupport", null, null)
				},
				{
					ClickEvent.GetSupportDiagnoseAndFix,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlHyperLinkClicked}", "GetSupportPage", "DiagnoseAndFix-v01", "/", "", null, null, null)
				},
				{
					ClickEvent.GetSupportMorehelp,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlHyperLinkClicked}", "GetSupportPage", "GetMoreHelpLink-v01", "/", "", "", null, null)
				},
				{
					ClickEvent.CloudScansTile,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlTileClicked}", "Home", "HpCloudScans-v01", "/", "", "", null, null)
				},
				{
					ClickEvent.ODErrorScreen,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ScreenDisplayed}", "GenericError", "HardwareSetup-v01", "/", null, null, null, null)
				},
				{
					ClickEvent.ODErrorExitSetupButton,
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ControlButtonClicked}", "GenericError", "HardwareSetup-v01", "/", null, "ExitSetupButton", null, null)
				}
			};
			_screenDisplayedEventDataMap = new Dictionary<string, DataCollectionService.SimpleUiEvent>
			{
				{
					"MainPage",
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ScreenDisplayed}", "Home", null, "/", null, null, null, null)
				},
				{
					"ScanResultsMain",
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ScreenDisplayed}", "Preview", "Scan-v01", "/", null, null, null, null)
				},
				{
					"FilePickerIppPreview",
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ScreenDisplayed}", "PrintPreview", "Print-v01", "/", null, null, null, null)
				},
				{
					"DevicePickerPage",
					new DataCollectionService.SimpleUiEvent($"{SimpleUiAction.ScreenDisplayed}", "DevicePicker", null, "/", null, null, null, null)
				}
			};
			// Every category that can be sent needs an entry here, because GetTelemetrySchemas
			// throws otherwise.
			_simpleUIschemasDataMap = new Dictionary<CDMTelemetryEventCategory, string>
			{
				{
					CDMTelemetryEventCategory.simpleUi,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.simpleUi.version.1"
				},
				{
					CDMTelemetryEventCategory.scanAcquireTask,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.scanAcquireTask.version.1"
				},
				{
					CDMTelemetryEventCategory.classicLedm,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.classicLedm.version.1"
				},
				{
					CDMTelemetryEventCategory.printBasicTask,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.printBasicTask.version.1"
				},
				{
					CDMTelemetryEventCategory.imageAcquireTask,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.imageAcquireTask.version.1"
				},
				{
					CDMTelemetryEventCategory.printerDiscoveryList,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.printerDiscoveryList.version.1"
				},
				{
					CDMTelemetryEventCategory.hpcLoginSummary,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.hpcLoginSummary.version.1"
				},
				{
					CDMTelemetryEventCategory.printQueueInfo,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.printQueueInfo.version.1"
				},
				{
					CDMTelemetryEventCategory.smartTaskSummary,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.smartTaskSummary.version.1"
				},
				{
					CDMTelemetryEventCategory.simpleTask,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.simpleTask.version.1"
				},
				{
					CDMTelemetryEventCategory.deviceSetupSummary,
					"com.hp.cdm.domain.telemetry.type.eventDetail.category.deviceSetupSummary.version.1"
				}
			};
			// simpleTask is the only category whose version has a pre-release suffix.
			_simpleUIschemasVersionMap = new Dictionary<CDMTelemetryEventCategory, string>
			{
				{
					CDMTelemetryEventCategory.scanAcquireTask,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.classicLedm,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.printBasicTask,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.imageAcquireTask,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.printerDiscoveryList,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.hpcLoginSummary,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.printQueueInfo,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.smartTaskSummary,
					"1.0.0"
				},
				{
					CDMTelemetryEventCategory.simpleTask,
					"1.0.0-alpha.1"
				},
				{
					CDMTelemetryEventCategory.deviceSetupSummary,
					"1.0.0"
				}
			};
			_currentScreen = "Unknown";
			_currentFlow = string.Empty;
			_lastError = string.Empty;
			SimpleUiEventDataArray = new List<Dictionary<object, object>>();
			PerformanceEventDataArray = new List<Dictionary<object, object>>();
			_subscriber = Subscriber.Create();
			_subscriptionIds = new List<string>();
			DataCollectionService.Shared.ConfigurationProvider = this;
			_valueStoreService = new ValueStoreService();
			_valueStore = ValueStore.Shared;
		}

		/// <summary>
		/// Stores the client ids and asset values, then picks the server stack. It accepts appId
		/// only when appId is not blank and differs from the text form of Guid.Empty. Only then
		/// does it write the app instance id, build the metadata, hook login changes and mark the
		/// instance initialized. Timing data is recorded in either case.
		/// </summary>
		public void Initialize(string appId, string ingressClientId, string valveClientId, string assetUnit, string assetType, IDeveloperSettings devSettings, ILogHelper logHelper = null)
		{
			logHelper?.LogEnter(() => "appId: " + appId + ", ingressClientId: " + ingressClientId + ", valveClientId: " + valveClientId);
            if (TrackerSingleton.Instance != null)
            {
                // The start time goes into the shared LocalContext, so TrackToPepto, called at the
                // end, sends start and end together before clearing the context.
                TrackerSingleton.Instance.LocalContext["Start_InitializeDc"] = $"{DateTime.Now:O}";
            }
			// An existing publisher is reused, so repeated Initialize calls keep one publisher id.
			// PublishPrebuiltCdmNotifications subscribes against that id.
			Publisher = (Publisher ?? Publisher.Create(CommonConventionsPerServer.Singleton.AppName));
			_ingressClientId = ingressClientId;
			_stack = GetStack();
			_valveClientId = valveClientId;
			_assetUnit = assetUnit;
			_assetType = assetType;
			_developerSettings = devSettings;
			// Calls before this line use the logHelper parameter directly because _logHelper is
			// still unset; until it is set, every _logHelper call is skipped by ?.
			_logHelper = logHelper;
			Guid allZeroesAlpaceId = Guid.Empty;
			if (!string.IsNullOrWhiteSpace(appId) && allZeroesAlpaceId.ToString() != appId)
			{
				_appId = appId;
				UpdateAppInstanceId(_appId);
				// Metadata without account fields comes first. SetupLoginHandler replaces it with
				// the account and stratus ids when the logon service exists.
				_valveControllerMetaData = new DataCollectionService.ValveControllerMetaData(_assetUnit, null, _appId, null, _assetType, null, null, null, null, null);
				SetupLoginHandler();
				_initialized = true;
			}
			else
			{
				_logHelper?.LogError("***AlpacaId is all zeros***", enableHub: true);
			}
            // Not awaited, so Initialize returns while the timing data is still being sent.
            TrackToPepto(false);
            _logHelper?.LogExit();
		}

		/// <summary>
		/// Reads the current user and the stratus_id claim, then hooks LoginChangedMessage.
		/// Removing the handler before adding it keeps a single subscription when this runs more
		/// than once. If the logon service does not exist yet, nothing changes and the metadata
		/// stays without account fields.
		/// </summary>
		public void SetupLoginHandler()
		{
			_logHelper?.LogEnter();
			if (LogonServiceActive.Instance != null)
			{
				_acctId = LogonServiceActive.Instance.UserId;
				_stratusId = LogonServiceActive.Instance.GetAccessTokenClaim("stratus_id");
				LogonServiceActive.Instance.LoginChangedMessage -= LoginChangedHandler;
				LogonServiceActive.Instance.LoginChangedMessage += LoginChangedHandler;
				_valveControllerMetaData = new DataCollectionService.ValveControllerMetaData(_assetUnit, null, _appId, null, _assetType, _acctId, _stratusId, null, null, null);
			}
			else
			{
				_logHelper?.LogInfo(LogLevel.Info, "LogonServiceActive.Instance is still null");
			}
			_logHelper?.LogExit(() => "accountLoginId: " + _acctId + ", stratusUserId: " + _stratusId);
		}

		/// <summary>
		/// async void event handler, so nothing awaits it and its exceptions do not return to the
		/// raiser. It returns at once when the logon service is gone.
		/// </summary>
		public async void LoginChangedHandler(object sender, LoginChangedEventArgs e)
		{
            if (LogonServiceActive.Instance == null)
            {
                return;
            }

            _logHelper?.LogEnter(() => $"|Thr:{Environment.CurrentManagedThreadId}| type:{e?.Type}");
			string acctId = _acctId;
			string stratusId = _stratusId;
			bool logChng = false;
			// The static lock serializes overlapping login events, so each metadata rebuild sees
			// the field values left by the previous one.
			using (await _loginLock.LockAsync())
			{
				// Only LoggedIn and LoggedOut change state. Any other change type leaves the
				// account fields and the metadata as they were.
				if (e.Type == LoginChangedEventArgs.LoginChangeType.LoggedIn)
				{
					acctId = LogonServiceActive.Instance.UserId;
					stratusId = LogonServiceActive.Instance.GetAccessTokenClaim("stratus_id");
					logChng = true;
				}
				else if (e.Type == LoginChangedEventArgs.LoginChangeType.LoggedOut)
				{
					// Logging out clears both ids, so later events carry no account fields.
					acctId = null;
					stratusId = null;
					logChng = true;
				}
				if (logChng)
				{
					_acctId = acctId;
					if (stratusId != _stratusId)
					{
						_stratusId = stratusId;
					}
					_valveControllerMetaData = new DataCollectionService.ValveControllerMetaData(_assetUnit, null, _appId, null, _assetType, _acctId, _stratusId, null, null, null);
				}
			}
			_logHelper?.LogExit(() => $"|Thr:{Environment.CurrentManagedThreadId}| valveControllerMetaData: {JsonConvert.SerializeObject(_valveControllerMetaData)} loginChanged:{logChng}");
		}

		/// <summary>
		/// Stores the program level in lower case under the reserved key. programLevel must not be
		/// null because ToLowerInvariant is called on it. Example: Premium is stored as premium.
		/// </summary>
		public void UpdateOnEntitlementChange(string programLevel)
		{
			_logHelper?.LogEnter(() => "Set UserProgramLevel to ValueStore programLevel: " + programLevel);
            _valueStore.Put(new List<PutKeyValueOption> { new PutKeyValueOption(ReservedValueStoreKey.UserProgramLevel, programLevel.ToLowerInvariant()) });
			_logHelper?.LogExit();
		}

		/// <summary>
		/// Writes the id under the reserved AppInstanceId key. Initialize calls it with the
		/// accepted app id.
		/// </summary>
		public void UpdateAppInstanceId(string appInstanceId)
		{
			_logHelper?.LogEnter(() => "Set AppInstanceId to ValueStore AppInstanceId: " + appInstanceId);
            _valueStore.Put(new List<PutKeyValueOption> { new PutKeyValueOption(ReservedValueStoreKey.AppInstanceId, appInstanceId) });
			_logHelper?.LogExit();
		}

		/// <summary>
		/// ClickEventAction calls this with the appSessionId of an error-screen click.
		/// </summary>
		public void UpdateUcdeCorrelationId(string ucdeCorrelationId)
		{
			_logHelper?.LogEnter(() => "Set ValueStore UcdeCorrelationId to: " + ucdeCorrelationId);
            _valueStore.Put(new List<PutKeyValueOption> { new PutKeyValueOption(ReservedValueStoreKey.UcdeCorrelationId, ucdeCorrelationId) });
			_logHelper?.LogExit();
		}

		/// <summary>
		/// A selection is stored only when both values are present. If either is null or empty,
		/// both keys are removed, so a half-known printer never leaves one stale key behind.
		/// Exceptions are logged and not rethrown.
		/// </summary>
		public void UpdateOnSelectedPrinterChange(string productNumber = null, string uuid = null)
		{
			_logHelper?.LogEnter(() => "Set selected uuid and modelnumber to ValueStore uuid: " + uuid + " modelNumber:" + productNumber);
			try
			{
				// manipulate value store for product number and uuid with singleton.put
				if (!String.IsNullOrEmpty(productNumber) && !String.IsNullOrEmpty(uuid))
				{
                    _valueStore.Put(new List<PutKeyValueOption> { 
                        new PutKeyValueOption(ReservedValueStoreKey.SelectedPrinterUUID, uuid),
                        new PutKeyValueOption(ReservedValueStoreKey.SelectedPrinterModelNumber, productNumber) });
                    _logHelper?.LogInfo(LogLevel.Info, "data added to valueStore");
                }
				else
				{
                    // Results are mapped to success values only so they can be counted in the log
                    // line below.
                    var result1 = _valueStore.Remove(new List<object> { ReservedValueStoreKey.SelectedPrinterUUID }).Select(x => { return (x.IsSuccess) ? x.GetSuccessValue() : null; });
                    var result2 = _valueStore.Remove(new List<object> { ReservedValueStoreKey.SelectedPrinterModelNumber }).Select(x => { return (x.IsSuccess) ? x.GetSuccessValue() : null; });
                    _logHelper?.LogInfo(LogLevel.Verbose, () => $"ValueStore removed printer selected. uuid removed:{result1?.Count()} productnumber removed:{result2?.Count()}");
				}
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("", ex);
			}
			_logHelper?.LogExit();
		}

		/// <summary>
		/// Rebuilds the metadata with the new printer's uuid and updates the ValueStore selection.
		/// For a non-network printer with a WinUSB path, it also starts USB setup in the
		/// background. A null device clears both the selection and the uuid in the metadata.
		/// </summary>
		public void PrinterChangedAction(SmartAppDeviceDataContract device = null)
		{

            string productNumber = null;
			string uuid = null;
			if (device != null)
			{
				productNumber = device.ProductNumber;
                uuid = device.Uuid;
            }
			_logHelper?.LogEnter(() => "productNumber: " + productNumber + ", uuid: " + uuid);
			_valveControllerMetaData = new DataCollectionService.ValveControllerMetaData(_assetUnit, null, _appId, uuid, _assetType, _acctId, _stratusId, null, null, null);
			UpdateOnSelectedPrinterChange(productNumber, uuid);
			_logHelper?.LogInfo(LogLevel.Verbose, () => "valveControllerMetaData: " + JsonConvert.SerializeObject(_valveControllerMetaData));
            // Only non-network printers with a WinUSB instance path take this branch. The work
            // runs on Task.Run and is not awaited, so this method returns before setup finishes,
            // and setup errors are only logged.
            if (device != null && !device.IsNetworkConnected)
            {
                if (!String.IsNullOrWhiteSpace(device?.WinUsbDeviceInstancePath))
                {
                    _logHelper?.LogInfo(LogLevel.Info, "CDMOverUsb: USB printer check CDMOverUSB");
                    Task.Run(async delegate
                    {
                        try
                        {
                            // The stored CmdOverUsbInit flag makes setup run once per USB path. It
                            // is written only after PerformInitForCDMOverUsb succeeds, so a failed
                            // setup is tried again on the next printer change.
                            if (await CheckTelemetrySubscriptionSupported(device) && !device.IsSmbDevice)
                            {
                                bool succeeded = await GetCdmUsbInitSetting(device);
                                if (!succeeded)
                                {
                                    _logHelper?.LogInfo(LogLevel.Info, "CDMOverUsb: non-SMB USB printer initialize CDMOverUSB");
                                    if (await PerformInitForCDMOverUsb(device))
                                    {
                                        await SetCdmUsbInitSetting(device);
                                    }
                                }
                                else
                                {
                                    _logHelper?.LogInfo(LogLevel.Info, "CDMOverUsb: skip USB printer initialize CDMOverUSB");
                                }
                            }
                            else if (device.IsSmbDevice)
                            {
                                _logHelper?.LogInfo(LogLevel.Info, "CDMOverUsb: skip initialization on PrinterChanged for SMB");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logHelper?.LogException("CDMOverUsb: exception so skip USB printer initialize CDMOverUSB", ex);
                        }
                    });

                }
            }

            _logHelper?.LogExit();
		}

		/// <summary>
		/// Sends one simpleUi event for a click. It copies the click's template, adjusts screen
		/// mode, control name and aux parameters from cardType and optionalArg, and publishes the
		/// result with the current metadata. Nothing is sent when the user has not opted in (null
		/// counts as not) or when the click has no template. Exceptions are logged, not thrown.
		/// </summary>
		public void ClickEventAction(ClickEvent clickEvent, CardType cardType = CardType.Unknown, object optionalArg = null)
		{
			if (AgreementsPageViewModel.AppUsageDataOptin == true)
			{
				_logHelper?.LogEnter(() => $"ClickEvent: {clickEvent}, cardType: {cardType} optArg: {((optionalArg != null) ? "not null" : "null")}");
				try
				{
					if (_clickEventDataMap.ContainsKey(clickEvent))
					{
						string actionAuxParameters = "";
						// A copy of the map entry is used, so setting ScreenMode, ControlName or
						// ControlDetail does not carry into later clicks of the same event.
						DataCollectionService.SimpleUiEvent mapInfo = _clickEventDataMap[clickEvent];
						DataCollectionService.SimpleUiEvent uiInfo = new DataCollectionService.SimpleUiEvent(mapInfo.Action, mapInfo.ScreenName, mapInfo.Activity, mapInfo.ScreenPath, mapInfo.ScreenMode, mapInfo.ControlName, mapInfo.ControlDetail, null);
						// The Paas card type sets ScreenMode, but a PaaS order in optionalArg
						// overrides it below.
						if (cardType == CardType.Paas)
						{
							uiInfo.ScreenMode = cardType.ToString();
						}
						if (optionalArg is PaaSObject)
						{
							PaaSObject paaSObject;
							PaaSObject paasOrder = (paaSObject = optionalArg as PaaSObject);
							if (paaSObject != null)
							{
								// The order stage maps to ScreenMode: ORDER_PLACED gives
								// OrderPlaced, DELIVERED gives OrderArrived, and any other stage
								// gives Order followed by the stage name.
								if (paasOrder.Stage == PaaSObjectStage.ORDER_PLACED)
								{
									uiInfo.ScreenMode = "OrderPlaced";
								}
								else if (paasOrder.Stage == PaaSObjectStage.DELIVERED)
								{
									uiInfo.ScreenMode = "OrderArrived";
								}
								else
								{
									uiInfo.ScreenMode = "Order" + paasOrder.Stage;
								}
								// CompleteSetup names its control only for a delivered order.
								// Otherwise the error is logged and the event goes out with the
								// template's empty ControlName, which CreateSimpleUiCDMEventData
								// omits.
								if (clickEvent == ClickEvent.CompleteSetup)
								{
									if (paasOrder.Stage == PaaSObjectStage.DELIVERED)
									{
										uiInfo.ControlName = "CompleteSetup";
									}
									else
									{
										_logHelper?.LogError(() => $"Invalid Stage: {paasOrder.Stage} for clickEvent: {clickEvent}");
									}
								}
								else if (clickEvent == ClickEvent.OrderDetails)
								{
									// Links are checked in order, and a later match overwrites an
									// earlier one, so an order with both links is named by
									// whichever link comes last.
									foreach (Link_names link_name in paasOrder.Link_names)
									{
										if (link_name.Link_namesHref == Link_namesHref.Order_details)
										{
											uiInfo.ControlName = "OrderDetails";
										}
										if (link_name.Link_namesHref == Link_namesHref.Order_status)
										{
											uiInfo.ControlName = "TrackOrder";
										}
									}
								}
								// Aux parameters are built as a query string in which the first
								// present value has no leading &. Example: an empty Uuid,
								// Product_number P1 and Shipping_date D2 give
								// associatedDeviceProductNumber=P1&orderShippedDate=D2.
								actionAuxParameters = "";
								if (!string.IsNullOrEmpty(paasOrder.Uuid))
								{
									actionAuxParameters += "associatedDeviceUuid=" + paasOrder.Uuid;
								}
								if (!string.IsNullOrEmpty(paasOrder.Product_number))
								{
									actionAuxParameters += ((string.IsNullOrEmpty(actionAuxParameters)) ? ("associatedDeviceProductNumber=" + paasOrder.Product_number) : ("&associatedDeviceProductNumber=" + paasOrder.Product_number));
								}
								if (!string.IsNullOrEmpty(paasOrder.Date_of_purchase))
								{
									actionAuxParameters += ((string.IsNullOrEmpty(actionAuxParameters)) ? ("orderPlacedDate=" + paasOrder.Date_of_purchase) : ("&orderPlacedDate=" + paasOrder.Date_of_purchase));
								}
								if (!string.IsNullOrEmpty(paasOrder.Shipping_date))
								{
									actionAuxParameters += ((string.IsNullOrEmpty(actionAuxParameters)) ? ("orderShippedDate=" + paasOrder.Shipping_date) : ("&orderShippedDate=" + paasOrder.Shipping_date));
								}
							}
							else if (uiInfo.Activity != null && uiInfo.Activity.Contains("PaasOrderTracking"))
							{
								_logHelper?.LogError(() => $"A PaaS order was not provided for for clickEvent: {clickEvent}");
							}
						}
						else if (clickEvent == ClickEvent.ODErrorScreen || clickEvent == ClickEvent.ODErrorExitSetupButton)
						{
							if (optionalArg != null && optionalArg is JObject)
							{
								JObject paramDict = optionalArg as JObject;
								string reason = null;
								string appSessionId = null;
								string fwVersion = null;
								if (paramDict != null && paramDict.HasValues)
								{
									foreach (KeyValuePair<string, JToken> prop in paramDict)
									{
										if (prop.Key == "reason")
										{
											reason = prop.Value.ToString();
										}
										else if (prop.Key == "appSessionId")
										{
											appSessionId = prop.Value.ToString();
										}
										else if (prop.Key == "fwVersion")
										{
											fwVersion = prop.Value.ToString();
										}
									}
								}
								else
								{
									_logHelper?.LogInfo(LogLevel.Verbose, "no data");
								}
								// A reason produces errorCode=<reason>&fwVersion=<fwVersion>. A
								// missing fwVersion concatenates as empty, so reason E5 alone
								// gives errorCode=E5&fwVersion=.
								if (!string.IsNullOrWhiteSpace(reason))
								{
									actionAuxParameters = "errorCode=" + reason + "&fwVersion=" + fwVersion;
								}
								// The session id becomes the ValueStore correlation id; it is not
								// added to the event itself.
								if (!string.IsNullOrWhiteSpace(appSessionId))
								{
									UpdateUcdeCorrelationId(appSessionId);
								}
								else
								{
									_logHelper?.LogInfo(LogLevel.Verbose, "no appSessionId");
								}
							}
						}
						// Dynamic supply clicks take ControlDetail from a string argument. A
						// non-string argument becomes null through as, which drops controlDetail
						// from the event.
						if (clickEvent == ClickEvent.DynamicSupplyTile || clickEvent == ClickEvent.DynamicSupplyTileDisplayed)
						{
							if (optionalArg != null)
							{
								uiInfo.ControlDetail = (optionalArg as string);
							}
						}
						// The template's action text is parsed back to the enum for
						// CreateSimpleUiCDMEventData. On failure the error is logged and result
						// keeps the enum's default value.
						if (!Enum.TryParse<SimpleUiAction>(uiInfo.Action, out var result))
						{
							_logHelper?.LogError(() => "Failed to parse " + uiInfo.Action);
						}
						EventData data = new EventData();
						// valveControllerMetadata is null in the payload when no metadata has been
						// built yet.
						data.Add("valveControllerMetadata", _valveControllerMetaData?.ToDictionary());
						data.Add("events", new Dictionary<object, object>[1] { CreateSimpleUiCDMEventData(result, uiInfo.ScreenName, uiInfo.Activity, uiInfo.ScreenPath, uiInfo.ScreenMode, uiInfo.ControlName, uiInfo.ControlDetail, actionAuxParameters) });
						_logHelper?.LogInfo(LogLevel.Info, () => "SendUiEvent action:" + uiInfo.Action + ", screen:" + uiInfo.ScreenName + ", activity:" + uiInfo.Activity + ", Path:" + uiInfo.ScreenPath + ", mode:" + uiInfo.ScreenMode + ", control:" + uiInfo.ControlName + ", detail:" + uiInfo.ControlDetail + ", actionAuxParameters: " + actionAuxParameters + " ");
						Publisher?.Publish(JarvisDataCollectionEventName.CdmEvent, data);
					}
				}
				catch (Exception ex)
				{
					_logHelper?.LogException("", ex);
				}
				finally
				{
					_logHelper?.LogExit();
				}
				return;
			}
			_logHelper?.LogInfo(LogLevel.Verbose, "***AppUsageDataOptin null or false***");
		}

		/// <summary>
		/// Builds a single simpleUi event map. version 1.5.0, action and screenName are always
		/// present; each optional field appears only when non-empty. Example: ScreenDisplayed,
		/// screenName Home and screenPath / with nothing else give four keys: version, action,
		/// screenName and screenPath. The map is then wrapped with the simpleUi category and its
		/// schema id and converted to event data.
		/// </summary>
		public Dictionary<object, object> CreateSimpleUiCDMEventData(SimpleUiAction action, string screenName, string activity = null, string screenPath = null, string screenMode = null, string controlName = null, string controlDetail = null, string actionAuxParameters = null)
		{
			Dictionary<object, object> schemaObjects = new Dictionary<object, object>
			{
				{ "version", "1.5.0" },
				{ "action", action.ToString() },
				{ "screenName", screenName }
			};
			if (!string.IsNullOrEmpty(activity))
			{
				schemaObjects.Add("activity", activity);
			}
			if (!string.IsNullOrEmpty(screenPath))
			{
				schemaObjects.Add("screenPath", screenPath);
			}
			if (!string.IsNullOrEmpty(screenMode))
			{
				schemaObjects.Add("screenMode", screenMode);
			}
			if (!string.IsNullOrEmpty(controlName))
			{
				schemaObjects.Add("controlName", controlName);
			}
			if (!string.IsNullOrEmpty(controlDetail))
			{
				schemaObjects.Add("controlDetail", controlDetail);
			}
			if (!string.IsNullOrEmpty(actionAuxParameters))
			{
				schemaObjects.Add("actionAuxParams", actionAuxParameters);
			}
			return new DataCollectionService.DataValveCDMEvent(schemaObjects, CDMTelemetryEventCategory.simpleUi.ToString(), GetTelemetrySchemas(CDMTelemetryEventCategory.simpleUi)).ToEventData();
		}

		/// <summary>
		/// Sends the event immediately through SendSimpleUiEventAction; it does not add it to
		/// SimpleUiEventDataArray. With addAndSend it also asks the shared service to flush its
		/// accumulator afterwards. The opt-in check runs here and again inside
		/// SendSimpleUiEventAction.
		/// </summary>
		public void AddToSimpleUiEventDataArray(SimpleUiAction action, string screenName, string activity = null, string screenPath = "/", string screenMode = null, string controlName = null, string controlDetail = null, string actionAuxParameters = null, bool performanceTracking = true, bool addAndSend = false)
		{
			if (AgreementsPageViewModel.AppUsageDataOptin == true)
			{
				SendSimpleUiEventAction(action, screenName, activity, screenPath, screenMode, controlName, controlDetail, actionAuxParameters);
                if (addAndSend)
				{
					_logHelper?.LogInfo(LogLevel.Info, "calling FlushAccumulator");
					DataCollectionService.Shared.FlushAccumulator();
				}
				return;
			}
			_logHelper?.LogInfo(LogLevel.Verbose, "***AppUsageDataOptin null or false***");
		}

		/// <summary>
		/// Publishes the whole list as the events of one CdmEvent with the current metadata. The
		/// event count is logged before the opt-in check, so it is logged even when nothing is
		/// sent.
		/// </summary>
		public void BatchSendSimpleUiEventAction(List<Dictionary<object, object>> eventDataArray)
		{
			_logHelper?.LogInfo(LogLevel.Info, () => $"Total events count to Publish: {eventDataArray.Count}");
			if (AgreementsPageViewModel.AppUsageDataOptin == true)
			{
				try
				{
					EventData data = new EventData();
					data.Add("valveControllerMetadata", _valveControllerMetaData?.ToDictionary());
					data.Add("events", eventDataArray);
					Publisher?.Publish(JarvisDataCollectionEventName.CdmEvent, data);
				}
				catch (Exception ex)
				{
					_logHelper?.LogException("", ex);
				}
				finally
				{
					_logHelper?.LogExit();
				}
			}
			else
			{
				_logHelper?.LogExit("***AppUsageDataOptin null or false***");
			}
		}

		/// <summary>
		/// Turns a command analytics label into a click event and records it. AddPrinter always
		/// uses CardType.AddPrinter, whatever was passed, and labels missing from the static map
		/// give Unknown. The click is dispatched through DataCollector.Instance, not necessarily
		/// through this instance.
		/// </summary>
		public void TrackForDataCollection(string commandAnalyticsLabel, CardType cardType = CardType.Unknown)
		{
			_logHelper?.LogEnter(() => "label: " + commandAnalyticsLabel + " ");
			if (!string.IsNullOrEmpty(commandAnalyticsLabel))
			{
				ClickEvent clickEvent = MapAnalyticsLabelToClickEvent(commandAnalyticsLabel);
				if (clickEvent == ClickEvent.AddPrinter)
				{
					cardType = CardType.AddPrinter;
				}
				// A click event whose value is zero is not dispatched.
				if (clickEvent != 0)
				{
					DataCollector.Instance.ClickEventAction(clickEvent, cardType);
				}
				_logHelper?.LogInfo(LogLevel.Info, () => $"ClickEventAction {commandAnalyticsLabel} mapped to {clickEvent}");
			}
			_logHelper?.LogExit();
		}

		/// <summary>
		/// Publishes one simpleUi event built from the arguments. It has the same opt-in check and
		/// error logging as ClickEventAction but no template lookup; InitCdmTelemetry uses it for
		/// its error screen.
		/// </summary>
		public void SendSimpleUiEventAction(SimpleUiAction action, string screenName, string activity = null, string screenPath = "/", string screenMode = null, string controlName = null, string controlDetail = null, string actionAuxParameters = null)
		{
			if (AgreementsPageViewModel.AppUsageDataOptin == true)
			{
				try
				{
					EventData data = new EventData();
					data.Add("valveControllerMetadata", _valveControllerMetaData?.ToDictionary());
					data.Add("events", new Dictionary<object, object>[1] { CreateSimpleUiCDMEventData(action, screenName, activity, screenPath, screenMode, controlName, controlDetail, actionAuxParameters) });
					_logHelper?.LogInfo(LogLevel.Info, () => $"SendUiEvent action:{action}, screen:{screenName}, activity:{activity}, " + "Path:" + screenPath + ", mode:" + screenMode + ", control:" + controlName + ", detail:" + controlDetail + ", actionAuxParameters: " + actionAuxParameters + " ");
					Publisher?.Publish(JarvisDataCollectionEventName.CdmEvent, data);
				}
				catch (Exception ex)
				{
					_logHelper?.LogException("", ex);
				}
				finally
				{
					_logHelper?.LogExit();
				}
				return;
			}
			_logHelper?.LogInfo(LogLevel.Verbose, "***AppUsageDataOptin null or false***");
		}

		/// <summary>
		/// Sends typed event details, either one object or an IList of them, as one CdmEvent. Each
		/// item's Version property is set from the category before its properties are turned into a
		/// map. The argument is dynamic, so an object without a settable Version fails at run time;
		/// that failure is caught and logged.
		/// </summary>
		public void SendCDMTelemetryEventDetails(dynamic eventDetails, CDMTelemetryEventCategory category)
		{
            // classicLedm details are dropped before the opt-in check, whatever the user chose.
            if (category == CDMTelemetryEventCategory.classicLedm)
            {
                _logHelper?.LogInfo(LogLevel.Info, () => "***skipping classicLedm for Prod***");
                return;
            }

            if (AgreementsPageViewModel.AppUsageDataOptin == true)
			{
				try
				{
					List<Dictionary<object, object>> eventList = new List<Dictionary<object, object>>();
					// A list is unrolled into one event per element. Anything else, including an
					// enumerable that is not an IList, is treated as a single object.
					if (eventDetails is System.Collections.IEnumerable && eventDetails is System.Collections.IList)
					{
						foreach (dynamic it in eventDetails)
						{
							it.Version = GetTelemetrySchemasVersion(category);
							eventList.Add(CreateCDMTelemetryEventDetails(it, category));
						}
					}
					else
					{
						eventDetails.Version = GetTelemetrySchemasVersion(category);
						eventList.Add(CreateCDMTelemetryEventDetails(eventDetails, category));
					}
					EventData data = new EventData();
					data.Add("valveControllerMetadata", _valveControllerMetaData?.ToDictionary());
					data.Add("events", eventList);
					_logHelper?.LogInfo(LogLevel.Info, () => $"SendCDMTelemetryEventDetails values:{eventDetails}");
					Publisher?.Publish(JarvisDataCollectionEventName.CdmEvent, data);
				}
				catch (Exception e)
				{
					_logHelper?.LogException("", e);
				}
				finally
				{
					_logHelper?.LogExit();
				}
				return;
			}
			_logHelper?.LogInfo(LogLevel.Verbose, "***AppUsageDataOptin null or false***");
		}

		/// <summary>
		/// Flattens an object's public properties into a map keyed by FirstCharToLower of each
		/// property name. Enum values become their names, and string values are lower-cased except
		/// AppFlowScreenName. Null properties are left out and logged, and other values such as
		/// booleans are stored unchanged. Example: PrintQueueConnectionType Network becomes the
		/// string network.
		/// </summary>
		private Dictionary<object, object> CreateCDMTelemetryEventDetails(dynamic schemaObjects, CDMTelemetryEventCategory eventCategory)
		{
			Dictionary<object, object> dictionary = new Dictionary<object, object>();
			foreach (System.Reflection.PropertyInfo item in schemaObjects.GetType().GetProperties())
			{
				object val = item.GetValue(schemaObjects);
				if (item.PropertyType.IsEnum)
				{
					val = val.ToString();
				}
				if (val is string && item.Name != "AppFlowScreenName")
				{
					dictionary[item.Name.FirstCharToLower()] = val.ToString().ToLower();
				}
				else if (val != null)
				{
					dictionary[item.Name.FirstCharToLower()] = val;
				}
				else
				{
					_logHelper?.LogInfo(LogLevel.Info, () => string.Format("{0} has value: {1}", item.Name, val));
				}
			}
			return new DataCollectionService.DataValveCDMEvent(dictionary, eventCategory.ToString(), GetTelemetrySchemas(eventCategory)).ToEventData();
		}

		/// <summary>
		/// Stamps the end time into the tracker's LocalContext, plus an error marker when error is
		/// true. It then sends the context as timing data and clears it, so the next Initialize
		/// starts fresh. It does nothing when no tracker exists.
		/// </summary>
		public async Task TrackToPepto(bool error)
		{
            if (TrackerSingleton.Instance != null)
            {
                TrackerSingleton.Instance.LocalContext["End_InitializeDc"] = $"{DateTime.Now:O}";
                if (error)
                {
                    TrackerSingleton.Instance.LocalContext["ErrorInitializeDc"] = "IngressIdBlank";
                }
                // The whole LocalContext is sent, so the start time recorded by Initialize goes
                // out in the same call as the end time.
                await TrackerSingleton.SendTimingData(TrackerSingleton.Instance.AppFlow, "", "MainPage", "InitializeDc", TrackerSingleton.Instance.LocalContext, TrackerSingleton.Instance.AppDeviceModelName, _logHelper);
                TrackerSingleton.Instance.LocalContext.Clear();
            }
		}

		/// <summary>
		/// Built lazily and rebuilt while the cached client id is missing, so a configuration
		/// object is always returned. If Initialize has not supplied an ingress client id, the
		/// error is reported through TrackToPepto and the client ids come from the server
		/// conventions instead.
		/// </summary>
		public Configuration DataCollectionServiceConfiguration
		{
			get
			{
				if (_configuration?.dataIngress.clientId == null || string.IsNullOrEmpty(_configuration?.dataIngress.clientId))
				{
					if (_ingressClientId == null)
					{
						// Not awaited, so the getter continues while the timing data is sent.
						TrackToPepto(error: true);
						_stack = GetStack();
						_ingressClientId = CommonConventionsPerServer.Singleton.JARVIS_TM_CLIENT_ID;
						_valveClientId = CommonConventionsPerServer.Singleton.DATAVALVE_CLIENT_ID;
					}
					// The batching values set in the initializer repeat the last four constructor
					// arguments.
					_configuration = new Configuration(_stack, _stack, _ingressClientId, _valveClientId, null, null, 86400, 1000, 7200, 250u, 10u, 300u, 60u)
					{
						IsVerboseLoggingEnabled = true,
						AllowQueue = true,
						AllowBatching = true,
						BatchingMaximumEventPerNotification = 250u,
						BatchingMinimumEventPerNotification = 10u,
						BatchingMaximumEventAge = 300u,
						BatchingEvaluationFrequency = 60u
					};
				}
				return _configuration;
			}
		}

		/// <summary>
		/// Null while no user is logged in.
		/// </summary>
		public string DataCollectionServiceAccountId()
		{
			return _acctId;
		}

		/// <summary>
		/// Runs CDM trees, keyed by their gun, through the shared service's filter and returns the
		/// filtered trees keyed the same way. The callback is awaited through a semaphore for at
		/// most five seconds. On timeout or exception the caller gets the empty dictionary created
		/// here, unless the callback has already replaced it. A service answer with no results
		/// becomes null through ConvertResultToDictionary.
		/// </summary>
		public async Task<Dictionary<string, string>> FilterCDMTrees(Dictionary<string, string> cdmObjects, string deviceId)
		{
			// Starts at zero so that WaitAsync blocks until the callback releases it.
			SemaphoreSlim filterCdmDone = new SemaphoreSlim(0, 1);
			Dictionary<string, string> result = new Dictionary<string, string>();
			try
			{
				_logHelper?.LogInfo(LogLevel.Debug, () => "Input: " + JsonConvert.SerializeObject(cdmObjects));
				// Each key/value pair becomes a CDMObject, with the key as TreeGun and the value
				// as Tree. The callback maps the filtered objects back the same way.
				await DataCollectionService.Shared.FilterCDMTrees(cdmObjects.Select((KeyValuePair<string, string> kv) => new DataCollectionService.CDMObject
				{
					TreeGun = kv.Key,
					Tree = kv.Value
				}).ToArray(), _valveControllerMetaData, delegate (ResultType<DataCollectionService.CDMObject>[] filtered)
				{
					// Replaces result with the converted filter output and releases the semaphore
					// to end the wait early.
					_logHelper?.LogInfo(LogLevel.Debug, () => $"filtered :{filtered?.Any()}");
					result = ConvertResultToDictionary(filtered, (DataCollectionService.CDMObject val) => val.TreeGun, (DataCollectionService.CDMObject val) => val.Tree);
					filterCdmDone.Release();
				});
				// 5000 ms limit. Whatever result holds when the wait ends is what gets returned.
				await filterCdmDone.WaitAsync(5000);
				_logHelper?.LogInfo(LogLevel.Debug, () => "Output: " + JsonConvert.SerializeObject(result));
				_logHelper?.LogInfo(LogLevel.Debug, () => "valveControllerMetaData: " + JsonConvert.SerializeObject(_valveControllerMetaData));
			}
			catch (Exception e)
			{
				_logHelper?.LogException("", e);
			}
			finally
			{
				filterCdmDone.Release();
			}
			return result;
		}

		/// <summary>
		/// Same pattern as FilterCDMTrees, for LEDM trees keyed by resource URI instead of gun.
		/// </summary>
		public async Task<Dictionary<string, string>> FilterLEDMTrees(Dictionary<string, string> ledmObjects, string deviceId)
		{
			SemaphoreSlim filterDone = new SemaphoreSlim(0, 1);
			Dictionary<string, string> result = new Dictionary<string, string>();
			try
			{
				_logHelper?.LogInfo(LogLevel.Debug, () => "Input: " + JsonConvert.SerializeObject(ledmObjects));
				// Keys become ResourceUri and values become Tree.
				await DataCollectionService.Shared.FilterLEDMTrees(ledmObjects.Select((KeyValuePair<string, string> kv) => new DataCollectionService.LEDMObject
				{
					ResourceUri = kv.Key,
					Tree = kv.Value
				}).ToArray(), _valveControllerMetaData, delegate (ResultType<DataCollectionService.LEDMObject>[] filtered)
				{
					_logHelper?.LogInfo(LogLevel.Debug, () => $"filtered :{filtered?.Any()}");
					result = ConvertResultToDictionary(filtered, (DataCollectionService.LEDMObject val) => val.ResourceUri, (DataCollectionService.LEDMObject val) => val.Tree);
					filterDone.Release();
				});
				await filterDone.WaitAsync(5000);
				_logHelper?.LogInfo(LogLevel.Debug, () => "Output: " + JsonConvert.SerializeObject(result));
				_logHelper?.LogInfo(LogLevel.Debug, () => "valveControllerMetaData: " + JsonConvert.SerializeObject(_valveControllerMetaData));
			}
			catch (Exception e)
			{
				_logHelper?.LogException("", e);
			}
			finally
			{
				filterDone.Release();
			}
			return result;
		}

		/// <summary>
		/// Filters one printer response tree together with its request and printer details. It
		/// returns null without calling the service when href or tree is blank. Otherwise it waits
		/// up to five seconds for the callback, like the other filter methods.
		/// </summary>
		public async Task<Dictionary<string, string>> FilterPrinterTreeAsync(string hrefValue, string httpRequestMethodValue, string treeValue, string contentTypeValue, string makeAndModelValue, string productNumberValue, string skuIdentifier, string firmwareVersionValue, string cdmDiscoveryTreeValue, object metadata)
		{
			if (string.IsNullOrWhiteSpace(hrefValue) || string.IsNullOrWhiteSpace(treeValue))
			{
				return null;
			}
			// An explicit metadata argument takes precedence; the stored metadata is used only
			// when none is given. The argument is cast with as, so an object of any other type
			// reaches the service as null.
			if (metadata == null && _valveControllerMetaData != null)
			{
				metadata = _valveControllerMetaData;
			}
			SemaphoreSlim filterDone = new SemaphoreSlim(0, 1);
			Dictionary<string, string> result = new Dictionary<string, string>();
			try
			{
				_logHelper?.LogInfo(LogLevel.Debug, () => "Input: " + httpRequestMethodValue + " " + hrefValue + " " + contentTypeValue + " Tree:" + treeValue);
				await DataCollectionService.Shared.FilterPrinterTree(new PrinterRequest
				{
					Href = hrefValue,
					HttpRequestMethod = httpRequestMethodValue
				}, new PrinterResponse
				{
					Tree = treeValue,
					ContentType = contentTypeValue
				}, new PrinterInfo
				{
					MakeAndModel = makeAndModelValue,
					ProductNumber = productNumberValue,
					SkuIdentifier = skuIdentifier,
					FirmwareVersion = firmwareVersionValue,
					CdmDiscoveryTree = cdmDiscoveryTreeValue
				}, metadata as DataCollectionService.ValveControllerMetaData, delegate (ResultType<IXVEVO.Jarvis.DataCollection.platforms.shared.DataCollectionService.DataValve.FilteredObject>[] filtered)
				{
					_logHelper?.LogInfo(LogLevel.Debug, () => $"filtered :{filtered?.Any()}");
					result = ConvertResultToDictionary(filtered, (IXVEVO.Jarvis.DataCollection.platforms.shared.DataCollectionService.DataValve.FilteredObject val) => val.ResourceId, (IXVEVO.Jarvis.DataCollection.platforms.shared.DataCollectionService.DataValve.FilteredObject val) => val.Tree);
					filterDone.Release();
				});
				await filterDone.WaitAsync(5000);
				_logHelper?.LogInfo(LogLevel.Debug, () => "Output: " + JsonConvert.SerializeObject(result));
				_logHelper?.LogInfo(LogLevel.Debug, () => "valveControllerMetaData: " + JsonConvert.SerializeObject(metadata));
			}
			catch (Exception e)
			{
				_logHelper?.LogException("", e);
			}
			finally
			{
				filterDone.Release();
			}
			return result;
		}

		/// <summary>
		/// Clears the shared service's cache. Failures are logged and not rethrown.
		/// </summary>
		public void InvalidateCache()
		{
            try
            {
			    DataCollectionService.Shared.InvalidateCache();
            }
            catch (Exception e)
            {
                _logHelper?.LogException("", e);
            }
        }

		/// <summary>
		/// Asks the shared service for a printer's filters and reports them through two callbacks:
		/// setResult gets the raw result first, then setJsonData gets the JSON text or null. The
		/// returned flag is true for a success result, provided the callback has run by the time
		/// the awaited call completes. A null device returns false without calling anything.
		/// </summary>
		public async Task<bool> FetchFilters(DeviceDataContract device, Action<string> setJsonData, Action<object> setResult)
		{
			if (device == null)
			{
				return false;
			}
			_logHelper?.LogEnter();
			bool succeeded = false;
			try
			{
				string jsonData = null;
				IHttpResponseMessage resp = null;
				await DataCollectionService.Shared.GetPrinterFilters(device.Uuid, async delegate (ResultType<object> result)
				{
					setResult?.Invoke(result);
					// A success may wrap a second success. Either layer may hold an HTTP response,
					// whose body is read further down, or the JSON text itself.
					if (result is ResultType<object>.Success)
					{
						object success = result.GetSuccessValue();
						_logHelper?.LogInfo(LogLevel.Verbose, "GetPrinterFilters is success");
						succeeded = true;
						if (success.GetType() == typeof(ResultType<object>.Success))
						{
							object innerVal = ((ResultType<object>.Success)success).GetSuccessValue();
							if (innerVal.GetType() == typeof(IHttpResponseMessage))
							{
								resp = (IHttpResponseMessage)innerVal;
							}
							else if (innerVal.GetType() == typeof(string))
							{
								jsonData = (string)innerVal;
								_logHelper?.LogInfo(LogLevel.Verbose, () => $"GetPrinterFilters jsonData:{innerVal}");
							}
						}
						else if (success.GetType() == typeof(IHttpResponseMessage))
						{
							resp = (IHttpResponseMessage)success;
							_logHelper?.LogInfo(LogLevel.Verbose, () => $"GetPrinterFilters resp:{resp}");
						}
						else if (success.GetType() == typeof(string))
						{
							jsonData = (string)success;
							_logHelper?.LogInfo(LogLevel.Verbose, () => $"GetPrinterFilters success:{success}");
						}
						else
						{
							_logHelper?.LogInfo(LogLevel.Verbose, () => $"GetPrinterFilters is success but result is of type {success.GetType()}");
						}
					}
					else if (result is ResultType<object>.Failure)
					{
						// A failure is turned into a response facade built from the exception, so
						// the shared response handling below runs. Its status decides whether
						// setJsonData gets null.
						Exception value = result.GetErrorValue();
						_logHelper?.LogException("GetPrinterFilters is failure", value);
						resp = new HPHttpResponseMessageFacade(value);
					}
					else
					{
						_logHelper?.LogInfo(LogLevel.Verbose, () => $"GetPrinterFilters is of tyep {result.GetType()}");
					}
					// A response takes precedence over JSON text. A successful status with content
					// passes its body; anything else passes null.
					if (resp != null)
					{
						if (resp.IsSuccessStatusCode && resp.Content != null)
						{
							jsonData = await resp.Content.ReadAsStringAsync();
							if (jsonData != null)
							{
								setJsonData?.Invoke(jsonData);
								_logHelper?.LogInfo(LogLevel.Verbose, () => "2 jsonData:" + jsonData);
							}
						}
						else
						{
							setJsonData?.Invoke(null);
						}
					}
					else if (!string.IsNullOrWhiteSpace(jsonData))
					{
						setJsonData?.Invoke(jsonData);
						_logHelper?.LogInfo(LogLevel.Verbose, () => "3 jsonData:" + jsonData);
					}
					else
					{
						setJsonData?.Invoke(null);
					}
				});
			}
			catch (Exception e)
			{
				succeeded = false;
				_logHelper?.LogException(" exception ", e);
			}
			_logHelper?.LogExit();
            return succeeded;
		}

		/// <summary>
		/// Registers the printer with the shared service using its uuid, country, product number
		/// and firmware version. Missing values are only logged, and registration still goes ahead.
		/// The flag is true only for a non-null success value seen by the callback before the
		/// awaited call completes.
		/// </summary>
		public async Task<bool> GenerateFilters(DeviceDataContract device, Action<string> setJsonData, Action<object> setResult)
		{
			bool succeeded = false;
			if (device == null)
			{
				return false;
			}
			_logHelper?.LogEnter();
			try
			{
				if (string.IsNullOrWhiteSpace(device.Uuid) || string.IsNullOrWhiteSpace(device.CountryAndRegionName) || string.IsNullOrWhiteSpace(device.ProductNumber))
				{
					_logHelper?.LogError("please run Get Product Info first ");
				}
				await DataCollectionService.Shared.RegisterPrinter(new Printer(device.Uuid, device.CountryAndRegionName, device.ProductNumber, device.FirmwareVersion), async delegate (ResultType<object> cb)
				{
					if (cb is ResultType<object>.Success)
					{
						object data = cb.GetSuccessValue();
						_logHelper?.LogInfo(LogLevel.Verbose, () => "RegisterPrinterCallback is success " + data);
						if (data != null)
						{
							succeeded = true;
						}
                  setResult(data);
					}
					else
					{
						setResult(null);
						_logHelper?.LogInfo(LogLevel.Verbose, "RegisterPrinterCallback is Failure");
					}
				});
			}
			catch (Exception e)
			{
				succeeded = false;
				_logHelper?.LogException(" exception ", e);
			}
			_logHelper?.LogExit();
			return succeeded;
		}

		/// <summary>
		/// The status subscription is removed and then added again so that only one handler exists
		/// for this publisher. Only notifications with at least one filtered event are published;
		/// succeeded reports whether any was published.
		/// </summary>
		public async Task<bool> PublishPrebuiltCdmNotifications(DeviceDataContract device, List<EventNotification> eventNotifications)
		{
			_logHelper?.LogEnter("CDMOverUsb: ");
			_subscriber.Unsubscribe(JarvisDataCollectionEventName.CdmEventStatus, Publisher.id);
			_subscriber.Subscribe(JarvisDataCollectionEventName.CdmEventStatus, Publisher.id, handleEventData);
			bool succeeded = false;
			int counter = 0;
			string timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddThh:mm:ss.fffZ");
			foreach (EventNotification en in eventNotifications)
			{
				counter++;
				// Each notification is published on its own, as a one-element list serialized to
				// JSON.
				EventNotification[] ens = new EventNotification[1] { en };
				bool hasFilter = en.Events.Any((Event ev) => ev.Filter != null);
				// Builds one line for each event that has no filter. The text is produced only if
				// the logger evaluates the delegate.
				_logHelper?.LogError(delegate
				{
					StringBuilder sb = new StringBuilder();
					foreach (Event item in en.Events)
					{
						if (item.Filter == null)
						{
							sb.Append($"no filter found for {item.EventCategory} {item.SequenceNumber}" + Environment.NewLine);
						}
						else
						{
							succeeded = true;
						}
					}
					string res = "CDMOverUsb: " + sb.ToString();
					if (string.IsNullOrWhiteSpace(res))
					{
						res = "Filter found, no error (ignore)";
					}
					return res;
				});
				if (hasFilter)
				{
					succeeded = true;
					// counter counts every notification, published or not, so tracking ids can
					// skip numbers. With subscription S, the second notification gives ev_S_2 even
					// when the first was skipped.
					string tracking = $"ev_{en.SubscriptionId}_{counter}";
					EventData data = new EventData();
					data.Add("notifications", ens.Select((EventNotification r) => JsonConvert.SerializeObject(r)));
					data.Add("trackingIdentifier", tracking);
					Publisher.Publish(JarvisDataCollectionEventName.CdmEvent, data);
					_logHelper?.LogInfo(LogLevel.Debug, () => "CDMOverUsb: trackingIdentifier :" + tracking);
				}
			}
			_logHelper?.LogExit(() => $"CDMOverUsb: succeeded:{succeeded}");
			return succeeded;
		}

		/// <summary>
		/// Status subscriber callback. It only logs, and adds the event name for anything other
		/// than CdmEvent.
		/// </summary>
		private void handleEventData(EventInfo eventInfo)
		{
			if (eventInfo.eventName.Equals(JarvisDataCollectionEventName.CdmEvent))
			{
				_logHelper?.LogInfo(LogLevel.Info, () => $"CDMOverUsb: event info :{eventInfo.eventData["data"]}");
			}
			else
			{
				_logHelper?.LogInfo(LogLevel.Info, () => $"CDMOverUsb: event info :{eventInfo.eventName} : {eventInfo.eventData["data"]}");
			}
		}

		/// <summary>
		/// USB setup sequence: get the printer's identification postcard, exchange it for an entity
		/// configuration, acknowledge that configuration on the printer, then register the printer
		/// with the shared service. It returns true only when registration yields a non-null value,
		/// and stops with false at a missing postcard or entity configuration. The
		/// acknowledgement's outcome is only logged.
		/// </summary>
		public async Task<bool> PerformInitForCDMOverUsb(SmartAppDeviceDataContract device)
		{
			bool succeeded = false;
			if (DeviceManager == null)
			{
				return succeeded;
			}
			_logHelper?.LogEnter(() => "CDMOverUsb: ip:" + device?.IpAddress + " winusbid:" + device?.WinUsbDeviceInstancePath);
			// Up to three postcard attempts, each with a 30-second timeout. --retries gives 2, 1
			// and 0 before each try, and the one-second pause is skipped after the third failure
			// because retries is 0 by then.
			int retries = 3;
			bool ret = false;
			_postcard = null;
			while (!ret && --retries >= 0)
			{
				ret = await DeviceManager.DeviceOperationService.GetIdentificationPostcard(device, delegate (string pc)
				{
					_postcard = pc;
					_logHelper?.LogInfo(LogLevel.Debug, delegate
					{
						string arg = JsonConvert.SerializeObject(pc, Formatting.Indented);
						return "CDMOverUsb: idpostcard = " + arg;
					});
				}, delegate (StringResponseResult resp)
				{
					_logHelper?.LogInfo(LogLevel.Debug, delegate
					{
						string arg = JsonConvert.SerializeObject(resp, Formatting.Indented);
						return "CDMOverUsb: resp = " + arg;
					});
				}, new DeviceOperationOptions
				{
					TimeoutOverride = new TimeSpan(0, 0, 30),
					Valve = false
				});
				if (!ret && retries > 0)
				{
					await Task.Delay(1000);
				}
			}
			// _postcard is cleared before the attempts, so only a postcard from this device can
			// pass this check.
			if (string.IsNullOrWhiteSpace(_postcard))
			{
				_logHelper?.LogExit("CDMOverUsb: failed to get postcard");
				return succeeded;
			}
			// The postcard is exchanged for the entity configuration through the connected
			// service. A null or blank answer ends setup.
			_entityConfig = await PerformRegistrationStep1(device, _postcard);
			if (string.IsNullOrWhiteSpace(_entityConfig))
			{
				_logHelper?.LogExit("CDMOverUsb: failed to get entityConfig");
				return false;
			}
			await DeviceManager.DeviceOperationService.SetAckForIdentificationPostcard(device, _entityConfig, delegate (IHttpResponseMessage resp, StringResponseResult content)
			{
				if (!resp.IsSuccessStatusCode)
				{
					_logHelper?.LogInfo(LogLevel.Verbose, () => $"CDMOverUsb: SetAckForIdentificationPostcard failed {resp.StatusCode} {resp.ReasonPhrase}");
				}
				else
				{
					_logHelper?.LogInfo(LogLevel.Verbose, () => $"CDMOverUsb: SetAckForIdentificationPostcard success {resp.StatusCode} ret: {content} ");
				}
			}, null);

            // A device without a firmware version sends its firmware date as yyyy-MM-dd instead.
            string firmwareVersion = device.FirmwareVersion;
            if (string.IsNullOrWhiteSpace(firmwareVersion))
            {
                firmwareVersion = device.FirmwareDate.ToString("yyyy-MM-dd");
            }

			// A country that is not an ISO entry is looked up as a device country and replaced by
			// that entry's ISO code, which may be null. A blank country is sent unchanged.
			string countryAndRegionName = device.CountryAndRegionName;
			if (!string.IsNullOrWhiteSpace(countryAndRegionName) && CountryRegion.GetEntryFromIsoCountry(device.CountryAndRegionName) == null)
			{
				countryAndRegionName = CountryRegion.GetEntryFromDeviceCountry(device.CountryAndRegionName)?.IsoCountryCode;
			}

			// succeeded is set in the callback, so it counts only if the callback has run when
			// RegisterPrinter's task completes.
			await DataCollectionService.Shared.RegisterPrinter(new Printer(device.Uuid, countryAndRegionName, device.ProductNumber, firmwareVersion), async delegate (ResultType<object> cb)
			{
				if (cb is ResultType<object>.Success)
				{
					object data = cb.GetSuccessValue();
					_logHelper?.LogInfo(LogLevel.Verbose, () => "CDMOverUsb: RegisterPrinterCallback is success " + data);
					if (data != null)
					{
						succeeded = true;
					}
                }
                else
				{
					_logHelper?.LogInfo(LogLevel.Verbose, "CDMOverUsb: RegisterPrinterCallback is Failure");
				}
			});
			_logHelper?.LogExit(() => $"CDMOverUsb: succeeded={succeeded}");
			return succeeded;
		}

		/// <summary>
		/// Reports whether USB setup was recorded for this printer's USB path; only the stored text
		/// True counts. SetCdmUsbInitSetting writes bool.ToString, so the two methods agree on True
		/// and False.
		/// </summary>
		public async Task<bool> GetCdmUsbInitSetting(SmartAppDeviceDataContract device)
		{
			bool done = false;
			if (AppSettings != null)
			{
				string settingsFile = "HPPrinterControlSettings.xml";
				settingsFile = "HPSmartSettings.xml";
				// The key combines a fixed prefix with the Base64 WinUSB instance path, so the
				// flag is kept per USB connection, not per printer uuid.
				IXVEVO.Jarvis.Storage.Setting setting = await AppSettings.GetAppSetting(settingsFile, "CmdOverUsbInit_" + device.Base64WinUsbDeviceInstancePath);
				if (setting != null && setting.SettingValue == bool.TrueString)
				{
					done = true;
					_logHelper?.LogInfo(LogLevel.Info, () => "CDMOverUsb: CmdOverUsbInit_" + device.Base64WinUsbDeviceInstancePath + " setting found");
				}
				else
				{
					_logHelper?.LogInfo(LogLevel.Info, () => "CDMOverUsb: CmdOverUsbInit_" + device.Base64WinUsbDeviceInstancePath + " setting not found");
				}
			}
			return done;
		}

		/// <summary>
		/// Stores newValue for this USB path together with the app version. It returns whether the
		/// save succeeded, or false when there are no app settings.
		/// </summary>
		public async Task<bool> SetCdmUsbInitSetting(SmartAppDeviceDataContract device, bool newValue = true)
		{
			bool saved = false;
			if (AppSettings != null)
			{
				string settingsFile = "HPPrinterControlSettings.xml";
				settingsFile = "HPSmartSettings.xml";
				saved = (await AppSettings.SaveAppSetting(settingsFile, VersionString, "CmdOverUsbInit_" + device.Base64WinUsbDeviceInstancePath, newValue.ToString()));
				if (saved)
				{
					_logHelper?.LogInfo(LogLevel.Info, () => "CDMOverUsb: CmdOverUsbInit_" + device.Base64WinUsbDeviceInstancePath + " setting = " + newValue + " saved");
				}
				else
				{
					_logHelper?.LogInfo(LogLevel.Info, () => "CDMOverUsb: CmdOverUsbInit_" + device.Base64WinUsbDeviceInstancePath + " setting failed to save");
				}
			}
			return saved;
		}

		private async Task<string> PerformRegistrationStep1(DeviceDataContract device, string postcard)
		{
			// Returns null when device, postcard, DeviceManager or its connected service is
			// missing. Otherwise it returns whatever InitiateIdentityBootstraping gives for the
			// postcard.
			string entityConfig = null;
			if (device == null || string.IsNullOrWhiteSpace(postcard))
			{
				return entityConfig;
			}
			if (DeviceManager == null)
			{
				return null;
			}
			IConnectedService connectedService = DeviceManager.ConnectedService;
			if (connectedService != null)
			{
				entityConfig = await connectedService.InitiateIdentityBootstraping(device, postcard);
			}
			else
			{
				_logHelper?.LogError("CDMOverUsb: DeviceManager.ConnectedService is null");
			}
			return entityConfig;
		}

		public async Task<bool> CheckTelemetrySubscriptionSupported(SmartAppDeviceDataContract device)
		{
			// True only when the device supports both CDM telemetry filters and eventing
			// subscriptions. The subscription check is skipped when filters are unsupported. A
			// null device or DeviceManager returns false before LogExit runs.
			_logHelper?.LogEnter("CDMOverUsb: ");
			bool supported = false;
			if (device == null)
			{
				return supported;
			}
			if (DeviceManager == null)
			{
				return supported;
			}
			bool subscriptions = false;
			bool telemetry = await DeviceManager.DeviceOperationService.IsCdmTelemetryFiltersSupported(device);
			if (telemetry)
			{
				subscriptions = await DeviceManager.DeviceOperationService.IsCdmEventingServiceSubscriptionsSupported(device);
			}
			if (telemetry && subscriptions)
			{
				supported = true;
			}
			_logHelper?.LogExit(() => $"CDMOverUsb: return {supported}");
			return supported;
		}

		public async Task<bool> GetPerformCdmTelemetryFlag(SmartAppDeviceDataContract device)
		{
			// True when any PerformCdmTelemetry entry exists for the uuid, whatever its value.
			// CheckPrinterConsentRequired relies on this, because a stored False means the
			// decision is already made. GetPerformCdmTelemetrySetting, by contrast, needs True.
			bool done = false;
			if (device == null)
			{
				return done;
			}
			if (AppSettings != null)
			{
				string settingsFile = "HPPrinterControlSettings.xml";
				settingsFile = "HPSmartSettings.xml";
				if (await AppSettings.GetAppSetting(settingsFile, "PerformCdmTelemetry_" + device.Uuid) != null)
				{
					done = true;
					_logHelper?.LogInfo(LogLevel.Info, () => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting found");
				}
				else
				{
					_logHelper?.LogError(() => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting not found");
				}
			}
			return done;
		}

		public async Task<bool> GetPerformCdmTelemetrySetting(SmartAppDeviceDataContract device)
		{
			// Logs three outcomes: True, False or absent. Only True returns true.
			bool done = false;
			if (device == null)
			{
				return done;
			}
			if (AppSettings != null)
			{
				string settingsFile = "HPPrinterControlSettings.xml";
				settingsFile = "HPSmartSettings.xml";
				IXVEVO.Jarvis.Storage.Setting setting = await AppSettings.GetAppSetting(settingsFile, "PerformCdmTelemetry_" + device.Uuid);
				if (setting != null && setting.SettingValue == bool.TrueString)
				{
					done = true;
					_logHelper?.LogInfo(LogLevel.Info, () => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting found and True");
				}
				else if (setting != null && setting.SettingValue == bool.FalseString)
				{
					_logHelper?.LogError(() => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting found but False");
				}
				else
				{
					_logHelper?.LogError(() => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting not found");
				}
			}
			return done;
		}

		public async Task<bool> SetPerformCdmTelemetrySetting(SmartAppDeviceDataContract device, bool newValue = true)
		{
			// Writes the per-uuid flag. InitCdmTelemetry stores True after a successful setup, and
			// CheckPrinterConsentRequired stores False when registration is already done.
			bool saved = false;
			if (device == null)
			{
				return saved;
			}
			if (AppSettings != null)
			{
				string settingsFile = "HPPrinterControlSettings.xml";
				settingsFile = "HPSmartSettings.xml";
				saved = (await AppSettings.SaveAppSetting(settingsFile, VersionString, "PerformCdmTelemetry_" + device.Uuid, newValue.ToString()));
				if (saved)
				{
					_logHelper?.LogInfo(LogLevel.Info, () => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting = " + newValue + " saved");
				}
				else
				{
					_logHelper?.LogError(() => "CdmTelemetry: PerformCdmTelemetry_" + device.Uuid + " setting failed to save");
				}
			}
			return saved;
		}

		private async Task<bool> GetAvatarRegistration(SmartAppDeviceDataContract device, Action<CloudServices> setAvatarRegistration)
		{
			// Reads the printer's cloud service state as a JObject and converts it to
			// CloudServices by serializing and deserializing with Json.NET. setAvatarRegistration
			// receives the result, or null on failure or exception, but is not called at all when
			// device or DeviceManager is null.
			_logHelper?.LogEnter();
			bool succeeded = false;
			CloudServices avatarRegistrationJson = null;
			if (device == null || DeviceManager == null)
			{
				return succeeded;
			}
			try
			{
				JObject jcdmCloudServices = null;
				succeeded = await DeviceManager.DeviceOperationService.CheckCdmCloudServiceState(device, delegate (JObject value)
				{
					jcdmCloudServices = value;
				});
				if (succeeded && jcdmCloudServices != null)
				{
					string jsonValue = JsonConvert.SerializeObject(jcdmCloudServices);
					avatarRegistrationJson = JsonConvert.DeserializeObject<CloudServices>(jsonValue);
				}
				else
				{
					_logHelper?.LogError("failed to get avatarRegistration");
				}
			}
			catch (Exception e)
			{
				_logHelper?.LogException("", e);
			}
			setAvatarRegistration(avatarRegistrationJson);
			_logHelper?.LogExit(() => $"GetAvatarRegistration succeeded={succeeded}");
			return succeeded;
		}

		private async Task<bool> GetSystemIdentity(SmartAppDeviceDataContract device)
		{
			// Reads the printer's CDM system identity and, on success, updates the device from the
			// returned product info through InitializeFrom. Each failure waits 500 ms and retries.
			// The post-decrement check allows up to seven calls in all, because retries is tested
			// at 5, 4, 3, 2, 1 and 0 before it reaches -1.
			_logHelper?.LogEnter();
			bool succeeded = false;
			if (device == null || DeviceManager == null)
			{
				return succeeded;
			}
			try
			{
				int retries = 5;
				JsonResponseResult systemIdentityResult = null;
				ProductInfoContainer pinfo = new ProductInfoContainer();
				do
				{
					succeeded = await DeviceManager.DeviceOperationService.GetCdmSystemIdentity(device, delegate (JsonResponseResult value)
					{
						systemIdentityResult = value;
					}, delegate (ProductInfoContainer i)
					{
						pinfo = i;
					});
					if (!succeeded)
					{
						_logHelper?.LogError(() => $"GetCdmSystemIdentity failed, retries={retries},");
						await Task.Delay(500);
					}
					else
					{
						device.InitializeFrom(pinfo);
					}
				}
				while (!succeeded && retries-- >= 0);
			}
			catch (Exception e)
			{
				_logHelper?.LogException("", e);
			}
			_logHelper?.LogExit(() => $"GetCdmSystemIdentity succeeded={succeeded}");
			return succeeded;
		}

		public async Task<bool> CheckPrinterConsentRequired(SmartAppDeviceDataContract device)
		{
			// Decides whether the user must give printer consent. Consent is needed only when the
			// device answers the system identity call, supports telemetry filters and eventing
			// subscriptions, has no PerformCdmTelemetry flag stored, and has a retrieved
			// registration whose state is neither complete nor printerNotRegistered. Any exception
			// yields false.
			_logHelper?.LogEnter(() => $"CdmTelemetry: SMB={device?.IsSmbDevice}");
			bool required = false;
			if (device == null)
			{
				return required;
			}
			try
			{
				if (await GetSystemIdentity(device))
				{
					bool telemetry = await CheckTelemetrySubscriptionSupported(device);
					if (telemetry)
					{
						bool registrationRetrieved = false;
						CloudServices avatarRegistration = null;
						// The lambda captures the registration. It stays null when retrieval
						// fails.
						registrationRetrieved = await GetAvatarRegistration(device, (CloudServices value) => { avatarRegistration = value; });
						bool performed = await GetPerformCdmTelemetryFlag(device);
						// A registration with RegistrationStepCompleted set stores False, so this
						// call and later ones skip the state check below.
						if (!performed)
						{
							_logHelper?.LogInfo(LogLevel.Info, "CdmTelemetry: No PerformCdmTelemetry flag, so check registrationStepCompleted");
							if (registrationRetrieved && (avatarRegistration?.Registration?.RegistrationStepCompleted.HasValue ?? false))
							{
								await SetPerformCdmTelemetrySetting(device, newValue: false);
							}
						}
						// Read again because the block above may have just written the flag.
						performed = await GetPerformCdmTelemetryFlag(device);
						if (!performed)
						{
							_logHelper?.LogInfo(LogLevel.Info, "CdmTelemetry: still No PerformCdmTelemetry flag, so GET registrationState");
							// Example: no flag and state printerNotRegistered give false without
							// storing anything, so the next call checks again. State complete
							// gives false and stores False, so later calls stop at the flag.
							if (registrationRetrieved && avatarRegistration?.Registration?.RegistrationState != RegistrationState.complete && avatarRegistration?.Registration?.RegistrationState != RegistrationState.printerNotRegistered)
							{
								required = true;
							}
							else if (avatarRegistration?.Registration?.RegistrationState == RegistrationState.complete)
							{
								await SetPerformCdmTelemetrySetting(device, newValue: false);
							}
						}
					}
					else
					{
						_logHelper?.LogInfo(LogLevel.Info, "CdmTelemetry: TelemetrySubscription not supported, so skip CDM telemetry routine");
					}
				}
				else
				{
					_logHelper?.LogInfo(LogLevel.Info, "CdmTelemetry: NOT a CDM-only device, so skip CDM telemetry routine");
				}
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("CdmTelemetry: exception so skip CDM telemetry routine", ex);
			}
			_logHelper?.LogExit(() => $"CdmTelemetry: PrinterConsentRequired={required}");
			return required;
		}

		public async Task<string> GetPrinterConsentUrl(SmartAppDeviceDataContract device)
		{
			// Builds the consent page address from the base URI convention, the
			// PrinterUsageConsentUrlSetting path and two escaped query parameters, printerUUID and
			// primaryButton. The setting is read from a different settings file than the
			// per-device flags. It returns null when the device, the settings store or the setting
			// is missing. device.Uuid must not be null, because Uri.EscapeDataString throws on
			// null.
			_logHelper?.LogEnter("CdmTelemetry:");
			string printerConsentUrl = null;
			string printerUsageConsentUrl = null;
			if (device == null)
			{
				return printerConsentUrl;
			}
			if (AppSettings != null)
			{
				IXVEVO.Jarvis.Storage.Setting setting = await AppSettings.GetAppSetting("HPPrinterControlSettings.xml", "PrinterUsageConsentUrlSetting");
				if (setting != null)
				{
					string siteurl = setting.SettingValue;
					// TrimEnd removes trailing slashes from the base, so a path that begins with
					// one is not doubled: base B/ and path /p give B/p.
					printerUsageConsentUrl = CommonConventionsPerServer.Singleton.HPC3_BASE_URI.TrimEnd('/') + siteurl;
				}
				else
				{
					_logHelper?.LogError("CdmTelemetry: PrinterUsageConsentUrlSetting is null, this is a problem", enableHub: true);
					return printerConsentUrl;
				}
				StringBuilder _printerConsentUrl = new StringBuilder();
				_printerConsentUrl.Append(printerUsageConsentUrl).Append("?");
				// Names and values are escaped with EscapeDataString, so the ?, & and = added here
				// stay the only unescaped delimiters.
				_printerConsentUrl.Append(Uri.EscapeDataString("printerUUID") + "=").Append(Uri.EscapeDataString(device.Uuid)).Append("&");
				_printerConsentUrl.Append(Uri.EscapeDataString("primaryButton") + "=").Append(Uri.EscapeDataString("hpsmart://continue"));
				printerConsentUrl = _printerConsentUrl.ToString();
			}
			else
			{
				_logHelper?.LogError("CdmTelemetry: AppSettings is null, can't get Printer Consent Url", enableHub: true);
			}
			_logHelper?.LogExit(() => "CdmTelemetry: printerConsentUrl=" + printerConsentUrl);
			return printerConsentUrl;
		}

		public async Task<bool> InitCdmTelemetry(SmartAppDeviceDataContract device)
		{
			// Runs USB setup for a device whose system identity can be read. It calls
			// PerformInitForCDMOverUsb up to three times, which with that method's own retries
			// means up to nine postcard requests. On success it stores PerformCdmTelemetry True
			// for the uuid. On any failure, including an unreadable identity or an exception, it
			// sends an InitCdmTelemetryError screen event. A null device returns false with no
			// event.
			_logHelper?.LogEnter("CdmTelemetry:");
			bool initDone = false;
			if (device == null)
			{
				return initDone;
			}
			try
			{
				if (await GetSystemIdentity(device))
				{
					_logHelper?.LogInfo(LogLevel.Info, "CdmTelemetry: GetSystemIdentity succeeded, now start Setup for CDM over USB");
					int retries = 3;
					while (!initDone && --retries >= 0)
					{
						initDone = await PerformInitForCDMOverUsb(device);
					}
				}
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("CdmTelemetry: ", ex);
			}
			finally
			{
				if (initDone)
				{
					await SetPerformCdmTelemetrySetting(device);
				}
				else
				{
					_logHelper?.LogInfo(LogLevel.Info, "CdmTelemetry: init failed, printer added to carousel but data upload won't happen", enableHub: true);
					SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed, "InitCdmTelemetryError", "CdmTelemetry-v01");
				}
			}
			_logHelper?.LogExit(() => $"CdmTelemetry: InitCdmTelemetryDone={initDone}");
			return initDone;
		}

		private Configuration.Stack GetStack()
		{
			// Maps the server convention to a configuration stack. Staging CQA and preload both
			// use CqaStaging, which is also the result for any other value.
			Configuration.Stack stack = Configuration.Stack.CqaStaging;
			switch (CommonConventionsPerServer.Singleton.UseServer)
			{
			case stackTypes.StagingCQA:
				stack = Configuration.Stack.CqaStaging;
				break;
			case stackTypes.Production:
				stack = Configuration.Stack.Prod;
				break;
			case stackTypes.Development:
				stack = Configuration.Stack.Dev;
				break;
			case stackTypes.Preload:
				stack = Configuration.Stack.CqaStaging;
				break;
			}
			return stack;
		}

		/// <summary>
		/// Turns valve results into a key to tree map. Each failed entry is stored under the single
		/// key "ErrorDataValve"; when a key repeats, the first entry is kept. An entry whose tree
		/// value is null is dropped. A
		/// null or empty input returns null, not an empty dictionary.
		/// </summary>
		private Dictionary<string, string> ConvertResultToDictionary<T>(ResultType<T>[] result, Func<T, string> keyFunc, Func<T, string> valFunc)
		{
			if (result == null || !result.Any())
			{
				return null;
			}
			return (from r in result.Select(delegate (ResultType<T> r)
				{
					_logHelper?.LogInfo(LogLevel.Info, () => $"result has value {r}");
					// Success is recognised only for the three result types that the filter
					// methods use. A success of any other T takes the error path below.
					if (r is ResultType<DataCollectionService.CDMObject>.Success)
					{
						T val = r.GetSuccessValue();
						return new KeyValuePair<string, string>(keyFunc(val), valFunc(val));
					}
					if (r is ResultType<DataCollectionService.LEDMObject>.Success)
					{
						T val = r.GetSuccessValue();
						return new KeyValuePair<string, string>(keyFunc(val), valFunc(val));
					}
					if (r is ResultType<IXVEVO.Jarvis.DataCollection.platforms.shared.DataCollectionService.DataValve.FilteredObject>.Success)
					{
						T val = r.GetSuccessValue();
						return new KeyValuePair<string, string>(keyFunc(val), valFunc(val));
					}
					_logHelper?.LogError(() => $"r : {r}");
					Exception errVal = r.GetErrorValue();
					// Valve filter errors are stored as their compact JSON; any other error is
					// stored as its ToString text.
					if (errVal is DataCollectionService.ValveFilterError verr)
					{
						_logHelper?.LogException(() => $"verr : {verr.ToJson(isVerbose: false)}  data:{((Exception)verr).Data} errType:{verr.ErrorType} reason:{verr.Reason}", errVal);
						return new KeyValuePair<string, string>("ErrorDataValve", verr.ToJson(isVerbose: false));
					}
					_logHelper?.LogException("some other error ", errVal);
					return new KeyValuePair<string, string>("ErrorDataValve", errVal.ToString());
				})
				where r.Value != null
				select r).GroupBy((KeyValuePair<string, string> kv) => kv.Key).ToDictionary((IGrouping<string, KeyValuePair<string, string>> g) => g.Key, (IGrouping<string, KeyValuePair<string, string>> g) => g.First().Value);
		}

		private ClickEvent MapAnalyticsLabelToClickEvent(string analyticsLabel)
		{
			// Exact, case-sensitive lookup in the static label map. A null label would throw;
			// TrackForDataCollection prevents that by skipping empty labels.
			if (_clickEventAnalyticsDataMap.ContainsKey(analyticsLabel))
			{
				return _clickEventAnalyticsDataMap[analyticsLabel];
			}
			return ClickEvent.Unknown;
		}

		private string GetTelemetrySchemas(CDMTelemetryEventCategory key)
		{
			// Schema id for a category. A category without one raises ArgumentException, which the
			// send methods in this class catch and log.
			if (_simpleUIschemasDataMap.ContainsKey(key))
			{
				return _simpleUIschemasDataMap[key];
			}
			throw new ArgumentException("Schema not found.");
		}

		private string GetTelemetrySchemasVersion(CDMTelemetryEventCategory key)
		{
			// Version text that SendCDMTelemetryEventDetails stamps on each detail object. A
			// category absent from the schema map raises ArgumentException.
			if (_simpleUIschemasDataMap.ContainsKey(key))
			{
				return _simpleUIschemasVersionMap[key];
			}
			throw new ArgumentException("Schema not found.");
		}

        static DataCollection()
		{
			// Fills the shared label map once, before the class is first used, and creates the
			// login lock. Route-style labels and short labels can lead to the same event:
			// /Print/PrintPhotos, /Print/PrintPhotosIppPreview and PrintPhotos all give
			// PrintPhotosTile.
			_clickEventAnalyticsDataMap = new Dictionary<string, ClickEvent>
			{
				{
					"/DevicePicker/DeviceSelectionAndDiscovery",
					ClickEvent.AddPrinter
				},
				{
					"/Print/PrintPhotos",
					ClickEvent.PrintPhotosTile
				},
				{
					"/Print/PrintPhotosIppPreview",
					ClickEvent.PrintPhotosTile
				},
				{
					"/Print/PrintDocument",
					ClickEvent.PrintDocumentsTile
				},
				{
					"/Print/PrintDocumentIppPreview",
					ClickEvent.PrintDocumentsTile
				},
				{
					"/ScanCapture/ScanCapture",
					ClickEvent.ScanTile
				},
				{
					"/Printer/PrinterInformation",
					ClickEvent.SettingsTile
				},
				{
					"/HpConnected/MnsInstantInk",
					ClickEvent.InstantInkTile
				},
				{
					"/HpConnected/HpMnsPrintPlans",
					ClickEvent.InstantInkTile
				},
				{
					"/HpConnected/MnsGetSupplies",
					ClickEvent.SuppliesTile
				},
				{
					"/Support/FunTile",
					ClickEvent.PrintablesTile
				},
				{
					"/Support/OnlineProductSupport4",
					ClickEvent.HelpTile
				},
				{
					"/SmartTasks/SmartTasks",
					ClickEvent.ShortcutsTile
				},
				{
					"/SoftFax/SoftFax",
					ClickEvent.SoftFaxTile
				},
				{
					"/SmartClick/SmartClickPrint",
					ClickEvent.SmartClickTile
				},
				{
					"/CloudScan/CloudScan",
					ClickEvent.CloudScansTile
				},
				{
					"PrintPhotos",
					ClickEvent.PrintPhotosTile
				},
				{
					"PrintDoc",
					ClickEvent.PrintDocumentsTile
				},
				{
					"ScanCapture",
					ClickEvent.ScanTile
				},
				{
					"PrinterInfo",
					ClickEvent.SettingsTile
				},
				{
					"SmartTasks",
					ClickEvent.ShortcutsTile
				},
				{
					"SoftFax",
					ClickEvent.SoftFaxTile
				}
			};
			_loginLock = new AsyncLock();
		}
    }
}
