// Stands in for Xamarin.Mac (PrintCore): the system's print queues. They are the queues that the
// CUPS client tools (lpstat) list on this machine; with no CUPS there are none.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Foundation;
using ObjCRuntime;

namespace PrintCore
{
	public enum PMStatusCode { Ok = 0, GeneralError = -30870, OutOfScope = -30871, InvalidParameter = -50 }

	public enum PMDuplexMode : uint { None = 1, NoTumble = 2, Tumble = 3, SimplexTumble = 4 }

	public class PMPrintSettings : NSObject
	{
		public PMPrintSettings () { }
		public uint Copies { get; set; } = 1;
		public bool Collate { get; set; } = true;
		public PMDuplexMode DuplexMode { get; set; } = PMDuplexMode.None;
		public uint FirstPage { get; set; } = 1;
		public uint LastPage { get; set; } = uint.MaxValue;
		public string JobName { get; set; }
	}

	public class PMPrinter : NSObject
	{
		internal PMPrinter (string name, string deviceUri, string makeAndModel)
		{
			Name = name;
			Id = name;
			DeviceUrl = deviceUri == null ? null : NSUrl.FromString (deviceUri);
			MakeAndModel = makeAndModel;
		}

		public PMPrinter (string printerId) : this (printerId, Queues () .Find (p => p.Name == printerId)?.DeviceUrl?.AbsoluteString, null) { }

		public string Name { get; }
		public string Id { get; }
		public NSUrl DeviceUrl { get; }
		public string MakeAndModel { get; }
		/// <summary>
		/// Always empty in this stub, and MakeAndModel is null for every queue.
		/// </summary>
		public string Location => string.Empty;
		/// <summary>
		/// Decided here only by the device URI scheme not being "usb".
		/// </summary>
		public bool IsRemote => DeviceUrl != null && DeviceUrl.Scheme != "usb";
		public bool IsDefault => Name == Run ("lpstat", "-d")?.Split (':') [^1].Trim ();

		static string Run (string program, string args)
		{
			try {
				var info = new ProcessStartInfo (program, args) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
				info.Environment ["LC_ALL"] = "C";
				using (var p = Process.Start (info)) {
					var output = p.StandardOutput.ReadToEnd ();
					p.WaitForExit ();
					return p.ExitCode == 0 ? output : null;
				}
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>The queues from "lpstat -v" ("device for NAME: URI").</summary>
		internal static List<PMPrinter> Queues ()
		{
			var list = new List<PMPrinter> ();
			var output = Run ("lpstat", "-v");
			if (output == null)
				return list;
			foreach (var line in output.Split ('\n')) {
				const string prefix = "device for ";
				if (!line.StartsWith (prefix, StringComparison.Ordinal))
					continue;
				var colon = line.IndexOf (':', prefix.Length);
				if (colon < 0)
					continue;
				list.Add (new PMPrinter (line.Substring (prefix.Length, colon - prefix.Length), line.Substring (colon + 1).Trim (), null));
			}
			return list;
		}
	}

	public static class PMServer
	{
		public static PMStatusCode CreatePrinterList (out PMPrinter [] printerList)
		{
			printerList = PMPrinter.Queues ().ToArray ();
			return PMStatusCode.Ok;
		}
	}
}
