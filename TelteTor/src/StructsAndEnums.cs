/*
 * C# mirrors of two native NSInteger enums, hence long; values count up from zero as listed.
 */
namespace TelteTor
{
	// typedef NS_ENUM(NSInteger, PPDocumentClassEnum)
	public enum PPDocumentClassEnum : long
	{
		Unknown = 0,
		Receipt,
		Invoice,
		BusinessCard,
		Letter,
		Form,
		Photo
	}

	// typedef NS_ENUM(NSInteger, PPDocumentOrientationEnum)
	public enum PPDocumentOrientationEnum : long
	{
		Up = 0,
		Right,
		Down,
		Left
	}
}
