#pragma warning disable 1591

using Foundation;

namespace Oobe.SmbOnboarding
{
	[Register ("UpdateSecurityViewController")]
	partial class UpdateSecurityViewController
	{
		[Outlet]
		AppKit.NSTextField Text { get; set; }

		[Outlet]
		StandardStyles.TitleText Title { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (Title != null) {
				Title.Dispose ();
				Title = null;
			}

			if (Text != null) {
				Text.Dispose ();
				Text = null;
			}
		}
	}
}
