/*
 * Carries the chosen capture flow and view options from ChooseSourceViewModel to the page it
 * navigates to. Only the flow is needed at construction; every other member is a plain settable
 * value that defaults to false or null.
 */
namespace IXVEVO.ExtensionsVm.ScanCapture.ViewModels
{
    public class ScanCaptureNavParms
    {
        private bool _isReplaceImage;

        private int? _activeViewIndex;

        public ScanCaptureNavParms(CurrentFlowEnum currentFlow)
        {
            CurrentFlow = currentFlow;
        }

        public CurrentFlowEnum CurrentFlow { get; set; }

        public bool IsPhoto { get; set; }

        public bool IsADFScan { get; set; }

        public bool IsDocument { get; set; }

        public ChooseSourceViewModel SourceVm { get; set; }

        public bool IsReplaceImage
        {
            get => _isReplaceImage;
            set => _isReplaceImage = value;
        }

        /// <summary>
        /// LaunchUI copies ChooseSourceViewModel.ActiveViewIndex here; it stays null when none was
        /// set.
        /// </summary>
        public int? ActiveViewIndex
        {
            get => _activeViewIndex;
            set => _activeViewIndex = value;
        }

        public bool IsTextEdit { get; set; }

        public bool IsMultiPage { get; set; }

        public bool IsBookScan { get; set; }

        public bool IsIDCardScan { get; set; }

        public bool IsFrontPage { get; set; }

        public bool IsBackPage { get; set; }
        
    }
}
