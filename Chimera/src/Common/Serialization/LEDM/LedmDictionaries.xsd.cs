namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", IsNullable=false)]
    public enum KnownResults {
        
        AbortComplete,
        
        AbortInProgress,
        
        AerosolFailure,
        
        AttributeDoesNotExist,
        
        AuthMethodNotSupported,
        
        AuthenticationRequired,
        
        AuthenticationFailure,
        
        AuthenticationError,
        
        AuthSASLMechNotSupported,
        
        BlankPassword,
        
        ChannelPrivacyRequired,
        
        ClientTimeExceeded,
        
        CommunicationError,
        
        DatabaseNotAlphabetized,
        
        DataValidationError,
        
        DecompressError,
        
        DuplexPrintingNotSupported,
        
        DuplicateEntry,
        
        ElectricalFailure,
        
        EmailAddressNotFound,
        
        Failed,
        
        FaxNumberNotFound,
        
        FolderDoesNotExist,
        
        FolderIsNotAccessible,
        
        FunctionInvoked,
        
        GeneralSMTPError,
        
        IncompatibleValues,
        
        InsufficientResources,
        
        InitializationFailed,
        
        InternalError,
        
        InvalidArgument,
        
        InvalidBindMethod,
        
        InvalidBlob,
        
        InvalidCredentials,
        
        InvalidEmailAttribute,
        
        InvalidFaxAttribute,
        
        InvalidFileFormat,
        
        InvalidFunction,
        
        InvalidKey,
        
        InvalidNameAttribute,
        
        InvalidObject,
        
        InvalidOperation,
        
        InvalidPassword,
        
        InvalidRequest,
        
        InvalidSearchRoot,
        
        InvalidService,
        
        InvalidUsername,
        
        InvalidUserPrivileges,
        
        InvalidValue,
        
        MalformedTicket,
        
        MediaSizeMismatch,
        
        MediaTypeMismatch,
        
        MediaUpsideDown,
        
        MemoryError,
        
        MissingElements,
        
        NetworkError,
        
        NoAttributesValues,
        
        NoBlobFound,
        
        NoEntriesFound,
        
        NoPrivateChannelAvail,
        
        NoUpdateFound,
        
        NoResponse,
        
        NotAPrivateChannel,
        
        OperationCacheExpired,
        
        OperationCompleted,
        
        OperationDenied,
        
        OperationExpired,
        
        OperationIDUnknown,
        
        OperationInProgress,
        
        OperationInvalidParameter,
        
        OperationInvalidValue,
        
        OperationNotImplemented,
        
        OperationUnexpectedError,
        
        OperationUnknownParameter,
        
        OutOfMemory,
        
        PreviousFailure,
        
        ProtocolError,
        
        ReadOnly,
        
        RequiresSSLConnection,
        
        ReplicationAborted,
        
        ReplicationCompleted,
        
        ReplicationInProgress,
        
        SearchCallTimeOut,
        
        ServerBusy,
        
        ServerNotAvailable,
        
        Success,
        
        TicketOverflow,
        
        TimedOut,
        
        TimeoutError,
        
        TooBusy,
        
        UnableToConnect,
        
        UnableToLogon,
        
        UnableToLogoff,
        
        UnableToRead,
        
        UnableToWrite,
        
        UnexpectedFailure,
        
        Unknown,
        
        UnknownElements,
        
        UnknownFailure,
        
        Unsupported,
        
        UserAuthToSMTPGatewayFailure,
        
        [System.Xml.Serialization.XmlEnumAttribute("DecompressError")]
        DecompressError1,
        
        [System.Xml.Serialization.XmlEnumAttribute("InvalidBlob")]
        InvalidBlob1,
        
        [System.Xml.Serialization.XmlEnumAttribute("NetworkError")]
        NetworkError1,
        
        [System.Xml.Serialization.XmlEnumAttribute("NoBlobFound")]
        NoBlobFound1,
        
        [System.Xml.Serialization.XmlEnumAttribute("NoUpdateFound")]
        NoUpdateFound1,
        
        [System.Xml.Serialization.XmlEnumAttribute("PreviousFailure")]
        PreviousFailure1,
        
        [System.Xml.Serialization.XmlEnumAttribute("ProtocolError")]
        ProtocolError1,
    }
}
