/*
 * Settable status record for one printer that starts in StatusType.USearch with the progress ring
 * shown and no alert, and can summarise itself as text for logs.
 */
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm
{
	public class CompositeStatusVm : ICompositeStatusVm
	{
		public StatusType PrinterStatus { get; set; }
		public string IoRef { get; set; }
		public ProductAlertDetails AlertDetails { get; set; }
		public bool ShowProgressRing { get; set; }
		public bool IsAssociated { get; set; }
		public string SupplyType { get; set; }
		public bool IsUpdOrEprintDriverInstalled { get; set; }

		public override string ToString()
		{
			// Produces text like "status is X device is Associated and UPD is installed ", where
			// only the installed branch ends with a trailing space.
			return "status is " + PrinterStatus.ToString() +
				   " device is " + (IsAssociated ? "Associated" : "Not Associated") +
				   " and UPD is " + (IsUpdOrEprintDriverInstalled ? "installed " : "not installed");
		}

		public CompositeStatusVm()
		{
			PrinterStatus = StatusType.USearch;
			ShowProgressRing = true;
			AlertDetails = null;
		}
	}
}
