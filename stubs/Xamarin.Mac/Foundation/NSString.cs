// Stands in for Xamarin.Mac (Foundation): strings, numbers, data and errors, converted for real.
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Foundation
{
	public enum NSStringEncoding : ulong
	{
		ASCIIStringEncoding = 1,
		NEXTSTEP = 2,
		JapaneseEUC = 3,
		UTF8 = 4,
		ISOLatin1 = 5,
		NonLossyASCII = 7,
		Unicode = 10,
		UTF16BigEndian = 0x90000100,
		UTF16LittleEndian = 0x94000100,
		UTF32 = 0x8c000100,
	}

	public class NSString : NSObject, IComparable<NSString>
	{
		public static readonly NSString Empty = new NSString (string.Empty);

		readonly string value;

		public NSString () : this (string.Empty) { }

		public NSString (string str)
		{
			value = str ?? throw new ArgumentNullException (nameof (str));
		}

		/// <summary>
		/// The native string is not read: an object made from a handle holds empty text.
		/// </summary>
		public NSString (IntPtr handle) : base (handle) { value = string.Empty; }

		public NSString (NSData data, NSStringEncoding encoding) : this (ToEncoding (encoding).GetString (data.ToArray ())) { }

		internal static Encoding ToEncoding (NSStringEncoding encoding)
		{
			switch (encoding) {
			case NSStringEncoding.ASCIIStringEncoding: return Encoding.ASCII;
			case NSStringEncoding.ISOLatin1: return Encoding.Latin1;
			case NSStringEncoding.Unicode: return Encoding.Unicode;
			case NSStringEncoding.UTF16BigEndian: return Encoding.BigEndianUnicode;
			case NSStringEncoding.UTF16LittleEndian: return Encoding.Unicode;
			case NSStringEncoding.UTF32: return Encoding.UTF32;
			// Encodings with no case here, such as NEXTSTEP, JapaneseEUC and NonLossyASCII, are
			// decoded and encoded as UTF-8.
			default: return Encoding.UTF8;
			}
		}

		public static NSString FromData (NSData data, NSStringEncoding encoding)
		{
			if (data == null)
				return null;
			// The .NET encodings used here substitute a fallback character for invalid bytes
			// rather than throwing, so this gives a string where Foundation gives null.
			try {
				return new NSString (ToEncoding (encoding).GetString (data.ToArray ()));
			} catch (ArgumentException) {
				return null;
			}
		}

		/// <summary>
		/// allowLossyConversion is ignored: unmappable characters get the encoding's replacement,
		/// where Foundation gives null when lossy conversion is not allowed.
		/// </summary>
		public NSData Encode (NSStringEncoding encoding, bool allowLossyConversion = false) => NSData.FromArray (ToEncoding (encoding).GetBytes (value));

		public nint Length => value.Length;

		public override string Description => value;

		public override string ToString () => value;

		public static implicit operator string (NSString str) => str?.value;

		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);

		public static bool operator == (NSString a, NSString b) => a is null ? b is null : a.Equals (b);

		public static bool operator != (NSString a, NSString b) => !(a == b);

		public override bool IsEqual (NSObject anObject) => anObject is NSString s && s.value == value;

		public override bool Equals (object obj) => obj is NSString s && s.value == value;

		public override int GetHashCode () => value.GetHashCode ();

		public int CompareTo (NSString other) => string.CompareOrdinal (value, other?.value);

		public NSString StringByAppendingPathComponent (string component) => new NSString (Path.Combine (value, component));

		public NSString LastPathComponent => new NSString (Path.GetFileName (value.TrimEnd ('/')));

		public string PathExtension => Path.GetExtension (value).TrimStart ('.');

		public NSString DeletingPathExtension => new NSString (Path.ChangeExtension (value, null));

		public NSString ExpandTildeInPath () => new NSString (value.StartsWith ("~") ? Environment.GetFolderPath (Environment.SpecialFolder.UserProfile) + value.Substring (1) : value);

		/// <summary>
		/// Formats use .NET placeholders such as {0}, not printf-style specifiers such as %@, and
		/// no localization is applied.
		/// </summary>
		public static string LocalizedFormat (string format, params object [] args) => string.Format (format, args);

		public static NSString LocalizedFormat (NSString format, params NSObject [] args) => new NSString (string.Format (format, args));
	}

	public class NSNumber : NSObject, IComparable<NSNumber>
	{
		internal readonly object Value;

		public NSNumber (int value) { Value = value; }
		public NSNumber (uint value) { Value = value; }
		public NSNumber (long value) { Value = value; }
		public NSNumber (ulong value) { Value = value; }
		public NSNumber (nint value) { Value = (long) value; }
		public NSNumber (float value) { Value = value; }
		public NSNumber (double value) { Value = value; }
		public NSNumber (nfloat value) { Value = (double) value; }
		public NSNumber (bool value) { Value = value; }
		public NSNumber (short value) { Value = value; }
		public NSNumber (byte value) { Value = value; }

		public static NSNumber FromInt32 (int value) => new NSNumber (value);
		public static NSNumber FromInt64 (long value) => new NSNumber (value);
		public static NSNumber FromNInt (nint value) => new NSNumber (value);
		public static NSNumber FromUInt32 (uint value) => new NSNumber (value);
		public static NSNumber FromFloat (float value) => new NSNumber (value);
		public static NSNumber FromDouble (double value) => new NSNumber (value);
		public static NSNumber FromNFloat (nfloat value) => new NSNumber (value);
		public static NSNumber FromBoolean (bool value) => new NSNumber (value);
		public static NSNumber FromObject (object value) => NSObject.FromObject (value) as NSNumber;

		public int Int32Value => Convert.ToInt32 (Value, CultureInfo.InvariantCulture);
		public uint UInt32Value => Convert.ToUInt32 (Value, CultureInfo.InvariantCulture);
		public long Int64Value => Convert.ToInt64 (Value, CultureInfo.InvariantCulture);
		public ulong UInt64Value => Convert.ToUInt64 (Value, CultureInfo.InvariantCulture);
		public short Int16Value => Convert.ToInt16 (Value, CultureInfo.InvariantCulture);
		public nint NIntValue => (nint) Int64Value;
		public nuint NUIntValue => (nuint) UInt64Value;
		public float FloatValue => Convert.ToSingle (Value, CultureInfo.InvariantCulture);
		public double DoubleValue => Convert.ToDouble (Value, CultureInfo.InvariantCulture);
		public nfloat NFloatValue => (nfloat) DoubleValue;
		public bool BoolValue => Convert.ToBoolean (Value, CultureInfo.InvariantCulture);
		public string StringValue => Value is bool b ? (b ? "1" : "0") : Convert.ToString (Value, CultureInfo.InvariantCulture);

		public static implicit operator NSNumber (int value) => new NSNumber (value);
		public static implicit operator NSNumber (long value) => new NSNumber (value);
		public static implicit operator NSNumber (float value) => new NSNumber (value);
		public static implicit operator NSNumber (double value) => new NSNumber (value);
		public static implicit operator NSNumber (bool value) => new NSNumber (value);
		public static explicit operator int (NSNumber source) => source.Int32Value;
		public static explicit operator long (NSNumber source) => source.Int64Value;
		public static explicit operator double (NSNumber source) => source.DoubleValue;
		public static explicit operator float (NSNumber source) => source.FloatValue;
		public static explicit operator bool (NSNumber source) => source.BoolValue;

		public override string Description => StringValue;
		public override bool IsEqual (NSObject anObject) => anObject is NSNumber n && n.DoubleValue == DoubleValue;
		public override bool Equals (object obj) => obj is NSNumber n && n.DoubleValue == DoubleValue;
		public override int GetHashCode () => DoubleValue.GetHashCode ();
		public int CompareTo (NSNumber other) => DoubleValue.CompareTo (other.DoubleValue);
	}

	public class NSData : NSObject
	{
		byte [] bytes;
		GCHandleBox pinned;

		public NSData () { bytes = Array.Empty<byte> (); }
		/// <summary>
		/// The native bytes are not read; an object made from a handle holds no bytes.
		/// </summary>
		public NSData (IntPtr handle) : base (handle) { bytes = Array.Empty<byte> (); }
		internal NSData (byte [] bytes) { this.bytes = bytes; }

		/// <summary>Decodes base64; the bytes stay empty when the string is not valid base64.</summary>
		public NSData (string base64String, NSDataBase64DecodingOptions options)
		{
			try {
				bytes = Convert.FromBase64String (options.HasFlag (NSDataBase64DecodingOptions.IgnoreUnknownCharacters) ? System.Text.RegularExpressions.Regex.Replace (base64String, "[^A-Za-z0-9+/=]", string.Empty) : base64String);
			} catch (FormatException) {
				bytes = Array.Empty<byte> ();
				Handle = IntPtr.Zero;
			}
		}

		public static NSData FromArray (byte [] buffer) => new NSData ((byte []) buffer.Clone ());

		public static NSData FromString (string s) => s == null ? null : new NSData (Encoding.UTF8.GetBytes (s));

		public static NSData FromString (string s, NSStringEncoding encoding) => s == null ? null : new NSData (NSString.ToEncoding (encoding).GetBytes (s));

		public static NSData FromStream (Stream stream)
		{
			if (stream == null)
				return null;
			using (var ms = new MemoryStream ()) {
				if (stream.CanSeek)
					stream.Position = 0;
				stream.CopyTo (ms);
				return new NSData (ms.ToArray ());
			}
		}

		public static NSData FromFile (string path)
		{
			try {
				return new NSData (File.ReadAllBytes (path));
			} catch (Exception) {
				return null;
			}
		}

		public static NSData FromUrl (NSUrl url)
		{
			if (url == null)
				return null;
			if (url.IsFileUrl)
				return FromFile (url.Path);
			try {
				using (var client = new HttpClient ())
					return new NSData (client.GetByteArrayAsync (url.AbsoluteString).GetAwaiter ().GetResult ());
			} catch (Exception) {
				return null;
			}
		}

		public static NSData FromBytes (IntPtr bytes, nuint size)
		{
			var buffer = new byte [(int) size];
			System.Runtime.InteropServices.Marshal.Copy (bytes, buffer, 0, buffer.Length);
			return new NSData (buffer);
		}

		public nuint Length => (nuint) bytes.Length;

		public byte this [nint idx] => bytes [idx];

		/// <summary>A pointer to the bytes, which stay pinned for the life of this object.</summary>
		public IntPtr Bytes => (pinned ??= new GCHandleBox (bytes)).Address;

		public byte [] ToArray () => (byte []) bytes.Clone ();

		public Stream AsStream () => new MemoryStream (bytes, false);

		/// <summary>
		/// The options are ignored, so no line breaks are ever inserted, unlike Foundation with the
		/// 64- or 76-character line options.
		/// </summary>
		public string GetBase64EncodedString (NSDataBase64EncodingOptions options) => Convert.ToBase64String (bytes);

		/// <summary>
		/// auxiliaryFile is ignored, so the write never goes through a temporary file as
		/// Foundation's atomic write does when it is true.
		/// </summary>
		public bool Save (string file, bool auxiliaryFile)
		{
			try {
				File.WriteAllBytes (file, bytes);
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public bool Save (NSUrl url, bool auxiliaryFile) => Save (url.Path, auxiliaryFile);

		public override string ToString () => Encoding.UTF8.GetString (bytes);

		public override bool IsEqual (NSObject anObject) => anObject is NSData d && d.bytes.AsSpan ().SequenceEqual (bytes);

		protected override void Dispose (bool disposing)
		{
			pinned?.Free ();
			pinned = null;
			base.Dispose (disposing);
		}

		sealed class GCHandleBox
		{
			System.Runtime.InteropServices.GCHandle handle;
			public GCHandleBox (byte [] bytes) { handle = System.Runtime.InteropServices.GCHandle.Alloc (bytes, System.Runtime.InteropServices.GCHandleType.Pinned); }
			public IntPtr Address => handle.AddrOfPinnedObject ();
			public void Free () { if (handle.IsAllocated) handle.Free (); }
			~GCHandleBox () { Free (); }
		}
	}

	public class NSMutableData : NSData
	{
	}

	[Flags]
	public enum NSDataBase64EncodingOptions : ulong
	{
		None = 0,
		SixtyFourCharacterLine = 1,
		SeventySixCharacterLine = 2,
		EndLineWithCarriageReturn = 16,
		EndLineWithLineFeed = 32,
	}

	[Flags]
	public enum NSDataBase64DecodingOptions : ulong
	{
		None = 0,
		IgnoreUnknownCharacters = 1,
	}

	public class NSError : NSObject
	{
		public static readonly NSString NSUrlErrorDomain = new NSString ("NSURLErrorDomain");
		public static readonly NSString CocoaErrorDomain = new NSString ("NSCocoaErrorDomain");
		public static readonly NSString LocalizedDescriptionKey = new NSString ("NSLocalizedDescription");

		public NSError () : this (new NSString (string.Empty), 0, null) { }

		public NSError (NSString domain, nint code) : this (domain, code, null) { }

		public NSError (NSString domain, nint code, NSDictionary userInfo)
		{
			Domain = domain;
			Code = code;
			UserInfo = userInfo ?? new NSDictionary ();
		}

		public static NSError FromDomain (NSString domain, nint code) => new NSError (domain, code);

		public static NSError FromDomain (NSString domain, nint code, NSDictionary userInfo) => new NSError (domain, code, userInfo);

		public string Domain { get; }
		public nint Code { get; }
		public NSDictionary UserInfo { get; }

		public string LocalizedDescription => UserInfo [LocalizedDescriptionKey]?.ToString () ?? $"The operation couldn’t be completed. ({Domain} error {Code}.)";

		public string LocalizedFailureReason => UserInfo ["NSLocalizedFailureReason"]?.ToString ();

		public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
	}

	public class NSErrorException : Exception
	{
		public NSErrorException (NSError error) : base (error?.LocalizedDescription) { Error = error; }
		public NSError Error { get; }
		public NSString Domain => new NSString (Error.Domain);
		public nint Code => Error.Code;
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;
		public static readonly nint NotFound = nint.MaxValue;

		public NSRange (nint start, nint len)
		{
			Location = start;
			Length = len;
		}

		public override string ToString () => $"[Location={Location},Length={Length}]";
	}
}
