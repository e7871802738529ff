using System;

using Foundation;
using ObjCRuntime;

namespace RalmeZo
{
    // @interface OCRJobBuilder : NSObject
    [BaseType(typeof (NSObject))]
    [DisableDefaultCtor]
    interface OCRJobBuilder
    {
        // - (instancetype)initWithConfig:(OCRConfig *)config;
        [Export("initWithConfig:")]
        IntPtr Constructor(OCRConfig config);

        // - (void)addFile:(NSString *)imgPath;
        [Export("addFile:")]
        void AddFile(string imgPath);

        // - (void)addFiles:(NSArray *)imgsPathArray;
        [Export("addFiles:")]
        void AddFiles(string[] imgsPathArray);

        // - (OCRJob *)build;
        [Export("build")]
        OCRJob Build();
    }
}
