/*
 * Collection-view delegate that turns selection and deselection into highlight changes on the
 * picker item and a DeviceSelected event carrying that item's index. Only the first index path in
 * each set is handled, the event fires for both selection and deselection, and items that are not
 * PickerViewItem are ignored.
 */
using AppKit;
using Foundation;
using System;

namespace DevicePicker
{
    public class PickerViewDelegate : NSCollectionViewDelegate
    {
        #region Events

        public delegate void DeviceSelectedDelegate(nuint ndx);

        public event DeviceSelectedDelegate DeviceSelected = delegate { };

        #endregion

        public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
        {
            ToggleSelection(collectionView, indexPaths, true);
        }

        public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
            ToggleSelection(collectionView, indexPaths, false);
        }

        private void ToggleSelection(NSCollectionView collectionView, NSSet indexPaths, bool isSelected)
        {
            NSIndexPath[] indexes = indexPaths.ToArray<NSIndexPath>();
            if (indexes != null && indexes.Length > 0)
            {
                PickerViewItem myItem = collectionView.GetItem(indexes[0]) as PickerViewItem;
                if (myItem != null)
                {
                    myItem.SetHighlight(isSelected);
                    // An index path holds the section and then the item, so element 1 is the item
                    // index; for example, path [0, 3] raises DeviceSelected(3).
                    nuint[] ndxPath = indexes[0].GetIndexes();   // returns item index            
                    RaiseDeviceSelected(ndxPath[1]);
                }
            }
        }

        private void RaiseDeviceSelected(nuint ndx)
        {
            DeviceSelected(ndx);
        }
    }
}
