using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using Gotham_Mac.SmartWebView;
using Stubs.Cloud;
using WebKit;
using Xunit;

namespace Tests.App
{
    /// <summary>After the welcome page, from Main: the consent leads on to set-up.</summary>
    [Collection("DeveloperSettings.Default")]
    public class ConsentAndDevicesTests : AppRun
    {
        [Fact]
        public void AcceptingTheConsentLeadsOnToSetUp()
        {
            using var cloud = CloudStandIn.Start();
            UseShippedSettings(s => s.Replace("http://127.0.0.1:5000", cloud.BaseAddress));
            int windowsBefore = NSApplication.SharedApplication.Windows.Length;
            NSViewController shown = null;

            Assert.True(RunMain(true, out var error, () =>
            {
                var main = WaitForMainView(windowsBefore);
                // the welcome page shows the cloud's consent form; the user ticks every box and submits it
                var page = WaitFor(() => OnMain(() => FindView<SmartAppWebView>(main.SubviewController?.View) is WKWebView web && web.Content?.Contains("<form") == true ? web : null));
                var fields = Regex.Matches(page.Content, "name=\"(\\w+)\" value=\"([^\"]*)\"").Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
                var submit = new NSUrl("submit?" + string.Join("&", fields) + "&required=on&analytics=on&advertising=on&personalization=on", page.Url);
                NSApplication.SharedApplication.InvokeOnMainThread(() => page.LoadRequest(new NSUrlRequest(submit)));
                shown = WaitFor(() => OnMain(() => main.SubviewController as global::Oobe.OobeWizardViewController));
            }));
            Assert.Null(error);
            Assert.True(cloud.Consents.Values.Single().Analytics);
            Assert.NotNull(shown);
        }
    }
}
