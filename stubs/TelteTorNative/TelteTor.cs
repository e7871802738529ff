// Stand-in for the native document-classification framework that TelteTor binds: its
// Objective-C classes as the binding messages them, keeping what they are given. The framework's
// classifier is not here; the tasks keep their completion blocks.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using LibObjc;

namespace TelteTorNative
{
    /// <summary>
    /// Registers Objective-C classes under the names the binding messages. Each init selector
    /// stores its arguments in fields, and the matching getters return them. Result arrays are
    /// copied on init. Tasks copy and keep the completion block they are given, and nothing here
    /// runs it. The logger is one lazily made instance that records only a started flag and a
    /// configuration object.
    /// </summary>
    [ObjCClass("PPBoundingBox")]
    internal class PPBoundingBox
    {
        private double _centerX, _centerY, _width, _height;

        [ObjCSelector("initWithCenterX:centerY:width:height:")]
        private void Init(double centerX, double centerY, double width, double height)
        {
            _centerX = centerX;
            _centerY = centerY;
            _width = width;
            _height = height;
        }

        /// <summary>The origin is the centre less half the size.</summary>
        [ObjCSelector("toCGRect")]
        private CGRect ToCGRect() => new CGRect(_centerX - _width / 2, _centerY - _height / 2, _width, _height);

        [ObjCSelector("centerX")] private double CenterX() => _centerX;
        [ObjCSelector("centerY")] private double CenterY() => _centerY;
        [ObjCSelector("width")] private double Width() => _width;
        [ObjCSelector("height")] private double Height() => _height;
    }

    /// <summary>A type with a confidence: PPDocumentClass and PPDocumentOrientation.</summary>
    internal class TypeWithConfidence
    {
        private long _type;
        private double _confidence;

        [ObjCSelector("initWithType:confidence:")]
        private void Init(long type, double confidence)
        {
            _type = type;
            _confidence = confidence;
        }

        [ObjCSelector("type")] private long Type() => _type;
        [ObjCSelector("confidence")] private double Confidence() => _confidence;
    }

    [ObjCClass("PPDocumentClass")]
    internal class PPDocumentClass : TypeWithConfidence { }

    [ObjCClass("PPDocumentOrientation")]
    internal class PPDocumentOrientation : TypeWithConfidence { }

    [ObjCClass("PPDocumentClassificationResult")]
    internal class PPDocumentClassificationResult
    {
        private NSArray _classes = new NSArray(), _orientations = new NSArray();

        /// <summary>Keeps copies of the arrays, which the caller releases after the call.</summary>
        [ObjCSelector("initWithClasses:Orientations:")]
        private void Init(NSArray classes, NSArray orientations)
        {
            _classes = NSArray.FromNSObjects(classes.ToArray());
            _orientations = NSArray.FromNSObjects(orientations.ToArray());
        }

        [ObjCSelector("classes")] private NSArray Classes() => _classes;
        [ObjCSelector("orientations")] private NSArray Orientations() => _orientations;
    }

    [ObjCClass("PPFilenameSuggestionResult")]
    internal class PPFilenameSuggestionResult
    {
        private NSArray _suggestedFilenames = new NSArray();

        [ObjCSelector("initWithSuggestedFilenames:")]
        private void Init(NSArray suggestedFilenames) => _suggestedFilenames = NSArray.FromNSObjects(suggestedFilenames.ToArray());

        [ObjCSelector("suggestedFilenames")] private NSArray SuggestedFilenames() => _suggestedFilenames;
    }

    [ObjCClass("PPSuggestedFilename")]
    internal class PPSuggestedFilename { }

    /// <summary>An operation's completion block, copied when it is set.</summary>
    internal class TaskWithCompletion
    {
        private IntPtr _taskCompletion;

        [ObjCSelector("taskCompletion")] private IntPtr TaskCompletion() => _taskCompletion;

        [ObjCSelector("setTaskCompletion:")]
        private void SetTaskCompletion(IntPtr block) => _taskCompletion = Runtime.BlockCopy(block);
    }

    [ObjCClass("PPDocumentClassificationTask")]
    internal class PPDocumentClassificationTask : TaskWithCompletion { }

    [ObjCClass("PPFilenameSuggestionTask")]
    internal class PPFilenameSuggestionTask : TaskWithCompletion { }

    [ObjCClass("PPLoggerConfiguration")]
    internal class PPLoggerConfiguration { }

    [ObjCClass("PPLogger")]
    internal class PPLogger
    {
        private static readonly Lazy<NSObject> Default = new Lazy<NSObject>(() => Runtime.Create<NSObject>(new PPLogger(), "PPLogger"));

        private NSObject _configuration = Runtime.Create<NSObject>(new PPLoggerConfiguration(), "PPLoggerConfiguration");
        private bool _started;

        [ObjCSelector("defaultLogger")] private static NSObject DefaultLogger() => Default.Value;
        [ObjCSelector("start")] private void Start() => _started = true;
        [ObjCSelector("stop")] private void Stop() => _started = false;
        [ObjCSelector("isStarted")] private bool IsStarted() => _started;
        [ObjCSelector("configuration")] private NSObject Configuration() => _configuration;
        [ObjCSelector("setConfiguration:")] private void SetConfiguration(NSObject configuration) => _configuration = configuration;
    }
}
