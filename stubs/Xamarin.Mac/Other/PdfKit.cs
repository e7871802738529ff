// Stands in for Xamarin.Mac (PdfKit): documents as lists of pages. Pages made from JPEG images are
// written into the PDF as such; other pages are written blank at their size. A document read from
// a file keeps its bytes and its page count.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using Foundation;

namespace PdfKit
{
	public enum PdfDisplayBox : long { Media = 0, Crop = 1, Bleed = 2, Trim = 3, Art = 4 }

	public class PdfDocumentWriteOptions
	{
		public PdfDocumentWriteOptions () { Dictionary = new NSMutableDictionary (); }
		public NSMutableDictionary Dictionary { get; }
		public string OwnerPassword { get; set; }
		public string UserPassword { get; set; }
	}

	public class PdfPage : NSObject
	{
		internal readonly NSImage Image;
		internal byte [] Source;

		public PdfPage () { }

		public PdfPage (NSImage image) { Image = image; }

		public virtual PdfDocument Document { get; internal set; }

		public virtual string Label { get; set; }

		public virtual nint Rotation { get; set; }

		public virtual CGRect GetBoundsForBox (PdfDisplayBox box) => new CGRect (CGPoint.Empty, Image?.Size ?? new CGSize (612, 792));

		/// <summary>
		/// Always empty in this stub; PDFKit extracts the page's text.
		/// </summary>
		public virtual string Text => string.Empty;

		public virtual nint CharacterCount => Text.Length;

		/// <summary>The page as a one-page PDF.</summary>
		public virtual NSData DataRepresentation {
			get {
				// A page read from a file returns the whole file's bytes, not a one-page PDF as
				// PDFKit does.
				if (Source != null)
					return NSData.FromArray (Source);
				var d = new PdfDocument ();
				d.InsertPage (new PdfPage (Image), 0);
				return d.GetDataRepresentation ();
			}
		}

		public virtual void Draw (PdfDisplayBox box) { }
	}

	public class PdfDocument : NSObject
	{
		readonly List<PdfPage> pages = new List<PdfPage> ();
		byte [] source;

		public PdfDocument () { }

		public PdfDocument (NSUrl url) : this (NSData.FromUrl (url)) { DocumentUrl = url; }

		public PdfDocument (NSData data)
		{
			if (data == null)
				return;
			source = data.ToArray ();
			var text = Encoding.Latin1.GetString (source);
			// Pages are counted by matching "/Type /Page" in the raw bytes; no content is parsed,
			// so compressed object streams can hide pages.
			var count = Regex.Matches (text, @"/Type\s*/Page(?![s\w])").Count;
			for (int i = 0; i < count; i++)
				pages.Add (new PdfPage { Document = this, Source = source });
		}

		public virtual NSUrl DocumentUrl { get; }
		public virtual nint PageCount => pages.Count;
		public virtual bool IsLocked => false;
		public virtual bool AllowsPrinting => true;
		public virtual bool AllowsCopying => true;
		public virtual bool IsEncrypted => false;
		public virtual string String => string.Empty;
		public virtual NSDictionary DocumentAttributes { get; set; } = new NSDictionary ();

		public virtual PdfPage GetPage (nint index) => index >= 0 && index < pages.Count ? pages [(int) index] : null;

		public virtual nint GetPageIndex (PdfPage page) => pages.IndexOf (page);

		public virtual void InsertPage (PdfPage page, nint index)
		{
			page.Document = this;
			pages.Insert ((int) Math.Min (index, pages.Count), page);
			source = null;
		}

		public virtual void RemovePage (nint index)
		{
			pages.RemoveAt ((int) index);
			source = null;
		}

		public virtual void ExchangePages (nint indexA, nint indexB)
		{
			(pages [(int) indexA], pages [(int) indexB]) = (pages [(int) indexB], pages [(int) indexA]);
			source = null;
		}

		public virtual bool Write (string path)
		{
			try {
				File.WriteAllBytes (path, GetDataRepresentation ().ToArray ());
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// The passwords and options are ignored, so the file is never encrypted, unlike PDFKit.
		/// </summary>
		public virtual bool Write (string path, PdfDocumentWriteOptions options) => Write (path);

		public virtual bool Write (string path, NSDictionary options) => Write (path);

		public virtual bool Write (NSUrl url) => Write (url.Path);

		public virtual NSData GetDataRepresentation () => NSData.FromArray (source ?? Build ());

		/// <summary>Writes a PDF: one page per PdfPage, a JPEG image drawn over the whole page.</summary>
		byte [] Build ()
		{
			using (var ms = new MemoryStream ()) {
				var offsets = new List<long> ();
				void Raw (string s) { var b = Encoding.ASCII.GetBytes (s); ms.Write (b, 0, b.Length); }
				void Obj (int n, string body, byte [] stream = null)
				{
					while (offsets.Count < n)
						offsets.Add (0);
					offsets [n - 1] = ms.Position;
					Raw ($"{n} 0 obj\n{body}\n");
					if (stream != null) {
						Raw ("stream\n");
						ms.Write (stream, 0, stream.Length);
						Raw ("\nendstream\n");
					}
					Raw ("endobj\n");
				}
				Raw ("%PDF-1.4\n");
				var kids = new StringBuilder ();
				var next = 3;
				var inv = CultureInfo.InvariantCulture;
				foreach (var p in pages) {
					var size = p.Image?.Size ?? new CGSize (612, 792);
					double w = size.Width > 0 ? (double) size.Width : 612, h = size.Height > 0 ? (double) size.Height : 792;
					var jpeg = p.Image?.Bytes is byte [] b && b.Length > 2 && b [0] == 0xFF && b [1] == 0xD8 ? b : null;
					int pageObj = next++, contentObj = next++, imageObj = jpeg != null ? next++ : 0;
					kids.Append ($"{pageObj} 0 R ");
					var resources = jpeg != null ? $"/Resources << /XObject << /Im0 {imageObj} 0 R >> >>" : "/Resources << >>";
					Obj (pageObj, string.Format (inv, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] {2} /Contents {3} 0 R >>", w, h, resources, contentObj));
					var content = Encoding.ASCII.GetBytes (jpeg != null ? string.Format (inv, "q {0} 0 0 {1} 0 0 cm /Im0 Do Q", w, h) : string.Empty);
					Obj (contentObj, $"<< /Length {content.Length} >>", content);
					if (jpeg != null)
						Obj (imageObj, string.Format (inv, "<< /Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {2} >>", (int) w, (int) h, jpeg.Length), jpeg);
				}
				Obj (1, "<< /Type /Catalog /Pages 2 0 R >>");
				Obj (2, $"<< /Type /Pages /Kids [{kids}] /Count {pages.Count} >>");
				var xref = ms.Position;
				Raw ($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
				foreach (var o in offsets)
					Raw ($"{o:D10} 00000 n \n");
				Raw ($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
				return ms.ToArray ();
			}
		}
	}

	public class PdfView : NSView
	{
		public virtual PdfDocument Document { get; set; }
		/// <summary>
		/// Always the first page; GoToPage does nothing in this stub.
		/// </summary>
		public virtual PdfPage CurrentPage => Document?.GetPage (0);
		public virtual bool AutoScales { get; set; }
		public virtual nfloat ScaleFactor { get; set; } = 1;
		public virtual PdfDisplayBox DisplayBox { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual void GoToPage (PdfPage page) { }
	}
}
