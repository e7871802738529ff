using ObjCRuntime;
using Foundation;

namespace RalmeZo
{
    // @interface OCRJob : NSObject
    [BaseType(typeof (NSObject))]
    [DisableDefaultCtor]
	interface OCRJob {}
}
