/*
 * Declares C# bindings for a native Objective-C class and protocol. Each Export attribute maps a
 * member to the selector named in its string.
 */
using System.Diagnostics.CodeAnalysis;

using ObjCRuntime;
using Foundation;
using AppKit;
using CoreGraphics;

namespace RalmeZo {
	[BaseType (typeof(NSObject), Name="OCRAsset")]
	public interface OCRAsset {
		/// <summary>
		/// The selector has four unnamed argument slots, one colon per parameter, so the parameter
		/// order here must match the native order.
		/// </summary>
		[Export ("downloadAndInstallLanguage::::")]
		void DownloadAndInstallLanguage (string langCode, string version, string authToken, OCRAssetStack retrieverStack);

		[Export ("installLanguage:::")]
		OCRAssetStatus InstallLanguage (string langCode, string version, string assetPath);

		/// <summary>
		/// The out parameter fills the selector's fourth slot, which the native method writes a
		/// status into.
		/// </summary>
		[Export ("getLatestLanguageVersion::::")]
		string GetLatestLanguageVersion (string langCode, string authToken, OCRAssetStack retrieverStack, out OCRAssetStatus outStatus);

		[Export ("getInstalledLanguageList")]
		NSObject [] GetInstalledLanguageList ();

		[Export ("isLanguageAvailable::")]
		bool IsLanguageAvailable (string langCode, string version);

		[Export ("cancelLanguageDownload")]
		void CancelLanguageDownload ();

		[Export ("setDelegate:")]
		void SetDelegate (NSObject @delegate);

		[Export ("defaultVersion", ArgumentSemantic.Copy)]
		string DefaultVersion { get; set; }

		[Export ("getMessageFromStatusCode:")]
		string GetMessageFromStatusCode (OCRAssetStatus status);
	}

	[Protocol]
	[BaseType (typeof(NSObject), Name="OCRAssetListener")]
	public interface OCRAssetListener {
		/// <summary>
		/// Abstract makes this the required protocol method, so every implementation must provide
		/// it.
		/// </summary>
		[Abstract]
		[Export ("didFinishDownloadOperation:")]
		void DidFinishDownloadOperation (OCRAssetStatus status);
	}
}
