/*
 * Describes the XML bodies of the wscn scan service for XmlSerializer. CreateScanJobRequest nests
 * a ScanTicketType that gathers the job description, document parameters, a retrieve timeout and
 * manufacturing options. The response returns a JobId and JobToken, the same pair
 * RetrieveImageRequest carries, while CancelJobRequest names the job by JobId alone.
 * ScannerConfigurationType and ScannerStatusType describe capabilities per input and the current
 * state. Root classes carry the namespace, but every field is marked Unqualified, so child
 * elements are written without one.
 */
namespace Chimera.Common.Serialization.SoapScan {
    using System.Xml.Schema;
    using System.Xml.Serialization;

    // Requests, responses and element types of the wscn scan service (port 8289): the scan ticket
    // sent with CreateScanJobRequest, the job id and token it returns, RetrieveImageRequest and
    // CancelJobRequest, and the ScannerConfiguration/ScannerStatus of GetScannerElements.

    [XmlType(AnonymousType=true, Namespace="http://tempuri.org/wscn.xsd")]
    [XmlRoot(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
    public partial class CreateScanJobRequest {

        /// <summary>
        /// Unqualified form writes ScanIdentifier with no namespace under the namespaced root; a
        /// null string here or in DestinationToken leaves that element out.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string ScanIdentifier;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string DestinationToken;

        /// <summary>
        /// A null ticket writes a request with no ScanTicket element at all.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanTicketType ScanTicket;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    [XmlRoot(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
    public partial class CreateScanJobResponseType {

        /// <summary>
        /// A uint has no Specified flag, so JobId is always written and reads as 0 when the element
        /// is absent.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public uint JobId;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string JobToken;
    }

    [XmlType(AnonymousType=true, Namespace="http://tempuri.org/wscn.xsd")]
    [XmlRoot(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
    public partial class RetrieveImageRequest {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public uint JobId;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string JobToken;

        /// <summary>
        /// A null DocumentDescription omits the element, leaving only JobId and JobToken in the
        /// request.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DocumentDescriptionType DocumentDescription;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class DocumentDescriptionType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string DocumentName;
    }

    [XmlType(AnonymousType=true, Namespace="http://tempuri.org/wscn.xsd")]
    [XmlRoot(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
    public partial class CancelJobRequest {

        /// <summary>
        /// Only the id is sent; cancel carries no JobToken, unlike retrieve.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public uint JobId;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    [XmlRoot(Namespace="http://tempuri.org/wscn.xsd", IsNullable=false)]
    public partial class CancelRequestResponseType {
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScanTicketType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public JobDescriptionType JobDescription;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ActualDocumentParametersType DocumentParameters;

        /// <summary>
        /// An int with no Specified flag is always written, so a ticket built without setting this
        /// sends 0.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int RetrieveImageTimeout;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanManufacturingParametersType ScanManufacturingParameters;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class JobDescriptionType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string JobName;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string JobOriginatingUserName;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string JobInformation;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ActualDocumentParametersType {

        /// <summary>
        /// Format, InputSource and ContentType are non-nullable enums, so an unset
        /// ActualDocumentParametersType still sends jfif, Platen and Auto, plus 0 for both integer
        /// fields.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanDocumentFormat Format;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int CompressionQualityFactor;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int ImagesToTransfer;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanInputSource InputSource;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ContentType ContentType;

        /// <summary>
        /// InputSize, Exposure and MediaSides are references, so leaving any of them null drops
        /// that whole element from the ticket.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DocumentInputSizeType InputSize;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanExposureOverrideType Exposure;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public MediaSidesOverrideType MediaSides;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ScanDocumentFormat {
        jfif,
        dib,
        raw,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ScanInputSource {
        Platen,
        ADF,
        ADFDuplex,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ContentType {
        Auto,
        Document,
        Photo,
        Object3D,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class DocumentInputSizeType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool DocumentSizeAutoDetect;

        /// <summary>
        /// DocumentSizeAutoDetect is always written beside InputMediaSize, and nothing here ties
        /// the two, so a fixed size can go out with auto-detect set to true.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType InputMediaSize;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class DimensionsOverrideType {

        /// <summary>
        /// This Width and Height pair is reused for input size, resolution and minimum and maximum
        /// sizes, and the element name comes from the field; a Resolution of 300 by 300 writes
        /// Resolution containing Width 300 and Height 300.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int Width;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int Height;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScanExposureOverrideType {

        /// <summary>
        /// AutoExposure is always sent, and ExposureSettings is sent whenever that object is set,
        /// whatever AutoExposure holds.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool AutoExposure;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ExposureSettingsOverrideType ExposureSettings;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ExposureSettingsOverrideType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int Contrast;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class MediaSidesOverrideType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public MediaSideOverrideType MediaFront;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class MediaSideOverrideType {

        /// <summary>
        /// Written as a ColorEntryType name, so an unset MediaSideOverrideType sends
        /// BlackandWhite1, the zero member.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ColorEntryType ColorProcessing;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType Resolution;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanRegionOverrideType ScanRegion;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ColorEntryType {
        BlackandWhite1,
        GrayScale8,
        RGB24,
        RGB48,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScanRegionOverrideType {

        /// <summary>
        /// All four region ints are always written, so an unset region sends 0 for both offsets and
        /// both sizes.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int ScanRegionXOffset;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int ScanRegionYOffset;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int ScanRegionWidth;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public int ScanRegionHeight;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScanManufacturingParametersType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ImageProcessingRemoveType ImageProcessingRemoval;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ImageProcessingRemoveType {
        /// <summary>
        /// This is the only member, so ImageProcessingRemoval is always sent as removeNone.
        /// </summary>
        removeNone,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScannerConfigurationType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DeviceSettingsType DeviceSettings;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public PlatenConfigurationType Platen;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ADFConfigurationType ADF;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class DeviceSettingsType {

        /// <summary>
        /// Repeated FormatSupported elements fill this array in document order; a value other than
        /// jfif, dib or raw makes the whole response fail to deserialize.
        /// </summary>
        [XmlElement("FormatSupported", Form=XmlSchemaForm.Unqualified)]
        public ScanDocumentFormat[] FormatSupported;

        [XmlElement("ContentSupported", Form=XmlSchemaForm.Unqualified)]
        public ContentType[] ContentSupported;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool DocumentSizeAutoDetectSupported;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class PlatenConfigurationType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool FlatbedSupported;

        /// <summary>
        /// Held as strings rather than ColorEntryType, so any color text the scanner reports is
        /// read without enum checks.
        /// </summary>
        [XmlElement("ColorSupported", Form=XmlSchemaForm.Unqualified)]
        public string[] ColorSupported;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType PlatenOpticalResolution;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType PlatenMinimumSize;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType PlatenMaximumSize;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ADFConfigurationType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool ADFSupported;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool ADFSupportsDuplex;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType ADFOpticalResolution;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType ADFMinimumSize;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public DimensionsOverrideType ADFMaximumSize;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScannerStatusType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScannerStateType ScannerState;

        /// <summary>
        /// A single element holds one reason per status, and its text must match one of the listed
        /// names.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScannerStateReasonsType ScannerStateReason;

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public ScanToStatusType ScanToStatus;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ScannerStateType {
        Idle,
        Processing,
        Stopped,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum ScannerStateReasonsType {
        None,
        AttentionRequired,
        Busy,
        Calibrating,
        CoverOpen,
        InputTrayEmpty,
        InternalStorageFull,
        LampError,
        LampWarming,
        MediaJam,
        MediaMispick,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScanToStatusType {

        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public string ScanIdentifier;

        /// <summary>
        /// Read as an xs:boolean, so true, false, 1 and 0 are accepted, and other text fails.
        /// </summary>
        [XmlElement(Form=XmlSchemaForm.Unqualified)]
        public bool PaperInADF;
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public partial class ScannerInfoType {
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum JobStateType {
        Pending,
        Processing,
        Completed,
        Canceled,
        Aborted,
    }

    [XmlType(Namespace="http://tempuri.org/wscn.xsd")]
    public enum JobStateReasonsType {
        None,
    }
}
