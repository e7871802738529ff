using System;
using System.Linq;
using Foundation;
using WebKit;
using ObjCRuntime;
using AppKit;
using Gotham_Mac;

namespace Gotham_CustomControls
{
    public class LinkIdEventArgs : EventArgs
    {
        public string Id {get; private set;}

        public LinkIdEventArgs(string id)
        {
            this.Id = id;
        }
    }

    [Register("EmbeddedLinksWebView")]
    public class EmbeddedLinksWebView : WebView
	{
	    /// <summary>
	    /// The empty delegate lets the event be raised without a null check when no one has
	    /// subscribed.
	    /// </summary>
	    public event EventHandler<LinkIdEventArgs> LinkIdEvent = delegate { };

		#region Constructors
		public EmbeddedLinksWebView()
		{
			Initialize();
		}

		public EmbeddedLinksWebView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public EmbeddedLinksWebView(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		#endregion

		#region Private Methods
		void Initialize()
		{
			DrawsBackground = false;
		}
		#endregion

		/// <summary>
		/// Only the listed selectors can be called from page script; every other method of this
		/// object stays hidden from JavaScript.
		/// </summary>
		[Export("isSelectorExcludedFromWebScript:")]
		static public bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			if (aSelector.Name == "showMessage:" || aSelector.Name == "showMessageNS:")
			    return false;
			if (aSelector.Name == "alert:")
				return false;

			return true;
		}

		[Export("showMessage:")]
		public void ShowMessage(NSString url)
		{
			// This opens the link in the default handler for its URL instead of loading it inside
			// this view.
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		[Export("showMessageNS:")]
		public void ShowMessageNS(NSString id)
		{
		    RaiseLinkIdEvent(id);
		}

		public void SetWebViewContent(String content, bool ConvertWindowsTags = false, bool removeItalics = false)
		{
			if (content == null)
			{
				return;
			}

			// If RTL, then we need to make sure we add this div 
			if (UILayoutUtils.UILayoutIsRTL() && !content.Contains("<html>") && !content.Contains("<HTML>"))
			{
				content = "<div dir=\"rtl\">" + content + "</div>";
			}

			if (ConvertWindowsTags == true)
			{
				content = ConvertWinStringToHTMLString(content);
			}
			// Line breaks are always turned into <br>, even when tag conversion is off. The \r\n
			// pair must be replaced before the lone \n, or the text would get two breaks.
			content = ReplaceCRLFInWinString(content);
			MainFrame.LoadHtmlString(content, null);

			// This exposes the view to page script as window.EmbeddedLinksWebView, which the
			// injected onclick handlers call.
			WindowScriptObject.SetValueForKey(this, new NSString("EmbeddedLinksWebView"));

			// A new handler is added on every call and none is removed, so after repeated calls
			// each load runs ChangeColor once per handler.
			FinishedLoad += (c, d) =>
			{
				ChangeColor(removeItalics);
			};
		}


        void ChangeColor(bool removeItalics)
        {
            WebScriptObject webScriptObject = WindowScriptObject;

            // The script is split around the italics line, so its opening and closing parts must
            // stay matched as braces.
            string script = @"var links = document.getElementsByTagName('a');
			var i;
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
						links[i].setAttribute('onclick','window.EmbeddedLinksWebView.showMessageNS_(""'+links[i].id+'"");window.EmbeddedLinksWebView.showMessage_(""'+links[i].href+'"");return false;'); 
					}
				}
				else
				{
					links[i].style.color = 'rgb(0, 150, 214)';
					links[i].setAttribute('onmouseover',""this.style.color= 'rgb(51, 100, 200)'"");
					links[i].setAttribute('onmouseout',""this.style.color= 'rgb(0, 150, 214)'"");
					links[i].setAttribute('onclick','window.EmbeddedLinksWebView.showMessageNS_(""'+links[i].id+'"");');";

			if (!removeItalics)
			{
				script += "links[i].innerHTML = links[i].innerHTML.italics();";
			}

			script += @"}	
				/*links[i].style.textDecoration = 'underline';*/
				links[i].style.cursor = 'pointer';	
			    }";

			webScriptObject.EvaluateWebScript(script);
		}



		//-------------------------------------------------------------------------
		#region WinString Conversion and ContentChange Methods

		// This method must not be called for any random string that comes along,
		// it must only be called for text that is stored as a Windows Text RichText string 
		// and has designed for it to be converted to HTML String.
		// Because this method acts on tags, we might convert a piece of text that was
		// never intended to be converted just because it has a tag in it
		public String ConvertWinStringToHTMLString(String WinString)
		{
			// First convert the Bold tags
			if (WinString == null)
				return (null);

			// Text without any '<' has no tags and is returned unchanged.
			if (WinString.Contains("<") == false)
				return (WinString);

			WinString = ReplaceBoldTagsInWinString(WinString);
			WinString = ReplaceTagNamesInWinString(WinString, "Italic", "i");
			// Underline is mapped to <b>, so underlined source text is shown in bold.
			WinString = ReplaceTagNamesInWinString(WinString, "Underline", "b");
			WinString = ReplaceTagNamesInWinString(WinString, "Hyperlink", "a");
			// Both attribute spellings are rewritten to href.
			WinString = WinString.Replace("NavigationUri=", "href=");
			WinString = WinString.Replace("NavigateUri=", "href=");
			WinString = ReplaceFontRunTagsInWinString(WinString);

			return (WinString);
		}

		// Adjust the windows \r\n to be HTML <br>
		static private String ReplaceCRLFInWinString(String WinString)
		{
			if (WinString == null)
				return (null);

			WinString = WinString.Replace("\r\n", "<br>");
			WinString = WinString.Replace("\n", "<br>");
			return (WinString);
		}

		static private String ReplaceBoldTagsInWinString(String WinString)
		{

			if (WinString == null)
				return (null);

         if (UILayoutUtils.UILayoutIsRTL())
			{
				WinString = WinString.Replace("<Bold>", "<font face=\"HPSimplified-Bold\">");
			}
			else
			{
				WinString = WinString.Replace("<Bold>", "<font face=\"HPSimplified-Regular\">");
			}
			WinString = WinString.Replace("</Bold>", "</font>");
			return (WinString);
		}

		// This method must not be called frivously either for the reason above
		// Make sure to only call this method when you really need to
		static private String ReplaceFontRunTagsInWinString(String WinString)
		{
			if (WinString == null)
				return (null);

			// Run tags are converted only when a run uses the HPGlyph resource, so other Run
			// markup stays as it is.
			if (WinString.Contains("<Run") == false)
				return (WinString);

			if (WinString.Contains("StaticResource HPGlyph") == false)
				return (WinString);

			WinString = ReplaceTagNamesInWinString(WinString, "Run", "font");
			WinString = WinString.Replace("FontFamily='{StaticResource HPGlyph}'", "face=\"HPGlyph\"");
			return (WinString);
		}

		// This method must not be called frivously either for the reason above
		// Make sure to only call this method when you really need to
		static private String ReplaceTagNamesInWinString(String WinString, String OldTagName, String NewTagName)
		{
			if (WinString == null)
				return (null);

			String oldTagNameStart = StartTagPartFromTagName(OldTagName);
			String newTagNameStart = StartTagPartFromTagName(NewTagName);
			String oldTagNameEnd = EndTagPartFromTagName(OldTagName);
			String newTagNameEnd = EndTagPartFromTagName(NewTagName);

			WinString = WinString.Replace(oldTagNameStart, newTagNameStart);
			WinString = WinString.Replace(oldTagNameEnd, newTagNameEnd);

			return (WinString);
		}

		static private String StartTagPartFromTagName(String TagName)
		{
			// Without the closing bracket this also matches any tag whose name starts with
			// OldTagName, such as "<Runs".
			String tagPart = "<" + TagName; // Don't put >, so we can add attributes
			return (tagPart);
		}

		static private String EndTagPartFromTagName(String TagName)
		{
			String tagPart = "</" + TagName;
			return (tagPart);
		}
		#endregion WinString Conversion and ContentChange Methods
		//-------------------------------------------------------------------------

        public void RaiseLinkIdEvent(String id)
        {
            LinkIdEvent(this, new LinkIdEventArgs(id));
        }
	}
}
