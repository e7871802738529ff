/*
 * A class with no members beyond an empty public constructor.
 */
namespace Oobe.ConnectClient
{
	public class PrinterPickerCollectionViewItemViewModel
	{
		public PrinterPickerCollectionViewItemViewModel()
		{
		}
	}
}
