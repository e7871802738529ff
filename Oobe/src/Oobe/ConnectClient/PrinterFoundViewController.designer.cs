using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
	partial class PrinterFoundViewController
	{
		[Outlet]
		Gotham_CustomControls.HyperlinkTextButton ChangePrinterHyperlink { get; set; }

		[Outlet]
		StandardStyles.BodyText PrinterFoundDescText { get; set; }

		[Outlet]
		StandardStyles.TitleText PrinterFoundTitleText { get; set; }

		[Outlet]
		StandardStyles.BodyText PrinterModelName { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (ChangePrinterHyperlink != null)
			{
				ChangePrinterHyperlink.Dispose();
				ChangePrinterHyperlink = null;
			}

			if (PrinterFoundDescText != null)
			{
				PrinterFoundDescText.Dispose();
				PrinterFoundDescText = null;
			}

			if (PrinterFoundTitleText != null)
			{
				PrinterFoundTitleText.Dispose();
				PrinterFoundTitleText = null;
			}

			if (PrinterModelName != null)
			{
				PrinterModelName.Dispose();
				PrinterModelName = null;
			}
		}
	}
}
