/*
 * Empty view-model type used as a type argument of ItemViewModel.
 */
namespace DevicePicker
{
    public class PickerCollectionViewItemViewModel
    {
        public PickerCollectionViewItemViewModel()
        {
        }
    }
}
