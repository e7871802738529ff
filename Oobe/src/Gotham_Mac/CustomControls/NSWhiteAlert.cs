using AppKit;

namespace Gotham_Mac.CustomControls
{
	/// <summary>
	/// Alert that is always shown in the light (Aqua) appearance, whatever the system appearance.
	/// </summary>
	public class NSWhiteAlert : NSAlert
	{
		public NSWhiteAlert()
		{
			Window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
		}
	}
}
