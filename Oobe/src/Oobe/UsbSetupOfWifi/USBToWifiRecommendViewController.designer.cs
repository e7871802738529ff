using Foundation;

namespace Oobe.UsbSetupOfWifi
{
    partial class USBToWifiRecommendViewController
    {
        [Outlet]
        StandardStyles.BodyText EthernetBulletTxt { get; set; }

        [Outlet]
        AppKit.NSView EthernetCard { get; set; }

        [Outlet]
        AppKit.NSView EthernetOnlyCard { get; set; }

        [Outlet]
        AppKit.NSButton EthernetOnlyRadio { get; set; }

        [Outlet]
        AppKit.NSButton EthernetRadioBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText EthOnlyBodyTxt { get; set; }

        [Outlet]
        StandardStyles.BodyText EthOnlybullet1 { get; set; }

        [Outlet]
        StandardStyles.BodyText EthOnlybullet2 { get; set; }

        [Outlet]
        StandardStyles.BodyText EthOnlybullet3 { get; set; }

        [Outlet]
        StandardStyles.BodyText EthOnlybullet4 { get; set; }

        [Outlet]
        StandardStyles.BodyText USBBulletTxt1 { get; set; }

        [Outlet]
        StandardStyles.BodyText USBBulletTxt2 { get; set; }

        [Outlet]
        AppKit.NSButton USBRadioBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText UsbtoNetworkBodyTxt { get; set; }

        [Outlet]
        StandardStyles.BodyText UsbToNetworkBullet1 { get; set; }

        [Outlet]
        StandardStyles.BodyText UsbToNetworkBullet2 { get; set; }

        [Outlet]
        StandardStyles.BodyText UsbToNetworkBullet3 { get; set; }

        [Outlet]
        StandardStyles.BodyText UsbToNetworkBullet4 { get; set; }

        [Outlet]
        StandardStyles.BodyText USBToWifiRecommendText { get; set; }

        [Outlet]
        StandardStyles.TitleText USBToWifiRecommendTitle { get; set; }

        [Outlet]
        AppKit.NSView WifiCard { get; set; }

        [Outlet]
        AppKit.NSButton WifiRadioBtn { get; set; }

        [Outlet]
        AppKit.NSTextField YouCan1 { get; set; }

        [Outlet]
        AppKit.NSTextField YouCan2 { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (EthOnlybullet4 != null)
            {
                EthOnlybullet4.Dispose();
                EthOnlybullet4 = null;
            }

            if (EthOnlybullet3 != null)
            {
                EthOnlybullet3.Dispose();
                EthOnlybullet3 = null;
            }

            if (EthOnlybullet2 != null)
            {
                EthOnlybullet2.Dispose();
                EthOnlybullet2 = null;
            }

            if (EthOnlyBodyTxt != null)
            {
                EthOnlyBodyTxt.Dispose();
                EthOnlyBodyTxt = null;
            }

            if (EthOnlybullet1 != null)
            {
                EthOnlybullet1.Dispose();
                EthOnlybullet1 = null;
            }

            if (EthernetOnlyRadio != null)
            {
                EthernetOnlyRadio.Dispose();
                EthernetOnlyRadio = null;
            }

            if (EthernetOnlyCard != null)
            {
                EthernetOnlyCard.Dispose();
                EthernetOnlyCard = null;
            }

            if (EthernetBulletTxt != null)
            {
                EthernetBulletTxt.Dispose();
                EthernetBulletTxt = null;
            }

            if (EthernetCard != null)
            {
                EthernetCard.Dispose();
                EthernetCard = null;
            }

            if (EthernetRadioBtn != null)
            {
                EthernetRadioBtn.Dispose();
                EthernetRadioBtn = null;
            }

            if (USBBulletTxt1 != null)
            {
                USBBulletTxt1.Dispose();
                USBBulletTxt1 = null;
            }

            if (USBBulletTxt2 != null)
            {
                USBBulletTxt2.Dispose();
                USBBulletTxt2 = null;
            }

            if (USBRadioBtn != null)
            {
                USBRadioBtn.Dispose();
                USBRadioBtn = null;
            }

            if (UsbtoNetworkBodyTxt != null)
            {
                UsbtoNetworkBodyTxt.Dispose();
                UsbtoNetworkBodyTxt = null;
            }

            if (UsbToNetworkBullet1 != null)
            {
                UsbToNetworkBullet1.Dispose();
                UsbToNetworkBullet1 = null;
            }

            if (UsbToNetworkBullet2 != null)
            {
                UsbToNetworkBullet2.Dispose();
                UsbToNetworkBullet2 = null;
            }

            if (UsbToNetworkBullet3 != null)
            {
                UsbToNetworkBullet3.Dispose();
                UsbToNetworkBullet3 = null;
            }

            if (UsbToNetworkBullet4 != null)
            {
                UsbToNetworkBullet4.Dispose();
                UsbToNetworkBullet4 = null;
            }

            if (USBToWifiRecommendText != null)
            {
                USBToWifiRecommendText.Dispose();
                USBToWifiRecommendText = null;
            }

            if (USBToWifiRecommendTitle != null)
            {
                USBToWifiRecommendTitle.Dispose();
                USBToWifiRecommendTitle = null;
            }

            if (WifiCard != null)
            {
                WifiCard.Dispose();
                WifiCard = null;
            }

            if (WifiRadioBtn != null)
            {
                WifiRadioBtn.Dispose();
                WifiRadioBtn = null;
            }

            if (YouCan1 != null)
            {
                YouCan1.Dispose();
                YouCan1 = null;
            }

            if (YouCan2 != null)
            {
                YouCan2.Dispose();
                YouCan2 = null;
            }
        }
    }
}
