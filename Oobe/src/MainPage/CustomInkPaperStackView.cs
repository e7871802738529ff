/*
 * An NSStackView that, whichever constructor creates it, stacks its views vertically with equal
 * spacing. It turns off autoresizing-mask constraints, so it is placed by Auto Layout.
 */
using AppKit;
using Foundation;


namespace MainPage
{
    public class CustomInkPaperStackView : NSStackView
    {
        public CustomInkPaperStackView(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }
        public CustomInkPaperStackView()
        {
            Initialize();
               
        }
        //explicit constructor for xibs, called from Appkit (explicit calling)
        [Export("initWithCoder:")]
        public CustomInkPaperStackView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            Distribution = NSStackViewDistribution.EqualSpacing;
            // With this false, the host must add constraints for the view's position and size, or
            // the view has no frame.
            TranslatesAutoresizingMaskIntoConstraints = false;
        }
    }
    
}
