/*
 * Maps the scan capability, job and eSCL values onto XmlSerializer types. Enums write their member
 * names, or their XmlEnum text, as is, and small classes carry an element's text and an optional
 * attribute. Types in different schema namespaces stay distinct even when they share members; for
 * example, JobJobState and JobState both list Processing, Completed and Canceled.
 */
namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    // Scan job manifest (cnx/scan) values that the scan caps, settings, status and job documents carry.

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum GrayRendering {
        NTSC,
        GrayCcd,
        GrayCcdEmulated,
        Red,
        Green,
        Blue,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum AdfOption {
        Duplex,
        DetectPaperLoaded,
        SelectSinglePage,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum BitDepth {
        /// <summary>
        /// XmlEnum writes 1 or 8, while the underlying values are 0 and 1, so casting to int does
        /// not give the bit depth.
        /// </summary>
        [XmlEnum("1")]
        Item1,
        [XmlEnum("8")]
        Item8,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum InputSource {
        Platen,
        Adf,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum Justification {
        Left,
        Center,
        Right,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum AdfState {
        Empty,
        Loaded,
        FeedingPaper,
        Scanning,
        Jammed,
        PickFailure,
        CoverOpen,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum ImageOrientation {
        Normal,
        Rotate90,
        Rotate180,
        Rotate270,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum InputSourceOption {
        Preview,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum ImageTransform {
        Rotate,
        Mirror,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum Button {
        Scan,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public enum UserReadyToScan {
        Ready,
    }

    // Job documents (ledm/jobs)

    [XmlType(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/ledm/jobs/2009/04/30")]
    public enum JobJobState {
        /// <summary>
        /// AnonymousType binds this enum inline to its element in the jobs namespace rather than as
        /// a named schema type.
        /// </summary>
        Processing,
        Completed,
        Canceled,
        Failed,
    }

    [XmlType(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/ledm/jobs/2009/04/30")]
    public enum JobJobCategory {
        Scan,
        Copy,
        Print,
        Fax,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/jobs/2009/04/30")]
    public enum JobSources {
        userIO,
        network,
    }

    // eSCL (escl and pwg semantic model) values

    [XmlType(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public enum IntentType {
        Document,
        TextAndGraphic,
        Photo,
        Preview,
        Object,
        BusinessCard,
    }

    [XmlType(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public enum AutoColorDetectionMode {
        Detect,
    }

    [XmlType(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public enum StateType {
        Enabled,
        Disabled,
    }

    [XmlType(AnonymousType=true, Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    public class ContentTypeEscl {
        /// <summary>
        /// Qualified form makes the MustHonor attribute carry the pwg namespace instead of being
        /// written without one.
        /// </summary>
        [XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool MustHonor;

        /// <summary>
        /// XmlSerializer writes MustHonor only when this flag is true and sets the flag when the
        /// attribute is read, so setting MustHonor alone emits nothing; XmlIgnore keeps the flag
        /// itself out of the XML.
        /// </summary>
        [XmlIgnore()]
        public bool MustHonorSpecified;

        /// <summary>
        /// XmlText makes this string the element's text content, beside the MustHonor attribute.
        /// </summary>
        [XmlText()]
        public string Value;
    }

    [XmlType(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class PlatenType {
        public InputSourceCapsType PlatenInputCaps;
    }

    [XmlType(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class CameraType {
    }

    [XmlType(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    public enum JobState {
        Pending,
        Processing,
        ProcessingStopped,
        Canceled,
        Aborted,
        Completed,
    }

    [XmlType(AnonymousType=true, Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    public class JobUuid {
        [XmlText()]
        public string Value;
    }

    [XmlType(AnonymousType=true, Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    public class ImagesToTransfer {
        /// <summary>
        /// The element text is parsed as an int, so non-numeric text makes deserialization throw,
        /// and an unset value writes 0.
        /// </summary>
        [XmlText()]
        public int Value;
    }

    [XmlType(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    public class RetryInfo {
    }

    /// <summary>
    /// IncludeInSchema=false keeps this enum out of any schema that XmlSerializer exports.
    /// </summary>
    [XmlType(IncludeInSchema=false)]
    public enum ItemChoiceType3 {
        ConsoleId,
        CoverId,
        InputChannelId,
        InputTrayId,
        InterfaceId,
        InterpreterId,
        MarkerId,
        MediaPathId,
        OutputTrayId,
        ScannerId,
        SubunitId,
    }

    [XmlType(Namespace="http://schemas.hp.com/imaging/httpdestination/2011/10/13")]
    public enum HttpMethodType {
        /// <summary>
        /// Members are capitalized, so the text must be Post or Put, unlike the lowercase Method
        /// enum of the resource map.
        /// </summary>
        Post,
        Put,
    }
}
