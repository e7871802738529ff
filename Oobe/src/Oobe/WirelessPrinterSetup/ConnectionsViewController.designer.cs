using Foundation;

namespace Oobe.WirelessPrinterSetup
{
    partial class ConnectionsViewController
    {
        [Outlet]
        StandardStyles.BodyText ClientSsid { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint ConnectionFooterheight { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ConnectionsFooter { get; set; }

        [Outlet]
        WebKit.WebView ConnectionsProgress { get; set; }

        [Outlet]
        StandardStyles.TitleText ConnectionsTitle { get; set; }

        [Outlet]
        AppKit.NSTextField ConnectionSubHead { get; set; }

        [Outlet]
        AppKit.NSImageView Dot1 { get; set; }

        [Outlet]
        AppKit.NSImageView Dot2 { get; set; }

        [Outlet]
        AppKit.NSImageView Dot3 { get; set; }

        [Outlet]
        AppKit.NSImageView Dot4 { get; set; }

        [Outlet]
        StandardStyles.BodyText PrinterName { get; set; }

        [Outlet]
        AppKit.NSBox Rect1 { get; set; }

        [Outlet]
        AppKit.NSBox Rect2 { get; set; }

        [Outlet]
        AppKit.NSBox Rect3 { get; set; }

        [Outlet]
        Gotham_CustomControls.ProgressWebView Spinner1 { get; set; }

        [Outlet]
        Gotham_CustomControls.ProgressWebView Spinner2 { get; set; }

        [Outlet]
        Gotham_CustomControls.ProgressWebView Spinner3 { get; set; }

        [Outlet]
        Gotham_CustomControls.ProgressWebView Spinner4 { get; set; }

        [Outlet]
        StandardStyles.BodyText Text1 { get; set; }

        [Outlet]
        StandardStyles.BodyText Text2 { get; set; }

        [Outlet]
        StandardStyles.BodyText Text3 { get; set; }

        [Outlet]
        StandardStyles.BodyText Text4 { get; set; }

        [Outlet]
        StandardStyles.BodyText TextDesc1 { get; set; }

        [Outlet]
        StandardStyles.BodyText TextDesc2 { get; set; }

        [Outlet]
        StandardStyles.BodyText TextDesc3 { get; set; }

        [Outlet]
        StandardStyles.BodyText TextDesc4 { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ClientSsid != null)
            {
                ClientSsid.Dispose();
                ClientSsid = null;
            }

            if (ConnectionFooterheight != null)
            {
                ConnectionFooterheight.Dispose();
                ConnectionFooterheight = null;
            }

            if (ConnectionsFooter != null)
            {
                ConnectionsFooter.Dispose();
                ConnectionsFooter = null;
            }

            if (ConnectionsProgress != null)
            {
                ConnectionsProgress.Dispose();
                ConnectionsProgress = null;
            }

            if (ConnectionsTitle != null)
            {
                ConnectionsTitle.Dispose();
                ConnectionsTitle = null;
            }

            if (ConnectionSubHead != null)
            {
                ConnectionSubHead.Dispose();
                ConnectionSubHead = null;
            }

            if (Dot1 != null)
            {
                Dot1.Dispose();
                Dot1 = null;
            }

            if (Dot2 != null)
            {
                Dot2.Dispose();
                Dot2 = null;
            }

            if (Dot3 != null)
            {
                Dot3.Dispose();
                Dot3 = null;
            }

            if (Dot4 != null)
            {
                Dot4.Dispose();
                Dot4 = null;
            }

            if (PrinterName != null)
            {
                PrinterName.Dispose();
                PrinterName = null;
            }

            if (Rect1 != null)
            {
                Rect1.Dispose();
                Rect1 = null;
            }

            if (Rect2 != null)
            {
                Rect2.Dispose();
                Rect2 = null;
            }

            if (Rect3 != null)
            {
                Rect3.Dispose();
                Rect3 = null;
            }

            if (Spinner1 != null)
            {
                Spinner1.Dispose();
                Spinner1 = null;
            }

            if (Spinner2 != null)
            {
                Spinner2.Dispose();
                Spinner2 = null;
            }

            if (Spinner3 != null)
            {
                Spinner3.Dispose();
                Spinner3 = null;
            }

            if (Spinner4 != null)
            {
                Spinner4.Dispose();
                Spinner4 = null;
            }

            if (Text1 != null)
            {
                Text1.Dispose();
                Text1 = null;
            }

            if (Text2 != null)
            {
                Text2.Dispose();
                Text2 = null;
            }

            if (Text3 != null)
            {
                Text3.Dispose();
                Text3 = null;
            }

            if (Text4 != null)
            {
                Text4.Dispose();
                Text4 = null;
            }

            if (TextDesc1 != null)
            {
                TextDesc1.Dispose();
                TextDesc1 = null;
            }

            if (TextDesc2 != null)
            {
                TextDesc2.Dispose();
                TextDesc2 = null;
            }

            if (TextDesc3 != null)
            {
                TextDesc3.Dispose();
                TextDesc3 = null;
            }

            if (TextDesc4 != null)
            {
                TextDesc4.Dispose();
                TextDesc4 = null;
            }
        }
    }
}
