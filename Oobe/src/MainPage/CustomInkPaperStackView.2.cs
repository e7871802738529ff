/*
 * Vertical stack view whose arranged subviews are spaced equally. Every constructor applies these
 * settings, and turning off autoresizing-mask translation leaves its position to Auto Layout
 * constraints alone.
 */
using AppKit;
using Foundation;
using System;

namespace MainPage
{
    public class CustomInkPaperStackView : NSStackView
    {
        public CustomInkPaperStackView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public CustomInkPaperStackView()
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomInkPaperStackView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            Distribution = NSStackViewDistribution.EqualSpacing;
            TranslatesAutoresizingMaskIntoConstraints = false;
        }
    }
}
