/*
 * Binds the native OCRHandler class to C# so that each method calls the Objective-C selector named
 * in its Export attribute. Through it a caller runs a built OCRJob, checks it first if needed,
 * reads progress as an int, cancels, and turns an OCRStatus into a message string.
 */
using Foundation;
using ObjCRuntime;

namespace RalmeZo
{
    // @interface OCRHandler : NSObject
    [BaseType(typeof (NSObject))]
    interface OCRHandler {
        // - (void)doOCR:(OCRJob *)job;
        [Export("doOCR:")]
        void DoOCR(OCRJob job);

        // - (int)getOCRProgress;
        [Export("getOCRProgress")]
        int GetOCRProgress();

        // - (OCRAutoOrientStatus)doOCRAutoOrient:(NSObject *)job;
        [Export("doOCRAutoOrient:")]
        OCRAutoOrientStatus DoOCRAutoOrient (NSObject job);

        // - (void)cancelOCR;
        [Export("cancelOCR")]
        void CancelOCR();

        // - (OCRJobValidationStatus)validateOCRJob:(OCRJob *)job;
        [Export("validateOCRJob:")]
        OCRJobValidationStatus ValidateOCRJob(OCRJob job);

        // - (NSString *)getMessageFromStatusCode:(OCRStatus)status;
        [Export("getMessageFromStatusCode:")]
        string GetMessageFromStatusCode(OCRStatus status);

        /// <summary>
        /// The parameter is typed NSObject, so the compiler accepts any object here, not just an
        /// OCRListener implementation.
        /// </summary>
        [Export("setDelegate:")]
        void SetDelegate(NSObject @delegate);

    }
}
