/*
 * Declares Objective-C binding contracts for the iOS binding generator: each BaseType interface
 * becomes an NSObject-derived class whose members call the selector named in its Export attribute,
 * and the two delegates type completion callbacks that receive a result and an NSError.
 */
using System;

using CoreGraphics;
using Foundation;
using ObjCRuntime;

using TelteTor;

namespace TelteTor
{
	delegate void PPDocumentClassificationTaskCompletion (PPDocumentClassificationResult result, NSError error);

	[BaseType(typeof(NSObject))]
	interface PPBoundingBox
	{
		/// <summary>
		/// Returning IntPtr from Constructor is the binding convention for an Objective-C init
		/// selector; the generator exposes it as a C# constructor.
		/// </summary>
		[Export ("initWithCenterX:centerY:width:height:")]
		IntPtr Constructor (double centerX, double centerY, double width, double height);

		[Export ("toCGRect")]
		CGRect ToCGRect ();

		[Export ("centerX")]
		double CenterX { get; }

		[Export ("centerY")]
		double CenterY { get; }

		[Export ("height")]
		double Height { get; }

		[Export ("width")]
		double Width { get; }
	}
}

namespace TelteTor
{
	delegate void PPFilenameSuggestionTaskCompletion (PPFilenameSuggestionResult result, NSError error);

	[BaseType (typeof(NSObject))]
	interface PPDocumentClass
	{
		[Export ("initWithType:confidence:")]
		IntPtr Constructor (PPDocumentClassEnum type, double confidence);

		[Export ("confidence")]
		double Confidence { get; }

		[Export ("type")]
		PPDocumentClassEnum Type { get; }
	}
}
