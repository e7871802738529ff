/*
 * Maps device status types to online help records, each holding a primary and a secondary support
 * link type plus an issue-type label. A static table is built once with one shared record per
 * listed status, and GetOnlineHelpInfo looks a status up in it, returning that record or null.
 * Because the fields are public and writable, a caller that changes a returned record changes it
 * for every later lookup of that status. The class also exposes a static list of supported
 * language codes.
 */
using System;
using System.Collections.Generic;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Newtonsoft.Json;

namespace IXVEVO.CoreVm
{
	public class OnlineHelpRec
	{

		/// <summary>
		/// These initial values are always replaced, because the class's only constructor assigns
		/// all three fields.
		/// </summary>
		public OnlineSupportLinkType PrimaryLinkType = OnlineSupportLinkType.KaaS;
		public OnlineSupportLinkType SecondaryLinkType = OnlineSupportLinkType.None;
		/// <summary>
		/// Stays empty when a table entry gives no label, as for StatusDoorOpen.
		/// </summary>
		public String IssueType = "";

		/// <summary>
		/// Codes are lowercase, and Chinese carries a script subtag ("zh-hans") instead of a
		/// region. The list is a mutable static shared by all callers.
		/// </summary>
		public static List<string> SupportedLanguageCodes =
			new List<string>() { "de", "en", "es", "fr", "ja", "nl", "pt", "zh-hans" };

		/// <summary>
		/// The collection initializer calls Add for each entry, so a repeated key would throw while
		/// the type initializes. Every entry uses KaaS as primary and None as secondary. Labels may
		/// repeat across keys: StatusWrongPaperType, StatusWrongPaperSize and StatusWrongPaper all
		/// map to "Paper Mismatch".
		/// </summary>
		static Dictionary<StatusType, OnlineHelpRec> OnlineHelpXRef =
			new Dictionary<StatusType, OnlineHelpRec>() {
				{StatusType.StatusDoorOpen, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusCarriageJam,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Carriage Jam")},
				{StatusType.StatusCartridgeFailure,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Cartridge Failure")},
				{StatusType.StatusCartridgeLow,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Low on Ink")},
				{StatusType.CriticallyLowSupply,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Low on Ink")},
				{StatusType.StatusCartridgeMissing,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Cartridge Missing")},
				{StatusType.StatusIncompatibleConsumable,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Incompatible Consumable")},
				{StatusType.StatusJam,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Paper Jam")},
				{StatusType.StatusWrongPaperType,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Paper Mismatch")},
				{StatusType.StatusWrongPaperSize,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Paper Mismatch")},
				{StatusType.StatusWrongPaper,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"Paper Mismatch")},
				{StatusType.StatusAdfJam,new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None,"ADF Jam")},
				{StatusType.StatusScannerNeedsAttention, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None)},
				{StatusType.StatusCleanCarriageError, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusCartridgeProblem, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusCartridgeInitializing, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusCancelPrintOrWait, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusFinishingInternalInkClean, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusFinishingDryingPrint, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusCarriageLocked, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusOutputFull, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusPrintingFromSendLastPageFirst, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusCreatingEmail, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusUploadingScan, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusScanCanceled, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
				{StatusType.StatusScannerShuttingDown, new OnlineHelpRec(OnlineSupportLinkType.KaaS, OnlineSupportLinkType.None) },
			};

		/// <summary>
		/// Unknown and StatusCreatingScanSuccessText are refused before the lookup, and any other
		/// status missing from the table also yields null. For example, StatusJam returns the
		/// shared record labelled "Paper Jam", while Unknown returns null.
		/// </summary>
		public static OnlineHelpRec GetOnlineHelpInfo(StatusType categoryID)
		{
			OnlineHelpRec retval = null;
			if (categoryID != StatusType.Unknown && categoryID != StatusType.StatusCreatingScanSuccessText)
			{
				// The boolean result is not needed, because a miss sets retval to null.
				OnlineHelpXRef.TryGetValue(categoryID, out retval);
			}
			return retval;
		}

		/// <summary>
		/// issueType defaults to the empty string, so entries built with two arguments carry no
		/// label.
		/// </summary>
		public OnlineHelpRec(OnlineSupportLinkType primaryLinkType, OnlineSupportLinkType secondaryLinkType, String issueType = "")
		{
			PrimaryLinkType = primaryLinkType;
			SecondaryLinkType = secondaryLinkType;
			IssueType = issueType;
		}
	}
}
