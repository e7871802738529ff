/*
 * Binds the native OCRConfig class so C# can set format, language, save path and resolution, then
 * call validateConfig.
 */
using System.Diagnostics.CodeAnalysis;

using ObjCRuntime;
using Foundation;
using AppKit;
using CoreGraphics;

namespace RalmeZo {
	[BaseType (typeof(NSObject), Name="OCRConfig")]
	public interface OCRConfig {
		[Export ("validateConfig")]
		bool ValidateConfig ();

		/// <summary>
		/// Assign stores the enum value directly.
		/// </summary>
		[Export ("ocrFormat", ArgumentSemantic.Assign)]
		OCRFormat OcrFormat { get; set; }

		[Export ("ocrLang")]
		string OcrLang { get; set; }

		[Export ("ocrSaveFilePath", ArgumentSemantic.Copy)]
		string OcrSaveFilePath { get; set; }

		[Export ("resolution")]
		int Resolution { get; set; }
	}
}
