/*
 * Turns a printer status, plus an optional alert reference number, alert details and supply type,
 * into a display string. The public GetString first tries the title tied to a numeric alert
 * reference. It then falls back to a resource key from the status table and layers supply-specific
 * and alert-specific keys on top, so the last matching override wins. Every key is resolved
 * through a resource instance fetched once in the constructor, and the raw key is returned when
 * none is registered.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using HPResourceInstance.Abstractions;

namespace IXVEVO.CoreVm.Converters
{
	public class StatusHelper : IStatusHelper
	{
		private readonly IResourceInstance _resourceInstance;


		/// <summary>
		/// Base table from status to resource key, used when the constructor gets no table; several
		/// statuses share a key, e.g. three duplexing faults all map to
		/// DeviceStatus_BadDuplexConnection.
		/// </summary>
		private static readonly IDictionary<StatusType, string> DefaultStatusStringDictionary = new Dictionary < StatusType,string>
		{
			{ StatusType.AntiTheft, "DeviceStatus_AntiTheft" },
			{ StatusType.Available, "DeviceStatus_Available" },
			{ StatusType.BadDuplexingConnection, "DeviceStatus_BadDuplexConnection" },
			{ StatusType.BadDuplexingConnectionThirdParty, "DeviceStatus_BadDuplexConnection" },
			{ StatusType.BadDuplexingUnit, "DeviceStatus_BadDuplexConnection" },
			{ StatusType.BadPrintheadAlignment, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.Calibrating, "DeviceStatus_Calibrating" },
			{ StatusType.CanceledPrintingSite, "DeviceStatus_Canceling" },
			{ StatusType.CarriageStall, "DeviceStatus_CarriageStall" },
			{ StatusType.CartridgeReplacementNeeded, "DeviceStatus_OutOfSupplies" },
			{ StatusType.CartridgeReplacementNeededOutOfWarranty, "DeviceStatus_OutOfSupplies" },
			{ StatusType.CartridgeReplacementNeededWarranty, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.CartridgeVeryLow, "DeviceStatus_CartridgeLow" },
			{ StatusType.CartridgeVeryLowWarranty, "DeviceStatus_CartridgeVeryLow" },
			{ StatusType.CartridgeMissing, "DeviceStatus_CartridgeMissing" },
			{ StatusType.CartridgeProblem, "DeviceStatus_CartridgeProblem" },
			{ StatusType.CartridgeMisinstalled, "DeviceStatus_CartridgeMisinstalled" },
			{ StatusType.TonerRefilled, "DeviceStatus_CartridgeRefilled"},
			{ StatusType.InkBlackCartridgeSmallExpired, "DeviceStatus_CartridgeExpired" },
			{ StatusType.DoorCoverOpen, "DeviceStatus_DoorOpen" },
			{ StatusType.CoolDown, "DeviceStatus_CoolDown" },
			{ StatusType.NonHpInk, "DeviceStatus_FailedOrMissingPrinthead" },
			{ StatusType.NonHpInkForAnotherPrinter, "DeviceStatus_GenuineHPSppliesForAnotherPrinter" },
			{ StatusType.IncompatibleCartridgeColor, "DeviceStatus_IncompatibleCartridge" },
			{ StatusType.DrumBlack, "DeviceStatus_IncompatibleCartridge" },
			{ StatusType.CartridgeReplacementNeededPrintHead, "DeviceStatus_FailedOrMissingPrinthead" },
			{ StatusType.CartridgeProblemPenPlatform, "DeviceStatus_FailedOrMissingPrinthead" },
			{ StatusType.Initializing, "DeviceStatus_Initializing" },
			{ StatusType.InkSupply, "DeviceStatus_InkTooLowToPrime" },
			{ StatusType.InkSystemFailure, "DeviceStatus_InkSystemFailed" },
			{ StatusType.InputTrayOverfilled, "DeviceStatus_InputTrayOverLoaded" },
			{ StatusType.InstallMediaTrayAlt, "DeviceStatus_TrayMissing" },
			{ StatusType.InstallMediaTrayTray, "DeviceStatus_Tray2Missing" },
			{ StatusType.InsufficientMemory, "DeviceStatus_InsufficientMemory" },
			{ StatusType.MediaJam, "DeviceStatus_PrinterJam" },
			{ StatusType.MaintenanceInProgress, "DeviceStatus_MaintenanceInProgress" },
			{ StatusType.LightPipeMalfunction, "DeviceStatus_LightPipeBlocked" },
			{ StatusType.ManualDuplexStep1, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.ManualDuplexStep2, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.ManualDuplexFlipMedia, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.MediaToolong, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.MediaFeedFailure, "DeviceStatus_UserInterventionRequired" },
			{ StatusType.MediaDryTimeWait, "DeviceStatus_MediaDryTimeWait" },
			{ StatusType.MediaTypeMismatch, "DeviceStatus_PaperMismatch" },
			{ StatusType.MediaTooLongToDuplex, "DeviceStatus_MediaTooLongToDuplex" },
			{ StatusType.MediaTooSmall, "DeviceStatus_OriginalToShort" },
			{ StatusType.MediaShort, "DeviceStatus_PaperTooShortToPrint" },
			{ StatusType.MediaUpsideDown, "DeviceStatus_MediaUpsideDown" },
			{ StatusType.MissingPrintheads, "DeviceStatus_FailedOrMissingPrinthead" },
			{ StatusType.ImproperShutdown, "DeviceStatus_PrinterError" },
			{ StatusType.OutputBinFull, "DeviceStatus_OutputBinFull" },
			{ StatusType.OutputBinClosed, "DeviceStatus_OutputBinClosed" },
			{ StatusType.PrintheadBarStall, "DeviceStatus_PrintheadBarStall" },
			{ StatusType.AutomaticDuplexingNotSupported, "DeviceStatus_PrinterError" },
			{ StatusType.PrinterOffline, "DeviceStatus_PrinterOffline" },
			{ StatusType.Printing, "DeviceStatus_Busy" },
			{ StatusType.ReadyToPrint, "DeviceStatus_Ready" },
			{ StatusType.PrinterOnline, "DeviceStatus_Ready" },
			{ StatusType.PrinterNotConnected, "DeviceStatus_PrinterOffline" },
			{ StatusType.AutomaticDocumentFeederPaperJam, "DeviceStatus_ADPaperJam" },
			{ StatusType.AutomaticDocumentFeederDoorOpen, "DeviceStatus_ADDoorOpen" },
			{ StatusType.SehoAtInsertion, "DeviceStatus_SehoAtInsertion" },
			{ StatusType.ShuttingDown, "DeviceStatus_ShuttingDown" },
			{ StatusType.SingleCartridgeMode, "DeviceStatus_SingleCartridgeMode" },
			{ StatusType.TonerInvalidRecharge, "DeviceStatus_TonerInvalidRecharge" },
			{ StatusType.TonerLevelError, "DeviceStatus_TonerLevelError" },
			{ StatusType.TonerLevelSensorError, "DeviceStatus_TonerLevelSensorError" },
			{ StatusType.TonerPartialRechargeCanFinish, "DeviceStatus_TonerPartialRechargeCanFinish" },
			{ StatusType.TonerPartialRechargeWaitOut, "DeviceStatus_TonerPartialRechargeWaitOut" },
			{ StatusType.TonerReadyForRecharge, "DeviceStatus_TonerReadyForRecharge" },
			{ StatusType.TonerRechargeMotorError, "DeviceStatus_TonerRechargeMotorError" },
			{ StatusType.TonerSealInPlace, "DeviceStatus_TonerSealInPlace" },
			{ StatusType.TonerUnexpectedRecharge, "DeviceStatus_TonerUnexpectedRecharge" },
			{ StatusType.TrayOverFilled, "DeviceStatus_InputTrayOverLoaded"},
			{ StatusType.TrayEmpty, "DeviceStatus_OutOfPaper" },
			{ StatusType.TrayEmptyOptional, "DeviceStatus_OutOfPaper" },
			{ StatusType.TrayLow, "DeviceStatus_LowOnPaper" },
			{ StatusType.Unknown, "DeviceStatus_Unknown" },
			{ StatusType.UnsupportedConsumable, "DeviceStatus_IncompatibleCartridge" },
			{ StatusType.UsedSupply, "DeviceStatus_UsedConsumable" },
			{ StatusType.MissingNVM, "DeviceStatus_PrinterError" },
			{ StatusType.DefectiveMemory, "DeviceStatus_PrinterError" },
			{ StatusType.PrinterNotSetup, "DeviceStatus_PrinterSetupIncomplete" },
			{ StatusType.PrinterUnableToPrint, "DeviceStatus_PrinterCannotPrint" },
			{ StatusType.ConnectedToPrintServiceNotUpdated, "DeviceStatus_CheckYourAccount"},
			{ StatusType.UpdNotUpdated, "DeviceStatus_CheckYourAccount"},
			{ StatusType.ExternalServicesError, "DeviceStatus_PrinterError"},
			{ StatusType.RegisteredNotUnclaimed, "DeviceStatus_CheckYourAccount"}
		};

		/// <summary>
		/// Keys used when the alert details name the consumable as BirdsDrum; this is checked after
		/// the toner and ink tank tables, so it replaces their result for the same status.
		/// </summary>
		private static readonly IDictionary<StatusType, string> BirdsDrumStatusStringDictionary = new Dictionary<StatusType, string>
		{
			{ StatusType.AntiTheft, "DeviceStatus_AntiTheftEnabledSupplyDetected_1" },
			{ StatusType.CartridgeVeryLow, "DeviceStatus_CartridgeLow_Drum" },
			{ StatusType.CartridgeVeryLowWarranty, "DeviceStatus_CartridgeVeryLow_Drum" },
			{ StatusType.CartridgeMissing, "DeviceStatus_CartridgeMissing_Drum" },
			{ StatusType.DrumBlack, "DeviceStatus_IncompatibleConsumable_Drum" },
			{ StatusType.UnsupportedConsumable, "DeviceStatus_IncompatibleConsumable_Drum" },
			{ StatusType.CartridgeReplacementNeededOutOfWarranty, "DeviceStatus_ReplaceCartridgeOut" },
			{ StatusType.UsedSupply, "DeviceStatus_UsedConsumable_Drum" },
			{ StatusType.CartridgeReplacementNeeded, "DeviceStatus_ReplaceCartridgeOut" }
		};

		/// <summary>
		/// Applied only when alert details are present and either supplyType is "rechargeableToner"
		/// or the consumable type is RechargeableToner; it runs after the BirdsDrum table, so for
		/// UsedSupply this key wins over the drum key.
		/// </summary>
		private static readonly IDictionary<StatusType, string> RechargableTonerStatusStringDictionary = new Dictionary<StatusType, string>
		{
			{ StatusType.CartridgeVeryLow, "DeviceStatus_CartridgeLow_RechargableToner" },
			{ StatusType.CartridgeVeryLowWarranty, "DeviceStatus_CartridgeVeryLow_RechargableToner" },
			{ StatusType.DefectiveMemory, "DeviceStatus_DefectiveMemory_RechargableToner" },
			{ StatusType.DrumBlack, "DeviceStatus_IncompatibleConsumable_RechargableToner" },
			{ StatusType.MissingNVM, "DeviceStatus_MissingMemory_RechargableToner" },
			{ StatusType.CartridgeReplacementNeededOutOfWarranty, "DeviceStatus_ReplaceCartridgeOut_RechargableToner" },
			{ StatusType.UsedSupply, "DeviceStatus_UsedConsumable_RechargableToner" }
		};

		/// <summary>
		/// Used for supplyType "toner", "tonerCartridge" or "toner-cartridge"; because overrides
		/// run only for statuses in the constructor's table, NonHpCartridge, absent from the
		/// default table, never reaches this entry under the default table.
		/// </summary>
		private static readonly IDictionary<StatusType, string> TonerStatusStringDictionary = new Dictionary <StatusType,string>
		{
			{ StatusType.AntiTheft, "DeviceStatus_AntiTheftEnabledSupplyDetected_Toner" },
			{ StatusType.NonHpCartridge, "DeviceStatus_NonHPSupplyDetected_Toner" },
			{ StatusType.CartridgeReplacementNeededOutOfWarranty, "DeviceStatus_ReplaceCartridgeOut_Toner" },
			{ StatusType.CartridgeReplacementNeeded, "DeviceStatus_OutOfSupplies_Toner" },
			{ StatusType.CartridgeMissing, "DeviceStatus_CartridgeMissing_Toner" },
			{ StatusType.IncompatibleCartridgeColor, "DeviceStatus_IncompatibleCartridge_Toner" },
			{ StatusType.DrumBlack, "DeviceStatus_IncompatibleCartridge_Toner" }
		};

		/// <summary>
		/// Used only when supplyType is exactly "inkTank".
		/// </summary>
		private static readonly IDictionary <StatusType,string>InkTankStatusStringDictionary = new Dictionary < StatusType,string>
		{
			{ StatusType.AntiTheft, "DeviceStatus_AntiTheftEnabledSupplyDetected_Tank" },
			{ StatusType.CartridgeVeryLow, "DeviceStatus_CartridgeLow_Tank" },
			{ StatusType.CartridgeVeryLowWarranty, "DeviceStatus_CartridgeVeryLow_Tank" },
			{ StatusType.DrumBlack, "DeviceStatus_IncompatibleConsumable_Tank" },
			{ StatusType.CartridgeReplacementNeededOutOfWarranty, "DeviceStatus_OutOfSupplies_Tank" }
		};

		/// <summary>
		/// An injected table replaces the default one entirely; the per-supply tables stay static
		/// and cannot be swapped.
		/// </summary>
		public StatusHelper(IDictionary<StatusType, string> statusStringDictionary = null)
		{
			_statusStringDictionary = statusStringDictionary ?? DefaultStatusStringDictionary;
			// Fetched once; a null result is tolerated because the private GetString then returns
			// keys unchanged.
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.HPPsmWebShellVm);
		}

		private static List<int> IORefExclusions = new List<int>()
		{
			65554,
			65561,
			65680,
			65684,
			65766,
			65796,
			65851,
			65862,
			66101,
			66222,
			66223,
			66264,
			66265
		};

		/// <summary>
		/// Set only in the constructor; membership in this table decides whether GetString applies
		/// any key lookup or override at all.
		/// </summary>
		private readonly IDictionary<StatusType, string> _statusStringDictionary;

		/// <summary>
		/// This function is used to figure out whether a given pss iorefnum 
		/// should be displayed as the main printer alert or in a popup.
		/// </summary>
		private bool IORefExcludedFromMainPage(StatusType statusType, int ioRefNum, ProductAlertDetails alertDetails)
		{
			// Severity comes from the alert reference number alone, before the status type is
			// considered.
			var severity = PrinterStatusInfoRec.GetIORefSeverity(ioRefNum);
			// True for fatal errors and warnings; the caller returns the reference title directly
			// only when this is false.
			var showInBanner = ((severity == AlertSeverity.FatalError) || (severity == AlertSeverity.Warning));
			if (alertDetails != null)
			{
				// For empty trays the severity result is discarded and the answer depends only on
				// whether the bin type is OutputBin.
				if ((statusType == StatusType.TrayEmpty) || (statusType == StatusType.TrayEmptyOptional))
				{
					showInBanner = (alertDetails.AlertDetailsInputBinType == AlertDetailsInputBinEnum.OutputBin);
				}
			}
			return showInBanner;
		}

		/// <summary>
		/// Returns an empty string when the reference has no usable title, the status is not in the
		/// table and the status is not ServiceError. Example: CartridgeVeryLow with supplyType
		/// "inkTank" and no ioRef resolves DeviceStatus_CartridgeLow, then replaces it with
		/// DeviceStatus_CartridgeLow_Tank.
		/// </summary>
		public string GetString(StatusType statusType, string ioRef = null, ProductAlertDetails alertDetails = null, string supplyType = null)
		{
			int intIoRef = 0;
			var useStatusStringDictionary = _statusStringDictionary.ContainsKey(statusType);

			var byAlt = string.Empty;
			var overrideString = string.Empty;
			bool isDefaultToner = (supplyType == "toner" ||
								supplyType == "inkTank" ||
								supplyType == "tonerCartridge" ||
								supplyType == "toner-cartridge" ||
								supplyType == "rechargeableToner");

			// A null, empty or non-numeric ioRef parses to 0, which skips the reference branch
			// below.
			int.TryParse(ioRef, out intIoRef);
			if (intIoRef != 0)
			{
				byAlt = PrinterStatusInfoRec.GetIORefString(intIoRef, IORefStringEnum.Title);
				// When this check fails, the title is still kept in byAlt as a fallback, and the
				// base table is then not consulted.
				if (!IORefExcludedFromMainPage(statusType, intIoRef, alertDetails) && !string.IsNullOrEmpty(byAlt))
				{
					return byAlt;
				}
			}

			// last we'll apply overrides based on overall status
			if (useStatusStringDictionary)
			{
				// Supply and alert overrides below replace byAlt even when it holds a reference
				// title.
				if (string.IsNullOrEmpty(byAlt))
				{
					byAlt = GetString(_statusStringDictionary[statusType]);
				}

				if (!string.IsNullOrEmpty(supplyType))
				{
					if (supplyType == "toner" ||
						supplyType == "tonerCartridge" ||
						supplyType == "toner-cartridge")
					{
						if (TonerStatusStringDictionary.ContainsKey(statusType))
							byAlt = GetString(TonerStatusStringDictionary[statusType]);
					} 
					if (supplyType == "inkTank")
					{
						if (InkTankStatusStringDictionary.ContainsKey(statusType))
							byAlt = GetString(InkTankStatusStringDictionary[statusType]);
					}
				}
				// The consumable, door, jam and subscription overrides all need alert details;
				// without them only the supply-type tables apply.
				if (alertDetails != null)
				{
					if ((alertDetails.AlertDetailsConsumableType == AlertDetailsConsumableTypeEnum.BirdsDrum) &&
					    BirdsDrumStatusStringDictionary.ContainsKey(statusType))
					{
						byAlt = GetString(BirdsDrumStatusStringDictionary[statusType]);
					}
					if (supplyType == "rechargeableToner"  ||
						(alertDetails.AlertDetailsConsumableType == AlertDetailsConsumableTypeEnum.RechargeableToner))
					{
						if (RechargableTonerStatusStringDictionary.ContainsKey(statusType))
							byAlt = GetString(RechargableTonerStatusStringDictionary[statusType]);
					}

					//override to indicate to the user which door is opened the the printer
					if ((statusType == StatusType.DoorCoverOpen) && (alertDetails.AlertDetailsDoorCoverLocationType != AlertDetailsDoorCoverLocationEnum.Unknown))
					{
						if (alertDetails.AlertDetailsDoorCoverLocationType == AlertDetailsDoorCoverLocationEnum.RightFrontDoorCover)
						{
							byAlt = GetString("DeviceStatus_FrontDoorOpen");
						}
						else if (alertDetails.AlertDetailsDoorCoverLocationType == AlertDetailsDoorCoverLocationEnum.RearDoorCover)
						{
							byAlt = GetString("DeviceStatus_RearDoorOpen");
						}
					}

					//override to indicate to the user which location of jam for paper (if location available and no IoRef from alert PSS.xml)
					if ((statusType == StatusType.MediaJam) 
						&& (alertDetails.AlertDetailsJamLocationType != AlertDetailsJamLocationEnum.Unknown)
						&& (string.IsNullOrEmpty(ioRef)))
					{
						if (alertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.FuserJam)
						{
							 byAlt = GetString("DeviceStatus_JamInFuser");
						}
						else if (alertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.DuplexerJam)
						{
							byAlt = GetString("DeviceStatus_JamInDuplexer");
						}
						else if (alertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.OutputJam)
						{
							byAlt = GetString("DeviceStatus_JamInOutputTray");
						}
					}

					// For these statuses an unrecognized subscription error leaves the base key's
					// string, DeviceStatus_CheckYourAccount under the default table.
					if (statusType == StatusType.UpdNotUpdated ||
					   statusType == StatusType.ConnectedToPrintServiceNotUpdated)
					{
						if (!string.IsNullOrEmpty(overrideString)){
							byAlt = overrideString;
						}
						else if (alertDetails.AlertDetailsSubscriptionError == AlertDetailsSubscriptionErrorEnum.NoInternet)
						{
							byAlt = GetString("DeviceStatus_PrinternotConnectedInternet"); // NoInternet: Printer not connected to the Internet.
						}
						else if (alertDetails.AlertDetailsSubscriptionError == AlertDetailsSubscriptionErrorEnum.UpdIntervention)
						{
							byAlt = GetString("DeviceStatus_CheckYourAccount"); // UpdIntervention: Check your account
						}
					}
				}
			}
			// ServiceError is not in the default table, so this is its only route to a string.
			if (string.IsNullOrEmpty(byAlt) && StatusType.ServiceError==statusType)
			{
				byAlt = GetString("DeviceStatus_PrinterError");
			}

			return byAlt;
		}

		/// <summary>
		/// Resolves a resource key, or returns the key itself when no resource instance was
		/// registered.
		/// </summary>
		private string GetString(string id)
		{
			if (_resourceInstance != null)
				return _resourceInstance.GetString(id);
			return id;
		}
	}
}
