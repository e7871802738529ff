/*
 * Builds a bindable group view model from a Group and its tile view models. Identifiers, glyph and
 * separator flag are copied once at construction. Items, colours and the attention flag notify
 * bindings when changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// A titled group of tiles, from a group of the app items. A group none of whose tiles can be
    /// used is shown half transparent.
    /// </summary>
    public class FunctionalGroupVm : BindableBase, IFunctionalGroupVm
    {
        private ObservableCollection<IDeviceFunctionVm> _items;
        private bool _attentionFlag;
        private string _foreground;
        private string _background;

        public FunctionalGroupVm(Group group, IEnumerable<IDeviceFunctionVm> items)
        {
            ResourceId = group?.ResourceId;
            TooltipId = group?.TooltipId;
            Glyph = group?.Glyph;
            // True only when the group exists, has a Behaviors value and has ShowSeparatorLine
            // set; a null group gives false instead of throwing.
            EnableSeparator = group?.Behaviors != null && group.ShowSeparatorLine;
            // A null items sequence becomes an empty collection, so Opacity then yields "0.4".
            Items = new ObservableCollection<IDeviceFunctionVm>(items ?? Enumerable.Empty<IDeviceFunctionVm>());
        }

        /// <summary>
        /// The constructor does not fill this, and it is set without change notification, unlike
        /// Foreground and Background.
        /// </summary>
        public string Title { get; set; }

        public string Tooltip { get; set; }

        public string Glyph { get; set; }

        public ObservableCollection<IDeviceFunctionVm> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
                // Opacity has no field, so replacing the collection must announce it; adding an
                // item or toggling an item's Enabled does not raise it here.
                OnPropertyChanged(nameof(Opacity));
            }
        }

        /// <summary>
        /// Example: items with Enabled false, true, false give "1"; all false, or an empty list,
        /// give "0.4".
        /// </summary>
        public string Opacity => Items != null && Items.Any(i => i.Enabled) ? "1" : "0.4";

        public string Foreground
        {
            get { return _foreground; }
            set { SetProperty(ref _foreground, value); }
        }

        public string Background
        {
            get { return _background; }
            set { SetProperty(ref _background, value); }
        }

        public bool AttentionFlag
        {
            get { return _attentionFlag; }
            set { SetProperty(ref _attentionFlag, value); }
        }

        public bool EnableSeparator { get; }

        public string ResourceId { get; }

        public string TooltipId { get; }
    }
}
