/*
 * Holds the display state of one smart task: its identifying fields, a destinations view model
 * with print, email and save-to entries, and document handling options. The constructor gets the
 * SmartTasks resource instance, fills in default document handling, builds the destinations and
 * gives each entry a localized title and an icon. GenerateDestinationStrings turns the selected
 * destinations into one summary line each. The three string properties publish those lines through
 * SetProperty so bindings refresh. It must run after the destination selections are set, and
 * ToString reuses those strings for a log-style summary.
 */
using System.Linq;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

using IXVEVO.SmartTasks;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
	public class ShortcutViewModel : BindableBase
	{
		private readonly IResourceInstance _resourceInstance;

		public string Title { get; set; }
		public string BaseFileName { get; set; }
		public DestinationViewModel Destinations { get; set; }
		public string Uuid { get; set; }
		public string VaultItemId { get; set; }
		public string VaultAppDomain { get; set; }
		public Shortcut Sc { get; } = null;

		private string _saveToString;
		private string _emailString;
		private string _printString;
        public long? CreatedAt { get; set; }

		// Added for Advanced Document Handling
		public DocumentFileHandling DocumentHandling { get; set; }

		/// <summary>
		/// True only when a handling object exists and its SmartName holds auto_name; a null
		/// handling object or an unset SmartName both yield false, as does the constructor's
		/// file_name default.
		/// </summary>
		public bool IsAutoNameOn
		{
		    get
		    {
		        var result = false;
		        if (DocumentHandling != null)
		        {
		            if (DocumentHandling.SmartName != null && DocumentHandling.SmartName.HasValue)
		            {
		                result = DocumentHandling.SmartName.Value ==
		                         OcrConfigSmartName.auto_name;
		            }
		        }

		        return result;
		    }
		}
		/// <summary>
		/// Each of these three setters skips SetProperty when the value is unchanged, so assigning
		/// the same string raises no change notification.
		/// </summary>
		public string PrintString
		{
			get { return _printString; }
			set { if (_printString != value) { SetProperty(ref _printString, value); } }
		}

		public string EmailString
		{
			get { return _emailString; }
			set { if (_emailString != value) { SetProperty(ref _emailString, value); } }
		}

		public string SaveToString
		{
			get { return _saveToString; }
			set { if (_saveToString != value) { SetProperty(ref _saveToString, value); } }
		}

		public ShortcutViewModel(SmartTasksMainViewModel stmainvm, Shortcut sc=null)
		{
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartTasks);

            // In a fresh instance DocumentHandling is null here, so every new view model starts
            // with OCR off, file_name naming, auto-selected OCR language and PDF output for both
            // OCR and non-OCR paths; callers can replace it later through the setter.
            if (DocumentHandling == null)
            {
                DocumentHandling = new DocumentFileHandling()
                {
                    IsEnabledOcr = false,
                    SmartName = OcrConfigSmartName.file_name,
                    OcrLanguage = OcrConfigOcrLanguage.auto_select,
                    OcrOutputFileType = OcrConfigOcrOutputFileType.pdf,
                    NonOcrOutputFileType = SmartTaskFileType.pdf
                };
            }

			// Destinations must exist before the lines below, which write titles and icons into
			// its Print, Email and SaveTo entries.
			Destinations = new DestinationViewModel(_resourceInstance, stmainvm);
			Destinations.Print.Title = _resourceInstance.GetString("DestinationList_Print");
			Destinations.Print.Icon = "\uE868";

			Destinations.Email.Title = _resourceInstance.GetString("DestinationList_Email");
			Destinations.Email.Icon = "\uE866";

			Destinations.SaveTo.Title = _resourceInstance.GetString("DestinationList_SaveTo");
			Destinations.SaveTo.Icon = "\uE867";

			// Sc has no setter, so this is the only place it is assigned; leaving sc at its null
			// default makes ToString return "Sc:null".
			Sc = sc;

		}

		public override string ToString()
		{
			if (Sc != null)
			{
				return  "Sc:Title:" + Title + ":" + VaultItemId + " Print:" + PrintString + " Email:" + EmailString + " SaveTo:" + SaveToString;
			}

			return "Sc:null";
		}

		/// <summary>
		/// A string is rebuilt only for a selected destination, and Print also needs to be not
		/// skipped by the user; unselected destinations keep their previous string. Recipients a
		/// and b give "&lt;Email title&gt;: a,b" with no space, while save-to entries are joined
		/// with ", ".
		/// </summary>
		public void GenerateDestinationStrings(string color, string duplex)
		{
			if (Destinations.Print.IsSelected && (Destinations.Print.IsSkippedByUser==false))
			{
				PrintString = _resourceInstance.GetString("DestinationList_Print") + ": " + CreatePrintString(Destinations.Print.Copies, color, duplex);
			}

			if (Destinations.Email.IsSelected)
			{
				EmailString = _resourceInstance.GetString("DestinationList_Email") + ": " + string.Join(",", Destinations.Email.Recipients);
			}

			if (Destinations.SaveTo.IsSelected)
			{
				SaveToString = _resourceInstance.GetString("DestinationList_SaveTo") + ": " + string.Join(", ", Destinations.SaveTo.SelectedDestinationsForDisplay);
			}
		}

		/// <summary>
		/// copies is compared as text, so only exactly "1" picks the singular PrintCopy format; "2"
		/// or "01" use PrintCopies. Color and duplex are appended as given, e.g. "&lt;copies
		/// text&gt;, &lt;color&gt;, &lt;duplex&gt;".
		/// </summary>
		private string CreatePrintString(string copies, string color, string duplex)
		{
			string tmp;
			if (copies == "1")
			{
				tmp = string.Format(_resourceInstance.GetString("PrintCopy"), copies);
			}
			else
			{
				tmp = string.Format(_resourceInstance.GetString("PrintCopies"), copies);
			}

			return tmp + ", " + color + ", " + duplex;
		}
	}

	/// <summary>
	/// SmartName and NonOcrOutputFileType are nullable so an unset value can be told apart from a
	/// chosen one, while OcrLanguage and OcrOutputFileType always hold a value.
	/// </summary>
	public class DocumentFileHandling
    {
        public OcrConfigSmartName? SmartName { get; set; }
        public OcrConfigOcrLanguage OcrLanguage { get; set; }
        public OcrConfigOcrOutputFileType OcrOutputFileType { get; set; }
        public SmartTaskFileType? NonOcrOutputFileType { get; set; }
        public bool IsEnabledOcr { get; set; }
    }
}
