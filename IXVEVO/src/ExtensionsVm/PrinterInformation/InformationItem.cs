using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.PrinterInformation
{
    /// <summary>
    /// Class for holding screen info for printer back/navigation information pages.
    /// Value and action can be changed and reflected in the view.
    /// </summary>
    public class InformationItem: BindableBase
    {
        private string _value;
        private Func<InformationItem, Task> _itemAction;

        /// <summary>
        /// Gets or sets the information label.
        /// </summary>
        /// <value>
        /// The information label.
        /// </value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the information value.
        /// </summary>
        /// <value>
        /// The information value.
        /// </value>
        public string InfoValue
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
        /// <summary>
        /// Gets or sets the visibility of a separator on the information item.
        /// </summary>
        /// <value>
        /// Boolean value indicating if line separator is visible or not.
        /// </value>
        public bool SeparatorVisibility { get; set; }

        /// <summary>
        /// Gets or sets the item identifier.
        /// </summary>
        /// <value>
        /// The item identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public Func<InformationItem, Task> ItemAction
        {
            get => _itemAction;
            // The button's visibility depends on the action, so that dependent property is raised
            // as well.
            set
            {
                SetProperty(ref _itemAction, value);
                OnPropertyChanged(nameof(IsButtonVisible));
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is button visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is button visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsButtonVisible => ItemAction != null;
    }
}
