/*
 * Relays collection-view selection changes to listeners. Selecting and deselecting both go through
 * one helper that sets the item's highlight and then raises ActivitySelected with the item's
 * position, so listeners hear about both kinds of change.
 */
using AppKit;
using Foundation;

namespace ActivityCenter
{
    public class ActivitiesViewDelegate : NSCollectionViewDelegate
    {
        public delegate void ActivitySelectedDelegate(nuint ndx);
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check even after every
        /// subscriber has detached.
        /// </summary>
        public event ActivitySelectedDelegate ActivitySelected = delegate { };
    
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
            var index = indexPaths.ToArray<NSIndexPath>();

            // An empty set skips everything. Only the first index path is handled, even when
            // several items change at once.
            if (index?.Length > 0)
            {
                if (collectionView.GetItem(index[0]) is ActivitiesCollectionViewItem item)
                {
                    item.SetHighlight(isSelected);
                    // Index 1 of a collection-view path is the item within its section, so the
                    // path (0, 3) raises 3.
                    var ndx = index[0].GetIndexes();
                    RaiseActivitySelected(ndx[1]);
                }
            }
        }

        private void RaiseActivitySelected(nuint ndx)
        {
            ActivitySelected(ndx);
        }
    }

}
