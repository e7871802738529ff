using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Pdsmq.PCL.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Pdsmq.PCL.Properties.Resources", typeof(Resources).GetTypeInfo().Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Arg1IsLessThanTheMinimumValueOfArg2 => ResourceManager.GetString("Arg1IsLessThanTheMinimumValueOfArg2", resourceCulture);
        internal static string Arg1IsNotRootPath => ResourceManager.GetString("Arg1IsNotRootPath", resourceCulture);
        internal static string Arg1IsNotSupportedScheme => ResourceManager.GetString("Arg1IsNotSupportedScheme", resourceCulture);
        internal static string Arg1IsNotValidEncodingScheme => ResourceManager.GetString("Arg1IsNotValidEncodingScheme", resourceCulture);
        internal static string Arg1IsNotValidKey => ResourceManager.GetString("Arg1IsNotValidKey", resourceCulture);
        internal static string Arg1IsNotValidValue => ResourceManager.GetString("Arg1IsNotValidValue", resourceCulture);
        internal static string Arg1IsOutsideValidRangeOfArg2ToArg3 => ResourceManager.GetString("Arg1IsOutsideValidRangeOfArg2ToArg3", resourceCulture);
        internal static string Arg1IsRelativeUri => ResourceManager.GetString("Arg1IsRelativeUri", resourceCulture);
        internal static string ArgumentCannotBeGreaterThanBaseline => ResourceManager.GetString("ArgumentCannotBeGreaterThanBaseline", resourceCulture);
        internal static string ArgumentCannotBeNegative => ResourceManager.GetString("ArgumentCannotBeNegative", resourceCulture);
        internal static string ArgumentIsNullEmptyOrWhiteSpace => ResourceManager.GetString("ArgumentIsNullEmptyOrWhiteSpace", resourceCulture);
        internal static string AuthTokenInvalidOrNoAccess => ResourceManager.GetString("AuthTokenInvalidOrNoAccess", resourceCulture);
        internal static string CannotCompressUnencodedString => ResourceManager.GetString("CannotCompressUnencodedString", resourceCulture);
        internal static string ContainsOneOrMoreDuplicateKeysArg1 => ResourceManager.GetString("ContainsOneOrMoreDuplicateKeysArg1", resourceCulture);
        internal static string DefaultRetryStrategyMappingNotFound => ResourceManager.GetString("DefaultRetryStrategyMappingNotFound", resourceCulture);
        internal static string DefaultRetryStrategyNotFound => ResourceManager.GetString("DefaultRetryStrategyNotFound", resourceCulture);
        internal static string EmptyCollectionIsNotAllowed => ResourceManager.GetString("EmptyCollectionIsNotAllowed", resourceCulture);
        internal static string EmptyStringIsNotAllowed => ResourceManager.GetString("EmptyStringIsNotAllowed", resourceCulture);
        internal static string ExceptionRetryManagerAlreadySet => ResourceManager.GetString("ExceptionRetryManagerAlreadySet", resourceCulture);
        internal static string ExceptionRetryManagerNotSet => ResourceManager.GetString("ExceptionRetryManagerNotSet", resourceCulture);
        internal static string ExhaustedRetriesAttemptsArg1 => ResourceManager.GetString("ExhaustedRetriesAttemptsArg1", resourceCulture);
        internal static string InternalErrorUnrecognizedValueArg1 => ResourceManager.GetString("InternalErrorUnrecognizedValueArg1", resourceCulture);
        internal static string ListMustContainAtLeastOneDictionary => ResourceManager.GetString("ListMustContainAtLeastOneDictionary", resourceCulture);
        internal static string MaximumNoOfMessagesExceeded => ResourceManager.GetString("MaximumNoOfMessagesExceeded", resourceCulture);
        internal static string MessagesMustNotBeNullEmptyOrWhiteSpace => ResourceManager.GetString("MessagesMustNotBeNullEmptyOrWhiteSpace", resourceCulture);
        internal static string NoProjectWithIdArg1Found => ResourceManager.GetString("NoProjectWithIdArg1Found", resourceCulture);
        internal static string NoQueueWithNameArg1Found => ResourceManager.GetString("NoQueueWithNameArg1Found", resourceCulture);
        internal static string Null => ResourceManager.GetString("Null", resourceCulture);
        internal static string OneOrMoreElementsIsNull => ResourceManager.GetString("OneOrMoreElementsIsNull", resourceCulture);
        internal static string OneOrMoreElementsIsNullEmptyOrWhiteSpace => ResourceManager.GetString("OneOrMoreElementsIsNullEmptyOrWhiteSpace", resourceCulture);
        internal static string PreviouslyBoundTopicArg1CannotBeChangedToFormatArg2 => ResourceManager.GetString("PreviouslyBoundTopicArg1CannotBeChangedToFormatArg2", resourceCulture);
        internal static string ProductNameTokenIsBlank => ResourceManager.GetString("ProductNameTokenIsBlank", resourceCulture);
        internal static string ProjectArg1AlreadyExists => ResourceManager.GetString("ProjectArg1AlreadyExists", resourceCulture);
        internal static string ProjectIdEmptyOrWhiteSpace => ResourceManager.GetString("ProjectIdEmptyOrWhiteSpace", resourceCulture);
        internal static string ProjectIdIsEmptyOrWhiteSpace => ResourceManager.GetString("ProjectIdIsEmptyOrWhiteSpace", resourceCulture);
        internal static string ProjectNameArg1IsEmptyTooLongOrInvalid => ResourceManager.GetString("ProjectNameArg1IsEmptyTooLongOrInvalid", resourceCulture);
        internal static string QueueNamedArg1AlreadyExists => ResourceManager.GetString("QueueNamedArg1AlreadyExists", resourceCulture);
        internal static string QueueNameEmptyOrWhiteSpace => ResourceManager.GetString("QueueNameEmptyOrWhiteSpace", resourceCulture);
        internal static string QueueNameIsEmptyOrWhiteSpace => ResourceManager.GetString("QueueNameIsEmptyOrWhiteSpace", resourceCulture);
        internal static string QueueNameRejectedByServer => ResourceManager.GetString("QueueNameRejectedByServer", resourceCulture);
        internal static string RetryLimitExceeded => ResourceManager.GetString("RetryLimitExceeded", resourceCulture);
        internal static string RetryStrategyNotFound => ResourceManager.GetString("RetryStrategyNotFound", resourceCulture);
        internal static string StampEventRequiresNonNullSubsession => ResourceManager.GetString("StampEventRequiresNonNullSubsession", resourceCulture);
        internal static string StartAndEndAreIdentical => ResourceManager.GetString("StartAndEndAreIdentical", resourceCulture);
        internal static string StringCannotBeEmpty => ResourceManager.GetString("StringCannotBeEmpty", resourceCulture);
        internal static string TaskCannotBeNull => ResourceManager.GetString("TaskCannotBeNull", resourceCulture);
        internal static string TaskMustBeScheduled => ResourceManager.GetString("TaskMustBeScheduled", resourceCulture);
        internal static string UnbalancedParensInComment => ResourceManager.GetString("UnbalancedParensInComment", resourceCulture);
        internal static string UnrecognizedFormatOrInvalidChars => ResourceManager.GetString("UnrecognizedFormatOrInvalidChars", resourceCulture);
        internal static string UnrecognizedValueArg1ForTypeArg2 => ResourceManager.GetString("UnrecognizedValueArg1ForTypeArg2", resourceCulture);
    }
}
