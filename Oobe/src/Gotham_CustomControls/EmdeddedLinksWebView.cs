/*
 * Renders short HTML or XAML-like markup in a transparent WKWebView and reports link clicks and
 * content height back as .NET events. Initialize attaches a navigation delegate and a script
 * message handler registered under the names "Id" and "href". After every finished navigation, the
 * delegate injects JavaScript that styles each anchor and replaces its onclick with posts to those
 * handlers, then reads document.body.scrollHeight. The handler raises LinkIdEvent for ids and
 * opens posted hrefs through NSWorkspace. The view re-raises both events so hosts subscribe only
 * to the view. SetWebViewContent wraps the text in a styled span, optionally converts the tags,
 * turns line breaks into <br>, and loads the result with the bundled HPFonts.css as base URL.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;
using ObjCRuntime;
using Gotham_Mac;

namespace Gotham_CustomControls
{   
    [Register("EmbeddedLinksWKWebView")]
    public class EmbeddedLinksWKWebView : WKWebView
    {              
        /// <summary>
        /// Both events start with an empty delegate, so raising them with no subscribers does not
        /// throw.
        /// </summary>
        public event EventHandler<EmbeddedLinksWkWebViewDelegate.WKWebViewLoadedEventArgs> WebViewFinishedLoadEvent = delegate { };
        public event EventHandler<WKLinkIdEventArgs> LinkIdEvent = delegate { };

        /// <summary>
        /// When this is true, ScrollWheel drops wheel events and the page does not scroll.
        /// </summary>
        public bool DisableScrolling { get; set; }

        /// <summary>
        /// Starts with a zero-size frame and a new configuration; the host sets the real size.
        /// </summary>
        public EmbeddedLinksWKWebView()
            : base(new CGRect(0, 0, 0, 0), new WKWebViewConfiguration())
        {
            Initialize();
        }

        public EmbeddedLinksWKWebView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        //explicit constructor for xibs, called from Appkit (explicit calling)
        [Export("initWithCoder:")]                        
        public EmbeddedLinksWKWebView(NSCoder coder):base(coder)
        {            
            Initialize();
        }

        /// <summary>
        /// Each view gets its own handler and delegate. Their events are forwarded with the
        /// original sender, which is the handler or delegate, not this view.
        /// </summary>
        private void Initialize()
        {
            var webViewLinkIdHandler = new EmbeddedLinksWkWebViewHandler();
            var WK_webView_Delegate = new EmbeddedLinksWkWebViewDelegate();

            webViewLinkIdHandler.LinkIdEvent += (sender, e) =>
                        {
                            this.LinkIdEvent(sender, e);
                        };           

            WK_webView_Delegate.WebViewFinishedLoadEvent += (sender, e) =>
                   {
                       this.WebViewFinishedLoadEvent(sender, e);                       
                   };
            this.NavigationDelegate = WK_webView_Delegate;
            // Setting drawsBackground to false through key-value coding makes the web view
            // transparent, so the host's background shows through.
            this.SetValueForKey(NSNumber.FromBoolean(false), new NSString("drawsBackground"));
            // These two names must match both the message names posted by the injected script and
            // the name checks in DidReceiveScriptMessage.
            this.Configuration.UserContentController.AddScriptMessageHandler(webViewLinkIdHandler, "Id");
            this.Configuration.UserContentController.AddScriptMessageHandler(webViewLinkIdHandler, "href");
        }
       
        public override void ScrollWheel(NSEvent theEvent)
        {
           if(!DisableScrolling)
              base.ScrollWheel(theEvent);
        }
        
        /// <summary>
        /// If content is null, the method returns and the previously loaded page stays. For "Hi"
        /// with the defaults in a left-to-right layout, the loaded string is "&lt;div&gt;" + the
        /// HPFonts.css link + a span with font-family 'HPSimplified-Light', 15px, weight 500,
        /// line-height 1.7, containing "Hi" + "&lt;/div&gt;".
        /// </summary>
        public void SetWebViewContent(string content, bool ConvertWindowsTags = false, Boolean center = false, String font = "HPSimplified-Light", int size = 15, double lineHeight = 1.7)
        {
	        if (content == null)
	        {
		        return;
	        }

            // Regular and Italic face names are replaced by their Light counterparts; all other
            // font names pass through unchanged.
            if (font.Equals("HPSimplified-Regular"))
            {
                font = "HPSimplified-Light";
            }

            else if (font.Equals("HPSimplified-Italic"))
            {
                font = "HPSimplified-LightItalic";
            }

            var fontWidth = 500;

            content = $"<link rel=\"stylesheet\" type=\"text/css\" href=\"HPFonts.css\"> <span style =\"font-family:'{font}';font-size:{size}px;font-weight:{fontWidth};line-height:{lineHeight};\">" + content + "</span> ";


            // The test runs after the span wrapping, so it only finds an html tag that the
            // caller's own text contained. If one is found, no direction or centring div is added.
            if(!content.Contains("<html>") && !content.Contains("<HTML>"))
            {
                if (UILayoutUtils.UILayoutIsRTL())
                {
                    content =
                        center ? "<div dir=\"rtl\" style='text-align:center'>" + content + "</div>" : "<div dir=\"rtl\">" + content + "</div>";
                }
                else
                {
                    content = center ? "<div style='text-align:center'>" + content + "</div>" : "<div>" + content + "</div>";
                }
            }
		            
            // Conversion runs on the whole wrapped string, including the added span and div.
            if (ConvertWindowsTags)
            {
                content = ConvertWinStringToHTMLString(content,font);
            }

            // "\r\n" is replaced first so the pair becomes one <br>: "a\r\nb" gives "a<br>b", not
            // "a<br><br>b".
            content = ReplaceCRLFInWinString(content);

    
            // The base URL is the bundle's HPFonts.css file, so the relative href="HPFonts.css" in
            // the link tag resolves to it.
            var url = NSUrl.CreateFileUrl((NSBundle.MainBundle.PathForResource("HPFonts", "css")), null);
            LoadHtmlString(content, url);
        }

        /// <summary>
        /// Input without "&lt;" is returned unchanged. The order matters: tag names are renamed
        /// before the attribute rename. For example, "&lt;Hyperlink NavigateUri='x'&gt;" becomes
        /// "&lt;a NavigateUri='x'&gt;" and then "&lt;a href='x'&gt;". Italic becomes i, Underline
        /// becomes b, and Run tags are handled last.
        /// </summary>
        public string ConvertWinStringToHTMLString(string WinString,string font)
        {
	        if (WinString == null)
	        {
		        return null;
	        }

	        if (!WinString.Contains("<"))
	        {
		        return WinString;
	        }

	        WinString = ReplaceBoldTagsInWinString(WinString,font);

	        WinString = ReplaceTagNamesInWinString(WinString, "Italic", "i");

	        WinString = ReplaceTagNamesInWinString(WinString, "Underline", "b");

	        WinString = ReplaceTagNamesInWinString(WinString, "Hyperlink", "a");

	        WinString = WinString.Replace("NavigationUri=", "href=");
	        WinString = WinString.Replace("NavigateUri=", "href=");
	        WinString = ReplaceFontRunTagsInWinString(WinString);

	        return WinString;
        }

        /// <summary>
        /// Static helper that returns null for null input.
        /// </summary>
        private static string ReplaceCRLFInWinString(string WinString)
        {
	        if (WinString == null)
	        {
		        return null;
	        }

	        WinString = WinString.Replace("\r\n", "<br>");
	        return WinString.Replace("\n", "<br>");
        }

        /// <summary>
        /// Only the exact "&lt;Bold&gt;" opening is matched, so a Bold tag with attributes keeps
        /// its name. The face depends on layout direction and on whether the font name contains
        /// "italic" in any case. For example, left-to-right with "HPSimplified-LightItalic" gives
        /// &lt;font face="HPSimplified-Italic"&gt;.
        /// </summary>
        private static string ReplaceBoldTagsInWinString(string WinString, string font)
        {
	        if (WinString == null)
	        {
		        return null;
	        }

            if (UILayoutUtils.UILayoutIsRTL())
            {
                font = font.Contains("italic",StringComparison.OrdinalIgnoreCase)?"HPSimplified-BoldItalic":"HPSimplified-Bold";
                WinString = WinString.Replace("<Bold>", "<font face=\"" + font + "\">");
            }

            else
            {
                font = font.Contains("italic", StringComparison.OrdinalIgnoreCase) ? "HPSimplified-Italic" : "HPSimplified-Regular";
                WinString = WinString.Replace("<Bold>", "<font face=\"" + font + "\">");
            }

            WinString = WinString.Replace("</Bold>", "</font>");
	        return WinString;
        }

        /// <summary>
        /// Run tags are converted only when the text contains both "&lt;Run" and "StaticResource
        /// HPGlyph"; otherwise they are left as they are. After renaming, only the exact opening
        /// &lt;font FontFamily='{StaticResource HPGlyph}'&gt; becomes a span using HPGlyph-Regular.
        /// </summary>
        private static string ReplaceFontRunTagsInWinString(string WinString)
        {
	        if(WinString == null)
	        {
		        return null;
	        }

	        if(!WinString.Contains("<Run"))
	        {
		        return WinString;
	        }

	        if(!WinString.Contains("StaticResource HPGlyph"))
	        {
		        return WinString;
	        }

	        WinString = ReplaceTagNamesInWinString(WinString, "Run", "font");
	        WinString = WinString.Replace("<font FontFamily='{StaticResource HPGlyph}'>", "<span style =\"font-family:'HPGlyph-Regular';\">");
            return WinString;
        }

        /// <summary>
        /// Matching is by prefix, so attributes after the name survive: "&lt;Run
        /// FontFamily=...&gt;" becomes "&lt;font FontFamily=...&gt;". Any tag whose name merely
        /// starts with OldTagName is renamed as well.
        /// </summary>
        private static string ReplaceTagNamesInWinString(string WinString, string OldTagName, string NewTagName)
        {
	        if (WinString == null)
	        {
		        return null;
	        }

	        var OldStartTagPart = StartTagPartFromTagName(OldTagName);
	        var NewStartTagPart = StartTagPartFromTagName(NewTagName);
	        var OldEndTagPart = EndTagPartFromTagName(OldTagName);
	        var NewEndTagPart = EndTagPartFromTagName(NewTagName);

	        WinString = WinString.Replace(OldStartTagPart, NewStartTagPart);
	        WinString = WinString.Replace(OldEndTagPart, NewEndTagPart);
	        return WinString;
        }

        private static string StartTagPartFromTagName(string TagName)
        {
	        return "<" + TagName;
        }

        private static string EndTagPartFromTagName(string TagName)
        {
	        return "</" + TagName;
        }
    }

    /// <summary>
    /// Receives the messages posted by the onclick handlers that DidFinishNavigation injects.
    /// </summary>
    public class EmbeddedLinksWkWebViewHandler : WKScriptMessageHandler
    {
        public event EventHandler<WKLinkIdEventArgs> LinkIdEvent = delegate { };

        public EmbeddedLinksWkWebViewHandler()
        {            
        }
     
        /// <summary>
        /// The two checks are independent. An anchor with an href posts to both names, so one click
        /// raises LinkIdEvent and also opens the page.
        /// </summary>
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            if (message.Name.Equals("Id"))
            {
                var id = message?.Body;
                RaiseLinkIdEvent(id?.ToString());

            }
            if (message.Name.Equals("href"))
            {
                // The URL text is taken from the body's Description string.
                var url = message?.Body.Description;
                OpenWebPage(url?.ToString());
            }
        }
       
        public void RaiseLinkIdEvent(string id)
        {
            LinkIdEvent(this, new WKLinkIdEventArgs(id));
        }
        public void OpenWebPage(string url)
        {
            // Double quotes are stripped before the NSUrl is built, then the URL is handed to
            // NSWorkspace to open.
            url = url.Replace("\"", "");
            var nsURl = new NSUrl(url);
            NSWorkspace.SharedWorkspace.OpenUrl(nsURl);
        }        
    }

    /// <summary>
    /// Navigation delegate. It styles and wires links after each load and reports the document
    /// height.
    /// </summary>
    public class EmbeddedLinksWkWebViewDelegate : WKNavigationDelegate
    {
        public event EventHandler<WKWebViewLoadedEventArgs> WebViewFinishedLoadEvent = delegate { };

        public EmbeddedLinksWkWebViewDelegate()
        {
        }

        /// <summary>
        /// Both branches request default handling, so the system evaluates every challenge, server
        /// trust or not, as usual.
        /// </summary>
        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if (challenge.ProtectionSpace.AuthenticationMethod ==
                NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
            {
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
        }

        /// <summary>
        /// The height comes back asynchronously in the completion callback, so
        /// WebViewFinishedLoadEvent fires after this method has returned.
        /// </summary>
        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            ChangeColor(webView, true);      
            
            webView.EvaluateJavaScript("document.body.scrollHeight",
                (NSObject result, NSError err) => {                    
                    var contentheight = ((NSNumber)result).NFloatValue;
                    RaiseWebViewFinishedLoadEvent((float)contentheight);
                });            
        }

        /// <summary>
        /// Every navigation is allowed. Link clicks are kept in the page by the injected onclick
        /// returning false.
        /// </summary>
        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            decisionHandler(WKNavigationActionPolicy.Allow);
        }

        /// <summary>
        /// Failed navigations do nothing. WebViewFinishedLoadEvent is raised only from
        /// DidFinishNavigation, so it is not raised for a failed load.
        /// </summary>
        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
        }

        /// <summary>
        /// The script sets the body font, then walks every anchor. Anchors with a non-empty href
        /// are coloured, given hover colours, and get an onclick that posts the id and href and
        /// returns false. Anchors with no href attribute get the colours and an id-only post. The
        /// closing fragment ends the else block and gives every anchor a pointer cursor. When
        /// removeItalics is false, the else branch also italicises the anchor text.
        /// </summary>
        private void ChangeColor(WKWebView webView, Boolean removeItalics)
        {
            var js = "var links = document.getElementsByTagName('a');\n" +
                    @"var i;
			document.getElementsByTagName('body')[0].style.font = '15px HPSimplified-Light';
			for (i = 0; i < links.length; i++)
			{
				if(links[i].hasAttribute('href'))
				{
					if(links[i].href != '')
					{
						links[i].style.color = 'rgb(0, 150, 214)';
						links[i].setAttribute('onmouseover',""this.style.color= 'rgb(51, 100, 200)'"");
						links[i].setAttribute('onmouseout',""this.style.color= 'rgb(0, 150, 214)'"");
						links[i].setAttribute('onclick','window.webkit.messageHandlers.Id.postMessage(""'+links[i].id+'"");window.webkit.messageHandlers.href.postMessage(""'+links[i].href+'"");return false;'); 
					}
				}
				else
				{
					links[i].style.color = 'rgb(0, 150, 214)';
					links[i].setAttribute('onmouseover',""this.style.color= 'rgb(51, 100, 200)'"");
					links[i].setAttribute('onmouseout',""this.style.color= 'rgb(0, 150, 214)'"");
					links[i].setAttribute('onclick','window.webkit.messageHandlers.Id.postMessage(""'+links[i].id+'"");');";

            if (!removeItalics)
            {
                js = js + @"links[i].innerHTML = links[i].innerHTML.italics();";
            }

            js = js + @"}	
				/*links[i].style.textDecoration = 'underline';*/
				links[i].style.cursor = 'pointer';	
			    }";

            // The script runs with no completion callback, so its result and any error are
            // ignored.
            webView.EvaluateJavaScript(js, null);
        }



        public void RaiseWebViewFinishedLoadEvent(float contentHeight)
        {
            WebViewFinishedLoadEvent(this, new WKWebViewLoadedEventArgs(contentHeight));
        }

        /// <summary>
        /// Carries the document.body.scrollHeight read after loading, as a float.
        /// </summary>
        public class WKWebViewLoadedEventArgs : EventArgs
        {
            public float ContentHeight { get; private set; }
            public WKWebViewLoadedEventArgs(float contentHeight)
            {
                ContentHeight = contentHeight;                
            }
        }
    }
    
}
