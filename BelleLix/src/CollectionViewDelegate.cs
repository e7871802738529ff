/*
 * Acts as the flow-layout delegate for an NSCollectionView: it sizes section headers, handles
 * drag-and-drop reordering, and applies selection changes to each item's
 * CollectionViewItemViewModel<TC>, raising events for callers. Drag state is kept in
 * indexPathsOfItemsBeingDragged, which is set when a drag starts and cleared when it ends. While
 * it is set, ValidateDropOperation and AcceptDrop treat the drag as an internal move.
 * MultipleSelectionAvailabe picks the selection path. When it is off, selections toggle view
 * models directly. When it is on, each selected item gets a click recognizer that toggles its
 * whole original selection set later.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using System.Drawing;
using System.Linq;

namespace BelleLix
{
    #pragma warning disable CA1416 // Validate platform compatibility
    public class CollectionViewDelegate<TC> : NSCollectionViewDelegateFlowLayout
    {
        /// <summary>
        /// When true, ItemsSelected goes through HandleMultipleSelection and ItemsDeselected leaves
        /// view models untouched; when false, both toggle the models through ToggleSelection.
        /// </summary>
        public bool MultipleSelectionAvailabe = false;

        /// <summary>
        /// Read by CanDragItems alone; dragging starts only while this is true.
        /// </summary>
        public bool Isdraggable = false;

        /// <summary>
        /// Stays a zero size when no header factory is given, so every section header then gets a
        /// zero reference size.
        /// </summary>
        private readonly CGSize _headerViewSize;

        // MakeItem adds 5 gestures to the collection views, somehow, which causes the clicks to not register
        NSClickGestureRecognizer clickGesture;

        /// <summary>
        /// Set when a drag begins and cleared when that drag session ends, so a later external
        /// drop sees no paths.
        /// </summary>
        public NSSet indexPathsOfItemsBeingDragged;

        /// <summary>
        /// Raised by ItemsSelected, SetThumbnailSelection and SetSelection with the clicked paths,
        /// even when a click has just flipped an item back to not selected.
        /// </summary>
        public event EventHandler<NSSet> OnItemsSelected;

        public event EventHandler<NSSet> OnItemsDeselected;

        /// <summary>
        /// Carries a two-element ordered set: the source path first, then the destination path as
        /// computed in AcceptDrop.
        /// </summary>
        public event EventHandler<NSOrderedSet> OnItemDropped;

        /// <summary>
        /// Keeps the most recent source/destination pair after OnItemDropped has fired.
        /// </summary>
        public NSOrderedSet ChangedIndexes;

        public CollectionViewDelegate(Func<NSViewController> headerViewControllerFactory)
        {
            if (headerViewControllerFactory != null)
            {
                var vc = headerViewControllerFactory();
                // Loading the view first makes its frame hold the size laid out for it, which
                // becomes the header size for every section.
                vc.LoadView();
                _headerViewSize = vc.View.Frame.Size;
            }
        }

        public override bool CanDragItems(NSCollectionView collectionView, NSSet indexPaths, NSEvent theEvent)
        {
            if (Isdraggable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool AcceptDrop(NSCollectionView collectionView, NSDraggingInfo draggingInfo, NSIndexPath indexPath, NSCollectionViewDropOperation dropOperation)
        {
            // This information comes from the NSPasteboardItem class (set via PasteboardWriterForItem)
            var writingInfo = draggingInfo.DraggingPasteboard.GetStringForType("thumbnail.collection-row");
            
            NSIndexPath changedIndexPath;
            // Only the first dragged path is used below, so a multi-item drag is reported as a
            // move of its first item.
            NSIndexPath[] indexes = indexPathsOfItemsBeingDragged?.ToArray<NSIndexPath>();
            if (indexPathsOfItemsBeingDragged != null)
            {
                var item = indexes[0];

                // Drag down
                if (item.Item.CompareTo(indexPath.Item) < 0)
                {
                    // Dropping "before" a later item counts the source's own slot, which
                    // disappears once it moves, so the target is one less; for example, dragging
                    // item 1 before item 4 reports a destination of 3. Both paths are built in
                    // section 0.
                    changedIndexPath = NSIndexPath.Create(0, indexPath.Item - 1);
                }

                // Drag up
                else
                {
                    // Dragging upward needs no adjustment: item 4 dropped before item 1 reports a
                    // destination of 1.
                    changedIndexPath = NSIndexPath.Create(0, indexPath.Item);
                }

                var sourceIndexPath = NSIndexPath.Create(0, item.Item);
                ChangedIndexes = new NSOrderedSet(sourceIndexPath, changedIndexPath);

                OnItemDropped?.Invoke(this, ChangedIndexes);
            }
                
            // A drop from outside the view, with no internal drag in progress, is still accepted
            // but raises no OnItemDropped.
            return true;
        }

        public override NSDragOperation ValidateDropOperation(NSCollectionView collectionView, NSDraggingInfo draggingInfo, ref NSIndexPath proposedDropIndexPath, ref NSCollectionViewDropOperation proposedDropOperation)
        {
            // Override the provided dropOperation.
            if (proposedDropOperation == NSCollectionViewDropOperation.On)
            {
                // Turning "on" drops into "before" drops keeps every drop between items, which the
                // index arithmetic in AcceptDrop relies on.
                proposedDropOperation = NSCollectionViewDropOperation.Before;
            }

            if (indexPathsOfItemsBeingDragged == null)
            {
                // With no internal drag recorded, the drag came from elsewhere and is offered as a
                // copy; internal drags are moves.
                return NSDragOperation.Copy;
            }
            
            return NSDragOperation.Move;
        }

        public override void DraggingSessionWillBegin(NSCollectionView collectionView, NSDraggingSession session, CGPoint screenPoint, NSSet indexPaths)
        {
            indexPathsOfItemsBeingDragged = indexPaths;
        }

        public override void DraggingSessionEnded(NSCollectionView collectionView, NSDraggingSession draggingSession, CGPoint screenPoint, NSDragOperation dragOperation)
        {
            indexPathsOfItemsBeingDragged = null;
        }

        public override INSPasteboardWriting PasteboardWriterForItem(NSCollectionView collectionView, nuint index)
        {
            var item = new NSPasteboardItem();
            // Every dragged item is written with the same custom pasteboard type, the one
            // AcceptDrop reads back.
            item.SetStringForType("", "thumbnail.collection-row");         
            
            return item;
        }

        /// <summary>
        /// Requests the size of a section header
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="collectionViewLayout"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        public override CGSize ReferenceSizeForHeader(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section)
        {
            return _headerViewSize;
        }

        /// <summary>
        /// Selects items in a collectionview (for pad view we don't have tab/shift selection)
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexPaths"></param>
        public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
        {
            // Left these so you can single select thumbnails for deleting, swapping, replacing, etc, though not the best way to do it. 
            if(MultipleSelectionAvailabe)
            {
                // HandleMultipleSelection raises no event itself; OnItemsSelected is raised once
                // below for both paths.
                HandleMultipleSelection(collectionView, indexPaths);
            }
            else ToggleSelection(collectionView, indexPaths, true);

            OnItemsSelected?.Invoke(this, indexPaths);
        }

        /// <summary>
        /// Deselects items in a collectionview (for pad view we don't have tab/shift selection)
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexPaths"></param>
        public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
            // In multiple-selection mode, deselection only raises the event; the click recognizers
            // installed by HandleMultipleSelection do the toggling instead.
            if(!MultipleSelectionAvailabe)
                ToggleSelection(collectionView, indexPaths, false);

            OnItemsDeselected?.Invoke(this, indexPaths);

          
        }
        /// <summary>
        /// // Changes the thumbnail border to highlighted on click
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexPaths"></param>
        /// <param name="isSelected"></param>
        private void ToggleSelection(NSCollectionView collectionView, NSSet indexPaths, bool isSelected)
        {
            NSIndexPath[] paths = indexPaths.ToArray<NSIndexPath>();
            if (paths != null && paths.Length > 0)
            {
                foreach (NSIndexPath indexPath in paths)
                {
                    // GetItem can return null for an item that is not on screen; the
                    // null-conditional checks then skip that path.
                    var c = collectionView.GetItem(indexPath);
                    if (c?.RepresentedObject is CollectionViewItemViewModel<TC> vm)
                    {
                        vm.AlreadySelected = true;
                    }

                    // IsSelected is written only when it differs, and the same model is then
                    // reassigned to RepresentedObject so the item's setter runs again with the new
                    // state.
                    if (c?.RepresentedObject is CollectionViewItemViewModel<TC> viewModel && viewModel.IsSelected != isSelected)
                    {
                        viewModel.IsSelected = isSelected;
                        c.RepresentedObject = viewModel;
                    }
                }
            }
        }
        
        /// <summary>
        /// Changes the thumbnail border to highlighted on click
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexPath"></param>
        public void UpdateThumbnailSelection(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            NSCollectionViewItem c = collectionView.GetItem(indexPath);
            if (c != null)
            {
                // All existing recognizers are stripped first, so the one added below is the only
                // one on the view; clickGesture holds just the latest recognizer created.
                foreach (var gesture in c.View.GestureRecognizers)
                {
                    c.View.RemoveGestureRecognizer(gesture);
                }

                // The closure keeps the index path passed in here, so a later click toggles
                // whatever item then sits at that path.
                clickGesture = new NSClickGestureRecognizer(() =>
                {
                    SetThumbnailSelection(collectionView, indexPath);
                });

                c.View.AddGestureRecognizer(clickGesture);
            }
        }

        /// <summary>
        /// Handles a single selection
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexPath"></param>
        private void SetThumbnailSelection(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            NSCollectionViewItem c = collectionView.GetItem(indexPath);
            if (c?.RepresentedObject is CollectionViewItemViewModel<TC> viewModel)
            {
                viewModel.AlreadySelected = true;

                // Each click flips the state, so two clicks on the same thumbnail return it to its
                // previous state.
                if (viewModel.IsSelected)
                {
                    viewModel.IsSelected = false;             
                }
                else
                {
                    viewModel.IsSelected = true;
                }

                c.RepresentedObject = viewModel;
            }

            var indexes = new NSSet<NSIndexPath>(indexPath);
            // The event carries the single clicked path whether or not a matching view model was
            // found.
            OnItemsSelected?.Invoke(this, indexes);
        }

        /// <summary>
        /// Handlers selecting a thumbnail
        /// </summary>
        /// <param name="collectionView"></param>
        /// <param name="indexpaths"></param>
        private void SetSelection(NSCollectionView collectionView, NSSet indexpaths)
        {
            NSIndexPath[] paths = indexpaths.ToArray<NSIndexPath>();
            if (paths != null && paths.Length > 0)
            {
                foreach (NSIndexPath indexPath in paths)
                {
                    NSCollectionViewItem c = collectionView.GetItem(indexPath);
                    if (c?.RepresentedObject is CollectionViewItemViewModel<TC> viewModel)
                    {
                        viewModel.AlreadySelected = true;

                        if (viewModel.IsSelected)
                        {
                            viewModel.IsSelected = false;
                        }
                        else
                        {
                            viewModel.IsSelected = true;
                        }

                        // Every path in the set is flipped on its own, so a set with mixed states
                        // comes out with each state reversed.
                        c.RepresentedObject = viewModel;
                    }
                }
            }

            OnItemsSelected?.Invoke(this, indexpaths);
        }


        /// <summary>
        /// Multiple selection handler
        /// </summary>    
        /// <param name="collectionView"></param>
        /// <param name="indexPaths"></param> 
        private void HandleMultipleSelection(NSCollectionView collectionView, NSSet indexPaths)
        {
            NSIndexPath[] paths = indexPaths.ToArray<NSIndexPath>();
            if (paths != null && paths.Length > 0)
            {
                foreach (NSIndexPath indexPath in paths)
                {
                    NSCollectionViewItem c = collectionView.GetItem(indexPath);
                    if (c?.RepresentedObject is CollectionViewItemViewModel<TC> vm)
                    {
                        vm.AlreadySelected = true;
                    }
                    if (c?.RepresentedObject is CollectionViewItemViewModel<TC> viewModel)
                    {
                        foreach (var gesture in c.View.GestureRecognizers)
                        {
                            c.View.RemoveGestureRecognizer(gesture);
                        }
                        // The recognizer captures the whole incoming set, so a later click on any
                        // one of these items calls SetSelection for all of them; for example,
                        // after selecting items 1 and 3, clicking item 3 flips both 1 and 3.
                        clickGesture = new NSClickGestureRecognizer(() =>
                        {
                            SetSelection(collectionView, indexPaths);
                        });

                        c.View.AddGestureRecognizer(clickGesture);

                        // The first pass through here also flips the state, in addition to what
                        // later clicks do via SetSelection.
                        if (!viewModel.IsSelected)
                        {
                            viewModel.IsSelected = true;
                        }
                        else
                        {
                            viewModel.IsSelected = false;
                        }

                        c.RepresentedObject = viewModel;
                      
                    }
                }
            }
        }
    }
}
