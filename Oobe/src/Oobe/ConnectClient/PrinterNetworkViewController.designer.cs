// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace Oobe.ConnectClient
{
	[Register ("PrinterNetworkViewController")]
	partial class PrinterNetworkViewController
	{
		[Outlet]
		Gotham_CustomControls.HyperLinkText AccessWifiBtn { get; set; }

		[Outlet]
		Gotham_CustomControls.HyperLinkText ChangeNetworkBtn { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView ChangePrinterLink { get; set; }

		[Outlet]
		StandardStyles.TitleText ConnectToWifiTitle { get; set; }

		[Outlet]
		WebKit.WebView DotsWebView { get; set; }

		[Outlet]
		AppKit.NSTextField EnterWiFiPasswordText { get; set; }

		[Outlet]
		AppKit.NSTextField PasswordErrorText { get; set; }

		[Outlet]
		Gotham_CustomControls.HyperlinkTextButton PrinterFoundChange { get; set; }

		[Outlet]
		StandardStyles.CaptionText PrinterModelText { get; set; }

		[Outlet]
		AppKit.NSButton ShowPasswordButton { get; set; }

		[Outlet]
		StandardStyles.CaptionText WifiNetworkNameText { get; set; }

		[Outlet]
		AppKit.NSTextField WiFiNetworkText { get; set; }

		[Outlet]
		AppKit.NSView WifiPasswordFieldBackgroundView { get; set; }

		[Outlet]
		AppKit.NSSecureTextField WifiPasswordTextField { get; set; }

		[Outlet]
		AppKit.NSTextField WifiPasswordTextFieldVisible { get; set; }

		[Action ("InfoButton_Clicked:")]
		partial void InfoButton_Clicked (Foundation.NSObject sender);

		[Action ("ShowAndHidePasswordAction:")]
		partial void ShowAndHidePasswordAction (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (AccessWifiBtn != null) {
				AccessWifiBtn.Dispose ();
				AccessWifiBtn = null;
			}

			if (ChangeNetworkBtn != null) {
				ChangeNetworkBtn.Dispose ();
				ChangeNetworkBtn = null;
			}

			if (ChangePrinterLink != null) {
				ChangePrinterLink.Dispose ();
				ChangePrinterLink = null;
			}

			if (ConnectToWifiTitle != null) {
				ConnectToWifiTitle.Dispose ();
				ConnectToWifiTitle = null;
			}

			if (DotsWebView != null) {
				DotsWebView.Dispose ();
				DotsWebView = null;
			}

			if (EnterWiFiPasswordText != null) {
				EnterWiFiPasswordText.Dispose ();
				EnterWiFiPasswordText = null;
			}

			if (PasswordErrorText != null) {
				PasswordErrorText.Dispose ();
				PasswordErrorText = null;
			}

			if (PrinterFoundChange != null) {
				PrinterFoundChange.Dispose ();
				PrinterFoundChange = null;
			}

			if (PrinterModelText != null) {
				PrinterModelText.Dispose ();
				PrinterModelText = null;
			}

			if (ShowPasswordButton != null) {
				ShowPasswordButton.Dispose ();
				ShowPasswordButton = null;
			}

			if (WifiNetworkNameText != null) {
				WifiNetworkNameText.Dispose ();
				WifiNetworkNameText = null;
			}

			if (WiFiNetworkText != null) {
				WiFiNetworkText.Dispose ();
				WiFiNetworkText = null;
			}

			if (WifiPasswordFieldBackgroundView != null) {
				WifiPasswordFieldBackgroundView.Dispose ();
				WifiPasswordFieldBackgroundView = null;
			}

			if (WifiPasswordTextField != null) {
				WifiPasswordTextField.Dispose ();
				WifiPasswordTextField = null;
			}

			if (WifiPasswordTextFieldVisible != null) {
				WifiPasswordTextFieldVisible.Dispose ();
				WifiPasswordTextFieldVisible = null;
			}
		}
	}
}
