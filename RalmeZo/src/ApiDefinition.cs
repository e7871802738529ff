using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace RalmeZo
{
	/// <summary>
	/// The empty body is expected: the binding generator fills this interface with the members of
	/// the [Protocol] EncoderProtocol below, and JpegEncoder lists it to declare that it adopts
	/// that protocol. Both Encode members are marked [Abstract], so every adopter must supply the
	/// form that returns NSData and the form that writes into an open NSFileHandle.
	/// </summary>
	interface IEncoderProtocol {}

	// @protocol EncoderProtocol <NSObject>
	[Protocol]
	[BaseType (typeof(NSObject))]
	interface EncoderProtocol 
	{
		// @required -(NSData *)Encode;
		[Abstract]
		[Export ("Encode")]
		NSData Encode ();

		// @required -(void)Encode:(NSFileHandle *)fileHandle;
		[Abstract]
		[Export ("Encode:")]
		void Encode (NSFileHandle fileHandle);
	}

	// @interface ImagingHelper : NSObject
	[BaseType (typeof(NSObject))]
	interface ImagingHelper 
	{
		// +(NSString *)getErrorMessageImaging;
		[Static, Export ("getErrorMessageImaging")]
		string ErrorMessageImaging { get; }

		// +(NSArray *)BookDewarp:(ScanImage *)scanImage;
		[Static]
		[Export ("BookDewarp:")]
		NSObject [] BookDewarp (ScanImage scanImage);

		// +(NSArray *)BookDewarp:(ScanImage *)scanImage jsonConfiguration:(NSString *)jsonConfig;
		[Static]
		[Export ("BookDewarp:jsonConfiguration:")]
		NSObject [] BookDewarp (ScanImage scanImage, string jsonConfig);

		// +(NSArray *)CropToContent:(ScanImage *)scanImage;
		[Static]
		[Export ("CropToContent:")]
		NSObject [] CropToContent (ScanImage scanImage);

		// +(BOOL)DetectBlankPage:(ScanImage *)scanImage;
		[Static]
		[Export ("DetectBlankPage:")]
		bool DetectBlankPage (ScanImage scanImage);

		// +(BOOL)DetectBlankPage:(ScanImage *)scanImage :(int)blankLevel;
		[Static]
		[Export ("DetectBlankPage::")]
		bool DetectBlankPage (ScanImage scanImage, int blankLevel);

		// +(NSArray *)MultiImageCrop:(ScanImage *)scanImage;
		[Static]
		[Export ("MultiImageCrop:")]
		NSObject [] MultiImageCrop (ScanImage scanImage);

		// +(NSArray *)PageDewarp:(ScanImage *)scanImage :(NSString *)jsonConfig;
		[Static]
		[Export ("PageDewarp::")]
		NSObject [] PageDewarp (ScanImage scanImage, NSString jsonConfig);
	}

	// @interface JpegEncoder : NSObject <EncoderProtocol>
	[BaseType (typeof(NSObject))]
	interface JpegEncoder : IEncoderProtocol
	{
		// -(instancetype)initWithScanImageAndProperties:(ScanImage *)image :(int)jpegQuality;
		[Export ("initWithScanImageAndProperties::")]
		IntPtr Constructor (ScanImage image, int jpegQuality);

		// -(NSData *)Encode;
		[Export ("Encode")]
		NSData Encode ();

		// -(void)Encode:(NSFileHandle *)fileHandle;
		[Export ("Encode:")]
		void Encode (NSFileHandle fileHandle);
	}
}
