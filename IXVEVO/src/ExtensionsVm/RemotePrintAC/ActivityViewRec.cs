/*
 * Presents one remote print job as a bindable list entry for an activity view. Most read-only
 * properties forward to the wrapped IConnectedRemoteJob and fall back to zero, empty or MinValue
 * when it is null. Status ID lookups in shared static tables choose the icon, glyph, colour, image
 * stream and button mask. The full constructor attaches the job, loads the shared images, stores
 * the resource source and then builds the localized date and body texts. Changing StatusID or
 * DisplayFlags calls RefreshUI, because the computed properties raise no change notice of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
	public partial class ActivityViewRec : BindableBase
	{
		/// <summary>
		/// Icon category a status ID maps to through StatusIconMap; eWarning has glyph and colour
		/// entries, but no status ID maps to it.
		/// </summary>
		public enum IconType
		{
			eUndefined = 0,
			eProcessing,
			eDone,
			eWarning,
			eError,
			eCanceled
		};

		/// <summary>
		/// Single-bit masks combined in DisplayFlags and tested with BIT_SET.
		/// </summary>
		public const uint eHasBeenRead = (1 << 0);
		public const uint eIsSelected = (1 << 1);
		public const uint eShowClearGlyph = (1 << 2);

		private IResourceInstance _resourceInstance = null;

		public IConnectedRemoteJob RemoteJob { get; set; }
		public uint XrefID { get; set; }
		/// <summary>
		/// Setting a new value on a non-null job writes it to the job, rebuilds dates and texts for
		/// the new status, takes that status's button mask if the table knows it, and raises change
		/// notices; with no job or an equal value nothing happens.
		/// </summary>
		public uint StatusID
		{
			get
			{
				if (RemoteJob == null)
					return 0;
				return RemoteJob.StatusID;
			}
			set
			{
				if (RemoteJob != null && value != RemoteJob.StatusID)
				{
					RemoteJob.StatusID = value;
					FormatDateTimeStrings();
					FormatTextStrings();

					// An unknown status keeps the previous Buttons value.
					if (StatusButtons.ContainsKey(value))
					{
						Buttons = StatusButtons[value];
					}

					RefreshUI();
				}
			}
		}
		public uint EntryID
		{
			get
			{
				if (RemoteJob == null)
					return 0;
				return RemoteJob.EntryID;
			}
		}
		public uint JobID
		{
			get
			{
				if (RemoteJob == null)
					return 0;

				// The job's signed JobID is cast to uint, so in the default unchecked context -1
				// comes out as 4294967295.
				return (uint)RemoteJob.JobID;
			}
		}
		public string JobName
		{
			get
			{
				if (RemoteJob == null)
					return string.Empty;
				return RemoteJob.JobName;
			}
		}
		public string Printer
		{
			get
			{
				if (RemoteJob == null)
					return String.Empty;
				return RemoteJob.PrinterMakeModel;
			}
		}
		public DateTime StartTime
		{
			get
			{
				if(RemoteJob == null)
					return DateTime.MinValue;
				return RemoteJob.StartTime;
			}
		}
		public DateTime EndTime
		{
			get
			{
				if(RemoteJob == null)
					return DateTime.MinValue;
				return RemoteJob.EndTime;
			}
		}

		public string DocumentName
		{
			get
			{
				if (RemoteJob == null)
					return String.Empty;
				return RemoteJob.DocumentName;
			}
		}

		/// <summary>
		/// Button mask taken from StatusButtons, using the same bits HasCancelBtn and
		/// HasClearNotificationBtn test in that table; it raises no notice itself and is announced
		/// by RefreshUI.
		/// </summary>
		public uint Buttons { get; set; }
		public uint Flags
		{
			get
			{
				if (RemoteJob == null)
					return 0;
				return RemoteJob.Flags;
			}
			set
			{
				if (RemoteJob != null && value != RemoteJob.Flags)
				{
					RemoteJob.Flags = value;
					RaisePropertyChanged(() => Flags);
				}
			}
		}

		/// <summary>
		/// Maps the status to an icon type and then looks in the shared StatusImageStreams cache;
		/// returns null for an unknown status or before InitImageObjects has loaded images, and
		/// every entry with the same icon type gets the same Stream object.
		/// </summary>
		public Stream StatusImage
		{
			get
			{
				Stream stream = null;
				if (StatusIconMap.ContainsKey(StatusID))
				{
					IconType image = StatusIconMap[StatusID];
					if (StatusImageStreams.ContainsKey(image))
						stream = StatusImageStreams[image];
				}
				return stream;
			}
		}

		private string _titleText = string.Empty;
		public string TitleText { get { return _titleText; } set { SetProperty(ref _titleText, value); } }

		private string _fullTitleText = string.Empty;
		public string FullTitleText { get { return _fullTitleText; } set { SetProperty(ref _fullTitleText, value); } }

		private string _bodyText = string.Empty;
		public string BodyText { get { return _bodyText; } set { SetProperty(ref _bodyText, value); } }

		private string _dateTimeText = string.Empty;
		public string DateTimeText { get { return _dateTimeText; } set { SetProperty(ref _dateTimeText, value); } }

		private string _relativeDateTimeText = string.Empty;
		public string RelativeDateTimeText { get { return _relativeDateTimeText; } set { SetProperty(ref _relativeDateTimeText, value); } }

		private string _testDisplay = string.Empty;
		public string TestDisplay { get { return _testDisplay; } set { SetProperty(ref _testDisplay, value); } }

		private string _fullText = string.Empty;
		public string FullText { get { return _fullText; } set { SetProperty(ref _fullText, value); } }

		public bool HasCancelBtn
		{
			get
			{
				// Read from the static table on each call, so SetStatusButtons affects every
				// entry; status 30003 maps to 1 and gives true.
				bool hasCancelBtn = false;
				if (StatusButtons.ContainsKey(StatusID))
					hasCancelBtn = BIT_SET(StatusButtons[StatusID], 1u);
				return hasCancelBtn;
			}
		}


		/// <summary>
		/// Shown only when the status allows clearing and the entry is selected.
		/// </summary>
		public bool HasClearNotificationGlyph { get { return HasClearNotificationBtn && IsSelected; } }


		public bool HasClearNotificationBtn
		{
			get
			{
				// Status 30004 maps to 2 and gives true; 30003 maps to 1 and gives false.
				bool hasClearBtn = false;
				if (StatusButtons.ContainsKey(StatusID))
					hasClearBtn = BIT_SET(StatusButtons[StatusID], 2u);
				return hasClearBtn;
			}
		}

		public bool IsSelected { get { return BIT_SET(DisplayFlags, eIsSelected); } }

		public uint DisplayFlags
		{
			get { return _displayFlags; }
			// SetProperty returns true only on a real change; RefreshUI then updates IsSelected,
			// HasClearNotificationGlyph and StatusIconForeground, which depend on these flags.
			set { if (SetProperty(ref _displayFlags, value)) RefreshUI(); }
		}

		public string StatusIconForeground
		{
			get
			{
				// A selected entry uses White whatever its status; otherwise the colour comes from
				// its icon type, and a status outside StatusIconMap stays Black.
				string colorName = "Black";
				if (!BIT_SET(DisplayFlags, eIsSelected))
				{
					if (StatusIconMap.ContainsKey(StatusID))
					{
						IconType image = StatusIconMap[StatusID];
						if (StatusIconForegrounds.ContainsKey(image))
							colorName = StatusIconForegrounds[image];
					}
				}
				else
					colorName = "White";
				return colorName;
			}
		}

		public string StatusIconGlyph
		{
			get
			{
				// Stays empty for an unknown status ID, including 0 when there is no job.
				string glyph = string.Empty;
				if (StatusIconMap.ContainsKey(StatusID))
				{
					IconType icon = StatusIconMap[StatusID];
					if (StatusIconGlyphs.ContainsKey(icon))
						glyph = StatusIconGlyphs[icon];
				}
				return glyph;
			}
		}

		public IconType StatusIcon
		{
			get
			{
				IconType icon = IconType.eUndefined;
				if (StatusIconMap.ContainsKey(StatusID))
				{
					icon = StatusIconMap[StatusID];
				}
				return icon;
			}
		}

		public bool IsInProgress
		{
			// True only for status 30003, the one ID mapped to eProcessing.
			get { return StatusIconMap.ContainsKey(StatusID) && StatusIconMap[StatusID] == IconType.eProcessing; }
		}



		public override string ToString()
		{
			return EntryID.ToString() + ": " + TitleText;
		}


		/// <summary>
		/// Raises notices for every derived property together, since they read RemoteJob,
		/// DisplayFlags and the static tables directly; the text properties are not listed because
		/// their setters notify through SetProperty.
		/// </summary>
		public void RefreshUI()
		{
			RaisePropertyChanged(() => EntryID);
			RaisePropertyChanged(() => StatusID);
			RaisePropertyChanged(() => JobID);
			RaisePropertyChanged(() => JobName);
			RaisePropertyChanged(() => Printer);
			RaisePropertyChanged(() => StartTime);
			RaisePropertyChanged(() => EndTime);
			RaisePropertyChanged(() => Buttons);
			RaisePropertyChanged(() => Flags);
			RaisePropertyChanged(() => IsSelected);
			RaisePropertyChanged(() => HasCancelBtn);
			RaisePropertyChanged(() => HasClearNotificationBtn);
			RaisePropertyChanged(() => HasClearNotificationGlyph);
			RaisePropertyChanged(() => StatusImage);
			RaisePropertyChanged(() => StatusIconGlyph);
			RaisePropertyChanged(() => StatusIconForeground);
			RaisePropertyChanged(() => TestDisplay);
			RaisePropertyChanged(() => DisplayFlags);
		}

		public ActivityViewRec()
		{	// For deserializer only.
			// With no job, every forwarding property returns its fallback, and no texts or images
			// are prepared.
			Reset(null);
		}

		private void Reset(IConnectedRemoteJob connectedRemoteJob)
		{
			RemoteJob = connectedRemoteJob;
			RefreshUI();
		}

		public ActivityViewRec(IConnectedRemoteJob connectedRemoteJob, ICommonUiHelper commonUiHelper, IResourceInstance resourceInstance)
		{
			// Order matters: RemoteJob must be set before formatting, and _resourceInstance before
			// FormatDateTimeStrings and FormatTextStrings, which skip localized text while it is
			// null.
			Reset(connectedRemoteJob);
			InitImageObjects(commonUiHelper);

			_resourceInstance = resourceInstance;
			FormatDateTimeStrings();
			FormatTextStrings();

			// An unknown status leaves Buttons at 0.
			if (StatusButtons.ContainsKey(StatusID))
			{
				Buttons = StatusButtons[StatusID];
			}
		}


		/// <summary>
		/// True only when every bit of Bit is present in Mask: Mask 3 with Bit 2 gives true, Mask 1
		/// with Bit 2 gives false, and a Bit of 0 always gives true.
		/// </summary>
		private bool BIT_SET(uint Mask, uint Bit)
		{
			return ((Mask & Bit) == Bit);
		}

		private uint _displayFlags;

		/// <summary>
		/// Escapes the five XML special characters so a document or printer name can be placed in
		/// the formatted body; null or empty input is returned unchanged.
		/// </summary>
		private string SanitizeForXML(string input)
		{
			string sanitizedResult = input;
			if (!string.IsNullOrEmpty(sanitizedResult))
			{
				// The ampersand is replaced first so the entities added afterwards are not escaped
				// again; "a<b&c" becomes "a&lt;b&amp;c".
				sanitizedResult = sanitizedResult.Replace("&", "&amp;");
				sanitizedResult = sanitizedResult.Replace(">", "&gt;");
				sanitizedResult = sanitizedResult.Replace("<", "&lt;");
				sanitizedResult = sanitizedResult.Replace("'", "&apos;");
				sanitizedResult = sanitizedResult.Replace("\"", "&quot;");
			}
			return sanitizedResult;
		}

		/// <summary>
		/// Sets TitleText and BodyText from resource keys chosen by status ID, and does nothing
		/// without a job or resource source; an unlisted status leaves the texts as they were.
		/// Format strings get the escaped document name as {0}, and status 30002 also gets the
		/// escaped printer as {1}.
		/// </summary>
		private void FormatTextStrings()
		{
			if (RemoteJob != null && _resourceInstance != null)
			{
				String format;
				String documentName = SanitizeForXML(RemoteJob.DocumentName);

				try
				{
					switch (RemoteJob.StatusID)
					{
						// One for each statusID
						case 30001:
							{
								TitleText = _resourceInstance.GetString("NoPrintActivityAvailable/Text");
								BodyText = _resourceInstance.GetString("SendFileToPrinter/Text");
								break;
							}
						case 30002:
							{
								TitleText = _resourceInstance.GetString("ErrorPrinting");
								format = _resourceInstance.GetString("ThereWasAnErrorPrinting");
								BodyText = string.Format(format, documentName, SanitizeForXML(RemoteJob.PrinterMakeModel));
								break;
							}
						case 30003:
							{
								TitleText = _resourceInstance.GetString("PrintJobProcessing");
								format = _resourceInstance.GetString("FileBeingProcessed");
								BodyText = string.Format(format, documentName);
								// Clears the timestamp set by FormatDateTimeStrings, which
								// therefore has to run first, as it does in both callers.
								DateTimeText = string.Empty;
								break;
							}
						case 30004:
							{
								TitleText = _resourceInstance.GetString("JobPrinted");
								format = _resourceInstance.GetString("FilePrintedSuccessfully");
								BodyText = string.Format(format, documentName);
								break;
							}
						case 30005:
							{
								TitleText = _resourceInstance.GetString("StatusUnknown");
								format = _resourceInstance.GetString("StatusUnavailable");
								BodyText = string.Format(format, documentName);
								break;
							}
						case 30006:
							{
								TitleText = _resourceInstance.GetString("ErrorPrinting");
								format = _resourceInstance.GetString("FilePasswordProtected");
								BodyText = string.Format(format, documentName);
								break;
							}
						case 30007:
							{
								TitleText = _resourceInstance.GetString("ErrorPrinting");
								format = _resourceInstance.GetString("FileCannotPrintRemotely");
								BodyText = string.Format(format, documentName);
								break;
							}
						case 30008:
							{
								TitleText = _resourceInstance.GetString("ErrorPrinting");
								format = _resourceInstance.GetString("FileExceedsRemotePrintingSize");
								BodyText = string.Format(format, documentName);
								break;
							}
						case 30009:
							{
								TitleText = _resourceInstance.GetString("JobCanceled");
								format = _resourceInstance.GetString("PrintingCancelled");
								BodyText = string.Format(format, documentName);
								DateTimeText = string.Empty;
								break;
							}
						default:
							break;
					}
				}
				catch (Exception ex)
				{
					// A failed lookup or format ends the switch early and keeps any text already
					// assigned for this status.
					string result = ex.Message;
				}
			}
		}

		/// <summary>
		/// DateTimeText is set from StartTime whenever a job exists; RelativeDateTimeText also
		/// needs the resource source and counts whole days since StartTime, truncated toward zero.
		/// </summary>
		private void FormatDateTimeStrings()
		{
			if (RemoteJob != null)
			{
				// long date excludes miliseconds
				DateTimeText = RemoteJob.StartTime.ToString("D") + ", " + RemoteJob.StartTime.ToString("t");

				if (_resourceInstance != null)
				{
					DateTime jobStartTime = RemoteJob.StartTime;
					TimeSpan diff = DateTime.Now - jobStartTime;
					int numDays = (int)diff.TotalDays;
					string offsetString;

					// Under a week: 3.5 days gives numDays 3 and the weekday name as a resource
					// key, 1.2 days gives Yesterday, and 0.5 days gives Today; a StartTime in the
					// future gives a negative count and also Today.
					if (diff.TotalDays < 7)
					{
						offsetString = String.Empty;
						if (numDays > 1)
						{
							switch (jobStartTime.DayOfWeek)
							{
								case DayOfWeek.Friday:
									offsetString = "Friday";
									break;
								case DayOfWeek.Thursday:
									offsetString = "Thursday";
									break;
								case DayOfWeek.Wednesday:
									offsetString = "Wednesday";
									break;
								case DayOfWeek.Tuesday:
									offsetString = "Tuesday";
									break;
								case DayOfWeek.Monday:
									offsetString = "Monday";
									break;
								case DayOfWeek.Sunday:
									offsetString = "Sunday";
									break;
								default:
									offsetString = "Saturday";
									break;
							}
						}
						else if (numDays == 1)
						{
							offsetString = "Yesterday";
						}
						else
						{
							offsetString = "Today";
						}
						if (!String.IsNullOrEmpty(offsetString))
						{
							RelativeDateTimeText = _resourceInstance.GetString(offsetString);
						}
						else
						{
							RelativeDateTimeText = String.Empty;
						}
					}
					else
					{
						// A week or more, such as 10.4 days, passes 10 to the DaysAgoFmt format.
						String format = _resourceInstance.GetString("DaysAgoFmt");
						RelativeDateTimeText = String.Format(format, numDays);
					}
				}
			}
		}


		/* The Icons ***********************************************************************************************/
		static Dictionary<uint, IconType> StatusIconMap = new Dictionary<uint, IconType>()
		{
			{ 30001, IconType.eUndefined },
			{ 30002, IconType.eError },
			{ 30003, IconType.eProcessing },
			{ 30004, IconType.eDone },
			{ 30005, IconType.eError },
			{ 30006, IconType.eError },
			{ 30007, IconType.eError },
			{ 30008, IconType.eError },
			{ 30009, IconType.eCanceled }
		};

		/// <summary>
		/// Shared cache filled from the helper's graphic assets; InitImageObjects loads it only
		/// while its eError entry is still null.
		/// </summary>
		static Dictionary<IconType, Stream> IconTypeStreams = new Dictionary<IconType, Stream>()
		{
			{ IconType.eUndefined, null },
			{ IconType.eProcessing, null },
			{ IconType.eDone, null },
			{ IconType.eWarning, null },
			{ IconType.eError, null },
			{ IconType.eCanceled, null }
		};

		/// <summary>
		/// Fills both static caches for all instances; each block runs only while its eError entry
		/// is null, so once the error asset has loaded, later calls reuse the same streams. A null
		/// helper loads nothing, and StatusImage then returns null.
		/// </summary>
		public void InitImageObjects(ICommonUiHelper commonUiHelper)
		{
			if (commonUiHelper != null)
			{
				if (IconTypeStreams[IconType.eError] == null)
				{
					IconTypeStreams[IconType.eUndefined] = null;
					IconTypeStreams[IconType.eProcessing] = commonUiHelper.GetGraphicAsset(Asset.ProcessingIcon);
					IconTypeStreams[IconType.eDone] = commonUiHelper.GetGraphicAsset(Asset.GreenCheckIcon);
					IconTypeStreams[IconType.eWarning] = null;
					IconTypeStreams[IconType.eError] = commonUiHelper.GetGraphicAsset(Asset.NotificationError);
					IconTypeStreams[IconType.eCanceled] = commonUiHelper.GetGraphicAsset(Asset.NotificationError);
				}

				if (StatusImageStreams[IconType.eError] == null)
				{
					// The PNG images come from resources embedded in the assembly that defines
					// this type, not from the helper.
					Assembly portableAssembly = this.GetType().GetTypeInfo().Assembly;
					StatusImageStreams[IconType.eUndefined] = portableAssembly.GetManifestResourceStream("ActivityCenterVm.Portable.Assets.printNull.png");
					StatusImageStreams[IconType.eProcessing] = portableAssembly.GetManifestResourceStream("ActivityCenterVm.Portable.Assets.printProcessing.png");
					StatusImageStreams[IconType.eDone] = portableAssembly.GetManifestResourceStream("ActivityCenterVm.Portable.Assets.printPrinted.png");
					StatusImageStreams[IconType.eWarning] = null;
					StatusImageStreams[IconType.eError] = portableAssembly.GetManifestResourceStream("ActivityCenterVm.Portable.Assets.printError.png");
					StatusImageStreams[IconType.eCanceled] = portableAssembly.GetManifestResourceStream("ActivityCenterVm.Portable.Assets.printError.png");
				}
			}
		}

		/// <summary>
		/// Icon-font code points for each icon type; error and canceled share one glyph.
		/// </summary>
		static Dictionary<IconType, string> StatusIconGlyphs = new Dictionary<IconType, string>()
		{
			{ IconType.eUndefined, "\uE855" },
			{ IconType.eProcessing, "\uE85A" },
			{ IconType.eDone, "\uE859" },
			{ IconType.eWarning, "\uE85F" },
			{ IconType.eError, "\uE858" },
			{ IconType.eCanceled, "\uE858" }
		};

		/// <summary>
		/// Colour names returned as strings for the view to resolve; error and canceled share one
		/// colour.
		/// </summary>
		static Dictionary<IconType, string> StatusIconForegrounds = new Dictionary<IconType, string>()
		{
			{ IconType.eUndefined, "Black" },
			{ IconType.eProcessing, "HPBlue" },
			{ IconType.eDone, "HPGreen" },
			{ IconType.eWarning, "HPYellow" },
			{ IconType.eError, "HPRed" },
			{ IconType.eCanceled, "HPRed" }
		};

		/// <summary>
		/// Public and static, so every entry and any outside code see the same streams.
		/// </summary>
		public static Dictionary<IconType, Stream> StatusImageStreams = new Dictionary<IconType, Stream>()
		{
			{ IconType.eUndefined, null },
			{ IconType.eProcessing, null },
			{ IconType.eDone, null },
			{ IconType.eWarning, null },
			{ IconType.eError, null },
			{ IconType.eCanceled, null }
		};

		/// <summary>
		/// Button mask per status ID: 0 for no button, 1 for cancel on the processing status only,
		/// and 2 for clear on each finished, failed or canceled status.
		/// </summary>
		static Dictionary<uint, uint> StatusButtons = new Dictionary<uint, uint>()
		{
			{ 30001, 0 },
			{ 30002, 2 },
			{ 30003, 1 },
			{ 30004, 2 },
			{ 30005, 2 },
			{ 30006, 2 },
			{ 30007, 2 },
			{ 30008, 2 },
			{ 30009, 2 }
		};


		/// <summary>
		/// Changes the mask of a known status for every instance and ignores unknown IDs.
		/// HasCancelBtn and HasClearNotificationBtn see the change at once, but an entry's Buttons
		/// value updates only when its StatusID next changes.
		/// </summary>
		public static void SetStatusButtons(uint statusId, uint value)
		{
			if (StatusButtons.ContainsKey(statusId))
				StatusButtons[statusId] = value;
		}
	}
}
