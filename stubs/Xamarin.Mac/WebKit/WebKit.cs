// Stands in for Xamarin.Mac (WebKit): a web view with no browser engine. LoadRequest fetches the
// page with HttpClient and tells the navigation delegate each step as WebKit does (policy, start,
// authentication challenge, a server's redirect after the policy for its address, response policy,
// commit, finish or fail), on the main thread; an address that is not http, https, file or about
// fails as an unsupported URL. Scripts run
// in Jint against the page's navigator and a body as high as the view; the rest of the page's DOM is
// not modelled, so a script that uses it answers with WebKit's JavaScript error, and pages send no
// messages.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Security;

namespace WebKit
{
	public enum WKNavigationActionPolicy : long { Cancel, Allow, Download }

	public enum WKNavigationResponsePolicy : long { Cancel, Allow, Download }

	public enum WKNavigationType : long { LinkActivated, FormSubmitted, BackForward, Reload, FormResubmitted, Other = -1 }

	public class WKNavigation : NSObject
	{
		internal WKNavigationType Type;
	}

	public class WKFrameInfo : NSObject
	{
		public virtual bool MainFrame { get; internal set; } = true;
		public virtual NSUrlRequest Request { get; internal set; }
	}

	public class WKNavigationAction : NSObject
	{
		public virtual NSUrlRequest Request { get; internal set; }
		public virtual WKNavigationType NavigationType { get; internal set; }
		public virtual WKFrameInfo SourceFrame { get; internal set; }
		public virtual WKFrameInfo TargetFrame { get; internal set; }
		public virtual NSEventModifierMask ModifierFlags { get; internal set; }
		public virtual nint ButtonNumber { get; internal set; }
	}

	public class WKNavigationResponse : NSObject
	{
		public virtual NSUrlResponse Response { get; internal set; }
		public virtual bool IsForMainFrame { get; internal set; } = true;
		public virtual bool CanShowMimeType { get; internal set; } = true;
	}

	public class WKWindowFeatures : NSObject
	{
		public virtual NSNumber Width { get; internal set; }
		public virtual NSNumber Height { get; internal set; }
	}

	public interface IWKNavigationDelegate
	{
	}

	public class WKNavigationDelegate : NSObject, IWKNavigationDelegate
	{
		public WKNavigationDelegate () { }
		public WKNavigationDelegate (IntPtr handle) : base (handle) { }

		public virtual void DecidePolicy (WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler) => decisionHandler (WKNavigationActionPolicy.Allow);
		public virtual void DecidePolicy (WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler) => decisionHandler (WKNavigationResponsePolicy.Allow);
		public virtual void DidStartProvisionalNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidReceiveServerRedirectForProvisionalNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFailProvisionalNavigation (WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidCommitNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFinishNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFailNavigation (WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidReceiveAuthenticationChallenge (WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) => completionHandler (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
		public virtual void ContentProcessDidTerminate (WKWebView webView) { }
	}

	public interface IWKUIDelegate
	{
	}

	public class WKUIDelegate : NSObject, IWKUIDelegate
	{
		public WKUIDelegate () { }
		public WKUIDelegate (IntPtr handle) : base (handle) { }

		public virtual WKWebView CreateWebView (WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) => null;
		public virtual void RunJavaScriptAlertPanel (WKWebView webView, string message, WKFrameInfo frame, Action completionHandler) => completionHandler ();
		public virtual void RunJavaScriptConfirmPanel (WKWebView webView, string message, WKFrameInfo frame, Action<bool> completionHandler) => completionHandler (false);
		public virtual void DidClose (WKWebView webView) { }
	}

	public class WKScriptMessage : NSObject
	{
		public WKScriptMessage (string name, NSObject body, WKWebView webView)
		{
			Name = name;
			Body = body;
			WebView = webView;
		}

		public virtual string Name { get; }
		public virtual NSObject Body { get; }
		public virtual WKWebView WebView { get; }
		public virtual WKFrameInfo FrameInfo { get; } = new WKFrameInfo ();
	}

	public interface IWKScriptMessageHandler
	{
		void DidReceiveScriptMessage (WKUserContentController userContentController, WKScriptMessage message);
	}

	public abstract class WKScriptMessageHandler : NSObject, IWKScriptMessageHandler
	{
		protected WKScriptMessageHandler () { }
		protected WKScriptMessageHandler (IntPtr handle) : base (handle) { }
		public abstract void DidReceiveScriptMessage (WKUserContentController userContentController, WKScriptMessage message);
	}

	public enum WKUserScriptInjectionTime : long { AtDocumentStart, AtDocumentEnd }

	public class WKUserScript : NSObject
	{
		public WKUserScript (NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly)
		{
			Source = source;
			InjectionTime = injectionTime;
			IsForMainFrameOnly = isForMainFrameOnly;
		}

		public virtual NSString Source { get; }
		public virtual WKUserScriptInjectionTime InjectionTime { get; }
		public virtual bool IsForMainFrameOnly { get; }
	}

	public class WKUserContentController : NSObject
	{
		readonly Dictionary<string, IWKScriptMessageHandler> handlers = new Dictionary<string, IWKScriptMessageHandler> ();
		readonly List<WKUserScript> scripts = new List<WKUserScript> ();

		public virtual WKUserScript [] UserScripts => scripts.ToArray ();
		public virtual void AddUserScript (WKUserScript userScript) => scripts.Add (userScript);
		public virtual void RemoveAllUserScripts () => scripts.Clear ();

		public virtual void AddScriptMessageHandler (IWKScriptMessageHandler scriptMessageHandler, string name)
		{
			if (handlers.ContainsKey (name))
				throw new InvalidOperationException ($"Attempt to add script message handler with name '{name}' when one already exists.");
			handlers [name] = scriptMessageHandler;
		}

		public virtual void RemoveScriptMessageHandler (string name) => handlers.Remove (name);

		public virtual void RemoveAllScriptMessageHandlers () => handlers.Clear ();

		/// <summary>What a page's window.webkit.messageHandlers.name.postMessage(body) delivers.</summary>
		public void PostMessage (string name, NSObject body, WKWebView webView)
		{
			if (handlers.TryGetValue (name, out var h))
				h.DidReceiveScriptMessage (this, new WKScriptMessage (name, body, webView));
		}
	}

	public class WKProcessPool : NSObject
	{
	}

	public class WKPreferences : NSObject
	{
		public virtual bool JavaScriptEnabled { get; set; } = true;
		public virtual bool JavaScriptCanOpenWindowsAutomatically { get; set; }
		public virtual nfloat MinimumFontSize { get; set; }
	}

	public class WKWebsiteDataStore : NSObject
	{
		public static WKWebsiteDataStore DefaultDataStore { get; } = new WKWebsiteDataStore ();
		public static WKWebsiteDataStore NonPersistentDataStore => new WKWebsiteDataStore ();
		public static NSSet<NSString> AllWebsiteDataTypes => new NSSet<NSString> (new NSString ("WKWebsiteDataTypeCookies"), new NSString ("WKWebsiteDataTypeLocalStorage"), new NSString ("WKWebsiteDataTypeDiskCache"));
		public virtual WKHttpCookieStore HttpCookieStore { get; } = new WKHttpCookieStore ();
		public virtual bool Persistent => this == DefaultDataStore;

		/// <summary>
		/// Ignores the data types and the date and only empties the cookie store, whereas WebKit
		/// removes just the given types of data changed since that date.
		/// </summary>
		public virtual void RemoveDataOfTypes (NSSet<NSString> websiteDataTypes, NSDate date, Action completionHandler)
		{
			HttpCookieStore.Clear ();
			completionHandler?.Invoke ();
		}

		/// <summary>
		/// Always hands back an empty array, where WebKit gives a record for each site that holds
		/// data of the given types.
		/// </summary>
		public virtual void FetchDataRecordsOfTypes (NSSet<NSString> dataTypes, Action<NSArray> completionHandler) => completionHandler?.Invoke (new NSArray ());
	}

	public class WKHttpCookieStore : NSObject
	{
		readonly NSHttpCookieStorage store = new NSHttpCookieStorage ();
		internal void Clear () { foreach (var c in store.Cookies) store.DeleteCookie (c); }
		internal NSHttpCookieStorage Storage => store;
		public virtual void GetAllCookies (Action<NSHttpCookie []> completionHandler) => completionHandler (store.Cookies);
		public virtual void SetCookie (NSHttpCookie cookie, Action completionHandler) { store.SetCookie (cookie); completionHandler?.Invoke (); }
		public virtual void DeleteCookie (NSHttpCookie cookie, Action completionHandler) { store.DeleteCookie (cookie); completionHandler?.Invoke (); }
	}

	public class WKWebViewConfiguration : NSObject
	{
		public virtual WKUserContentController UserContentController { get; set; } = new WKUserContentController ();
		public virtual WKProcessPool ProcessPool { get; set; } = new WKProcessPool ();
		public virtual WKPreferences Preferences { get; set; } = new WKPreferences ();
		public virtual WKWebsiteDataStore WebsiteDataStore { get; set; } = WKWebsiteDataStore.DefaultDataStore;
		public virtual string ApplicationNameForUserAgent { get; set; }
	}

	public delegate void WKJavascriptEvaluationResult (NSObject result, NSError error);

	public partial class WKWebView : NSView
	{
		public WKWebView () : this (CGRect.Empty, new WKWebViewConfiguration ()) { }
		public WKWebView (IntPtr handle) : base (handle) { Configuration = new WKWebViewConfiguration (); }
		public WKWebView (NSCoder coder) : base (coder) { Configuration = new WKWebViewConfiguration (); }
		protected WKWebView (NSObjectFlag t) : base (t) { Configuration = new WKWebViewConfiguration (); }
		public WKWebView (CGRect frame, WKWebViewConfiguration configuration) : base (frame) { Configuration = configuration ?? new WKWebViewConfiguration (); }

		public virtual WKWebViewConfiguration Configuration { get; }
		public virtual IWKNavigationDelegate NavigationDelegate { get; set; }
		public virtual IWKUIDelegate UIDelegate { get; set; }
		public virtual NSUrl Url { get; private set; }
		public virtual string Title { get; private set; }
		public virtual bool IsLoading { get; private set; }
		public virtual double EstimatedProgress { get; private set; }
		public virtual string CustomUserAgent { get; set; }
		public virtual bool AllowsBackForwardNavigationGestures { get; set; }
		public virtual bool AllowsMagnification { get; set; }
		public virtual nfloat Magnification { get; set; } = 1;
		public virtual bool CanGoBack => back.Count > 0;
		/// <summary>
		/// Always false, and GoForward gives null: the stub keeps only a back stack, while WebKit
		/// keeps a forward list after going back.
		/// </summary>
		public virtual bool CanGoForward => false;
		/// <summary>
		/// Tells only whether the page's own address is https, whereas WebKit also answers false
		/// when any resource of the page came over an insecure connection.
		/// </summary>
		public virtual bool HasOnlySecureContent => Url?.Scheme == "https";

		/// <summary>The page's source, as the last load got it.</summary>
		public string Content { get; private set; }

		readonly Stack<NSUrlRequest> back = new Stack<NSUrlRequest> ();
		NSUrlRequest current;

		WKNavigationDelegate Nav => NavigationDelegate as WKNavigationDelegate;

		static void OnMain (Action a) => NSApplication.SharedApplication.BeginInvokeOnMainThread (a);

		public virtual WKNavigation LoadRequest (NSUrlRequest request) => Navigate (request, WKNavigationType.Other);

		/// <summary>A click on a link in the page.</summary>
		public WKNavigation ActivateLink (NSUrl url) => Navigate (new NSUrlRequest (url), WKNavigationType.LinkActivated);

		/// <summary>Asks the navigation delegate before each address is loaded, a server's redirect
		/// (<paramref name="redirected"/>, the navigation it goes on) included, as WebKit does.</summary>
		WKNavigation Navigate (NSUrlRequest request, WKNavigationType type, WKNavigation redirected = null)
		{
			var navigation = redirected ?? new WKNavigation { Type = type };
			var action = new WKNavigationAction { Request = request, NavigationType = navigation.Type, SourceFrame = new WKFrameInfo { Request = current }, TargetFrame = new WKFrameInfo { Request = request } };
			OnMain (() => {
				if (Nav == null)
					Start (request, navigation, redirected != null);
				else
					Nav.DecidePolicy (this, action, policy => OnMain (() => {
						if (policy == WKNavigationActionPolicy.Allow)
							Start (request, navigation, redirected != null);
						else if (redirected != null)
							Fail (navigation, Interrupted, true);
					}));
			});
			return navigation;
		}

		static NSError Interrupted => new NSError (new NSString ("WebKitErrorDomain"), 102, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString ("Frame load interrupted")));

		void Start (NSUrlRequest request, WKNavigation navigation, bool redirect)
		{
			IsLoading = true;
			// Progress moves in fixed steps (0.1 here, then 0.5 and 1 in Commit) rather than
			// WebKit's estimate from what has loaded.
			EstimatedProgress = 0.1;
			if (redirect)
				Nav?.DidReceiveServerRedirectForProvisionalNavigation (this, navigation);
			else
				Nav?.DidStartProvisionalNavigation (this, navigation);
			if (request.Url?.Scheme == "about") {
				Commit (request, navigation, string.Empty, null);
				return;
			}
			if (request.Url?.IsFileUrl == true) {
				try {
					Commit (request, navigation, System.IO.File.ReadAllText (request.Url.Path), null);
				} catch (Exception e) {
					Fail (navigation, NSUrlSession.ToError (e, request.Url), true);
				}
				return;
			}
			if (request.Url?.Scheme != "http" && request.Url?.Scheme != "https") {
				Fail (navigation, new NSError (NSError.NSUrlErrorDomain, (nint) (long) NSUrlError.UnsupportedURL, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString ("unsupported URL"))), true);
				return;
			}
			Fetch (request, navigation, false, null);
		}

		void Fetch (NSUrlRequest request, WKNavigation navigation, bool trustServer, NSUrlCredential credential)
		{
			Task.Run (async () => {
				X509Certificate2 certificate = null;
				var errors = System.Net.Security.SslPolicyErrors.None;
				// Cookies go out from the data store, but any cookie the server sets stays in this
				// request's container and never reaches the store, unlike WebKit, which keeps it.
				var handler = new HttpClientHandler {
					UseCookies = true,
					AllowAutoRedirect = false,
					CookieContainer = Cookies (request.Url),
					ServerCertificateCustomValidationCallback = (m, cert, chain, e) => {
						certificate = cert == null ? null : new X509Certificate2 (cert);
						errors = e;
						return e == System.Net.Security.SslPolicyErrors.None || trustServer;
					},
				};
				try {
					using (var client = new HttpClient (handler)) {
						var message = request.ToHttp ();
						// Without CustomUserAgent the view adds no User-Agent of its own, since
						// ApplicationNameForUserAgent reaches only the scripts' navigator; WebKit
						// sends its user agent with each request.
						if (CustomUserAgent != null)
							message.Headers.UserAgent.TryParseAdd (CustomUserAgent);
						if (credential?.User != null)
							message.Headers.Authorization = new AuthenticationHeaderValue ("Basic", Convert.ToBase64String (Encoding.UTF8.GetBytes (credential.User + ":" + credential.Password)));
						using (var response = await client.SendAsync (message)) {
							var body = await response.Content.ReadAsStringAsync ();
							var ns = NSHttpUrlResponse.From (response);
							// Any WWW-Authenticate scheme is offered as HTTP Basic, and a
							// credential is only ever sent as a Basic header, whereas WebKit names
							// the scheme the server asked for.
							if (response.StatusCode == HttpStatusCode.Unauthorized && credential == null && response.Headers.WwwAuthenticate.Count > 0) {
								Challenge (request, navigation, NSUrlProtectionSpace.AuthenticationMethodHTTPBasic, null, ns, trustServer);
								return;
							}
							if ((int) response.StatusCode / 100 == 3 && response.Headers.Location != null) {
								Navigate (new NSUrlRequest (new NSUrl (response.Headers.Location.OriginalString, request.Url)), navigation.Type, navigation);
								return;
							}
							OnMain (() => Respond (request, navigation, ns, body));
						}
					}
				} catch (HttpRequestException e) when (e.InnerException is AuthenticationException && !trustServer) {
					Challenge (request, navigation, NSUrlProtectionSpace.AuthenticationMethodServerTrust, new SecTrust (certificate, errors), null, false);
				} catch (Exception e) {
					OnMain (() => Fail (navigation, NSUrlSession.ToError (e, request.Url), true));
				}
			});
		}

		CookieContainer Cookies (NSUrl url)
		{
			var jar = new CookieContainer ();
			foreach (var c in Configuration.WebsiteDataStore.HttpCookieStore.Storage.CookiesForUrl (url))
				try {
					jar.Add (new Cookie (c.Name, c.Value, c.Path, string.IsNullOrEmpty (c.Domain) ? url.Host : c.Domain));
				} catch (CookieException) {
				}
			return jar;
		}

		/// <summary>Asks the navigation delegate, as WebKit does for a server's certificate or a
		/// password; the load goes on only when it answers with a credential.</summary>
		void Challenge (NSUrlRequest request, WKNavigation navigation, string method, SecTrust trust, NSUrlResponse failure, bool trustServer)
		{
			var url = request.Url;
			var space = new NSUrlProtectionSpace (url.Host, url.Port?.Int32Value ?? (url.Scheme == "https" ? 443 : 80), url.Scheme, null, method) { ServerSecTrust = trust };
			var challenge = new NSUrlAuthenticationChallenge (space, null, 0, failure, null);
			OnMain (() => {
				void Answer (NSUrlSessionAuthChallengeDisposition disposition, NSUrlCredential credential)
				{
					if (disposition == NSUrlSessionAuthChallengeDisposition.UseCredential && credential != null)
						Fetch (request, navigation, trustServer || credential.Trust != null, credential.Trust != null ? null : credential);
					else
						OnMain (() => Fail (navigation, new NSError (NSError.NSUrlErrorDomain, trust != null ? (nint) (long) NSUrlError.ServerCertificateUntrusted : (nint) (long) NSUrlError.Cancelled), true));
				}
				if (Nav == null)
					Answer (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
				else
					Nav.DidReceiveAuthenticationChallenge (this, challenge, Answer);
			});
		}

		void Respond (NSUrlRequest request, WKNavigation navigation, NSUrlResponse response, string body)
		{
			if (Nav == null) {
				Commit (request, navigation, body, response);
				return;
			}
			Nav.DecidePolicy (this, new WKNavigationResponse { Response = response }, policy => OnMain (() => {
				if (policy == WKNavigationResponsePolicy.Allow)
					Commit (request, navigation, body, response);
				else
					Fail (navigation, Interrupted, true);
			}));
		}

		void Commit (NSUrlRequest request, WKNavigation navigation, string body, NSUrlResponse response)
		{
			if (current != null)
				back.Push (current);
			current = request;
			Url = response?.Url ?? request.Url;
			Content = body;
			// The title is matched in the page's raw source, so a title that a script sets never
			// shows, unlike WebKit, which reads the document's title.
			var m = System.Text.RegularExpressions.Regex.Match (body ?? string.Empty, "<title[^>]*>(.*?)</title>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
			Title = m.Success ? WebUtility.HtmlDecode (m.Groups [1].Value.Trim ()) : string.Empty;
			EstimatedProgress = 0.5;
			Nav?.DidCommitNavigation (this, navigation);
			EstimatedProgress = 1;
			IsLoading = false;
			Nav?.DidFinishNavigation (this, navigation);
		}

		void Fail (WKNavigation navigation, NSError error, bool provisional)
		{
			IsLoading = false;
			if (provisional)
				Nav?.DidFailProvisionalNavigation (this, navigation, error);
			else
				Nav?.DidFailNavigation (this, navigation, error);
		}

		public virtual WKNavigation LoadHtmlString (string htmlString, NSUrl baseUrl)
		{
			var navigation = new WKNavigation ();
			var request = new NSUrlRequest (baseUrl ?? new NSUrl ("about:blank"));
			OnMain (() => {
				IsLoading = true;
				Nav?.DidStartProvisionalNavigation (this, navigation);
				Commit (request, navigation, htmlString, null);
			});
			return navigation;
		}

		public virtual WKNavigation LoadHtmlString (NSString htmlString, NSUrl baseUrl) => LoadHtmlString ((string) htmlString, baseUrl);

		/// <summary>
		/// Ignores readAccessUrl, which WebKit uses to limit what the page may read.
		/// </summary>
		public virtual WKNavigation LoadFileUrl (NSUrl url, NSUrl readAccessUrl) => LoadRequest (new NSUrlRequest (url));

		/// <summary>
		/// Ignores mimeType and characterEncodingName and loads the data's text as HTML, whereas
		/// WebKit uses both to read the bytes.
		/// </summary>
		public virtual WKNavigation LoadData (NSData data, string mimeType, string characterEncodingName, NSUrl baseUrl) => LoadHtmlString (data.ToString (), baseUrl);

		/// <summary>
		/// Reloads as a navigation of type Other, where WebKit gives a reload the Reload type.
		/// </summary>
		public virtual WKNavigation Reload () => current == null ? null : LoadRequest (current);

		public virtual WKNavigation GoBack ()
		{
			if (back.Count == 0)
				return null;
			var previous = back.Pop ();
			current = null;
			return Navigate (previous, WKNavigationType.BackForward);
		}

		public virtual WKNavigation GoForward () => null;

		/// <summary>
		/// Only clears IsLoading: a fetch under way goes on and still calls the delegate, whereas
		/// WebKit cancels the load.
		/// </summary>
		public virtual void StopLoading () => IsLoading = false;

		static NSError ScriptError => new NSError (new NSString ("WKErrorDomain"), 4, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString ("A JavaScript exception occurred")));

		/// <summary>What the page's scripts see as navigator.userAgent.</summary>
		string UserAgent => CustomUserAgent ?? ("Mozilla/5.0 (Macintosh) AppleWebKit/605.1.15 (KHTML, like Gecko) " + Configuration.ApplicationNameForUserAgent).TrimEnd ();

		NSObject Run (string javascript)
		{
			var engine = new Jint.Engine ();
			var navigator = new Jint.Native.JsObject (engine);
			navigator.Set ("userAgent", UserAgent);
			engine.SetValue ("navigator", navigator);
			// No layout: the page's body is as high as the view that shows it.
			var body = new Jint.Native.JsObject (engine);
			body.Set ("scrollHeight", (double) Frame.Height);
			var document = new Jint.Native.JsObject (engine);
			document.Set ("body", body);
			engine.SetValue ("document", document);
			return NSObject.FromObject (engine.Evaluate (javascript).ToObject ());
		}

		public virtual void EvaluateJavaScript (string javascript, WKJavascriptEvaluationResult completionHandler)
		{
			NSObject result = null;
			NSError error = null;
			try {
				// The script runs before this call returns and only the handler waits for the main
				// thread, while WebKit runs the script asynchronously.
				result = Run (javascript);
			} catch (Exception) {
				error = ScriptError;
			}
			if (completionHandler != null)
				OnMain (() => completionHandler (result, error));
		}

		public virtual void EvaluateJavaScript (NSString javascript, WKJavascriptEvaluationResult completionHandler) => EvaluateJavaScript ((string) javascript, completionHandler);

		public virtual Task<NSObject> EvaluateJavaScriptAsync (string javascript)
		{
			try {
				return Task.FromResult (Run (javascript));
			} catch (Exception) {
				return Task.FromException<NSObject> (new NSErrorException (ScriptError));
			}
		}

		public virtual Task<NSObject> EvaluateJavaScriptAsync (NSString javascript) => EvaluateJavaScriptAsync ((string) javascript);
	}

	#region Legacy WebView

	public class WebFrameView : NSView
	{
		public virtual bool AllowsScrolling { get; set; } = true;
		public virtual NSView DocumentView { get; } = new NSView ();
	}

	public class WebFrame : NSObject
	{
		internal WebFrame (WebView view) { WebView = view; }
		public virtual WebView WebView { get; }
		public virtual WebFrameView FrameView { get; } = new WebFrameView ();
		public virtual string Html { get; private set; }
		public virtual NSUrl BaseUrl { get; private set; }

		/// <summary>Keeps the page and tells the view's FinishedLoad listeners, on the main thread.</summary>
		public virtual void LoadHtmlString (string htmlString, NSUrl baseUrl)
		{
			Html = htmlString;
			BaseUrl = baseUrl;
			WebView.BeginInvokeOnMainThread (() => WebView.OnFinishedLoad (this));
		}

		public virtual void LoadHtmlString (NSString htmlString, NSUrl baseUrl) => LoadHtmlString ((string) htmlString, baseUrl);
		/// <summary>
		/// Fetches nothing: the frame keeps empty HTML with the request's address as its base and
		/// reports FinishedLoad, whereas WebKit's frame loads the page.
		/// </summary>
		public virtual void LoadRequest (NSUrlRequest request) => LoadHtmlString (string.Empty, request.Url);
	}

	public class WebFrameEventArgs : EventArgs
	{
		public WebFrameEventArgs (WebFrame forFrame) { ForFrame = forFrame; }
		public WebFrame ForFrame { get; set; }
	}

	/// <summary>The page's script object. There is no script engine: scripts give no result.</summary>
	public class WebScriptObject : NSObject
	{
		readonly System.Collections.Generic.Dictionary<string, NSObject> values = new System.Collections.Generic.Dictionary<string, NSObject> ();
		public virtual NSObject EvaluateWebScript (string script) => null;
		public override void SetValueForKey (NSObject value, NSString key) => values [key] = value;
		public override NSObject ValueForKey (NSString key) => values.TryGetValue (key, out var v) ? v : null;
	}

	/// <summary>The old WebKit view: keeps what its frame was told to load.</summary>
	public class WebView : NSView
	{
		public WebView () { MainFrame = new WebFrame (this); }
		public WebView (IntPtr handle) : base (handle) { MainFrame = new WebFrame (this); }
		public WebView (NSCoder coder) : base (coder) { MainFrame = new WebFrame (this); }
		public WebView (CGRect frame) : base (frame) { MainFrame = new WebFrame (this); }

		public virtual WebFrame MainFrame { get; }
		public virtual WebScriptObject WindowScriptObject { get; } = new WebScriptObject ();
		public virtual bool DrawsBackground { get; set; } = true;
		public virtual float TextSizeMultiplier { get; set; } = 1;
		public virtual string MainFrameUrl { get => MainFrame.BaseUrl?.AbsoluteString; set => MainFrame.LoadRequest (new NSUrlRequest (new NSUrl (value))); }
		public event EventHandler<WebFrameEventArgs> FinishedLoad;
		internal void OnFinishedLoad (WebFrame frame) => FinishedLoad?.Invoke (this, new WebFrameEventArgs (frame));
		public virtual void MakeTextStandardSize (NSObject sender) => TextSizeMultiplier = 1;
		public virtual void MakeTextLarger (NSObject sender) => TextSizeMultiplier *= 1.2f;
		public virtual void MakeTextSmaller (NSObject sender) => TextSizeMultiplier /= 1.2f;
	}

	#endregion
}
