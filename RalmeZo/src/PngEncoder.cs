using System;
using ObjCRuntime;
using Foundation;

namespace RalmeZo
{
    // @interface PngEncoder : NSObject <EncoderProtocol>
    [BaseType (typeof (NSObject))]
    interface PngEncoder : IEncoderProtocol
    {
        // - (instancetype)initWithScanImageAndProperties:(ScanImage *)image :(int)pngCompressionLevel;
        [Export("initWithScanImageAndProperties::")]
        IntPtr Constructor(ScanImage image, int pngCompressionLevel);

        // - (NSData *)Encode;
        [Export("Encode")]
        NSData Encode ();

        // - (void)Encode:(NSFileHandle *)fileHandle;
        [Export("Encode:")]
        void Encode (NSFileHandle fileHandle);
    }
}
