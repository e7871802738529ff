// Stands in for Xamarin.Mac (Foundation.NSUrl): URLs parsed with System.Uri.
using System;
using System.IO;

namespace Foundation
{
	public class NSUrl : NSObject
	{
		readonly string absolute;
		readonly Uri uri;

		public NSUrl (string urlString)
		{
			if (urlString == null)
				throw new ArgumentNullException (nameof (urlString));
			absolute = urlString;
			Uri.TryCreate (urlString, UriKind.Absolute, out uri);
		}

		public NSUrl (string path, bool isDir) : this (FileUri (path, isDir)) { }

		public NSUrl (string urlString, NSUrl relativeToUrl) : this (relativeToUrl == null ? urlString : new Uri (relativeToUrl.uri, urlString).AbsoluteUri) { }

		public NSUrl (IntPtr handle) : base (handle) { absolute = string.Empty; }

		static string FileUri (string path, bool isDir)
		{
			var full = System.IO.Path.GetFullPath (path);
			if (isDir && !full.EndsWith ("/"))
				full += "/";
			return new Uri (full).AbsoluteUri;
		}

		/// <summary>Null when the string is no valid URL, as in Foundation.</summary>
		public static NSUrl FromString (string s)
		{
			if (s == null || !Uri.TryCreate (s, UriKind.Absolute, out _))
				return null;
			return new NSUrl (s);
		}

		public static NSUrl FromFilename (string url) => url == null ? null : new NSUrl (url, Directory.Exists (url));

		public static NSUrl CreateFileUrl (string path, NSUrl relativeToUrl) => CreateFileUrl (path, Directory.Exists (path ?? string.Empty), relativeToUrl);

		public static NSUrl CreateFileUrl (string path, bool isDir, NSUrl relativeToUrl) => new NSUrl (relativeToUrl == null ? FileUri (path, isDir) : new Uri (relativeToUrl.uri, path).AbsoluteUri);

		public static NSUrl CreateFileUrl (string [] pathComponents) => FromFilename (System.IO.Path.Combine (pathComponents));

		public static implicit operator NSUrl (string s) => FromString (s);

		public static implicit operator Uri (NSUrl url) => url?.uri;

		public static implicit operator NSUrl (Uri uri) => uri == null ? null : new NSUrl (uri.OriginalString);

		public string AbsoluteString => uri?.AbsoluteUri ?? absolute;

		/// <summary>
		/// A URL built relative to another gives the whole resolved string here, while Foundation
		/// gives only the relative part.
		/// </summary>
		public string RelativeString => absolute;

		public NSUrl AbsoluteUrl => this;

		public string Scheme => uri?.Scheme;

		public string Host => uri?.Host;

		public NSNumber Port => uri == null || uri.IsDefaultPort ? null : new NSNumber (uri.Port);

		public string Path => uri == null ? null : Uri.UnescapeDataString (uri.AbsolutePath.Length > 1 ? uri.AbsolutePath.TrimEnd ('/') : uri.AbsolutePath);

		public string RelativePath => Path;

		public string Query => uri == null || uri.Query.Length == 0 ? null : uri.Query.Substring (1);

		public string Fragment => uri == null || uri.Fragment.Length == 0 ? null : uri.Fragment.Substring (1);

		public string User => uri?.UserInfo.Split (':') [0];

		public string LastPathComponent => System.IO.Path.GetFileName (Path ?? string.Empty);

		public string PathExtension => System.IO.Path.GetExtension (Path ?? string.Empty).TrimStart ('.');

		/// <summary>
		/// /tmp/a gives tmp and a here, while Foundation's components start with a / for an
		/// absolute path.
		/// </summary>
		public string [] PathComponents => Path?.Split ('/', StringSplitOptions.RemoveEmptyEntries);

		public bool IsFileUrl => uri?.IsFile == true;

		public NSUrl FilePathUrl => IsFileUrl ? this : null;

		public NSUrl Append (string pathComponent, bool isDirectory) => new NSUrl (AbsoluteString.TrimEnd ('/') + "/" + Uri.EscapeDataString (pathComponent) + (isDirectory ? "/" : string.Empty));

		public override string Description => AbsoluteString;

		public override bool IsEqual (NSObject anObject) => anObject is NSUrl u && u.AbsoluteString == AbsoluteString;

		public override bool Equals (object obj) => obj is NSUrl u && u.AbsoluteString == AbsoluteString;

		public override int GetHashCode () => AbsoluteString.GetHashCode ();
	}
}
