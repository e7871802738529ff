/*
 * Shows HTML as centered white text whose links call back into C#. SetWebViewContent loads the
 * HTML, registers the view with page script and, once loading finishes, runs ChangeColor to
 * restyle the body and rewrite each anchor's onclick. Those handlers call showMessageNS:, which
 * raises LinkIdEvent with the anchor's id. For anchors with a non-empty href they also call
 * showMessage:, which opens that URL through the shared workspace.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;
using WebKit;
using Gotham_Mac;
using System.Text.RegularExpressions;
namespace Gotham_CustomControls
{
	[Register("EmbeddedWhiteLinksWebView")]
	public class EmbeddedWhiteLinksWebView : WebView
	{
		//Define an event named 'LinkIdEvent' that returns LinkIdEventArgs as args
		public event EventHandler<LinkIdEventArgs> LinkIdEvent = delegate { };

		public EmbeddedWhiteLinksWebView() : base()
		{
			Initialize();
		}

		public EmbeddedWhiteLinksWebView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public EmbeddedWhiteLinksWebView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
			DrawsBackground = false;
		}

		/// <summary>
		/// Returning false exposes a selector to page script, so only showMessage:, showMessageNS:
		/// and alert: are callable from JavaScript.
		/// </summary>
		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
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
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		[Export("showMessageNS:")]
		public void ShowMessageNS(NSString id)
		{
			RaiseLinkIdEvent(id);
		}

		public void SetWebViewContent(string content)
		{
			// Fragments are wrapped for right-to-left layout; content already holding an html tag
			// in lower or upper case is left alone.
			if (UILayoutUtils.UILayoutIsRTL() && !(content.Contains("<html>") || content.Contains("<HTML>")))
			{
				content = "<div dir=\"rtl\">" + content + "</div>";
			}

			// Each CRLF pair becomes a break tag, so "a\r\nb" renders on two lines.
			MainFrame.LoadHtmlString(Regex.Replace(content, @"\r\n", "</br>"), null);
			// Publishes this object as window.EmbeddedWhiteLinksWebView, the name the handlers
			// written by ChangeColor call.
			WindowScriptObject.SetValueForKey(this, new NSString("EmbeddedWhiteLinksWebView"));
			this.FinishedLoad += delegate
			{
				ChangeColor();
			};
		}

		private void ChangeColor()
		{
			WebScriptObject doc = WindowScriptObject;

			// Script sees showMessageNS: as showMessageNS_. The trailing return false keeps the
			// link from navigating by itself, and anchors without href are italicized.
			string script = @"
			document.getElementsByTagName('body')[0].setAttribute(""style"", ""font-size: 14px; font-family:HPSimplified-Regular; text-align: center; color:white;"");
			var links = document.getElementsByTagName('a');
			var i;
			for (i = 0; i < links.length; i++)
			{
				if(links[i].hasAttribute('href'))
				{
					if(links[i].href != '')
					{
						links[i].setAttribute('onclick','window.EmbeddedWhiteLinksWebView.showMessageNS_(""'+links[i].id+'"");window.EmbeddedWhiteLinksWebView.showMessage_(""'+links[i].href+'"");return false;'); 
					}
				}
				else
				{
					links[i].setAttribute('onclick','window.EmbeddedWhiteLinksWebView.showMessageNS_(""'+links[i].id+'"");');
					links[i].innerHTML = links[i].innerHTML.italics()
				}	
				links[i].style.textDecoration = 'underline';
				links[i].style.cursor = 'pointer';	
				links[i].style.color = 'white';	

			}";
			doc.EvaluateWebScript(script);
		}

		//Wrapper method for the event, that passes the link id to the event
		public void RaiseLinkIdEvent(string id)
		{
			LinkIdEvent(this, new LinkIdEventArgs(id));
		}
	}
}
