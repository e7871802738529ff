/*
 * Supplies the shared home-page logic for printer purchase orders and for the dynamic supply tile.
 * GetPaaSOrders fetches a signed-in user's orders, or four built-in samples. It logs and reports
 * every fetched order, but returns only those in the placed, processing, shipped or delivered
 * stages. UpdateUiStatusForPaaSOrder turns one returned order into display strings, a date and
 * image choices, and TrackOrder or CompleteSetUp act on a click by launching a link or navigating.
 * GetPaaSOrders is the only place this class assigns the logger that the other methods write
 * through. GetDynamicTile, RgbToHex and IsIPWhiteListed serve the supply tile and a network check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
#pragma warning disable PC018 // IDataCollection is for Win only at this time.
using IXVEVO.DataCollection;
#pragma warning restore PC018 // IDataCollection is for Win only at this time.

using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.SwaggerServices;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.OwsCommunication;
using Newtonsoft.Json;
using IXVEVO.DynamicSupplyTiles;
using IXVEVO.PaaS;

using System.Text;
using IXVEVO.SmartAppVm.PaaS;

namespace IXVEVO.ExtensionsVm.MainPage
{
	/// <summary>
	/// Derives from BindableBase so that DynamicSupplyTileResult can notify bound views when it
	/// changes.
	/// </summary>
	public class MainPageViewModelCommon : BindableBase
	{
		/// <summary>
		/// Assigned in this class only by GetPaaSOrders; every other method logs through it with
		/// null-conditional calls, so they log nothing while it is unset.
		/// </summary>
		protected ILogHelper _logHelper;
		private PaaSHelper _passHelper;
		private IResourceInstance _resourceInstance;
		/// <summary>
		/// Static, so one copy is shared by every instance; UpdateUiStatusForPaaSOrder fills it
		/// once, on its first call, with three strings per stage: status text, date prefix and
		/// track-link text.
		/// </summary>
		private static Dictionary<PaaSObjectStage, List<String>> _paasDeviceOrderStateUiStringMap = new Dictionary<PaaSObjectStage, List<string>>();
		/// <summary>
		/// Maps each order stage to a resource id; only the shipped and delivered stages carry a
		/// non-empty id.
		/// </summary>
		protected Dictionary<PaaSObjectStage, String> Stage2IdMap = new Dictionary<PaaSObjectStage, string> {
			{PaaSObjectStage.Processing, ""},
			{PaaSObjectStage.HP_Waiting, ""},
			{PaaSObjectStage.OrderPlaced, ""},
			{PaaSObjectStage.OrderProcessing, ""},
			{PaaSObjectStage.OrderShipped, "OrderShipped.Text"},
			{PaaSObjectStage.OrderDelivered, "OrderDelivered.Text"},
			{PaaSObjectStage.Cancelled, ""},
			{PaaSObjectStage.Returned, ""}
		};

		#region Private Variables
		protected IHPSystemUtilities _hpSystemUtilities;
		protected IShellTitleBar _shellTitleBar;
		protected ISystemInfo _systemInfo;
		protected DynamicSupplyTileResponse _dynamicSupplyTileResult;

		/// <summary>
		/// Filter for GetPaaSOrders: only orders in these four stages are returned for the
		/// carousel, while orders in any other stage are still logged and reported.
		/// </summary>
		private List<PaaSObjectStage> _allowedPaasStages = new List<PaaSObjectStage> {
			PaaSObjectStage.OrderPlaced,  // Order has been placed
			PaaSObjectStage.OrderProcessing, // Order is processing
			PaaSObjectStage.OrderShipped, // Order has been shipped
			PaaSObjectStage.OrderDelivered  // Order has been delivered
		};

		/// <summary>
		/// Sort ids of the only tiles that ShouldBlockTileForPaaS lets through.
		/// </summary>
		private List<string> _allowedTileSortIds = new List<String> {
			"SoftFax",
			"SmartTasks",
			"ScanCapture",
			"Help",
			"FunTile"
		};
		#endregion

		#region Public Properties

		public DynamicSupplyTileResponse DynamicSupplyTileResult
		{
			get { return _dynamicSupplyTileResult; }
			set
			{
				// SetProperty stores the value and raises a change notification only when the new
				// value differs from the old one.
				SetProperty(ref _dynamicSupplyTileResult, value);
			}
		}
		/// <summary>
		/// Used lazily by GetDynamicTile and IsIPWhiteListed to resolve DeveloperSettings and
		/// HPFileSystem when those are still null.
		/// </summary>
		public IResolver Resolver { get; set; }
		public IDeveloperSettings DeveloperSettings { get; set; }
		public IHPFileSystem HPFileSystem { get; set; }

		#endregion

		#region Internal methods

		/// <summary>
		/// Blocks every sort id outside the five allowed ones, including null, since Contains(null)
		/// is false; for example, "Help" gives false and "Scan" gives true.
		/// </summary>
		public bool ShouldBlockTileForPaaS(String sortId)
		{
			return !_allowedTileSortIds.Contains(sortId);
		}
		#endregion

		/// <summary>
		/// Always returns a list, never null: it is empty when there is no access code, when no
		/// order is in an allowed stage, or when an exception is thrown before any order is added.
		/// </summary>
		public async Task<List<PaaSObject>> GetPaaSOrders(ILogonService _logonService, ILogHelper logHelper, bool bUseDummyValues = false)
		{
			logHelper?.LogEnter(() => $"bUseDummyValues: {bUseDummyValues}");

			// Ticks taken here are passed to LogTiming at the end so the whole call, including the
			// network fetch, is timed.
			long startTime = DateTime.Now.Ticks;
			// Stores the caller's logger on the instance, so later calls to TrackOrder,
			// CompleteSetUp and UpdateUiStatusForPaaSOrder log through it.
			_logHelper = logHelper;
			List<PaaSObject> allPaasOrders = null;
			List<PaaSObject> carouselPaasOrders = new List<PaaSObject>();

			// A null logon service and an empty access code are treated the same: the fetch is
			// skipped and an empty list is returned.
			if (!string.IsNullOrEmpty(_logonService?.AccessCode))
			{
				_logHelper?.LogInfo("User Signed In.");

				try
				{
					// The sample path still requires a signed-in user, because it sits inside the
					// access-code check.
					if (bUseDummyValues)
					{
						allPaasOrders = PopulateDummyPassOrderForTesting();
						_logHelper?.LogInfo("Populating hard-coded orders.");
					}
					else
					{
						// A new helper is created on every real fetch, and the access code is
						// passed as the credential.
						_passHelper = new PaaSHelper();
						allPaasOrders = await _passHelper.GetPaaSDeviceDetails(_logonService?.AccessCode, _logHelper);
						_logHelper?.LogInfo(() => $"Calling real API, there were {allPaasOrders.Count} orders");
					}

					if (allPaasOrders.Count > 0)
					{
						foreach (var order in allPaasOrders)
						{
							LogOrderDetails(order);

							// Orders keep the order in which they were fetched; for example,
							// fetched stages Processing, OrderShipped, Cancelled return only the
							// OrderShipped order.
							if (_allowedPaasStages.Contains(order.Stage))
							{
								carouselPaasOrders.Add(order);
							}

							// The card event is reported for every fetched order, not just the
							// ones kept for the carousel.
							DataCollector.Instance.ClickEventAction(ClickEvent.PaasCard, CardType.Unknown, order);
						}
					}
					else
					{
						_logHelper?.LogInfo("PaaSOrder Values Empty ");
					}
				}
				catch (ApiException exApi)
				{
					// All three catches only log, so a failure partway through the loop returns
					// the orders already added.
					_logHelper?.LogException("GetPaaSOrders() generic error", exApi);
				}
				catch (TaskCanceledException exTaskCanceled)
				{
					_logHelper?.LogException("GetPaaSOrders() task cancelled", exTaskCanceled);
				}
				catch (Exception ex)
				{
					_logHelper?.LogException("GetPaaSOrders() Failed", ex);
				}
			}

			_logHelper?.LogTiming("SendTimingData GetPaaSOrders local done at:", startTime);
			_logHelper?.LogExit(() => $"allPaasOrders.Count: {allPaasOrders?.Count}, carouselPaasOrders.Count: {carouselPaasOrders.Count}");

			// allPaasOrders is used only for logging; callers receive just the filtered list.
			return carouselPaasOrders;
		}

		/// <summary>
		/// A null order throws before the try block; every later failure is caught and logged, so
		/// the click is then neither acted on nor reported.
		/// </summary>
		public void TrackOrder(PaaSObject order)
		{
			if (order == null)
			{
				throw new ArgumentNullException(nameof(order));
			}
			
			_logHelper?.LogEnter(order.Model_name);
			long startTime = DateTime.Now.Ticks;

			try
			{
				string actionUrl = String.Empty;
				Link_namesType invokeType = Link_namesType._Web;
				// Scans all links and keeps the last one whose kind fits the stage: Order_status
				// for placed or processing, Track_order for shipped or delivered. Orders in other
				// stages end with an empty URL and only the click event is reported.
				foreach (Link_names links in order.Link_names)
				{
					_logHelper?.LogInfo(() => $"Link_namesHref:{links.Link_namesHref} Action_url:{links.Action_url} Type:{links.Type} ");

					if (order.Stage == PaaSObjectStage.OrderPlaced || order.Stage == PaaSObjectStage.OrderProcessing)
					{
						if (links.Link_namesHref == Link_namesHref.Order_status) // if order stage is Order Placed || Order Processing
						{
							actionUrl = links.Action_url;
							invokeType = links.Type;
						}
					}
					else if (order.Stage == PaaSObjectStage.OrderShipped || order.Stage == PaaSObjectStage.OrderDelivered)
					{
						if (links.Link_namesHref == Link_namesHref.Track_order) // if order stage is OrderShipped || OrderDelivered
						{
							actionUrl = links.Action_url;
							invokeType = links.Type;
						}
					}
				}

				if (!String.IsNullOrEmpty(actionUrl))
				{
					_logHelper?.LogInfo(() => $"Action_url:{actionUrl} Type:{invokeType} ");

					// Web links open through the system launcher, App and _Uri links open the
					// account dashboard page with the URL, and any other type does nothing.
					switch (invokeType)
					{
						case Link_namesType._Web:
							_hpSystemUtilities.Launcher?.Launch(actionUrl);
							break;
						case Link_namesType.App:
						case Link_namesType._Uri:
							_shellTitleBar.NavigateTo(PageId.AccountDashboard, actionUrl);
							break;
						default:
							break;
					}
				}

				// Reported even when no URL was found, as long as nothing above threw.
				DataCollector.Instance.ClickEventAction(ClickEvent.OrderDetails, CardType.Unknown, order);
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("TrackOrder Failed", ex);
			}

			_logHelper?.LogTiming("SendTimingData TrackOrder local done at:", startTime);
			_logHelper?.LogExit();
		}

		/// <summary>
		/// The order is used only for the click report and may be null.
		/// </summary>
		public void CompleteSetUp(bool isTenancyLoginAndUserOrgSmb = false, PaaSObject order = null)
		{
			_logHelper?.LogEnter();
			long startTime = DateTime.Now.Ticks;

			try
			{
				// Session creation is allowed and the setup helper is left null; the launch source
				// is sent as the enum's name string.
				OobeExtCommandEventArgs cmdParams = new OobeExtCommandEventArgs() { CanCreateOwsSession = true };

				cmdParams.onBoardingType = OwsSetupOnboardingType.printerSetup;
				cmdParams.LaunchFrom = OobeLaunchFrom.FirstOrFindPrinter.ToString();
				cmdParams.OobeSetupHelper = null;

				// The flag picks the cloud device picker; otherwise the local device picker opens,
				// with the same arguments in both cases.
				if (isTenancyLoginAndUserOrgSmb)
				{
					_shellTitleBar.NavigateTo(PageId.CloudDevicePicker, cmdParams);
				}
				else
				{
					_shellTitleBar.NavigateTo(PageId.DevicePicker, cmdParams);
				}

				DataCollector.Instance.ClickEventAction(ClickEvent.CompleteSetup, CardType.Unknown, order);
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("CompleteSetUp() failed", ex);
			}

			_logHelper?.LogTiming("SendTimingData CompleteSetUp local done at:", startTime);
			_logHelper?.LogExit();
		}

		/// <summary>
		/// Returns a status object even after a failure, holding whatever fields were set before
		/// the exception was caught and logged.
		/// </summary>
		public PaaSUiStatus UpdateUiStatusForPaaSOrder(PaaSObject order)
		{
			if (order == null)
			{
				throw new ArgumentNullException(nameof(order));
			}

			_logHelper?.LogEnter(order.Model_name);
			PaaSUiStatus paasUiStatus = new PaaSUiStatus();
			long startTime = DateTime.Now.Ticks;

			try
			{
				// The Count check makes the fill run only once per process; the resource instance
				// is looked up only when needed for this fill.
				if (_paasDeviceOrderStateUiStringMap.Count == 0)
				{
					if (_resourceInstance == null)
					{
						_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartAppResource);
					}

					// Stages without display text get three empty strings, so lookups still
					// succeed and produce blank text.
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.Processing, new List<string> { "", "", "" });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.HP_Waiting, new List<string> { "", "", "" });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.OrderPlaced, new List<string> { _resourceInstance?.GetString("OrderPlaced/Text"), _resourceInstance?.GetString("OrderPlaced/Text"), _resourceInstance?.GetString("OrderDetails/Text") });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.OrderProcessing, new List<string> { _resourceInstance?.GetString("OrderProcessing/Text"), _resourceInstance?.GetString("OrderPlaced/Text"), _resourceInstance?.GetString("OrderDetails/Text") });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.OrderShipped, new List<string> { _resourceInstance?.GetString("OrderShipped/Text"), _resourceInstance?.GetString("OrderShipped/Text"), _resourceInstance?.GetString("TrackOrder/Text") });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.OrderDelivered, new List<string> { _resourceInstance?.GetString("OrderDelivered/Text"), _resourceInstance?.GetString("OrderDelivered/Text"), _resourceInstance?.GetString("TrackOrder/Text") });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.Cancelled, new List<string> { "", "", "" });
					_paasDeviceOrderStateUiStringMap.Add(PaaSObjectStage.Returned, new List<string> { "", "", "" });
				}

				// Index 0 is the status line and index 2 the track-link text; index 1, the date
				// prefix, is used further down.
				if (_paasDeviceOrderStateUiStringMap.ContainsKey(order.Stage))
				{
					paasUiStatus.PaaSDeviceOrderStatus = _paasDeviceOrderStateUiStringMap[order.Stage][0];
					paasUiStatus.PaaSDeviceOrderTrackMessage = _paasDeviceOrderStateUiStringMap[order.Stage][2];
				}

				// Placed and processing orders show the purchase date; shipped and delivered
				// orders show the shipping date. Other stages, or a missing date, leave the date
				// part empty, and a string Convert.ToDateTime cannot parse throws into the catch.
				DateTime purchasedDate = default(DateTime);
				bool hasValidOrderDate = false;
				string formattedOrderDate = "";
				// we want to show order date according to order stage
				if (order.Date_of_purchase != null && (order.Stage == PaaSObjectStage.OrderPlaced || order.Stage == PaaSObjectStage.OrderProcessing))
				{
					purchasedDate = Convert.ToDateTime(order.Date_of_purchase);
					hasValidOrderDate = true;
				}
				else if (order.Shipping_date != null && (order.Stage == PaaSObjectStage.OrderShipped || order.Stage == PaaSObjectStage.OrderDelivered))
				{
					purchasedDate = Convert.ToDateTime(order.Shipping_date);
					hasValidOrderDate = true;
				}

				if (hasValidOrderDate)
				{
					// Builds the month name in the current culture, a space, the day, a comma with
					// two spaces, and then the year.
					formattedOrderDate = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(purchasedDate.Month) + " " + purchasedDate.Day.ToString() + ",  " + purchasedDate.Year.ToString();
				}

				// This indexer is not guarded by ContainsKey, so a stage missing from the map
				// throws here and the catch returns the status filled so far.
				paasUiStatus.PaaSDeviceOrderStatusDate = _paasDeviceOrderStateUiStringMap[order.Stage][1] + " " + formattedOrderDate;

				// Only delivered orders are marked as ready for the setup action.
				if (order.Stage == PaaSObjectStage.OrderDelivered)
				{
					paasUiStatus.IsPaaSDeviceReadyForSetUp = true;
				}

				// Setting product images on order details minicard
				List<string> sortedImageList = OrderPassImageList(order);
				// The sorted list runs from widest to narrowest, so big gets the widest image. For
				// example, widths 300, 170 and 130 give big 300, medium 170 and small 130. With
				// fewer images, missing sizes fall back to the first one.
				if (sortedImageList != null && sortedImageList.Count > 0)
				{
					int imagesCount = sortedImageList.Count;
					paasUiStatus.PaaSDeviceImageBig = sortedImageList.ElementAt(0);
					paasUiStatus.PaaSDeviceImageMedium = sortedImageList.ElementAt(imagesCount > 1 ? 1 : 0);
					paasUiStatus.PaaSDeviceImageSmall = sortedImageList.ElementAt(imagesCount > 2 ? 2 : 0);
				}
				else if (order.Image != null && order.Image.Count > 0)
				{
					int imagesCount = order.Image.Count;
					// The fallback runs only when sorting failed or Image is null or empty; it
					// uses the raw order instead, with index 2 as big, index 1 as medium and index
					// 0 as small.
					paasUiStatus.PaaSDeviceImageBig = order.Image.ElementAt(imagesCount > 2 ? 2 : 0);
					paasUiStatus.PaaSDeviceImageMedium = order.Image.ElementAt(imagesCount > 1 ? 1 : 0);
					paasUiStatus.PaaSDeviceImageSmall = order.Image.ElementAt(0);
				}

				// Setting status images on order details minicard
				if (order.Stage_icon_url?.Count > 0)
				{
					// Only the first stage icon is used.
					paasUiStatus.PaaSDeviceShopCardImage = order.Stage_icon_url.ElementAt(0);
				}
						
				// Setting action url
				string actionUrl = String.Empty;
				// Uses the same last-match link selection as TrackOrder, so the track control
				// appears exactly when TrackOrder would find a URL to open.
				foreach (Link_names links in order.Link_names)
				{
					if (order.Stage == PaaSObjectStage.OrderPlaced || order.Stage == PaaSObjectStage.OrderProcessing)
					{
						if (links.Link_namesHref == Link_namesHref.Order_status) // if order stage is Order Placed || Order Processing
						{
							actionUrl = links.Action_url;
						}
					}
					else if (order.Stage == PaaSObjectStage.OrderShipped || order.Stage == PaaSObjectStage.OrderDelivered)
					{
						if (links.Link_namesHref == Link_namesHref.Track_order) // if order stage is OrderShipped || OrderDelivered
						{
							actionUrl = links.Action_url;
						}
					}
				}

				if (!String.IsNullOrEmpty(actionUrl))
				{
					paasUiStatus.ShouldShowPassOrderTrackStatus = true;
				}
				else
				{
					paasUiStatus.ShouldShowPassOrderTrackStatus = false;
				}
				
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("UpdateUiStatusForPaaSOrder() failed", ex);
			}

			_logHelper?.LogTiming("SendTimingData UpdateUiStatusForPaaSOrder local done at:", startTime);
			_logHelper?.LogExit(paasUiStatus.ToString());
			return paasUiStatus;
		}

		/// <summary>
		/// Sorts image URLs by the number before the first 'x' or 'X' in the file name, largest
		/// first. For example, ".../300x245.png" sorts by 300, ahead of ".../130x102.png", which
		/// sorts by 130.
		/// </summary>
		List<string> OrderPassImageList(PaaSObject order)
		{
			try
			{
				char[] delimit = { 'x', 'X' };
				// Returns null when Image is null; if any file name does not begin with an
				// integer, Int32.Parse throws and the catch returns null as well, which sends the
				// caller to its unsorted fallback.
				return order.Image?.OrderByDescending(r => Int32.Parse(Path.GetFileName(r).Split(delimit)[0])).ToList();
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("OrderPassImageList() failed", ex);
				return null;
			}
		}

		/// <summary>
		/// Builds one multi-line log entry with the order's main fields and each link, image and
		/// stage icon, indexed from zero. An empty collection is logged as a "NOT provided" line
		/// instead.
		/// </summary>
		void LogOrderDetails(PaaSObject order)
		{
			string details = Environment.NewLine + "Model_name: " + order.Model_name
			+ Environment.NewLine + "Identifier: " + order.Identifier
			+ Environment.NewLine + "Date_of_purchase: " + order.Date_of_purchase
			+ Environment.NewLine + "Shipping_date: " + order.Shipping_date
			+ Environment.NewLine + "Stage: " + order.Stage
			+ Environment.NewLine;

			if (order.Link_names.Count > 0)
			{
				int i = 0;
				foreach (Link_names links in order.Link_names)
				{
					details += $"Link_names[{i++}] = namesHref: {links.Link_namesHref}, Type: {links.Type}, Action_url: {links.Action_url}" + Environment.NewLine;
				}
			}
			else
			{
				details += "Link_names were NOT provided!" + Environment.NewLine;
			}

			if (order.Image.Count > 0)
			{
				int i = 0;
				foreach (string url in order.Image)
				{
					details += $"Image[{i++}] = {url}" + Environment.NewLine;
				}
			}
			else
			{
				details += "Product images were NOT provided!" + Environment.NewLine;
			}

			if (order.Stage_icon_url.Count > 0)
			{
				int i = 0;
				foreach (string url in order.Stage_icon_url)
				{
					details += $"Stage_icon_url[{i++}] = {url}" + Environment.NewLine;
				}
			}
			else
			{
				details += "Stage icons were NOT provided!" + Environment.NewLine;
			}

			_logHelper?.LogInfo(LogLevel.Info, details);
		}

		/// <summary>
		/// Builds four sample orders, one in each carousel stage, so the UI can be exercised
		/// without the service. Placed and processing samples carry only an Order_status link;
		/// shipped and delivered samples carry both link kinds. Any exception leaves the returned
		/// list empty.
		/// </summary>
		List<PaaSObject> PopulateDummyPassOrderForTesting()
		{
			_logHelper?.LogEnter();

			List<PaaSObject> allPaasOrders = new List<PaaSObject>();

			try
			{
				List<PaaSObject> passDeviceOrders = new List<PaaSObject>();

				passDeviceOrders.Add(new PaaSObject
				{
					Model_name = "IXVEVO ENVY 6000 All-in-One Printer series",
					Image = new[]
					{
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/42x26.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/300x245.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/170x128.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/130x102.png"
					},
					Date_of_purchase = "2022-07-08T00:00:00.000Z",
					Product_number = "2K4V0A",
					Hw_type = new[] { Hw_type.PRINTER },
					Stage = PaaSObjectStage.OrderPlaced,
					Stage_icon_url = new string[] { "/Assets/ShopCard.png" },
					Link_names = new[]
					{
						new Link_names{
							Link_namesHref= Link_namesHref.Order_status,
							Type = Link_namesType._Web,
							Action_url = "https://www.google.com"
						}
					}
				});

				passDeviceOrders.Add(new PaaSObject
				{
					Model_name = "IXVEVO ENVY Inspire 7200e All-in-One Printer series",
					Image = new[]
					{
						"https://devices.example/devices/v1/images/18c3f88ca8c368bf2d14286aa5e5cb08/170X128.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/300x245.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/170x128.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/130x102.png"
					},
					Date_of_purchase = "2022-07-15T18:06:16.000Z",
					Product_number = "349U4A",
					Hw_type = new[] { Hw_type.PRINTER },
					Stage = PaaSObjectStage.OrderProcessing,
					Stage_icon_url = new string[] { "/Assets/ShopCard.png" },
					Link_names = new[]
					{
						new Link_names{
							Link_namesHref= Link_namesHref.Order_status,
							Type = Link_namesType._Web,
							Action_url = "https://www.google.com"
						}
					}
				});

				passDeviceOrders.Add(new PaaSObject
				{
					Model_name = "IXVEVO ENVY 9010 All-in-One Printer series",
					Image = new[]
					{
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/42x26.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/300x245.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/170x128.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/130x102.png"
					},
					Date_of_purchase = "2022-07-22T18:06:16.000Z",
					Product_number = "2K4V0A#B1H",
					Hw_type = new[] { Hw_type.PRINTER },
					Stage = PaaSObjectStage.OrderShipped,
					Shipping_date = "2022-08-01T00:00:00.000Z",
					Stage_icon_url = new string[] { "/Assets/ShopCard.png" },
					Link_names = new[]
					{
						new Link_names{
							Link_namesHref= Link_namesHref.Order_status,
							Type = Link_namesType._Web,
							Action_url = "https://www.google.com"
						},
						new Link_names
						{
							Link_namesHref= Link_namesHref.Track_order,
							Type = Link_namesType._Web,
							Action_url = "https://www.msn.com"
						},
					}
				});

				passDeviceOrders.Add(new PaaSObject
				{
					Model_name = "IXVEVO ENVY 8010 All-in-One Printer series",
					Image = new[]
					{
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/42x26.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/300x245.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/170x128.png",
						"https://devices.example/devices/v1/images/d1c4d76dfe7dd62538785f24221a2fe0/130x102.png"
					},
					Product_number = "2K4V0A#B1H",
					Date_of_purchase = "2022-06-28T18:06:16.000Z",
					Hw_type = new[] { Hw_type.PRINTER },
					Stage = PaaSObjectStage.OrderDelivered,
					Shipping_date = "2022-07-03T00:00:00.000Z",
					Stage_icon_url = new string[] { "/Assets/ShopCard.png" },
					Link_names = new[]
					{
						new Link_names{
							Link_namesHref= Link_namesHref.Order_status,
							Type = Link_namesType._Web,
							Action_url = "https://www.google.com"
						},
						new Link_names
						{
							Link_namesHref= Link_namesHref.Track_order,
							Type = Link_namesType._Web,
							Action_url = "https://www.msn.com"
						},
					}
				});

				allPaasOrders = passDeviceOrders;
			}
			catch (Exception ex)
			{
				_logHelper?.LogException("PopulateDummyPassOrderForTesting() failed", ex);
			}

			_logHelper?.LogExit();

			return allPaasOrders;
		}

		/// <summary>
		/// Returns null when systemInfo is null; otherwise returns whatever the supply tile service
		/// returns, which may also be null.
		/// </summary>
		public async Task<DynamicSupplyTileResponse> GetDynamicTile(IHttpProvider httpProvider, ISystemInfo systemInfo, IAppSettings appSettings = null)
		{
			var startTime = System.DateTime.Now.Ticks;
			var appInstanceId = DataCollector.Instance.AlpacaId;
			// When the data collector has no id, the id is read from the app's settings file if
			// appSettings is given; if the setting is missing, an error is logged and the empty id
			// is sent on.
			if (string.IsNullOrWhiteSpace(appInstanceId))  
			{
				if (appSettings != null)
				{
					var aplacaId = await appSettings.GetAppSetting("HPPrinterControlSettings.xml", "AlpacaId");
					if (aplacaId != null)
					{
						appInstanceId = aplacaId.SettingValue;
						if (appInstanceId == Guid.Empty.ToString()) { _logHelper?.LogError("***AlpacaId is all zeros***", enableHub: true); }
					}
					else { _logHelper?.LogError("AlpacaId is empty"); }
				}
			}
			
            var locale = CultureInfo.CurrentCulture.Name;
			var moduleSource = "home_screen";

			// This check runs after the settings read, so an awaited lookup can happen even when
			// the method then returns null.
			if (systemInfo == null) { 
				_logHelper?.LogExit("Systeminfo is null");
				return null;
			}

			if (HPFileSystem == null) { HPFileSystem = Resolver?.ResolveFromContainer<IHPFileSystem>(); }
			_systemInfo = systemInfo;
			// RemoteMac gets the Mac label; every other platform is reported as Windows.
			var printerPlatform = systemInfo.GetPlatform() == HP_Platform.RemoteMac ? "Smart App Mac" : "Smart App Win";
			var region = systemInfo.GetCurrentRegion();
			var appVersion = systemInfo.GetAppVersion();
			var dynamicSupplyTile = new DynamicSupplyTile(httpProvider, HPFileSystem, _logHelper);
			// This local variable is returned to the caller, and the DynamicSupplyTileResult
			// property is not set here.
			var _dynamicSupplyTileResult = await dynamicSupplyTile.GetDynamicSupplyTile(appInstanceId, printerPlatform, moduleSource, appVersion, region, locale);
            
			// The displayed-tile event is reported only for a result with a non-empty name.
			if (!string.IsNullOrEmpty(_dynamicSupplyTileResult?.Name))
			{
				DataCollector.Instance.ClickEventAction(ClickEvent.DynamicSupplyTileDisplayed, CardType.Unknown, _dynamicSupplyTileResult?.Name);
			}
			
			_logHelper?.LogTiming("SendTimingData GetDynamicTile", startTime);

			return _dynamicSupplyTileResult;
		}

		/// <summary>
		/// Converts an "rgba(r,g,b,a)" string to "#RRGGBB" and drops the alpha. For example,
		/// "rgba(255, 0, 128, 0.5)" becomes "#FF0080". Input already starting with '#' is returned
		/// unchanged, while null, empty or non-matching input, such as "rgb(1,2,3)", returns
		/// defaultColor.
		/// </summary>
		public string RgbToHex(string rgb, string defaultColor="#FFFFFF")
		{
			if (string.IsNullOrEmpty(rgb)) return defaultColor;
			if (rgb.StartsWith("#")) return rgb;
			// Spaces are removed first because the pattern allows no whitespace between the
			// values.
			rgb = rgb.Replace(" ", "");
			string hex = defaultColor;
			// Create a regular expression for parsing the rgb string
			string pattern = @"rgba\(([\d]*[\d]*[\d]+),([\d]*[\d]*[\d]+),([\d]*[\d]*[\d]+),([\d]*\.?[\d]+)\)";
			// The pattern is not anchored, so an rgba(...) group inside a longer string still
			// matches.
			Regex regEx = new Regex(pattern);
			Match match = regEx.Match(rgb);
			if (match.Success)
			{
				string r = match.Groups[1].Value;
				string g = match.Groups[2].Value;
				string b = match.Groups[3].Value;

				// X2 sets a minimum of two hex digits, not a maximum: 5 becomes 05, while a value
				// above 255, such as 300, gives the three digits 12C.
				hex = string.Format("#{0:X2}{1:X2}{2:X2}", int.Parse(r), int.Parse(g), int.Parse(b));
			}
			return hex;
		}

		/// <summary>
		/// Returns true on production or on a 401 reply, false on a 403 reply, and null for any
		/// other status or after an exception.
		/// </summary>
		public async Task<bool?> IsIPWhiteListed()
		{
			bool? isWhiteListed = null;
			var discoveryUrl = string.Empty;

			try
			{
				#region Load viewmodels
				if (DeveloperSettings == null) { DeveloperSettings = Resolver?.ResolveFromContainer<IDeveloperSettings>(); }
				if (HPFileSystem == null) { HPFileSystem = Resolver?.ResolveFromContainer<IHPFileSystem>(); }
				#endregion

				// Only non-production stacks are probed; production is assumed to be allowed.
				if (DeveloperSettings.StackSetting != stackTypes.Prod)
				{
					var httpProvider = new HPHttpProvider(DeveloperSettings, HPFileSystem, _logHelper);
					var serverProvider = CommonConventionsPerServer.Singleton.STRATUS_API_URL(DeveloperSettings.StackSetting);
					discoveryUrl = serverProvider + "/discovery/v1/apis";
					// Builds the discovery URL from the stack's base API URL and calls it with a
					// 30-second timeout and an empty authorization header, so the reply depends
					// only on whether the request is allowed through.
					httpProvider.InitializeProtocolCapability(new Uri(discoveryUrl), protocolCapability: true);
					httpProvider.Timeout = TimeSpan.FromSeconds(30);
					httpProvider.AuthorizationHeader = new KeyValuePair<string, string>();
					var apiPplResponse = await httpProvider.GetAsync(discoveryUrl);

					// A 401 means the request got through to the service and was refused only for
					// missing credentials, so the address counts as allowed; a 403 means access
					// itself was denied.
					if (apiPplResponse.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized) { isWhiteListed = true; }
					else if (apiPplResponse.StatusCode == (int)System.Net.HttpStatusCode.Forbidden) { isWhiteListed = false; }

					if (isWhiteListed == true) { _logHelper.LogInfo(LogLevel.Info, "IP Has been whitelisted"); }
					else { _logHelper.LogInfo(LogLevel.Info, "IP has NOT been whitelisted"); }
				}
				else
				{
					_logHelper.LogInfo(LogLevel.Info, "user is on Prod so Not checking if whitelisted");
					isWhiteListed=true;
				}
			}
			catch(Exception ex)
            {
				// The exception is logged with an empty message; the result stays at whatever
				// value was set before the failure, and is usually null.
				_logHelper?.LogException("", ex);
			}
			finally
			{
				_logHelper?.LogExit(() => $"IsIPWhiteListed :{discoveryUrl} ret {isWhiteListed}");
			}

			return isWhiteListed;
		}

	}

}
