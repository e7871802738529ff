/*
 * Renders one activity record as a cell in the activity collection view. When the collection view
 * assigns an item view model through RepresentedObject, the setter copies the record's texts into
 * the outlets. It then picks one of three color schemes from the item's selection flags and shows
 * the close button only on a selected item that allows clearing. ViewDidLoad must run first,
 * because backgrounds and borders are painted on the view's layer. A close-button click writes a
 * trigger state into the item view model and fires its trigger, which is how the owning controller
 * learns of a delete.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using BelleLix;
using IXVEVO.ExtensionsVm.RemotePrintAC;
using System;

namespace ActivityCenter
{
    [Register("ActivitiesCollectionViewItem")]
    public class ActivitiesCollectionViewItem : NSCollectionViewItem
    {
        /// <summary>
        /// Holds the last view model accepted by the RepresentedObject setter; it stays null until
        /// a matching value is assigned, and OnDelete_Click reads it.
        /// </summary>
        private ItemViewModel<ActivityViewRec, ActivitiesCollectionViewItemViewModel> _itemVm;
        /// <summary>
        /// Accent color for the selected background, the highlight border and the text of items
        /// never selected.
        /// </summary>
        private NSColor _hpBlue = NSColor.FromRgb(0, 150, 214);

        #region Constructors

        public ActivitiesCollectionViewItem(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ActivitiesCollectionViewItem(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion

        #region Public Methods
        void Initialize()
        {
        }

        /// <summary>
        /// Shows a 5-point _hpBlue border when selected and no border otherwise; it writes to
        /// View.Layer, so it needs the layer-backed view set up in ViewDidLoad.
        /// </summary>
        public void SetHighlight(bool selected)
        {
            View.Layer.BorderWidth = selected ? 5 : 0;
            View.Layer.BorderColor = selected ? _hpBlue.CGColor : NSColor.Black.CGColor;
        }

        #endregion

        #region Override

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Must come before the Layer writes below, and before any setter or SetHighlight call,
            // since those all paint on the layer.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            View.Layer.BorderWidth = 0;
            View.Layer.BorderColor = NSColor.Black.CGColor;

        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                // Null and values of any other type are ignored: nothing is redrawn and
                // base.RepresentedObject keeps its previous value.
                if (value != null)
                {
                    _itemVm = value as ItemViewModel<ActivityViewRec, ActivitiesCollectionViewItemViewModel>;

                    if (_itemVm != null)
                    {
                        // Fonts are reapplied on every assignment; the two glyph fields keep their
                        // current point size, while Title is fixed at 14.
                        StatusIcon.Font = NSFont.FromFontName("HPGlyph-Regular", StatusIcon.Font.PointSize);
                        // Each null text from the record is shown as an empty string.
                        StatusIcon.StringValue = _itemVm.ItemObject.StatusIconGlyph ?? string.Empty;

                        IORef.StringValue = _itemVm.ItemObject.TestDisplay ?? string.Empty;
                        Title.StringValue = _itemVm.ItemObject.TitleText ?? string.Empty;
                        Document.StringValue = _itemVm.ItemObject.DocumentName ?? string.Empty;
                        RelativeDate.StringValue = _itemVm.ItemObject.RelativeDateTimeText ?? string.Empty;
                        RightArrow.Font = NSFont.FromFontName("HPGlyph-Regular", RightArrow.Font.PointSize);
                        Title.Font = NSFont.FromFontName("HPSimplified-Bold", 14);

                        // IsSelected is tested before AlreadySelected, so an item with both flags
                        // gets the selected scheme: blue background, white text, and the date and
                        // arrow hidden.
                        if (_itemVm.IsSelected)
                        {
                            if (View?.Layer != null)
                            {
                                View.Layer.BackgroundColor = _hpBlue.CGColor;
                            }

                            StatusIcon.TextColor = NSColor.White;
                            Title.TextColor = NSColor.White;
                            Document.TextColor = NSColor.White;
                            RelativeDate.Hidden = true;
                            RightArrow.Hidden = true;
                        }
                        else if (_itemVm.AlreadySelected)
                        {
                            if (View?.Layer != null)
                            {
                                View.Layer.BackgroundColor = NSColor.White.CGColor;
                            }

                            // A previously selected item keeps the status icon's own color but
                            // uses black text; an item never selected falls to the else branch and
                            // uses _hpBlue text.
                            StatusIcon.TextColor = GetColorFromForeground(_itemVm.ItemObject.StatusIconForeground);

                            Title.TextColor = NSColor.Black;
                            Document.TextColor = NSColor.Black;
                            RelativeDate.Hidden = false;
                            RightArrow.Hidden = false;
                        }
                        else
                        {
                            if (View?.Layer != null)
                            {
                                View.Layer.BackgroundColor = NSColor.White.CGColor;
                            }

                            StatusIcon.TextColor = GetColorFromForeground(_itemVm.ItemObject.StatusIconForeground);
                            Title.TextColor = _hpBlue;
                            Document.TextColor = _hpBlue;
                            RelativeDate.Hidden = false;
                            RightArrow.Hidden = false;
                        }

                        // The close button appears only when the record allows clearing and the
                        // item is selected; HasClearNotificationBtn true with IsSelected false
                        // leaves it hidden and disabled.
                        if (_itemVm.ItemObject.HasClearNotificationBtn)
                        {
                            CloseButton.Enabled = _itemVm.IsSelected;
                            CloseButton.Hidden = !_itemVm.IsSelected;
                        }
                        else
                        {
                            CloseButton.Enabled = false;
                            CloseButton.Hidden = true;
                        }
                        // Stored only after the outlets are filled, so the getter returns the last
                        // accepted view model.
                        base.RepresentedObject = _itemVm;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a foreground name to a color by exact, case-sensitive match, so "hpred" gives
        /// black, as does any unknown name. The argument must not be null, because Equals is called
        /// on it.
        /// </summary>
        private NSColor GetColorFromForeground(string foreground)
        {

            if (foreground.Equals("Black"))
                return NSColor.Black;
            if (foreground.Equals("HPBlue"))
                return NSColor.FromRgba(31, 156, 215, 255);
            if (foreground.Equals("HPGreen"))
                return NSColor.FromRgba(74, 158, 65, 255);
            if (foreground.Equals("HPYellow"))
                return NSColor.FromRgba(245, 143, 32, 255);
            if (foreground.Equals("HPRed"))
                return NSColor.FromRgba(207, 9, 32, 255);
            else
                return NSColor.Black;
        }

        #endregion

        #region Private

        static IXVEVO.ExtensionViewModels.CommonUi.ICommonUiHelper _uiHelper = new IXVEVO.ExtensionViewModels.CommonUi.CommonUiHelper();

        [Outlet]
        private NSButton CloseButton { get; set; }

        [Outlet]
        private NSTextField Document { get; set; }

        [Outlet]
        private NSTextField IORef { get; set; }

        [Outlet]
        private NSTextField RelativeDate { get; set; }

        [Outlet]
        private NSTextField RightArrow { get; set; }

        [Outlet]
        private NSTextField StatusIcon { get; set; }

        [Outlet]
        private NSTextField Title { get; set; }

        /// <summary>
        /// Sets TriggerState to "DeleteClicked" before calling Trigger, because the controller's
        /// handler for the helper's ItemTriggered event acts only on that exact string. Does
        /// nothing when no view model has been assigned.
        /// </summary>
        [Action("OnDelete_Click:")]
        void OnDelete_Click(NSObject sender)
        {
            if (_itemVm?.ViewModel != null)
            {
                _itemVm.ViewModel.TriggerState = "DeleteClicked";
                _itemVm?.Trigger();
            }
        }

        /// <summary>
        /// Disposes each of the seven outlets and sets it to null; the null checks make a repeated
        /// call harmless.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if(StatusIcon != null)
            {
                StatusIcon.Dispose();
                StatusIcon = null;
            }

            if(CloseButton != null)
            {
                CloseButton.Dispose();
                CloseButton = null;
            }

            if(IORef != null)
            {
                IORef.Dispose();
                IORef = null;
            }

            if(Title != null)
            {
                Title.Dispose();
                Title = null;
            }
            if(Document != null)
            {
                Document.Dispose();
                Document = null;
            }
            if(RelativeDate != null)
            {
                RelativeDate.Dispose();
                RelativeDate = null;
            }

            if(RightArrow != null)
            {
                RightArrow.Dispose();
                RightArrow = null;
            }
        }

        #endregion
    }
}
