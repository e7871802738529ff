/*
 * Bindable list entry for a report: a description, a primary and a secondary image, and the
 * ReportsInfo behind the entry. Only ShowPrimary and TextColor raise change notifications, so only
 * changes to those two properties update the view.
 */
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.InternalPrintVm
{
    public class ReportItem : BindableBase
    {
        private bool _showPrimary;
        private string _textColor;
        private ReportsInfo _info;

        public ReportItem(string description, string primaryImage, string secondaryImage, ReportsInfo info)
        {
            Description = description;
            PrimaryImage = primaryImage;
            SecondaryImage = secondaryImage;
            // A new item starts showing its primary image with black text.
            ShowPrimary = true;
            TextColor = "Black";

            Info = info;
        }

        public bool ShowPrimary
        {
            get { return _showPrimary;}
            set { SetProperty(ref _showPrimary, value); }
        }

        public string TextColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }

        public string Description { get; set; }

        public string PrimaryImage { get; set; }

        public string SecondaryImage { get; set; }

        public ReportsInfo Info { get; set; }
    }
}
