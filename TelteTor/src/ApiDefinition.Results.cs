/*
 * Xamarin binding definitions for the native result classes: each interface maps an Objective-C
 * NSObject subclass, and each Export names the selector that its constructor or read-only property
 * calls. A classification result carries arrays of document classes and orientations, and each
 * orientation holds a type with a confidence. A filename suggestion result carries suggested
 * filenames, whose class binds no members.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace TelteTor
{
	// @interface PPDocumentClassificationResult : NSObject
	[BaseType (typeof(NSObject))]
	interface PPDocumentClassificationResult
	{
		[Export ("initWithClasses:Orientations:")]
		IntPtr Constructor (PPDocumentClass[] classes, PPDocumentOrientation[] orientations);

		[Export ("classes")]
		PPDocumentClass[] Classes { get; }

		[Export ("orientations")]
		PPDocumentOrientation[] Orientations { get; }
	}

	// @interface PPDocumentOrientation : NSObject
	[BaseType (typeof(NSObject))]
	interface PPDocumentOrientation
	{
		[Export ("initWithType:confidence:")]
		IntPtr Constructor (PPDocumentOrientationEnum type, double confidence);

		[Export ("confidence")]
		double Confidence { get; }

		[Export ("type")]
		PPDocumentOrientationEnum Type { get; }
	}

	// @interface PPFilenameSuggestionResult : NSObject
	[BaseType (typeof(NSObject))]
	interface PPFilenameSuggestionResult
	{
		[Export ("initWithSuggestedFilenames:")]
		IntPtr Constructor (PPSuggestedFilename[] suggestedFilenames);

		[Export ("suggestedFilenames")]
		PPSuggestedFilename[] SuggestedFilenames { get; }
	}

	// @interface PPSuggestedFilename : NSObject
	[BaseType (typeof(NSObject))]
	interface PPSuggestedFilename
	{
	}
}
