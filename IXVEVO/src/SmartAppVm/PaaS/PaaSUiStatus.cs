/*
 * Holds the display state of a PaaS device order as bindable properties: status text, tracking
 * message, status date, a readiness flag, a flag for showing the tracking status, and four image
 * strings. Each setter stores the value only when it differs, then raises OnPropertyChanged from
 * BindableBase with the property's name on every assignment, including one that repeats the
 * current value. ToString renders the state as labelled lines.
 */
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.SmartAppVm.PaaS
{
    public class PaaSUiStatus : BindableBase
    {
        /// <summary>
        /// String fields start as empty strings rather than null, so a fresh instance reads and
        /// prints blank values until a setter runs.
        /// </summary>
        private string _paasOrderStatusMessage = string.Empty;
        private string _paasOrderTrackMessage = string.Empty;
        private string _paasOrderStatusDate = string.Empty;
        /// <summary>
        /// Both flags start as false.
        /// </summary>
        private bool _paasDeviceReadyForSetUp;
        private bool _shouldShowPassOrderTrackStatus;
        private string _passDeviceImageBig = string.Empty;
        private string _paasDeviceImageMedium = string.Empty;
        private string _paasDeviceImageSmall = string.Empty;
        private string _paassDeviceShopCardImage = string.Empty;

        /// <summary>
        /// The notification below sits outside the if, so assigning the same status text again
        /// still tells listeners the property changed.
        /// </summary>
        public string PaaSDeviceOrderStatus
        {
            get { return _paasOrderStatusMessage;}
            set
            {
                // String != compares contents, so only different text replaces the field; null
                // counts as different from empty, so setting null over "" stores null.
                if (value != _paasOrderStatusMessage)
                {
                    _paasOrderStatusMessage = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceOrderStatus));
            }
        }

        public string PaaSDeviceOrderTrackMessage
        {
            get { return _paasOrderTrackMessage; }
            set
            {
                if (value != _paasOrderTrackMessage)
                {
                    _paasOrderTrackMessage = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceOrderTrackMessage));
            }
        }

        /// <summary>
        /// The date is stored exactly as the string given; no parsing or format check happens here.
        /// </summary>
        public string PaaSDeviceOrderStatusDate
        {
            get { return _paasOrderStatusDate; }
            set
            {
                if (value != _paasOrderStatusDate)
                {
                    _paasOrderStatusDate = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceOrderStatusDate));
            }
        }

        /// <summary>
        /// Setting true twice in a row raises the notification both times, while the stored value
        /// changes only on the first.
        /// </summary>
        public bool IsPaaSDeviceReadyForSetUp
        {
            get { return _paasDeviceReadyForSetUp; }
            set
            {
                if (value != _paasDeviceReadyForSetUp)
                {
                    _paasDeviceReadyForSetUp = value;
                }
                OnPropertyChanged(nameof(IsPaaSDeviceReadyForSetUp));
            }
        }

        /// <summary>
        /// Same store-if-different, always-notify pattern as the other properties.
        /// </summary>
        public bool ShouldShowPassOrderTrackStatus
        {
            get { return _shouldShowPassOrderTrackStatus; }
            set
            {
                if (value != _shouldShowPassOrderTrackStatus)
                {
                    _shouldShowPassOrderTrackStatus = value;
                }
                OnPropertyChanged(nameof(ShouldShowPassOrderTrackStatus));
            }
        }

        /// <summary>
        /// Each of the four image properties is set on its own; nothing here keeps them consistent
        /// with one another.
        /// </summary>
        public string PaaSDeviceImageBig
        {
            get { return _passDeviceImageBig; }
            set
            {
                if (value != _passDeviceImageBig)
                {
                    _passDeviceImageBig = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceImageBig));
            }
        }

        public string PaaSDeviceImageMedium
        {
            get { return _paasDeviceImageMedium; }
            set
            {
                if (value != _paasDeviceImageMedium)
                {
                    _paasDeviceImageMedium = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceImageMedium));
            }
        }

        public string PaaSDeviceImageSmall
        {
            get { return _paasDeviceImageSmall; }
            set
            {
                if (value != _paasDeviceImageSmall)
                {
                    _paasDeviceImageSmall = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceImageSmall));
            }
        }

        public string PaaSDeviceShopCardImage
        {
            get { return _paassDeviceShopCardImage; }
            set
            {
                if (value != _paassDeviceShopCardImage)
                {
                    _paassDeviceShopCardImage = value;
                }
                OnPropertyChanged(nameof(PaaSDeviceShopCardImage));
            }
        }
        /// <summary>
        /// Output begins with a newline and puts each property on its own "Name: value" line with
        /// no trailing newline; booleans print as True or False, and a null string prints as
        /// nothing after the colon.
        /// </summary>
        public override string ToString()
        {
            return $"{System.Environment.NewLine}" +
                   $"PaaSDeviceOrderStatus: {PaaSDeviceOrderStatus}{System.Environment.NewLine}" +
                   $"PaaSDeviceOrderTrackMessage: {PaaSDeviceOrderTrackMessage}{System.Environment.NewLine}" +
                   $"PaaSDeviceOrderStatusDate: {PaaSDeviceOrderStatusDate}{System.Environment.NewLine}" +
                   $"IsPaaSDeviceReadyForSetUp: {IsPaaSDeviceReadyForSetUp}{System.Environment.NewLine}" +
                   $"PaaSDeviceImageBig: {PaaSDeviceImageBig}{System.Environment.NewLine}" +
                   $"PaaSDeviceImageMedium: {PaaSDeviceImageMedium}{System.Environment.NewLine}" +
                   $"PaaSDeviceImageSmall: {PaaSDeviceImageSmall}{System.Environment.NewLine}" +
                   $"PaaSDeviceShopCardImage: {PaaSDeviceShopCardImage}";
        }
    }
}
