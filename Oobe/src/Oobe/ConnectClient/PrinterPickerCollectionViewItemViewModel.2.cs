/*
 * Empty view model for a printer picker collection item, with no state or behavior.
 */
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.CommonUi;
using IXVEVO.SmartAppVmSupport.Common;

namespace Oobe.ConnectClient
{
    public class PrinterPickerCollectionViewItemViewModel
    {
		public PrinterPickerCollectionViewItemViewModel() 
        {
		}
	}
}
