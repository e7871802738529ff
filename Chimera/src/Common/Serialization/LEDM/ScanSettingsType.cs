namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("ScanSettings", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=true)]
    public partial class ScanSettingsType {
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string Version;
        
        public IntentType Intent;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntentSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public ScanRegions ScanRegions;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string DocumentFormat;
        
        public string DocumentFormatExt;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public ContentTypeEscl ContentType;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public InputSourceEscl InputSource;
        
        public FeedDirectionsType FeedDirection;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FeedDirectionSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string XResolution;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string YResolution;
        
        public string ColorMode;
        
        public AutoColorDetectionMode AutoColorDetectionMode;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoColorDetectionModeSpecified;
        
        public ColorSpaceDefaultType ColorSpace;
        
        public bool BlackBackground;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlackBackgroundSpecified;
        
        public MediaTypeType MediaType;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MediaTypeSpecified;
        
        public CcdChannelDefaultType CcdChannel;
        
        public BinaryRenderingDefaultType BinaryRendering;
        
        public bool Duplex;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DuplexSpecified;
        
        public bool MultipickDetection;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultipickDetectionSpecified;
        
        public bool MultipickDetectionIgnoreFirstPage;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultipickDetectionIgnoreFirstPageSpecified;
        
        public bool ShowMultipickResolveDialog;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowMultipickResolveDialogSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string MultipickExclusionLength;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string NumberOfPages;
        
        public bool AutoCrop;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoCropSpecified;
        
        public bool AutoExposure;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoExposureSpecified;
        
        public bool DeScreen;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeScreenSpecified;
        
        public StoredJobRequestType StoredJobRequest;
        
        public bool BlankPageDetection;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankPageDetectionSpecified;
        
        public bool BlankPageDetectionAndRemoval;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankPageDetectionAndRemovalSpecified;
        
        public int Brightness;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BrightnessSpecified;
        
        public int CompressionFactor;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompressionFactorSpecified;
        
        public int Contrast;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContrastSpecified;
        
        public int Gamma;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GammaSpecified;
        
        public int Highlight;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HighlightSpecified;
        
        public int NoiseRemoval;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoiseRemovalSpecified;
        
        public int Shadow;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShadowSpecified;
        
        public int Sharpen;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SharpenSpecified;
        
        public int Threshold;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ThresholdSpecified;
        
        public int BlankPageSensitivity;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankPageSensitivitySpecified;
        
        public int ColorSensitivity;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorSensitivitySpecified;
        
        public int ColorRange;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorRangeSpecified;
        
        public bool Overscan;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverscanSpecified;
        
        public bool FeederPickStop;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FeederPickStopSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string ContextID;
        
        public JobSourceInfo JobSourceInfo;
    }
}
