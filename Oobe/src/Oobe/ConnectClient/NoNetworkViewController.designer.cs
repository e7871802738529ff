using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
	partial class NoNetworkViewController
	{
		[Outlet]
		StandardStyles.SubtitleText ChooseDescription { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView ConnectInstructions { get; set; }

		[Outlet]
		StandardStyles.TitleText NoNetworkTitleText { get; set; }

		[Outlet]
		AppKit.NSButton NoRadio { get; set; }

		[Outlet]
		AppKit.NSTabView TabController { get; set; }

		[Outlet]
		AppKit.NSButton YesRadio { get; set; }

		[Action("OnRadio_Click:")]
		partial void OnRadio_Click(Foundation.NSObject sender);

		[Action("OpenSettingsButton_Clicked:")]
		partial void OpenSettingsButton_Clicked(Foundation.NSObject sender);

		void ReleaseDesignerOutlets()
		{
			if (ChooseDescription != null)
			{
				ChooseDescription.Dispose();
				ChooseDescription = null;
			}

			if (ConnectInstructions != null)
			{
				ConnectInstructions.Dispose();
				ConnectInstructions = null;
			}

			if (NoNetworkTitleText != null)
			{
				NoNetworkTitleText.Dispose();
				NoNetworkTitleText = null;
			}

			if (NoRadio != null)
			{
				NoRadio.Dispose();
				NoRadio = null;
			}

			if (TabController != null)
			{
				TabController.Dispose();
				TabController = null;
			}

			if (YesRadio != null)
			{
				YesRadio.Dispose();
				YesRadio = null;
			}
		}
	}
}
