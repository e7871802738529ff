using Foundation;

namespace Oobe.SmbOnboarding
{
    partial class NetworkSummaryViewController
    {
        [Outlet]
        AppKit.NSImageView DescInfoImage { get; set; }

        [Outlet]
        AppKit.NSView DescToolTipCustomView { get; set; }

        [Outlet]
        AppKit.NSTextField DescTooltipLabel { get; set; }

        [Outlet]
        AppKit.NSTextField DeviceDescFieldOne { get; set; }

        [Outlet]
        AppKit.NSTextField DeviceDescFieldThree { get; set; }

        [Outlet]
        AppKit.NSTextField DeviceDescFieldTwo { get; set; }

        [Outlet]
        AppKit.NSImageView DeviceImage { get; set; }

        [Outlet]
        AppKit.NSTextField DhcpLbl { get; set; }

        [Outlet]
        Gotham_CustomControls.PopupButtonWithBorder DhcpPopup { get; set; }

        [Outlet]
        AppKit.NSTextField DnsResolvers { get; set; }

        [Outlet]
        AppKit.NSTextField DnsResolversLbl { get; set; }

        [Outlet]
        Gotham_CustomControls.HyperLinkText EditProxyBtn { get; set; }

        [Outlet]
        AppKit.NSTextField Gateway { get; set; }

        [Outlet]
        AppKit.NSTextField GatewayLbl { get; set; }

        [Outlet]
        AppKit.NSTextField IpAddress { get; set; }

        [Outlet]
        AppKit.NSTextField IpAddressLbl { get; set; }

        [Outlet]
        AppKit.NSBox IpErrorBox { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint IpErrorBoxHeightConstraint { get; set; }

        [Outlet]
        AppKit.NSTextField IpErrorText { get; set; }

        [Outlet]
        AppKit.NSTextField MacAddress { get; set; }

        [Outlet]
        AppKit.NSTextField MacAddressLbl { get; set; }

        [Outlet]
        AppKit.NSTextField ManualNote { get; set; }

        [Outlet]
        AppKit.NSTextField NetworkName { get; set; }

        [Outlet]
        AppKit.NSTextField NetworkNameLbl { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint NetworkNameLblHeightConstraints { get; set; }

        [Outlet]
        StandardStyles.TitleText NetworkSummaryTitle { get; set; }

        [Outlet]
        AppKit.NSTextField ProxySetting { get; set; }

        [Outlet]
        AppKit.NSTextField ProxySettingLbl { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (DescInfoImage != null)
            {
                DescInfoImage.Dispose();
                DescInfoImage = null;
            }

            if (DescToolTipCustomView != null)
            {
                DescToolTipCustomView.Dispose();
                DescToolTipCustomView = null;
            }

            if (DescTooltipLabel != null)
            {
                DescTooltipLabel.Dispose();
                DescTooltipLabel = null;
            }

            if (DeviceDescFieldOne != null)
            {
                DeviceDescFieldOne.Dispose();
                DeviceDescFieldOne = null;
            }

            if (DeviceDescFieldThree != null)
            {
                DeviceDescFieldThree.Dispose();
                DeviceDescFieldThree = null;
            }

            if (DeviceDescFieldTwo != null)
            {
                DeviceDescFieldTwo.Dispose();
                DeviceDescFieldTwo = null;
            }

            if (DeviceImage != null)
            {
                DeviceImage.Dispose();
                DeviceImage = null;
            }

            if (DhcpLbl != null)
            {
                DhcpLbl.Dispose();
                DhcpLbl = null;
            }

            if (DhcpPopup != null)
            {
                DhcpPopup.Dispose();
                DhcpPopup = null;
            }

            if (DnsResolvers != null)
            {
                DnsResolvers.Dispose();
                DnsResolvers = null;
            }

            if (DnsResolversLbl != null)
            {
                DnsResolversLbl.Dispose();
                DnsResolversLbl = null;
            }

            if (EditProxyBtn != null)
            {
                EditProxyBtn.Dispose();
                EditProxyBtn = null;
            }

            if (Gateway != null)
            {
                Gateway.Dispose();
                Gateway = null;
            }

            if (GatewayLbl != null)
            {
                GatewayLbl.Dispose();
                GatewayLbl = null;
            }

            if (IpAddress != null)
            {
                IpAddress.Dispose();
                IpAddress = null;
            }

            if (IpAddressLbl != null)
            {
                IpAddressLbl.Dispose();
                IpAddressLbl = null;
            }

            if (IpErrorBox != null)
            {
                IpErrorBox.Dispose();
                IpErrorBox = null;
            }

            if (IpErrorBoxHeightConstraint != null)
            {
                IpErrorBoxHeightConstraint.Dispose();
                IpErrorBoxHeightConstraint = null;
            }

            if (IpErrorText != null)
            {
                IpErrorText.Dispose();
                IpErrorText = null;
            }

            if (MacAddress != null)
            {
                MacAddress.Dispose();
                MacAddress = null;
            }

            if (MacAddressLbl != null)
            {
                MacAddressLbl.Dispose();
                MacAddressLbl = null;
            }

            if (ManualNote != null)
            {
                ManualNote.Dispose();
                ManualNote = null;
            }

            if (NetworkName != null)
            {
                NetworkName.Dispose();
                NetworkName = null;
            }

            if (NetworkNameLbl != null)
            {
                NetworkNameLbl.Dispose();
                NetworkNameLbl = null;
            }

            if (NetworkNameLblHeightConstraints != null)
            {
                NetworkNameLblHeightConstraints.Dispose();
                NetworkNameLblHeightConstraints = null;
            }

            if (NetworkSummaryTitle != null)
            {
                NetworkSummaryTitle.Dispose();
                NetworkSummaryTitle = null;
            }

            if (ProxySetting != null)
            {
                ProxySetting.Dispose();
                ProxySetting = null;
            }

            if (ProxySettingLbl != null)
            {
                ProxySettingLbl.Dispose();
                ProxySettingLbl = null;
            }
        }
    }
}
