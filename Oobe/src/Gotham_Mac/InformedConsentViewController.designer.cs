using Foundation;

namespace Gotham_Mac
{
	partial class InformedConsentViewController
	{
		[Outlet]
		AppKit.NSTextField ConsentBody { get; set; }

		[Outlet]
		Gotham_CustomControls.PrimaryButton ConsentContinueBtn { get; set; }

		[Outlet]
		Gotham_CustomControls.ProgressIndicator ConsentProgress { get; set; }

		[Outlet]
		AppKit.NSTextField ConsentTitle { get; set; }

		[Outlet]
		AppKit.NSView ConsentView { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView ConsentWebView { get; set; }

		[Outlet]
		AppKit.NSView DataCollectionView { get; set; }

		[Outlet]
		AppKit.NSStackView PeptoBtnStack { get; set; }

		[Outlet]
		Gotham_CustomControls.SecondaryButton PeptoNoBtn { get; set; }

		[Outlet]
		Gotham_CustomControls.ProgressIndicator PeptoProgress { get; set; }

		[Outlet]
		AppKit.NSTextField PeptoTitle { get; set; }

		[Outlet]
		AppKit.NSView PeptoView { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView PeptoWebView { get; set; }

		[Outlet]
		Gotham_CustomControls.PrimaryButton PeptoYesBtn { get; set; }

		[Outlet]
		Gotham_CustomControls.PrimaryButton SeahawkBtn { get; set; }

		[Outlet]
		StandardStyles.TitleText SeahawkTitle { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView SeahawkWebView { get; set; }

		[Outlet]
		AppKit.NSTabView TabView { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint TabviewHorizontalCenterConstraints { get; set; }

		[Outlet]
		AppKit.NSView WaitingView { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (ConsentBody != null)
			{
				ConsentBody.Dispose();
				ConsentBody = null;
			}

			if (ConsentContinueBtn != null)
			{
				ConsentContinueBtn.Dispose();
				ConsentContinueBtn = null;
			}

			if (ConsentProgress != null)
			{
				ConsentProgress.Dispose();
				ConsentProgress = null;
			}

			if (ConsentTitle != null)
			{
				ConsentTitle.Dispose();
				ConsentTitle = null;
			}

			if (ConsentView != null)
			{
				ConsentView.Dispose();
				ConsentView = null;
			}

			if (ConsentWebView != null)
			{
				ConsentWebView.Dispose();
				ConsentWebView = null;
			}

			if (DataCollectionView != null)
			{
				DataCollectionView.Dispose();
				DataCollectionView = null;
			}

			if (PeptoBtnStack != null)
			{
				PeptoBtnStack.Dispose();
				PeptoBtnStack = null;
			}

			if (PeptoNoBtn != null)
			{
				PeptoNoBtn.Dispose();
				PeptoNoBtn = null;
			}

			if (PeptoProgress != null)
			{
				PeptoProgress.Dispose();
				PeptoProgress = null;
			}

			if (PeptoTitle != null)
			{
				PeptoTitle.Dispose();
				PeptoTitle = null;
			}

			if (PeptoView != null)
			{
				PeptoView.Dispose();
				PeptoView = null;
			}

			if (PeptoWebView != null)
			{
				PeptoWebView.Dispose();
				PeptoWebView = null;
			}

			if (PeptoYesBtn != null)
			{
				PeptoYesBtn.Dispose();
				PeptoYesBtn = null;
			}

			if (SeahawkBtn != null)
			{
				SeahawkBtn.Dispose();
				SeahawkBtn = null;
			}

			if (SeahawkTitle != null)
			{
				SeahawkTitle.Dispose();
				SeahawkTitle = null;
			}

			if (SeahawkWebView != null)
			{
				SeahawkWebView.Dispose();
				SeahawkWebView = null;
			}

			if (TabView != null)
			{
				TabView.Dispose();
				TabView = null;
			}

			if (TabviewHorizontalCenterConstraints != null)
			{
				TabviewHorizontalCenterConstraints.Dispose();
				TabviewHorizontalCenterConstraints = null;
			}

			if (WaitingView != null)
			{
				WaitingView.Dispose();
				WaitingView = null;
			}
		}
	}
}
