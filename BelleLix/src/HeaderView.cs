/*
 * A view registered as HeaderView that hosts a view controller's view: assigning SubViewController
 * loads the view, adds it as a subview and adopts its frame.
 */
using System;

namespace BelleLix
{
	[Foundation.Register("HeaderView")]
	public class HeaderView : AppKit.NSView
	{

		private AppKit.NSViewController _subViewController;

		public HeaderView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Foundation.Export ("initWithCoder:")]
		public HeaderView (Foundation.NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{

		}

		public AppKit.NSViewController SubViewController
		{
			get { return _subViewController; }
			set
			{
				// Assigning null is ignored, so the previous controller and its view stay in
				// place.
				if (value != null)
				{
					_subViewController = value;
					_subViewController.LoadView ();

					this.AddSubview (_subViewController.View);
					this.Frame = _subViewController.View.Frame;
				}
			}
		}
	}
}
