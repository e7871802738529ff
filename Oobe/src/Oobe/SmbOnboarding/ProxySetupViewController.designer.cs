using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.SmbOnboarding
{
    partial class ProxySetupViewController
    {
        [Outlet]
        AppKit.NSTextField AddressLbl { get; set; }

        [Outlet]
        AppKit.NSImageView DeviceImage { get; set; }

        [Outlet]
        AppKit.NSTextField DeviceName { get; set; }

        [Outlet]
        AppKit.NSImageView InvalidAddressErrorIcon { get; set; }

        [Outlet]
        AppKit.NSTextField InvalidAddressMsg { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint InvalidAddressMsgHeightConstraints { get; set; }

        [Outlet]
        AppKit.NSImageView InvalidPasswordIcon { get; set; }

        [Outlet]
        AppKit.NSTextField InvalidPasswordMsg { get; set; }

        [Outlet]
        AppKit.NSTextField InvalidPortMsg { get; set; }

        [Outlet]
        AppKit.NSTextField InvalidPwdErrorMsg { get; set; }

        [Outlet]
        AppKit.NSTextField InvalidUserName { get; set; }

        [Outlet]
        AppKit.NSImageView InvalidUserNameErrorIcon { get; set; }

        [Outlet]
        AppKit.NSSecureTextField ManualPasswordTextField { get; set; }

        [Outlet]
        AppKit.NSTextField ManualPasswordVisibleTextField { get; set; }

        [Outlet]
        AppKit.NSTextField ManualUsernameTextField { get; set; }

        [Outlet]
        AppKit.NSTextField PasswordLbl { get; set; }

        [Outlet]
        AppKit.NSButton PasswordRequiredCheckbox { get; set; }

        [Outlet]
        AppKit.NSButton PasswordVisibleButton { get; set; }

        [Outlet]
        AppKit.NSTextField PortLbl { get; set; }

        [Outlet]
        AppKit.NSTextField ProxyAddressTextField { get; set; }

        [Outlet]
        AppKit.NSTextField ProxyLbl { get; set; }

        [Outlet]
        Gotham_CustomControls.PopupButtonWithBorder ProxyPopup { get; set; }

        [Outlet]
        AppKit.NSTextField ProxyPortTextField { get; set; }

        [Outlet]
        AppKit.NSTextField ProxySubtitle { get; set; }

        [Outlet]
        StandardStyles.TitleText ProxyTitle { get; set; }

        [Outlet]
        AppKit.NSTextField UsernameLbl { get; set; }

        [Action ("PasswordVisibleClick:")]
        partial void PasswordVisibleClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (AddressLbl != null) {
                AddressLbl.Dispose ();
                AddressLbl = null;
            }

            if (DeviceImage != null) {
                DeviceImage.Dispose ();
                DeviceImage = null;
            }

            if (DeviceName != null) {
                DeviceName.Dispose ();
                DeviceName = null;
            }

            if (InvalidAddressErrorIcon != null) {
                InvalidAddressErrorIcon.Dispose ();
                InvalidAddressErrorIcon = null;
            }

            if (InvalidAddressMsg != null) {
                InvalidAddressMsg.Dispose ();
                InvalidAddressMsg = null;
            }

            if (InvalidAddressMsgHeightConstraints != null) {
                InvalidAddressMsgHeightConstraints.Dispose ();
                InvalidAddressMsgHeightConstraints = null;
            }

            if (InvalidPortMsg != null) {
                InvalidPortMsg.Dispose ();
                InvalidPortMsg = null;
            }

            if (ManualPasswordTextField != null) {
                ManualPasswordTextField.Dispose ();
                ManualPasswordTextField = null;
            }

            if (ManualPasswordVisibleTextField != null) {
                ManualPasswordVisibleTextField.Dispose ();
                ManualPasswordVisibleTextField = null;
            }

            if (ManualUsernameTextField != null) {
                ManualUsernameTextField.Dispose ();
                ManualUsernameTextField = null;
            }

            if (PasswordLbl != null) {
                PasswordLbl.Dispose ();
                PasswordLbl = null;
            }

            if (PasswordRequiredCheckbox != null) {
                PasswordRequiredCheckbox.Dispose ();
                PasswordRequiredCheckbox = null;
            }

            if (PasswordVisibleButton != null) {
                PasswordVisibleButton.Dispose ();
                PasswordVisibleButton = null;
            }

            if (PortLbl != null) {
                PortLbl.Dispose ();
                PortLbl = null;
            }

            if (ProxyAddressTextField != null) {
                ProxyAddressTextField.Dispose ();
                ProxyAddressTextField = null;
            }

            if (ProxyLbl != null) {
                ProxyLbl.Dispose ();
                ProxyLbl = null;
            }

            if (ProxyPopup != null) {
                ProxyPopup.Dispose ();
                ProxyPopup = null;
            }

            if (ProxyPortTextField != null) {
                ProxyPortTextField.Dispose ();
                ProxyPortTextField = null;
            }

            if (ProxySubtitle != null) {
                ProxySubtitle.Dispose ();
                ProxySubtitle = null;
            }

            if (InvalidPasswordMsg != null) {
                InvalidPasswordMsg.Dispose ();
                InvalidPasswordMsg = null;
            }

            if (ProxyTitle != null) {
                ProxyTitle.Dispose ();
                ProxyTitle = null;
            }

            if (InvalidUserNameErrorIcon != null) {
                InvalidUserNameErrorIcon.Dispose ();
                InvalidUserNameErrorIcon = null;
            }

            if (InvalidPwdErrorMsg != null) {
                InvalidPwdErrorMsg.Dispose ();
                InvalidPwdErrorMsg = null;
            }

            if (UsernameLbl != null) {
                UsernameLbl.Dispose ();
                UsernameLbl = null;
            }

            if (InvalidUserName != null) {
                InvalidUserName.Dispose ();
                InvalidUserName = null;
            }

            if (InvalidPasswordIcon != null) {
                InvalidPasswordIcon.Dispose ();
                InvalidPasswordIcon = null;
            }
        }
    }
}
