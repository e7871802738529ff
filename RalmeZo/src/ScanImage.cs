using System;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace RalmeZo
{
	// @interface ScanImage : NSObject
	[BaseType (typeof(NSObject))]
	[DisableDefaultCtor]
	interface ScanImage
	{
		// -(instancetype)initWithData:(NSData *)data fileType:(ImageFileType)fileType sourceType:(ImageSourceType)sourceType;
		[Export ("initWithData:fileType:sourceType:")]
		IntPtr Constructor (NSData data, ImageFileType fileType, ImageSourceType sourceType);

		// @property (readonly) NSImage *platformImage;
		[Export ("platformImage")]
		NSImage PlatformImage { get; }
	}
}
