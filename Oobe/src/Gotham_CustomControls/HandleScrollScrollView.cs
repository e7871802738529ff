/*
 * A scroll view carrying a ScrollingEnabled flag that both constructors set to true; here the flag
 * is only stored, reachable through the property or the public field.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Gotham_CustomControls
{
	[Register("HandleScrollScrollView")]
    public class HandleScrollScrollView : NSScrollView
    {
		/// <summary>
		/// The field is public as well as backing the property, so it can be written without the
		/// setter.
		/// </summary>
		public bool _scrollingEnabled;
        public bool ScrollingEnabled
        {
            get
            {
                return _scrollingEnabled;
            }
            set
            {
                _scrollingEnabled = value;
            }
        }

        public HandleScrollScrollView(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }

		[Export("initWithCoder:")]
		public HandleScrollScrollView(NSCoder coder) : base(coder)
        {
			Initialize();
        }

		private void Initialize()
        {
			ScrollingEnabled = true;
        }
    }
}
