using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using IXVEVO.ExtensionViewModels.CommonUi;
using WebKit;



namespace Gotham_CustomControls
{
	/// <summary>
	/// Image view that prints a PdfDocument one page per sheet; when DoAutoRotation is set, each
	/// page's orientation follows its own image size.
	/// </summary>
	[Register("PrintablePdfView")]
	public class PrintablePdfView : NSImageView
	{
        public bool DoAutoRotation;
        PdfKit.PdfDocument _pdfDoc;
        NSPrintInfo CurrentPrintInfo;

        /// <summary>
        /// Only this constructor sets _pdfDoc; the other constructors leave it null, so printing
        /// from them fails in KnowsPageRange.
        /// </summary>
        public PrintablePdfView(PdfKit.PdfDocument pdfDoc)
		{
            _pdfDoc = pdfDoc;

            Initialize();
        }

        public PrintablePdfView(IntPtr handle) : base(handle)

        {

            Initialize();

        }

        [Export("initWithCoder:")]

        public PrintablePdfView(NSCoder coder) : base(coder)

        {
            Initialize();
        }

        void Initialize()
        {
            CurrentPrintInfo = NSPrintInfo.SharedPrintInfo;
            // The frame matches the shared paper size so the print system pages the view as one
            // sheet.
            this.Frame = new CGRect(0, 0, CurrentPrintInfo.PaperSize.Width, CurrentPrintInfo.PaperSize.Height);
        }

        /// <summary>
        /// Print pages are 1-based, so a 3-page document reports the range 1..3.
        /// </summary>
        public override bool KnowsPageRange(ref NSRange aRange)
        {
            aRange = new NSRange(1, _pdfDoc.PageCount);
            return true;
        }

        /// <summary>
        /// Swaps in the image of the page about to print before the base call draws it.
        /// </summary>
        public override void BeginPage(CGRect rect, CGPoint placement)
        {
            var PageNumber = NSPrintOperation.CurrentOperation.CurrentPage;
            // CurrentPage is 1-based while GetPage is 0-based, so page 1 maps to index 0.
            if (PageNumber > 0)
            {
                var pdfPage = _pdfDoc.GetPage(PageNumber - 1);
                this.Image = new NSImage(pdfPage.DataRepresentation);
                this.LayoutSubtreeIfNeeded();
            }

            CurrentPrintInfo = NSPrintOperation.CurrentOperation.PrintInfo;
            if (DoAutoRotation)
            {
                // Picks an orientation from the page image's size and writes it only when it
                // differs from the current one.
                var bestOrientation = NativePrintHelper.BestOrientationForSize(this.Image.Size);
                        
                if (bestOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = bestOrientation;
            }
            base.BeginPage(rect, placement);
        }

        /// <summary>
        /// May run before BeginPage for the same page, so it loads the page image itself to choose
        /// the orientation before bounds are used.
        /// </summary>
        public override CGRect RectForPage(nint pageNumber)
        {
            CurrentPrintInfo = NSPrintOperation.CurrentOperation.PrintInfo;
            if (DoAutoRotation)
            {
                var PageNumber = pageNumber;
                if (PageNumber > 0)
                {
                    var pdfPage = _pdfDoc.GetPage(PageNumber - 1);
                    this.Image = new NSImage(pdfPage.DataRepresentation);
                }
                var bestOrientation = NativePrintHelper.BestOrientationForSize(this.Image.Size);

                if (bestOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = bestOrientation;
            }
            // The bounds are read after any orientation change above, so the returned rect
            // reflects the chosen orientation.
            var CurentBounds = CurrentPrintInfo.ImageablePageBounds;
            // Resizes the view to the paper size after a possible rotation, so width and height
            // swap along with the orientation.
            this.Frame = new CGRect(0, 0, CurrentPrintInfo.PaperSize.Width, CurrentPrintInfo.PaperSize.Height);
            return CurentBounds;
        }
    }

	/// <summary>
	/// Carries the id attribute of the link that was clicked; it is empty when the link has no id.
	/// </summary>
	public class WKLinkIdEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WKLinkIdEventArgs"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public WKLinkIdEventArgs(string id)
        {
            Id = id;
        }
    }

	/// <summary>
	/// Transparent WKWebView that shows styled HTML and reports link clicks through LinkIdEvent and
	/// finished loads through WebViewFinishedLoadEvent.
	/// </summary>
	[Register("EmbeddedLinksWKWebView")]
	public class EmbeddedLinksWKWebView : WKWebView
    {
        /// <summary>
        /// When true, wheel events are dropped so the view does not scroll inside its host.
        /// </summary>
        public bool DisableScrolling { get; set; }
        /// <summary>
        /// Occurs when web view finish load event.
        /// </summary>
        /// 
        public event EventHandler<EmbeddedLinksWkWebViewDelegate.WKWebViewLoadedEventArgs> WebViewFinishedLoadEvent = delegate { };
        /// <summary>
        /// Occurs when link id event.
        /// </summary>
        public event EventHandler<WKLinkIdEventArgs> LinkIdEvent = delegate { };

        /// <summary>
        /// Initializes a new instance of the EmbeddedLinksWKWebView class.
        /// </summary>
        public EmbeddedLinksWKWebView()
            : base(new CGRect(0, 0, 0, 0), new WKWebViewConfiguration())
        {
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the EmbeddedLinksWKWebView class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public EmbeddedLinksWKWebView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the EmbeddedLinksWKWebView class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public EmbeddedLinksWKWebView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// The handler and delegate are created per view, and their events are forwarded so
        /// subscribers see only this view's events.
        /// </summary>
        void Initialize()
        {
            EmbeddedLinksWkWebViewHandler embeddedLinksWkWebViewHandler = new EmbeddedLinksWkWebViewHandler();
            EmbeddedLinksWkWebViewDelegate embeddedLinksWkWebViewDelegate = new EmbeddedLinksWkWebViewDelegate();
            embeddedLinksWkWebViewHandler.LinkIdEvent += (sender, e) =>
            {
                LinkIdEvent.Invoke(sender, e);
            };
            embeddedLinksWkWebViewDelegate.WebViewFinishedLoadEvent += (sender, e) =>
            {
                WebViewFinishedLoadEvent.Invoke(sender, e);
            };
            NavigationDelegate = embeddedLinksWkWebViewDelegate;
            // Turns off the opaque background through key-value coding so the host view's colour
            // shows through.
            SetValueForKey(NSNumber.FromBoolean(false), new NSString("drawsBackground"));

            //Initialize event handlers

            this.Configuration.UserContentController.AddScriptMessageHandler(embeddedLinksWkWebViewHandler,
                                                                  "Id");

            // The names "Id" and "href" must match the messageHandlers names in the script that
            // ChangeColor injects.
            this.Configuration.UserContentController.AddScriptMessageHandler(embeddedLinksWkWebViewHandler,
                                                                  "href");
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            if (!DisableScrolling)
                base.ScrollWheel(theEvent);
        }

        /// <summary>
        /// Sets the content of the web view.
        /// </summary>
        /// <param name="content">Content.</param>
        /// <param name="ConvertWindowsTags">If set to <c>true</c> convert windows tags.</param>
        /// <param name="center">If set to <c>true</c> center.</param>
        /// <param name="font">Font.</param>
        /// <param name="size">Size.</param>
        /// <param name="lineHeight">Line height.</param>
        public void SetWebViewContent(string content, bool ConvertWindowsTags = false, bool center = false, string font = "HPSimplified-Light", int size = 15,
                                    double lineHeight = 1.7)
        {
            // Null content leaves whatever is already loaded in place.
            if (content == null)
            {
                return;
            }

            // Regular and Italic are mapped to their light variants so body text always uses the
            // light weight.
            if (font.Equals("HPSimplified-Regular"))
            {
                font = "HPSimplified-Light";
            }
            else if (font.Equals("HPSimplified-Italic"))
            {
                font = "HPSimplified-LightItalic";
            }

            int fontWeight = 500;



            // Wraps the content in a span carrying the font, size, weight and line height; for
            // example, the defaults give 15px text with line height 1.7.
            string fontStyle = string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"HPFonts.css\"> <span style =\"font-family:'{0}';font-size:{1}px;font-weight:{2};line-height:{3};\">", font, size, fontWeight, lineHeight);
            content = fontStyle + content + "</span> ";
            // A full <html> document is left without the direction div, so RTL and centering apply
            // only to fragments.
            if (!content.Contains("<html>") && !content.Contains("<HTML>"))
            {
                // Check whether RTL or LTR language.
                if (Gotham_Mac.UILayoutUtils.UILayoutIsRTL())
                {
                    content = center ? "<div dir=\"rtl\" style='text-align:center'>" + content + "</div>" : "<div dir=\"rtl\">" + content + "</div>";
                }
                else
                {
                    content = center ? "<div style='text-align:center'>" + content + "</div>" : "<div>" + content + "</div>";
                }
            }

            // Convert windows tags if needed.
            if (ConvertWindowsTags)
            {
                // Runs after wrapping, so the added span and div tags go through the replacements
                // too.
                content = ConvertWinStringToHTMLString(content, font);
            }

            // Replace \r\n to <br> tags.
            content = ReplaceCRLFInWinString(content);

            // Use the bundled font stylesheet as the base URL
            NSUrl nsUrl = NSUrl.CreateFileUrl(NSBundle.MainBundle.PathForResource("HPFonts", "css"), null);
            // Load Html String
            LoadHtmlString(content, nsUrl);
        }

        /// <summary>
        /// Converts the win string to HTML string.
        /// </summary>
        /// <returns>The win string to HTML string.</returns>
        /// <param name="WinString">Win string.</param>
        public string ConvertWinStringToHTMLString(string WinString, string font)
        {
            // Any string without '<' has no tags to convert and comes back unchanged.
            if (WinString == null)
            {
                return null;
            }

            // Return string if windows tags are not found in the string.
            if (!WinString.Contains("<"))
            {
                return WinString;
            }

            // Replace Bold tags
            WinString = ReplaceBoldTagsInWinString(WinString, font);

            // Replace Italic tags
            WinString = ReplaceTagNamesInWinString(WinString, "Italic", "i");

            // Replace Underline tags
            WinString = ReplaceTagNamesInWinString(WinString, "Underline", "b");

            // Replace Hyperlink tags
            WinString = ReplaceTagNamesInWinString(WinString, "Hyperlink", "a");
            // Both attribute spellings become href, so the links pass the href check in the
            // injected script.
            WinString = WinString.Replace("NavigationUri=", "href=");
            WinString = WinString.Replace("NavigateUri=", "href=");

            // Replace Run tags
            WinString = ReplaceFontRunTagsInWinString(WinString);

            return WinString;
        }

        #region Convert Win String to HTML Methods
        /// <summary>
        /// Replaces the CRLF in win string.
        /// </summary>
        /// <returns>The CRLF in win string.</returns>
        /// <param name="WinString">Win string.</param>
        static string ReplaceCRLFInWinString(string WinString)
        {
            if (WinString == null)
            {
                return null;
            }

            // CRLF is replaced before LF, so "\r\n" gives one <br> and not two.
            WinString = WinString.Replace("\r\n", "<br>");
            WinString = WinString.Replace("\n", "<br>");

            return WinString;
        }

        /// <summary>
        /// Replaces the bold tags in win string.
        /// </summary>
        /// <returns>The bold tags in win string.</returns>
        /// <param name="WinString">Win string.</param>
        static string ReplaceBoldTagsInWinString(string WinString, string font)
        {
            if (WinString == null)
            {

                return null;
            }
            if (Gotham_Mac.UILayoutUtils.UILayoutIsRTL())
            {
                string boldRtlFont = font.Contains("italic", StringComparison.InvariantCultureIgnoreCase) ?
                                        "HPSimplified-BoldItalic" : "HPSimplified-Bold";
                WinString = WinString.Replace("<Bold>", "<font face=\"" + boldRtlFont + "\">");
            }
            else
            {
                string font2 = font.Contains("italic", StringComparison.InvariantCultureIgnoreCase) ?
                                        "HPSimplified-Italic" : "HPSimplified-Regular";
                WinString = WinString.Replace("<Bold>", "<font face=\"" + font2 + "\">");
            }
            WinString = WinString.Replace("</Bold>", "</font>");

            return WinString;

        }

        /// <summary>
        /// Replaces the font run tags in win string.
        /// </summary>
        /// <returns>The font run tags in win string.</returns>
        /// <param name="WinString">Win string.</param>
        static string ReplaceFontRunTagsInWinString(string WinString)
        {
            if (WinString == null)
            {
                return null;
            }

            // Run tags are only converted when an HPGlyph resource is present; any other Run tags
            // are left as they are.
            if (!WinString.Contains("<Run"))
            {
                return WinString;
            }

            // Check whether Run tag contains any unsupported font-family.
            if (!WinString.Contains("StaticResource HPGlyph"))
            {
                return WinString;
            }

            WinString = ReplaceTagNamesInWinString(WinString, "Run", "font");
            // Matches only this exact attribute text after the Run-to-font rename; other spacing
            // or quoting stays a plain font tag.
            WinString = WinString.Replace("<font FontFamily='{StaticResource HPGlyph}'>", "<span style =\"font-family:'HPGlyph-Regular';\">");

            return WinString;
        }

        /// <summary>
        /// Replaces the tag names in win string.
        /// </summary>
        /// <returns>The tag names in win string.</returns>
        /// <param name="WinString">Win string.</param>
        /// <param name="OldTagName">Old tag name.</param>
        /// <param name="NewTagName">New tag name.</param>
        static string ReplaceTagNamesInWinString(string WinString, string OldTagName, string NewTagName)
        {
            if (WinString == null)
            {
                return null;
            }

            string oldStartTag = StartTagPartFromTagName(OldTagName);
            string newStartTag = StartTagPartFromTagName(NewTagName);
            string oldEndTag = EndTagPartFromTagName(OldTagName);
            string newEndTag = EndTagPartFromTagName(NewTagName);

            WinString = WinString.Replace(oldStartTag, newStartTag);
            WinString = WinString.Replace(oldEndTag, newEndTag);

            return WinString;
        }

        /// <summary>
        /// Starts the part from tag name.
        /// </summary>
        /// <returns>The part from tag name.</returns>
        /// <param name="TagName">Tag name.</param>
        static string StartTagPartFromTagName(string TagName)
        {
            return ("<" + TagName);
        }

        /// <summary>
        /// Ends the part from tag name.
        /// </summary>
        /// <returns>The part from tag name.</returns>
        /// <param name="TagName">Tag name.</param>
        static string EndTagPartFromTagName(string TagName)
        {
            return ("</" + TagName);
        }

        #endregion
    }

    /// <summary>
    /// Embedded links wk web view handler.
    /// </summary>
    public class EmbeddedLinksWkWebViewHandler : WKScriptMessageHandler
    {
        /// <summary>
        /// Occurs when link id event.
        /// </summary>
        public event EventHandler<WKLinkIdEventArgs> LinkIdEvent = delegate { };

        public EmbeddedLinksWkWebViewHandler()
        {

        }

        /// <summary>
        /// Id and href messages come from the same click, in that order, as set up by the injected
        /// onclick.
        /// </summary>
        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            if (message.Name.Equals("Id"))
            {
                RaiseLinkIdEvent(message?.Body?.ToString());

            }


            if (message.Name.Equals("href"))
            {
                OpenWebPage(message?.Body?.Description?.ToString());

            }
        }

        /// <summary>
        /// Raises the link identifier event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public void RaiseLinkIdEvent(string id)
        {
            LinkIdEvent(this, new WKLinkIdEventArgs(id));
        }

        public void OpenWebPage(string url)
        {
            // Strips the quotes that the injected script places around the href before the URL is
            // built.
            url = url.Replace("\"", "");
            var nsUrl = new NSUrl(url);
            NSWorkspace.SharedWorkspace.OpenUrl(nsUrl);
        }
    }

    /// <summary>
    /// Embedded links wk web view delegate.
    /// </summary>
    public class EmbeddedLinksWkWebViewDelegate : WebKit.WKNavigationDelegate
    {
        public class WKWebViewLoadedEventArgs : EventArgs
        {
            public float ContentHeight { get; private set; }
            public WKWebViewLoadedEventArgs(float contentHeight)
            {
                ContentHeight = contentHeight;
            }
        }

        /// <summary>
        /// Occurs when web view finish load event.
        /// </summary>
        public event EventHandler<WKWebViewLoadedEventArgs> WebViewFinishedLoadEvent = delegate { };


        public EmbeddedLinksWkWebViewDelegate()
        {
        }

		
		public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) {
			// Let the system validate server certificates and handle other challenges
			if (completionHandler != null) {
				completionHandler (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
			}
		}
        /// <summary>
        /// Dids the finish navigation.
        /// </summary>
        /// <param name="webView">Web view.</param>
        /// <param name="e">E.</param>
        public override void DidFinishNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation)
        {
            // Styles the links before the height is measured, so the measured height includes any
            // change the script makes to the text.
            ChangeColor(webView, true);

            webView.EvaluateJavaScript("document.body.scrollHeight", (result, err) =>
                                        {
                                            // Assumes the script returns a number; the error
                                            // argument is never checked.
                                            nfloat contentHeight = ((NSNumber)result).NFloatValue;
                                            RaiseWebViewFinishedLoadEvent((float)contentHeight);
                                        });
        }

        /// <summary>
        /// Allows every navigation; clicks on links with an href are already caught by the injected
        /// onclick, which returns false.
        /// </summary>
        public override void DecidePolicy(WebKit.WKWebView webView, WebKit.WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            decisionHandler(WKNavigationActionPolicy.Allow);
        }

        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {

        }

        /// <summary>
        /// Changes the color.
        /// </summary>
        /// <param name="webView">Web view.</param>
        private void ChangeColor(WKWebView webView, bool removeItalics)
        {
            // Double braces escape the interpolated string; links with an href post both id and
            // href, while links without one post only their id.
            string embeddedLinkColor = $@"var links = document.getElementsByTagName('a');
			var i;
			document.getElementsByTagName('body')[0].style.font = '15px HPSimplified-Light';
			for (i = 0; i < links.length; i++)
			{{
				if(links[i].hasAttribute('href'))
				{{
					if(links[i].href != '')
					{{
						links[i].style.color = 'rgb(0, 150, 214)';
						links[i].setAttribute('onmouseover',""this.style.color= 'rgb(51, 100, 200)'"");
						links[i].setAttribute('onmouseout',""this.style.color= 'rgb(0, 150, 214)'"");
						links[i].setAttribute('onclick','window.webkit.messageHandlers.Id.postMessage(""'+links[i].id+'"");window.webkit.messageHandlers.href.postMessage(""'+links[i].href+'"");return false;'); 
					}}
				}}
				else
				{{
					links[i].style.color = 'rgb(0, 150, 214)';
					links[i].setAttribute('onmouseover',""this.style.color= 'rgb(51, 100, 200)'"");
					links[i].setAttribute('onmouseout',""this.style.color= 'rgb(0, 150, 214)'"");
					links[i].setAttribute('onclick','window.webkit.messageHandlers.Id.postMessage(""'+links[i].id+'"");');";
                        if (!removeItalics)
                        {
                            embeddedLinkColor += "links[i].innerHTML = links[i].innerHTML.italics();";
                        }
            embeddedLinkColor +="}\t\n" +
				               "\t\t\t\t/*links[i].style.textDecoration = 'underline';*/\n" +
				               "\t\t\t\tlinks[i].style.cursor = 'pointer';\t\n" +
			                   "\t\t\t    }";

            webView.EvaluateJavaScript(embeddedLinkColor, null);
        }
		public void RaiseWebViewFinishedLoadEvent(float contentHeight)
        {
            WebViewFinishedLoadEvent(this, new WKWebViewLoadedEventArgs(contentHeight));
        }
    }
}
