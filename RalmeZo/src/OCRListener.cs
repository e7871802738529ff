/*
 * Binds a native protocol whose one required method, marked Abstract, receives an OCRStatus
 * through the didFinishOCROperation: selector.
 */
using Foundation;
using ObjCRuntime;

namespace RalmeZo
{
    [Protocol]
    [BaseType(typeof(NSObject))]
    interface OCRListener
    {
        // @required - (void)didFinishOCROperation:(OCRStatus)status;
        [Abstract]
        [Export("didFinishOCROperation:")]
        void DidFinishOCROperation(OCRStatus status);
    }
}
