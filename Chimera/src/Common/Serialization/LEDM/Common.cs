namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class AdfDuplexer {
        private string adfDuplexMaxWidthField;
        private string adfDuplexMaxHeightField;

        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string AdfDuplexMaxWidth {
            get {
                return this.adfDuplexMaxWidthField;
            }
            set {
                this.adfDuplexMaxWidthField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string AdfDuplexMaxHeight {
            get {
                return this.adfDuplexMaxHeightField;
            }
            set {
                this.adfDuplexMaxHeightField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class DeviceRequestedScan {
        
        private Button buttonField;
        private bool buttonFieldSpecified;
        
        private string destinationUrlField;
        
        public Button Button {
            get {
                return this.buttonField;
            }
            set {
                this.buttonField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ButtonSpecified {
            get {
                return this.buttonFieldSpecified;
            }
            set {
                this.buttonFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string DestinationUrl {
            get {
                return this.destinationUrlField;
            }
            set {
                this.destinationUrlField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class InputSourceCaps {
        
        private string minWidthField;
        
        private string minHeightField;
        
        private string maxWidthField;
        
        private string maxHeightField;
        
        private string riskyLeftMarginField;
        
        private string riskyRightMarginField;
        
        private string riskyTopMarginField;
        
        private string riskyBottomMarginField;
        
        private string minResolutionField;
        
        private string maxOpticalXResolutionField;
        
        private string maxOpticalYResolutionField;
        
        private Resolution[] supportedResolutionsField;
        
        private InputSourceOption[] inputSourceOptionsField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinWidth {
            get {
                return this.minWidthField;
            }
            set {
                this.minWidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinHeight {
            get {
                return this.minHeightField;
            }
            set {
                this.minHeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxWidth {
            get {
                return this.maxWidthField;
            }
            set {
                this.maxWidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxHeight {
            get {
                return this.maxHeightField;
            }
            set {
                this.maxHeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyLeftMargin {
            get {
                return this.riskyLeftMarginField;
            }
            set {
                this.riskyLeftMarginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyRightMargin {
            get {
                return this.riskyRightMarginField;
            }
            set {
                this.riskyRightMarginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyTopMargin {
            get {
                return this.riskyTopMarginField;
            }
            set {
                this.riskyTopMarginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyBottomMargin {
            get {
                return this.riskyBottomMarginField;
            }
            set {
                this.riskyBottomMarginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinResolution {
            get {
                return this.minResolutionField;
            }
            set {
                this.minResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxOpticalXResolution {
            get {
                return this.maxOpticalXResolutionField;
            }
            set {
                this.maxOpticalXResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxOpticalYResolution {
            get {
                return this.maxOpticalYResolutionField;
            }
            set {
                this.maxOpticalYResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Resolution[] SupportedResolutions {
            get {
                return this.supportedResolutionsField;
            }
            set {
                this.supportedResolutionsField = value;
            }
        }
        
        public InputSourceOption[] InputSourceOptions {
            get {
                return this.inputSourceOptionsField;
            }
            set {
                this.inputSourceOptionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class Resolution {
        
        private string xResolutionField;
        
        private string yResolutionField;
        
        private string numCcdField;
        
        private ColorType[] colorTypesField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string XResolution {
            get {
                return this.xResolutionField;
            }
            set {
                this.xResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string YResolution {
            get {
                return this.yResolutionField;
            }
            set {
                this.yResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string NumCcd {
            get {
                return this.numCcdField;
            }
            set {
                this.numCcdField = value;
            }
        }
        
        public ColorType[] ColorTypes {
            get {
                return this.colorTypesField;
            }
            set {
                this.colorTypesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class PostScanPage {
        
        private string pageNumberField;
        
        private PageState pageStateField;
        
        private string totalLinesField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string PageNumber {
            get {
                return this.pageNumberField;
            }
            set {
                this.pageNumberField = value;
            }
        }
        
        public PageState PageState {
            get {
                return this.pageStateField;
            }
            set {
                this.pageStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string TotalLines {
            get {
                return this.totalLinesField;
            }
            set {
                this.totalLinesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class PreScanPage {
        
        private string pageNumberField;
        
        private PageState pageStateField;
        
        private BufferInfo bufferInfoField;
        
        private string binaryURLField;
        
        private ImageOrientation imageOrientationField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string PageNumber {
            get {
                return this.pageNumberField;
            }
            set {
                this.pageNumberField = value;
            }
        }
        
        public PageState PageState {
            get {
                return this.pageStateField;
            }
            set {
                this.pageStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public BufferInfo BufferInfo {
            get {
                return this.bufferInfoField;
            }
            set {
                this.bufferInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string BinaryURL {
            get {
                return this.binaryURLField;
            }
            set {
                this.binaryURLField = value;
            }
        }
        
        public ImageOrientation ImageOrientation {
            get {
                return this.imageOrientationField;
            }
            set {
                this.imageOrientationField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=true)]
    public class BufferInfo {
        
        private ScanSettings scanSettingsField;
        
        private string imageWidthField;
        
        private string imageHeightField;
        
        private string bytesPerLineField;
        
        private EnableDisable cookedField;
        private bool cookedFieldSpecified;
        
        public ScanSettings ScanSettings {
            get {
                return this.scanSettingsField;
            }
            set {
                this.scanSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string ImageWidth {
            get {
                return this.imageWidthField;
            }
            set {
                this.imageWidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string ImageHeight {
            get {
                return this.imageHeightField;
            }
            set {
                this.imageHeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string BytesPerLine {
            get {
                return this.bytesPerLineField;
            }
            set {
                this.bytesPerLineField = value;
            }
        }
        
        public EnableDisable Cooked {
            get {
                return this.cookedField;
            }
            set {
                this.cookedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CookedSpecified {
            get {
                return this.cookedFieldSpecified;
            }
            set {
                this.cookedFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public class ScanSettings {
        
        private string xResolutionField;
        
        private string yResolutionField;
        
        private string xStartField;
        
        private string yStartField;
        
        private string widthField;
        
        private string heightField;
        
        private Format formatField;
        
        private string compressionQFactorField;
        
        private ColorSpace1 colorSpaceField;
        
        private BitDepth bitDepthField;
        
        private InputSource inputSourceField;
        
        private AdfOption[] adfOptionsField;
        
        private GrayRendering grayRenderingField;
        private bool grayRenderingFieldSpecified;
        
        private ScanSettingsToneMap toneMapField;
        
        private string sharpeningLevelField;
        
        private string noiseRemovalField;
        
        private ContentType contentTypeField;
        private bool contentTypeFieldSpecified;
        
        private ScanSettingsOption[] scanSettingsOptionsField;
        
        private string uploadLocationField;
        
        private string clientJobIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string XResolution {
            get {
                return this.xResolutionField;
            }
            set {
                this.xResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string YResolution {
            get {
                return this.yResolutionField;
            }
            set {
                this.yResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string XStart {
            get {
                return this.xStartField;
            }
            set {
                this.xStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string YStart {
            get {
                return this.yStartField;
            }
            set {
                this.yStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        public Format Format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string CompressionQFactor {
            get {
                return this.compressionQFactorField;
            }
            set {
                this.compressionQFactorField = value;
            }
        }
        
        public ColorSpace1 ColorSpace {
            get {
                return this.colorSpaceField;
            }
            set {
                this.colorSpaceField = value;
            }
        }
        
        public BitDepth BitDepth {
            get {
                return this.bitDepthField;
            }
            set {
                this.bitDepthField = value;
            }
        }
        
        public InputSource InputSource {
            get {
                return this.inputSourceField;
            }
            set {
                this.inputSourceField = value;
            }
        }
        
        public AdfOption[] AdfOptions {
            get {
                return this.adfOptionsField;
            }
            set {
                this.adfOptionsField = value;
            }
        }
        
        public GrayRendering GrayRendering {
            get {
                return this.grayRenderingField;
            }
            set {
                this.grayRenderingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GrayRenderingSpecified {
            get {
                return this.grayRenderingFieldSpecified;
            }
            set {
                this.grayRenderingFieldSpecified = value;
            }
        }
        
        public ScanSettingsToneMap ToneMap {
            get {
                return this.toneMapField;
            }
            set {
                this.toneMapField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string SharpeningLevel {
            get {
                return this.sharpeningLevelField;
            }
            set {
                this.sharpeningLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string NoiseRemoval {
            get {
                return this.noiseRemovalField;
            }
            set {
                this.noiseRemovalField = value;
            }
        }
        
        public ContentType ContentType {
            get {
                return this.contentTypeField;
            }
            set {
                this.contentTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContentTypeSpecified {
            get {
                return this.contentTypeFieldSpecified;
            }
            set {
                this.contentTypeFieldSpecified = value;
            }
        }
        
        public ScanSettingsOption[] ScanSettingsOptions {
            get {
                return this.scanSettingsOptionsField;
            }
            set {
                this.scanSettingsOptionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string UploadLocation {
            get {
                return this.uploadLocationField;
            }
            set {
                this.uploadLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string ClientJobID {
            get {
                return this.clientJobIDField;
            }
            set {
                this.clientJobIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanSettingsToneMap {
        
        private string gammaField;
        
        private string brightnessField;
        
        private string contrastField;
        
        private string highliteField;
        
        private string shadowField;
        
        private string thresholdField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Gamma {
            get {
                return this.gammaField;
            }
            set {
                this.gammaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Brightness {
            get {
                return this.brightnessField;
            }
            set {
                this.brightnessField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Contrast {
            get {
                return this.contrastField;
            }
            set {
                this.contrastField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Highlite {
            get {
                return this.highliteField;
            }
            set {
                this.highliteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Shadow {
            get {
                return this.shadowField;
            }
            set {
                this.shadowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Threshold {
            get {
                return this.thresholdField;
            }
            set {
                this.thresholdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=true)]
    public class UserReadyToScanSession {
        
        private System.Nullable<Chimera.Common.Serialization.LEDM.UserReadyToScan> userReadyToScanField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<Chimera.Common.Serialization.LEDM.UserReadyToScan> UserReadyToScan {
            get {
                return this.userReadyToScanField;
            }
            set {
                this.userReadyToScanField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=true)]
    public class ScanAlert {
        
        private string timeSinceOccurrenceField;
        
        private DeviceRequestedScan deviceRequestedScanField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string TimeSinceOccurrence {
            get {
                return this.timeSinceOccurrenceField;
            }
            set {
                this.timeSinceOccurrenceField = value;
            }
        }
        
        public DeviceRequestedScan DeviceRequestedScan {
            get {
                return this.deviceRequestedScanField;
            }
            set {
                this.deviceRequestedScanField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=true)]
    public class ScanCaps {
        
        private ScanCapsDeviceCaps deviceCapsField;
        
        private ColorEntry[] colorEntriesField;
        
        private ScanCapsPlaten platenField;
        
        private ScanCapsAdf adfField;
        
        private ScanCapsFrontPanelCaps frontPanelCapsField;
        
        public ScanCapsDeviceCaps DeviceCaps {
            get {
                return this.deviceCapsField;
            }
            set {
                this.deviceCapsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public ColorEntry[] ColorEntries {
            get {
                return this.colorEntriesField;
            }
            set {
                this.colorEntriesField = value;
            }
        }
        
        public ScanCapsPlaten Platen {
            get {
                return this.platenField;
            }
            set {
                this.platenField = value;
            }
        }
        
        public ScanCapsAdf Adf {
            get {
                return this.adfField;
            }
            set {
                this.adfField = value;
            }
        }
        
        public ScanCapsFrontPanelCaps FrontPanelCaps {
            get {
                return this.frontPanelCapsField;
            }
            set {
                this.frontPanelCapsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanCapsDeviceCaps {
        
        private string modelNameField;
        
        private string derivativeNumberField;
        
        public string ModelName {
            get {
                return this.modelNameField;
            }
            set {
                this.modelNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string DerivativeNumber {
            get {
                return this.derivativeNumberField;
            }
            set {
                this.derivativeNumberField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanCapsPlaten {
        
        private InputSourceCaps inputSourceCapsField;
        
        public InputSourceCaps InputSourceCaps {
            get {
                return this.inputSourceCapsField;
            }
            set {
                this.inputSourceCapsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanCapsAdf {
        
        private InputSourceCaps inputSourceCapsField;
        
        private string feederCapacityField;
        
        private AdfDuplexer adfDuplexerField;
        
        private Justification justificationField;
        private bool justificationFieldSpecified;
        
        private MediaSizeExtents simplexExtentsField;
        
        private MediaSizeExtents duplexExtentsField;
        
        private AdfOption[] adfOptionsField;
        
        public InputSourceCaps InputSourceCaps {
            get {
                return this.inputSourceCapsField;
            }
            set {
                this.inputSourceCapsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string FeederCapacity {
            get {
                return this.feederCapacityField;
            }
            set {
                this.feederCapacityField = value;
            }
        }
        
        public AdfDuplexer AdfDuplexer {
            get {
                return this.adfDuplexerField;
            }
            set {
                this.adfDuplexerField = value;
            }
        }
        
        public Justification Justification {
            get {
                return this.justificationField;
            }
            set {
                this.justificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JustificationSpecified {
            get {
                return this.justificationFieldSpecified;
            }
            set {
                this.justificationFieldSpecified = value;
            }
        }
        
        public MediaSizeExtents SimplexExtents {
            get {
                return this.simplexExtentsField;
            }
            set {
                this.simplexExtentsField = value;
            }
        }
        
        public MediaSizeExtents DuplexExtents {
            get {
                return this.duplexExtentsField;
            }
            set {
                this.duplexExtentsField = value;
            }
        }
        
        public AdfOption[] AdfOptions {
            get {
                return this.adfOptionsField;
            }
            set {
                this.adfOptionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class MediaSizeExtents {
        
        private string minWidthField;
        
        private string minHeightField;
        
        private string maxWidthField;
        
        private string maxHeightField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinWidth {
            get {
                return this.minWidthField;
            }
            set {
                this.minWidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinHeight {
            get {
                return this.minHeightField;
            }
            set {
                this.minHeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxWidth {
            get {
                return this.maxWidthField;
            }
            set {
                this.maxWidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxHeight {
            get {
                return this.maxHeightField;
            }
            set {
                this.maxHeightField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanCapsAdfAdfOptions {
        private AdfOption[] adfOptionField;

        public AdfOption[] AdfOption {
            get {
                return this.adfOptionField;
            }
            set {
                this.adfOptionField = value;
            }
        }
    }
}
