// Stands in for Xamarin.Mac (Foundation): URL requests and responses, the shared session (over
// HttpClient), credentials and authentication challenges, cookies and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Foundation
{
	public enum NSUrlRequestCachePolicy : ulong { UseProtocolCachePolicy = 0, ReloadIgnoringLocalCacheData = 1, ReturnCacheDataElseLoad = 2, ReturnCacheDataDoNotLoad = 3 }

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest () { }
		public NSUrlRequest (NSUrl url) { Url = url; }
		public NSUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) { Url = url; CachePolicy = cachePolicy; TimeoutInterval = timeoutInterval; }

		public static NSUrlRequest FromUrl (NSUrl url) => new NSUrlRequest (url);

		public virtual NSUrl Url { get; set; }
		public virtual string HttpMethod { get; set; } = "GET";
		public virtual NSData Body { get; set; }
		public virtual NSDictionary Headers { get; set; } = new NSDictionary ();
		public virtual NSUrlRequestCachePolicy CachePolicy { get; set; }
		public virtual double TimeoutInterval { get; set; } = 60;
		public virtual NSUrl MainDocumentURL { get; set; }
		public virtual bool ShouldHandleCookies { get; set; } = true;
		public string this [string key] => Headers [key]?.ToString ();

		internal HttpRequestMessage ToHttp ()
		{
			var m = new HttpRequestMessage (new HttpMethod (HttpMethod ?? "GET"), Url.AbsoluteString);
			if (Body != null)
				m.Content = new ByteArrayContent (Body.ToArray ());
			foreach (var kv in Headers) {
				var name = kv.Key.ToString ();
				var value = kv.Value?.ToString ();
				if (!m.Headers.TryAddWithoutValidation (name, value) && m.Content != null)
					m.Content.Headers.TryAddWithoutValidation (name, value);
			}
			return m;
		}
	}

	public class NSMutableUrlRequest : NSUrlRequest
	{
		public NSMutableUrlRequest () { }
		public NSMutableUrlRequest (NSUrl url) : base (url) { }
		public NSMutableUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) : base (url, cachePolicy, timeoutInterval) { }

		public new string this [string key] {
			get => Headers [key]?.ToString ();
			set {
				var d = new NSMutableDictionary (Headers);
				d [key] = value == null ? null : new NSString (value);
				Headers = d;
			}
		}
	}

	public class NSUrlResponse : NSObject
	{
		public NSUrlResponse () { }
		public NSUrlResponse (NSUrl url, string mimetype, nint expectedContentLength, string textEncodingName)
		{
			Url = url;
			MimeType = mimetype;
			ExpectedContentLength = expectedContentLength;
			TextEncodingName = textEncodingName;
		}

		public virtual NSUrl Url { get; }
		public virtual string MimeType { get; }
		public virtual long ExpectedContentLength { get; }
		public virtual string TextEncodingName { get; }
		public virtual string SuggestedFilename => Url?.LastPathComponent;
	}

	public class NSHttpUrlResponse : NSUrlResponse
	{
		public NSHttpUrlResponse (NSUrl url, nint statusCode, string httpVersion, NSDictionary headerFields)
			: base (url, headerFields? ["Content-Type"]?.ToString (), -1, null)
		{
			StatusCode = statusCode;
			AllHeaderFields = headerFields ?? new NSDictionary ();
		}

		public virtual nint StatusCode { get; }
		public virtual NSDictionary AllHeaderFields { get; }

		internal static NSHttpUrlResponse From (HttpResponseMessage r)
		{
			var headers = new NSMutableDictionary ();
			foreach (var h in r.Headers.Concat (r.Content.Headers))
				headers [h.Key] = new NSString (string.Join (", ", h.Value));
			return new NSHttpUrlResponse (new NSUrl (r.RequestMessage.RequestUri.AbsoluteUri), (int) r.StatusCode, r.Version.ToString (), headers);
		}
	}

	public enum NSUrlSessionTaskState : long { Running = 0, Suspended = 1, Canceling = 2, Completed = 3 }

	public class NSUrlSessionTask : NSObject
	{
		readonly Func<Task> work;
		Task running;

		internal NSUrlSessionTask (NSUrlRequest request, Func<Task> work)
		{
			OriginalRequest = CurrentRequest = request;
			this.work = work;
		}

		public virtual NSUrlRequest OriginalRequest { get; }
		public virtual NSUrlRequest CurrentRequest { get; }
		public virtual NSUrlSessionTaskState State { get; private set; } = NSUrlSessionTaskState.Suspended;

		public virtual void Resume ()
		{
			if (running != null)
				return;
			State = NSUrlSessionTaskState.Running;
			running = Task.Run (async () => {
				try {
					await work ();
				} finally {
					State = NSUrlSessionTaskState.Completed;
				}
			});
		}

		/// <summary>
		/// Only sets the state, and the finishing work later overwrites it with Completed. The
		/// request still runs, and the handler never gets Foundation's cancelled error (-999).
		/// </summary>
		public virtual void Cancel () => State = NSUrlSessionTaskState.Canceling;

		/// <summary>
		/// Does nothing here, while Foundation pauses a running task.
		/// </summary>
		public virtual void Suspend () { }
	}

	public class NSUrlSessionDataTask : NSUrlSessionTask
	{
		internal NSUrlSessionDataTask (NSUrlRequest request, Func<Task> work) : base (request, work) { }
	}

	public class NSUrlSessionDownloadTask : NSUrlSessionTask
	{
		internal NSUrlSessionDownloadTask (NSUrlRequest request, Func<Task> work) : base (request, work) { }
	}

	public delegate void NSUrlSessionResponse (NSData data, NSUrlResponse response, NSError error);

	public delegate void NSUrlDownloadSessionResponse (NSUrl location, NSUrlResponse response, NSError error);

	/// <summary>The shared session: each task sends its request with HttpClient when resumed.</summary>
	public class NSUrlSession : NSObject
	{
		/// <summary>
		/// Cookies are off, and nothing reads NSHttpCookieStorage or ShouldHandleCookies, so no
		/// cookies are sent or stored, unlike Foundation's default session. TimeoutInterval and
		/// CachePolicy are not applied either, so HttpClient's own 100-second timeout holds.
		/// </summary>
		static readonly HttpClient client = new HttpClient (new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false });

		public static NSUrlSession SharedSession { get; } = new NSUrlSession ();

		internal static NSError ToError (Exception e, NSUrl url)
		{
			// Only timeouts and socket failures get URL error codes (-1001, -1004). Every other
			// failure gives -1, where Foundation uses more specific codes.
			var code = e is TaskCanceledException ? -1001 : e is HttpRequestException h && h.InnerException is System.Net.Sockets.SocketException ? -1004 : -1;
			return new NSError (NSError.NSUrlErrorDomain, code, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString (e.Message), new NSString ("NSErrorFailingURLStringKey"), new NSString (url?.AbsoluteString ?? string.Empty)));
		}

		public virtual NSUrlSessionDataTask CreateDataTask (NSUrlRequest request, NSUrlSessionResponse completionHandler) =>
			new NSUrlSessionDataTask (request, async () => {
				try {
					using (var r = await client.SendAsync (request.ToHttp ())) {
						var bytes = await r.Content.ReadAsByteArrayAsync ();
						completionHandler?.Invoke (NSData.FromArray (bytes), NSHttpUrlResponse.From (r), null);
					}
				} catch (Exception e) {
					completionHandler?.Invoke (null, null, ToError (e, request.Url));
				}
			});

		public virtual NSUrlSessionDataTask CreateDataTask (NSUrl url, NSUrlSessionResponse completionHandler) => CreateDataTask (new NSUrlRequest (url), completionHandler);

		public virtual NSUrlSessionDownloadTask CreateDownloadTask (NSUrlRequest request, NSUrlDownloadSessionResponse completionHandler) =>
			new NSUrlSessionDownloadTask (request, async () => {
				try {
					using (var r = await client.SendAsync (request.ToHttp ())) {
						// The temporary file is left in place after the handler returns, while
						// Foundation deletes it then.
						var file = Path.Combine (Path.GetTempPath (), "CFNetworkDownload_" + Guid.NewGuid ().ToString ("N") + ".tmp");
						await File.WriteAllBytesAsync (file, await r.Content.ReadAsByteArrayAsync ());
						completionHandler?.Invoke (NSUrl.FromFilename (file), NSHttpUrlResponse.From (r), null);
					}
				} catch (Exception e) {
					completionHandler?.Invoke (null, null, ToError (e, request.Url));
				}
			});

		public virtual void InvalidateAndCancel () { }

		public virtual void FinishTasksAndInvalidate () { }
	}

	/// <summary>The HttpClient handler that Xamarin.Mac sends through NSURLSession; here, the .NET one.</summary>
	public class NSUrlSessionHandler : HttpClientHandler
	{
		public NSUrlSessionHandler () { }

		/// <summary>
		/// This and the next property are only stored, and nothing here reads them.
		/// </summary>
		public bool DisableCaching { get; set; }

		public bool BypassBackgroundSessionCheck { get; set; }
	}

	public enum NSUrlSessionAuthChallengeDisposition : long { UseCredential = 0, PerformDefaultHandling = 1, CancelAuthenticationChallenge = 2, RejectProtectionSpace = 3 }

	public enum NSUrlCredentialPersistence : ulong { None, ForSession, Permanent, Synchronizable }

	public enum NSUrlError : long
	{
		Unknown = -1,
		Cancelled = -999,
		BadURL = -1000,
		TimedOut = -1001,
		UnsupportedURL = -1002,
		CannotFindHost = -1003,
		CannotConnectToHost = -1004,
		NetworkConnectionLost = -1005,
		NotConnectedToInternet = -1009,
		SecureConnectionFailed = -1200,
		ServerCertificateUntrusted = -1202,
	}

	public class NSUrlCredential : NSObject
	{
		public NSUrlCredential (string user, string password, NSUrlCredentialPersistence persistence)
		{
			User = user;
			Password = password;
			Persistence = persistence;
		}

		public NSUrlCredential (Security.SecTrust trust) { Trust = trust; }

		public static NSUrlCredential FromTrust (Security.SecTrust trust) => new NSUrlCredential (trust);

		public static NSUrlCredential FromUserPasswordPersistance (string user, string password, NSUrlCredentialPersistence persistence) => new NSUrlCredential (user, password, persistence);

		public virtual string User { get; }
		public virtual string Password { get; }
		public virtual NSUrlCredentialPersistence Persistence { get; }
		public virtual bool HasPassword => Password != null;
		internal Security.SecTrust Trust { get; }
	}

	public class NSUrlProtectionSpace : NSObject
	{
		public static readonly string AuthenticationMethodDefault = "NSURLAuthenticationMethodDefault";
		public static readonly string AuthenticationMethodHTTPBasic = "NSURLAuthenticationMethodHTTPBasic";
		public static readonly string AuthenticationMethodHTTPDigest = "NSURLAuthenticationMethodHTTPDigest";
		public static readonly string AuthenticationMethodHTMLForm = "NSURLAuthenticationMethodHTMLForm";
		public static readonly string AuthenticationMethodNTLM = "NSURLAuthenticationMethodNTLM";
		public static readonly string AuthenticationMethodClientCertificate = "NSURLAuthenticationMethodClientCertificate";
		public static readonly string AuthenticationMethodServerTrust = "NSURLAuthenticationMethodServerTrust";

		public NSUrlProtectionSpace (string host, int port, string protocol, string realm, string authenticationMethod)
		{
			Host = host;
			Port = port;
			Protocol = protocol;
			Realm = realm;
			AuthenticationMethod = authenticationMethod;
		}

		public virtual string Host { get; }
		public virtual nint Port { get; }
		public virtual string Protocol { get; }
		public virtual string Realm { get; }
		public virtual string AuthenticationMethod { get; }
		public virtual Security.SecTrust ServerSecTrust { get; internal set; }
	}

	public class NSUrlAuthenticationChallenge : NSObject
	{
		public NSUrlAuthenticationChallenge (NSUrlProtectionSpace space, NSUrlCredential credential, nint previousFailureCount, NSUrlResponse response, NSError error)
		{
			ProtectionSpace = space;
			ProposedCredential = credential;
			PreviousFailureCount = previousFailureCount;
			FailureResponse = response;
			Error = error;
		}

		public virtual NSUrlProtectionSpace ProtectionSpace { get; }
		public virtual NSUrlCredential ProposedCredential { get; }
		public virtual nint PreviousFailureCount { get; }
		public virtual NSUrlResponse FailureResponse { get; }
		public virtual NSError Error { get; }
	}

	public class NSHttpCookie : NSObject
	{
		public static readonly NSString KeyName = new NSString ("Name");
		public static readonly NSString KeyValue = new NSString ("Value");
		public static readonly NSString KeyDomain = new NSString ("Domain");
		public static readonly NSString KeyPath = new NSString ("Path");
		public static readonly NSString KeyExpires = new NSString ("Expires");
		public static readonly NSString KeySecure = new NSString ("Secure");
		public static readonly NSString KeyOriginUrl = new NSString ("OriginURL");
		public static readonly NSString KeyVersion = new NSString ("Version");
		public static readonly NSString KeyMaximumAge = new NSString ("Max-Age");

		public NSHttpCookie (NSDictionary properties)
		{
			Properties = properties;
			Name = properties [KeyName]?.ToString ();
			Value = properties [KeyValue]?.ToString ();
			Domain = properties [KeyDomain]?.ToString () ?? (properties [KeyOriginUrl] as NSUrl)?.Host;
			Path = properties [KeyPath]?.ToString () ?? "/";
			ExpiresDate = properties [KeyExpires] as NSDate;
			IsSecure = properties [KeySecure] != null;
		}

		public NSHttpCookie (string name, string value, string path = null, string domain = null)
			: this (NSDictionary.FromObjectsAndKeys (new NSObject [] { new NSString (name), new NSString (value), new NSString (path ?? "/"), new NSString (domain ?? string.Empty) }, new NSObject [] { KeyName, KeyValue, KeyPath, KeyDomain })) { }

		public NSHttpCookie (Cookie cookie) : this (cookie.Name, cookie.Value, cookie.Path, cookie.Domain) { }

		public static NSHttpCookie CookieFromProperties (NSDictionary properties) => new NSHttpCookie (properties);

		public virtual string Name { get; }
		public virtual string Value { get; }
		public virtual string Domain { get; }
		public virtual string Path { get; }
		public virtual NSDate ExpiresDate { get; }
		public virtual bool IsSecure { get; }
		/// <summary>
		/// Always false here, while Foundation reports the cookie's HttpOnly attribute.
		/// </summary>
		public virtual bool IsHttpOnly => false;
		public virtual bool IsSessionOnly => ExpiresDate == null;
		public virtual NSDictionary Properties { get; }

		internal bool Matches (NSUrl url)
		{
			var host = url?.Host ?? string.Empty;
			var domain = (Domain ?? string.Empty).TrimStart ('.');
			return (domain.Length == 0 || host == domain || host.EndsWith ("." + domain, StringComparison.OrdinalIgnoreCase)) && (url?.Path ?? "/").StartsWith (Path ?? "/", StringComparison.Ordinal);
		}
	}

	public enum NSHttpCookieAcceptPolicy : ulong { Always, Never, OnlyFromMainDocumentDomain }

	public class NSHttpCookieStorage : NSObject
	{
		readonly List<NSHttpCookie> cookies = new List<NSHttpCookie> ();

		public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage ();

		public virtual NSHttpCookieAcceptPolicy AcceptPolicy { get; set; }

		public virtual NSHttpCookie [] Cookies {
			get {
				lock (cookies)
					return cookies.ToArray ();
			}
		}

		public virtual void SetCookie (NSHttpCookie cookie)
		{
			lock (cookies) {
				cookies.RemoveAll (c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
				cookies.Add (cookie);
			}
		}

		public virtual void DeleteCookie (NSHttpCookie cookie)
		{
			lock (cookies)
				cookies.Remove (cookie);
		}

		public virtual NSHttpCookie [] CookiesForUrl (NSUrl url)
		{
			lock (cookies)
				return cookies.Where (c => c.Matches (url)).ToArray ();
		}

		/// <summary>
		/// forUrl, mainDocumentUrl and AcceptPolicy are ignored, while Foundation applies the
		/// accept policy here.
		/// </summary>
		public virtual void SetCookies (NSHttpCookie [] cookies, NSUrl forUrl, NSUrl mainDocumentUrl)
		{
			foreach (var c in cookies)
				SetCookie (c);
		}

		/// <summary>
		/// Clears every cookie whatever the date, while Foundation removes only those stored since
		/// it.
		/// </summary>
		public virtual void RemoveCookiesSinceDate (NSDate date)
		{
			lock (cookies)
				cookies.Clear ();
		}
	}

	[Flags]
	public enum NSJsonReadingOptions : ulong { MutableContainers = 1, MutableLeaves = 2, AllowFragments = 4, FragmentsAllowed = 4 }

	[Flags]
	public enum NSJsonWritingOptions : ulong { PrettyPrinted = 1, SortedKeys = 2, FragmentsAllowed = 4 }

	public static class NSJsonSerialization
	{
		/// <summary>JSON to Foundation objects: dictionaries, arrays, strings, numbers and NSNull.</summary>
		public static NSObject Deserialize (NSData data, NSJsonReadingOptions opt, out NSError error)
		{
			error = null;
			try {
				using (var doc = JsonDocument.Parse (data.ToArray ())) {
					if (!opt.HasFlag (NSJsonReadingOptions.AllowFragments) && doc.RootElement.ValueKind != JsonValueKind.Object && doc.RootElement.ValueKind != JsonValueKind.Array)
						throw new JsonException ("JSON text did not start with array or object and option to allow fragments not set.");
					return Convert (doc.RootElement);
				}
			} catch (Exception e) when (e is JsonException || e is ArgumentException) {
				error = new NSError (NSError.CocoaErrorDomain, 3840, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString (e.Message)));
				return null;
			}
		}

		static NSObject Convert (JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var d = new NSMutableDictionary ();
				foreach (var p in e.EnumerateObject ())
					d [new NSString (p.Name)] = Convert (p.Value);
				return d;
			case JsonValueKind.Array:
				var a = new NSMutableArray ();
				foreach (var i in e.EnumerateArray ())
					a.Add (Convert (i));
				return a;
			case JsonValueKind.String: return new NSString (e.GetString ());
			case JsonValueKind.Number: return e.TryGetInt64 (out var l) ? new NSNumber (l) : new NSNumber (e.GetDouble ());
			case JsonValueKind.True: return NSNumber.FromBoolean (true);
			case JsonValueKind.False: return NSNumber.FromBoolean (false);
			default: return NSNull.Null;
			}
		}

		public static NSData Serialize (NSObject obj, NSJsonWritingOptions opt, out NSError error)
		{
			error = null;
			using (var ms = new MemoryStream ()) {
				// SortedKeys is ignored here, so keys keep dictionary order, while Foundation
				// sorts them.
				using (var w = new Utf8JsonWriter (ms, new JsonWriterOptions { Indented = opt.HasFlag (NSJsonWritingOptions.PrettyPrinted) }))
					Write (w, obj);
				return NSData.FromArray (ms.ToArray ());
			}
		}

		static void Write (Utf8JsonWriter w, NSObject o)
		{
			switch (o) {
			case NSDictionary d:
				w.WriteStartObject ();
				foreach (var kv in d) {
					w.WritePropertyName (kv.Key.ToString ());
					Write (w, kv.Value);
				}
				w.WriteEndObject ();
				break;
			case NSArray a:
				w.WriteStartArray ();
				foreach (var i in a)
					Write (w, i);
				w.WriteEndArray ();
				break;
			case NSNumber n when n.Value is bool b: w.WriteBooleanValue (b); break;
			case NSNumber n: w.WriteNumberValue (n.DoubleValue); break;
			case null:
			case NSNull _: w.WriteNullValue (); break;
			// Any other object is written as its ToString text, where Foundation throws for
			// objects JSON cannot hold.
			default: w.WriteStringValue (o.ToString ()); break;
			}
		}

		/// <summary>
		/// Checks only the top-level type, while Foundation also checks every nested value and key.
		/// </summary>
		public static bool IsValidJSONObject (NSObject obj) => obj is NSDictionary || obj is NSArray;
	}

	public class NSNull : NSObject
	{
		public static NSNull Null { get; } = new NSNull ();
		public override string Description => "<null>";
	}

	public enum NSKeyValueChange : ulong { Setting = 1, Insertion, Removal, Replacement }

	public enum NSKeyValueSetMutationKind : ulong { UnionSet = 1, MinusSet, IntersectSet, SetSet }

	[Flags]
	public enum NSKeyValueObservingOptions : ulong { New = 1, Old = 2, OldNew = 3, Initial = 4, Prior = 8 }

	public class NSAppleEventDescriptor : NSObject
	{
		readonly Dictionary<uint, NSAppleEventDescriptor> parameters = new Dictionary<uint, NSAppleEventDescriptor> ();

		public NSAppleEventDescriptor () { }

		public static NSAppleEventDescriptor DescriptorWithString (string str) => new NSAppleEventDescriptor { StringValue = str };

		public virtual string StringValue { get; private set; }

		public virtual NSAppleEventDescriptor ParamDescriptorForKeyword (uint keyword) => parameters.TryGetValue (keyword, out var d) ? d : null;

		public virtual void SetParamDescriptorforKeyword (NSAppleEventDescriptor descriptor, uint keyword) => parameters [keyword] = descriptor;
	}

	public class NSAppleEventManager : NSObject
	{
		public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager ();

		/// <summary>
		/// Registers nothing, so no Apple events ever reach the handler.
		/// </summary>
		public virtual void SetEventHandler (NSObject handler, ObjCRuntime.Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID) { }

		public virtual void RemoveEventHandler (AEEventClass eventClass, AEEventID eventID) { }
	}

	public enum AEEventClass : uint { Internet = 0x4755524c, AppleEvent = 0x61657674 }

	public enum AEEventID : uint { GetUrl = 0x4755524c, OpenApplication = 0x6f617070 }
}

namespace Security
{
	public enum SecTrustResult { Invalid, Proceed, Confirm, Deny, Unspecified, RecoverableTrustFailure, FatalTrustFailure, ResultOtherError }

	/// <summary>A server's certificate chain, as the TLS handshake gave it.</summary>
	public class SecTrust : IDisposable
	{
		public SecTrust (System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Net.Security.SslPolicyErrors errors)
		{
			Certificate = certificate;
			Errors = errors;
		}

		public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; }
		internal System.Net.Security.SslPolicyErrors Errors { get; }
		/// <summary>
		/// Counts at most one certificate here, where the Security framework counts the whole
		/// chain.
		/// </summary>
		public nint Count => Certificate == null ? 0 : 1;

		/// <summary>
		/// The result comes only from the SslPolicyErrors given at construction, and no chain is
		/// evaluated against a trust store.
		/// </summary>
		public SecTrustResult Evaluate () => Errors == System.Net.Security.SslPolicyErrors.None ? SecTrustResult.Unspecified : SecTrustResult.RecoverableTrustFailure;

		public bool Evaluate (out Foundation.NSError error)
		{
			error = Errors == System.Net.Security.SslPolicyErrors.None ? null : new Foundation.NSError (new Foundation.NSString ("NSOSStatusErrorDomain"), -67843);
			return error == null;
		}

		public void Dispose () { }
	}
}
