// Stands in for Xamarin.Mac (Foundation.NSUserDefaults, NSNotificationCenter, NSBundle and the
// process and file services). User defaults are kept one file per key, under the user's
// application data folder, in a folder named after the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ObjCRuntime;

namespace Foundation
{
	public class NSUserDefaults : NSObject
	{
		static NSUserDefaults standard;
		readonly object gate = new object ();
		readonly string folder;

		public NSUserDefaults () : this (NSBundle.MainBundle.BundleIdentifier) { }

		public NSUserDefaults (string suiteName)
		{
			folder = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), suiteName, "UserDefaults");
		}

		public static NSUserDefaults StandardUserDefaults => standard ??= new NSUserDefaults ();

		public static void ResetStandardUserDefaults () => standard = null;

		string FileFor (string key) => Path.Combine (folder, Uri.EscapeDataString (key));

		// Each file holds a type tag and the value: "s:" string, "b:" bool, "i:" integer,
		// "d:" double, "x:" data in base64.
		string Read (string key)
		{
			lock (gate) {
				var f = FileFor (key);
				return File.Exists (f) ? File.ReadAllText (f, Encoding.UTF8) : null;
			}
		}

		void Write (string key, string tagged)
		{
			lock (gate) {
				Directory.CreateDirectory (folder);
				File.WriteAllText (FileFor (key), tagged, Encoding.UTF8);
			}
		}

		public void RemoveObject (string defaultName)
		{
			lock (gate) {
				var f = FileFor (defaultName);
				if (File.Exists (f))
					File.Delete (f);
			}
		}

		public NSObject this [string key] {
			get => ObjectForKey (key);
			set => SetValueForKey (value, new NSString (key));
		}

		public NSObject ObjectForKey (string defaultName)
		{
			var v = Read (defaultName);
			if (v == null || v.Length < 2)
				return null;
			var body = v.Substring (2);
			switch (v [0]) {
			case 's': return new NSString (body);
			case 'b': return NSNumber.FromBoolean (body == "1");
			case 'i': return NSNumber.FromInt64 (long.Parse (body, CultureInfo.InvariantCulture));
			case 'd': return NSNumber.FromDouble (double.Parse (body, CultureInfo.InvariantCulture));
			case 'x': return NSData.FromArray (Convert.FromBase64String (body));
			default: return null;
			}
		}

		public override NSObject ValueForKey (NSString key) => ObjectForKey (key);

		public override void SetValueForKey (NSObject value, NSString key)
		{
			switch (value) {
			case null: RemoveObject (key); break;
			case NSString s: SetString (s, key); break;
			case NSNumber n when n.Value is bool b: SetBool (b, key); break;
			case NSNumber n when n.Value is float || n.Value is double: SetDouble (n.DoubleValue, key); break;
			case NSNumber n: Write (key, "i:" + n.Int64Value.ToString (CultureInfo.InvariantCulture)); break;
			case NSData d: Write (key, "x:" + Convert.ToBase64String (d.ToArray ())); break;
			// Only strings, numbers and data can be stored in this stub; arrays, dictionaries and
			// dates reach this throw, unlike NSUserDefaults, which stores them as property-list
			// values.
			default: throw new ArgumentException ($"Attempt to insert non-property list object {value} for key {key}");
			}
		}

		public void SetString (string value, string defaultName)
		{
			if (value == null)
				RemoveObject (defaultName);
			else
				Write (defaultName, "s:" + value);
		}

		public string StringForKey (string defaultName)
		{
			var o = ObjectForKey (defaultName);
			return o is NSString || o is NSNumber ? o.ToString () : null;
		}

		public void SetBool (bool value, string defaultName) => Write (defaultName, "b:" + (value ? "1" : "0"));

		public bool BoolForKey (string defaultName)
		{
			var o = ObjectForKey (defaultName);
			return o is NSNumber n ? n.BoolValue : o is NSString s && (string.Equals (s, "YES", StringComparison.OrdinalIgnoreCase) || string.Equals (s, "true", StringComparison.OrdinalIgnoreCase) || s.ToString () == "1");
		}

		public void SetInt (nint value, string defaultName) => Write (defaultName, "i:" + ((long) value).ToString (CultureInfo.InvariantCulture));

		public nint IntForKey (string defaultName)
		{
			var o = ObjectForKey (defaultName);
			return o is NSNumber n ? n.NIntValue : o is NSString s && long.TryParse (s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? (nint) l : 0;
		}

		public void SetDouble (double value, string defaultName) => Write (defaultName, "d:" + value.ToString ("R", CultureInfo.InvariantCulture));

		/// <summary>
		/// A stored string gives 0 here, while NSUserDefaults converts a string value to a double
		/// (IntForKey and BoolForKey do convert strings in this stub).
		/// </summary>
		public double DoubleForKey (string defaultName) => ObjectForKey (defaultName) is NSNumber n ? n.DoubleValue : 0;

		public void SetFloat (float value, string defaultName) => SetDouble (value, defaultName);

		public float FloatForKey (string defaultName) => (float) DoubleForKey (defaultName);

		public NSData DataForKey (string defaultName) => ObjectForKey (defaultName) as NSData;

		/// <summary>
		/// Holds only the keys written to this folder, unlike dictionaryRepresentation, which also
		/// merges the registered defaults and the global domain.
		/// </summary>
		public NSDictionary ToDictionary ()
		{
			var d = new NSMutableDictionary ();
			if (Directory.Exists (folder))
				foreach (var f in Directory.GetFiles (folder)) {
					var key = Uri.UnescapeDataString (Path.GetFileName (f));
					d [new NSString (key)] = ObjectForKey (key);
				}
			return d;
		}

		/// <summary>
		/// Returns true and does nothing, because each set has already written its file.
		/// </summary>
		public bool Synchronize () => true;
	}

	public class NSNotification : NSObject
	{
		public NSNotification (string name, NSObject obj, NSDictionary userInfo)
		{
			Name = name;
			Object = obj;
			UserInfo = userInfo;
		}

		public static NSNotification FromName (string name, NSObject obj = null, NSDictionary userInfo = null) => new NSNotification (name, obj, userInfo);

		public string Name { get; }
		public NSObject Object { get; }
		public NSDictionary UserInfo { get; }
	}

	public class NSNotificationCenter : NSObject
	{
		sealed class Observer : NSObject
		{
			public string Name;
			public NSObject Sender;
			public Action<NSNotification> Handler;
			public NSObject Target;
		}

		readonly List<Observer> observers = new List<Observer> ();

		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter ();

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject)
		{
			var o = new Observer { Name = aName, Sender = fromObject, Handler = notify };
			lock (observers)
				observers.Add (o);
			return o;
		}

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify) => AddObserver (aName, notify, null);

		public void AddObserver (NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
		{
			lock (observers)
				observers.Add (new Observer { Name = aName, Sender = anObject, Target = observer, Handler = n => observer.PerformSelector (aSelector, n) });
		}

		public void RemoveObserver (NSObject observer)
		{
			lock (observers)
				observers.RemoveAll (o => ReferenceEquals (o, observer) || ReferenceEquals (o.Target, observer));
		}

		public void RemoveObservers (IEnumerable<NSObject> keys)
		{
			foreach (var k in keys)
				RemoveObserver (k);
		}

		public void PostNotification (NSNotification notification)
		{
			Observer [] targets;
			lock (observers)
				targets = observers.Where (o => (o.Name == null || o.Name == notification.Name) && (o.Sender == null || ReferenceEquals (o.Sender, notification.Object))).ToArray ();
			foreach (var o in targets)
				o.Handler (notification);
		}

		public void PostNotificationName (string aName, NSObject anObject) => PostNotification (new NSNotification (aName, anObject, null));

		public void PostNotificationName (string aName, NSObject anObject, NSDictionary aUserInfo) => PostNotification (new NSNotification (aName, anObject, aUserInfo));
	}

	public class NSBundle : NSObject
	{
		static NSBundle main;
		readonly string path;

		NSBundle (string path) { this.path = path; }

		public static NSBundle MainBundle => main ??= new NSBundle (AppContext.BaseDirectory.TrimEnd ('/'));

		public string BundlePath => path;

		/// <summary>
		/// The program's base folder serves as both bundle and resource path, where a real bundle
		/// keeps resources in its Contents/Resources folder.
		/// </summary>
		public string ResourcePath => path;

		public NSUrl ResourceUrl => NSUrl.FromFilename (path);

		public NSUrl BundleUrl => NSUrl.FromFilename (path);

		public string ExecutablePath => Environment.ProcessPath;

		static Assembly Program => Assembly.GetEntryAssembly () ?? Assembly.GetExecutingAssembly ();

		public string BundleIdentifier => Program.GetName ().Name;

		/// <summary>Info.plist's keys, made from the program's assembly: its name, its version's first
		/// three parts as the version, and its fourth as the build number.</summary>
		public NSDictionary InfoDictionary {
			get {
				var name = Program.GetName ();
				var version = name.Version ?? new Version (1, 0);
				var d = new NSMutableDictionary ();
				d ["CFBundleName"] = new NSString (name.Name);
				d ["CFBundleExecutable"] = new NSString (name.Name);
				d ["CFBundleIdentifier"] = new NSString (BundleIdentifier);
				d ["CFBundleShortVersionString"] = new NSString (version.ToString (3));
				d ["CFBundleVersion"] = new NSString (Math.Max (version.Revision, 0).ToString ());
				return d;
			}
		}

		public NSObject ObjectForInfoDictionary (string key) => InfoDictionary [key];

		/// <summary>Finds name.type among the files shipped with the program, in any folder under it.</summary>
		public string PathForResource (string name, string ofType)
		{
			var file = string.IsNullOrEmpty (ofType) ? name : name + "." + ofType.TrimStart ('.');
			var direct = Path.Combine (path, file);
			if (File.Exists (direct) || Directory.Exists (direct))
				return direct;
			return Directory.EnumerateFiles (path, Path.GetFileName (file), SearchOption.AllDirectories).FirstOrDefault ();
		}

		public string PathForResource (string name, string ofType, string subpath) => PathForResource (Path.Combine (subpath ?? string.Empty, name), ofType);

		public string PathForImageResource (string name)
		{
			if (Path.HasExtension (name))
				return PathForResource (name, null);
			foreach (var ext in new [] { "png", "pdf", "jpg", "jpeg", "tiff", "gif", "icns" }) {
				var p = PathForResource (name, ext);
				if (p != null)
					return p;
			}
			return null;
		}

		public NSUrl GetUrlForResource (string name, string fileExtension) => PathForResource (name, fileExtension) is string p ? NSUrl.FromFilename (p) : null;

		/// <summary>Loads name.xib from the program's files; see AppKit's nib loader.</summary>
		public bool LoadNibNamed (string nibName, NSObject owner, out NSArray topLevelObjects)
		{
			topLevelObjects = AppKit.NibLoader.LoadNib (nibName, owner);
			return topLevelObjects != null;
		}

		/// <summary>
		/// No strings table is read, so no text is translated: this gives value, or key when value
		/// is empty, unlike NSBundle, which looks key up in the table.
		/// </summary>
		public string LocalizedString (string key, string value, string table) => string.IsNullOrEmpty (value) ? key : value;

		public string LocalizedString (string key, string comment) => key;
	}

	public struct NSOperatingSystemVersion
	{
		public nint Major;
		public nint Minor;
		public nint PatchVersion;

		public NSOperatingSystemVersion (nint major, nint minor, nint patchVersion)
		{
			Major = major;
			Minor = minor;
			PatchVersion = patchVersion;
		}

		public override string ToString () => $"{Major}.{Minor}.{PatchVersion}";
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo ();

		/// <summary>The macOS version this host stands in for: the environment variable MACOS_VERSION
		/// ("10.13", "14.2.1"), else 15.0, which every version check of the program takes as current.</summary>
		public NSOperatingSystemVersion OperatingSystemVersion {
			get {
				if (!Version.TryParse (Environment.GetEnvironmentVariable ("MACOS_VERSION"), out var v))
					v = new Version (15, 0);
				return new NSOperatingSystemVersion (v.Major, v.Minor, Math.Max (v.Build, 0));
			}
		}

		public string OperatingSystemVersionString => "Version " + OperatingSystemVersion;

		public string [] Arguments => Environment.GetCommandLineArgs ();

		public string ProcessName => System.Diagnostics.Process.GetCurrentProcess ().ProcessName;

		public int ProcessIdentifier => Environment.ProcessId;

		public string HostName => Environment.MachineName;

		public nint ProcessorCount => Environment.ProcessorCount;

		public bool IsOperatingSystemAtLeastVersion (NSOperatingSystemVersion version)
		{
			var v = OperatingSystemVersion;
			return v.Major != version.Major ? v.Major > version.Major : v.Minor != version.Minor ? v.Minor > version.Minor : v.PatchVersion >= version.PatchVersion;
		}
	}

	public enum NSSearchPathDirectory : ulong
	{
		ApplicationDirectory = 1,
		LibraryDirectory = 5,
		UserDirectory = 7,
		DocumentationDirectory = 8,
		DocumentDirectory = 9,
		DesktopDirectory = 12,
		CachesDirectory = 13,
		ApplicationSupportDirectory = 14,
		DownloadsDirectory = 15,
		MoviesDirectory = 17,
		MusicDirectory = 18,
		PicturesDirectory = 19,
	}

	[Flags]
	public enum NSSearchPathDomain : ulong
	{
		None = 0,
		User = 1,
		Local = 2,
		Network = 4,
		System = 8,
		All = 0x0ffff,
	}

	public class NSFileManager : NSObject
	{
		public static NSFileManager DefaultManager { get; } = new NSFileManager ();

		static string Home => Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);

		/// <summary>
		/// domains is ignored and one URL is always returned, where the real call can return one
		/// URL per requested domain.
		/// </summary>
		public NSUrl [] GetUrls (NSSearchPathDirectory directory, NSSearchPathDomain domains)
		{
			string p;
			switch (directory) {
			case NSSearchPathDirectory.ApplicationSupportDirectory: p = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create); break;
			case NSSearchPathDirectory.CachesDirectory: p = Environment.GetEnvironmentVariable ("XDG_CACHE_HOME") ?? Path.Combine (Home, ".cache"); break;
			case NSSearchPathDirectory.DocumentDirectory: p = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments); break;
			case NSSearchPathDirectory.DesktopDirectory: p = Environment.GetFolderPath (Environment.SpecialFolder.Desktop); break;
			case NSSearchPathDirectory.DownloadsDirectory: p = Path.Combine (Home, "Downloads"); break;
			case NSSearchPathDirectory.PicturesDirectory: p = Environment.GetFolderPath (Environment.SpecialFolder.MyPictures); break;
			case NSSearchPathDirectory.LibraryDirectory: p = Path.Combine (Home, "Library"); break;
			default: p = Home; break;
			}
			if (string.IsNullOrEmpty (p))
				p = Home;
			return new [] { NSUrl.FromFilename (p) };
		}

		public NSUrl GetUrl (NSSearchPathDirectory directory, NSSearchPathDomain domain, NSUrl appropriateForUrl, bool shouldCreate, out NSError error)
		{
			error = null;
			var url = GetUrls (directory, domain) [0];
			if (shouldCreate)
				Directory.CreateDirectory (url.Path);
			return url;
		}

		public bool CreateFile (string path, NSData data, NSDictionary attr)
		{
			try {
				File.WriteAllBytes (path, data?.ToArray () ?? Array.Empty<byte> ());
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public bool FileExists (string path) => File.Exists (path) || Directory.Exists (path);

		public bool CreateDirectory (string path, bool createIntermediates, NSDictionary attributes, out NSError error)
		{
			error = null;
			try {
				// Missing parent folders are always created, even when createIntermediates is
				// false; NSFileManager fails in that case.
				Directory.CreateDirectory (path);
				return true;
			} catch (Exception e) {
				error = new NSError (NSError.CocoaErrorDomain, 513, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString (e.Message)));
				return false;
			}
		}

		public bool CreateDirectory (string path, bool createIntermediates, NSDictionary attributes) => CreateDirectory (path, createIntermediates, attributes, out _);

		public bool Remove (string path, out NSError error)
		{
			error = null;
			try {
				if (Directory.Exists (path))
					Directory.Delete (path, true);
				else
					File.Delete (path);
				return true;
			} catch (Exception e) {
				error = new NSError (NSError.CocoaErrorDomain, 513, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString (e.Message)));
				return false;
			}
		}

		public bool Remove (NSUrl url, out NSError error) => Remove (url.Path, out error);

		public string [] GetDirectoryContent (string path, out NSError error)
		{
			error = null;
			// A missing or unreadable folder throws a .NET exception, while NSFileManager returns
			// null and sets error.
			return Directory.EnumerateFileSystemEntries (path).Select (Path.GetFileName).ToArray ();
		}
	}

	public class NSLocale : NSObject
	{
		public static string [] PreferredLanguages => new [] { CultureInfo.CurrentUICulture.Name.Length == 0 ? "en-US" : CultureInfo.CurrentUICulture.Name };

		public static NSLocale CurrentLocale => new NSLocale ();

		public string LocaleIdentifier => CultureInfo.CurrentCulture.Name.Replace ('-', '_');

		public string LanguageCode => CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

		public string CountryCode => CultureInfo.CurrentCulture.Name.Contains ('-') ? CultureInfo.CurrentCulture.Name.Split ('-') [1] : null;
	}

	public class NSDate : NSObject
	{
		static readonly DateTime reference = new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public NSDate () : this (DateTime.UtcNow) { }

		NSDate (DateTime utc) { SecondsSinceReferenceDate = (utc - reference).TotalSeconds; }

		public double SecondsSinceReferenceDate { get; }

		public static NSDate Now => new NSDate ();

		public static NSDate FromTimeIntervalSinceNow (double secs) => new NSDate (DateTime.UtcNow.AddSeconds (secs));

		public static NSDate FromTimeIntervalSince1970 (double secs) => new NSDate (DateTime.UnixEpoch.AddSeconds (secs));

		public static NSDate DistantFuture => new NSDate (new DateTime (4001, 1, 1, 0, 0, 0, DateTimeKind.Utc));

		public static NSDate DistantPast => new NSDate (new DateTime (1, 1, 1, 0, 0, 0, DateTimeKind.Utc));

		public static explicit operator DateTime (NSDate d) => reference.AddSeconds (d.SecondsSinceReferenceDate);

		public static explicit operator NSDate (DateTime dt)
		{
			if (dt.Kind == DateTimeKind.Unspecified)
				throw new ArgumentException ("DateTime.Kind must be DateTimeKind.Local or DateTimeKind.Utc");
			return new NSDate (dt.ToUniversalTime ());
		}

		public override string Description => ((DateTime) this).ToString ("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture);

		public override bool IsEqual (NSObject anObject) => anObject is NSDate d && d.SecondsSinceReferenceDate == SecondsSinceReferenceDate;
	}

	public class NSCoder : NSObject
	{
		public NSCoder () { }
		public NSCoder (IntPtr handle) : base (handle) { }
	}

	public class NSFileHandle : NSObject
	{
		readonly Stream stream;

		internal NSFileHandle (Stream stream) { this.stream = stream; }

		public static NSFileHandle OpenRead (string path) => File.Exists (path) ? new NSFileHandle (File.OpenRead (path)) : null;

		/// <summary>
		/// The file is created when it is missing, unlike fileHandleForWritingAtPath, which returns
		/// null for a missing file.
		/// </summary>
		public static NSFileHandle OpenWrite (string path) => new NSFileHandle (File.OpenWrite (path));

		public NSData ReadDataToEndOfFile () => NSData.FromStream (stream);

		/// <summary>
		/// Blocks until the stream ends, where availableData returns whatever is readable at the
		/// moment.
		/// </summary>
		public NSData AvailableData () => ReadDataToEndOfFile ();

		public void WriteData (NSData data)
		{
			var bytes = data.ToArray ();
			stream.Write (bytes, 0, bytes.Length);
			stream.Flush ();
		}

		public void CloseFile () => stream.Dispose ();
	}

	/// <summary>A pipe between an NSTask and this process.</summary>
	public class NSPipe : NSObject
	{
		internal NSFileHandle read;
		internal NSFileHandle write;

		/// <summary>
		/// Unlike an OS pipe, these handles are separate in-memory streams; the read handle is
		/// swapped for the child's output only when NSTask.Launch runs, and data written to the
		/// write handle never reaches a task.
		/// </summary>
		public NSFileHandle ReadHandle => read ??= new NSFileHandle (new MemoryStream ());

		public NSFileHandle WriteHandle => write ??= new NSFileHandle (new MemoryStream ());

		public static NSPipe Create () => new NSPipe ();
	}

	/// <summary>Runs a program through System.Diagnostics.Process.</summary>
	public class NSTask : NSObject
	{
		System.Diagnostics.Process process;

		public string LaunchPath { get; set; }
		public string [] Arguments { get; set; }
		public string CurrentDirectoryPath { get; set; }
		public NSDictionary Environment { get; set; }
		public NSObject StandardOutput { get; set; }
		public NSObject StandardError { get; set; }
		public NSObject StandardInput { get; set; }

		public static NSTask LaunchFromPath (string path, string [] arguments)
		{
			var t = new NSTask { LaunchPath = path, Arguments = arguments };
			t.Launch ();
			return t;
		}

		/// <summary>
		/// StandardInput is ignored, so the child keeps this process's input, unlike NSTask, which
		/// connects an assigned pipe or handle.
		/// </summary>
		public void Launch ()
		{
			var info = new System.Diagnostics.ProcessStartInfo (LaunchPath) {
				UseShellExecute = false,
				RedirectStandardOutput = StandardOutput is NSPipe,
				RedirectStandardError = StandardError is NSPipe,
				WorkingDirectory = CurrentDirectoryPath ?? string.Empty,
			};
			foreach (var a in Arguments ?? Array.Empty<string> ())
				info.ArgumentList.Add (a);
			if (Environment != null)
				foreach (var kv in Environment)
					info.Environment [kv.Key.ToString ()] = kv.Value?.ToString ();
			process = System.Diagnostics.Process.Start (info);
			if (StandardOutput is NSPipe o)
				o.read = new NSFileHandle (process.StandardOutput.BaseStream);
			if (StandardError is NSPipe e)
				e.read = new NSFileHandle (process.StandardError.BaseStream);
		}

		public void WaitUntilExit () => process?.WaitForExit ();

		public void Terminate () => process?.Kill ();

		public bool IsRunning => process != null && !process.HasExited;

		public int TerminationStatus => process?.ExitCode ?? 0;
	}
}
