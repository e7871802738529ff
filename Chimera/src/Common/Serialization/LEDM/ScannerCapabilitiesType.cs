namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("BinaryRendering", Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable = false)]
    public class BinaryRenderingDefaultType {
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool @default;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("ColorSpace", Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable = false)]
    public class ColorSpaceDefaultType {
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool @default;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("CcdChannel", Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable = false)]
    public class CcdChannelDefaultType {
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool @default;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("SettingProfiles", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=false)]
    public class SettingProfilesType {
        
        [System.Xml.Serialization.XmlElementAttribute("SettingProfile")]
        public SettingProfileType[] SettingProfile;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class SettingProfileType {
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ColorMode", IsNullable=false)]
        public string[] ColorModes;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ContentType", Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
        public ContentTypeEscl[] ContentTypes;
        
        public FormatsType DocumentFormats;

        public SupportedResolutionsType SupportedResolutions;

        [System.Xml.Serialization.XmlArrayItemAttribute("ColorSpace", IsNullable=false)]
        public ColorSpaceDefaultType[] ColorSpaces;

        [System.Xml.Serialization.XmlArrayItemAttribute("CcdChannel", IsNullable=false)]
        public CcdChannelDefaultType[] CcdChannels;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("BinaryRendering", IsNullable=false)]
        public BinaryRenderingDefaultType[] BinaryRenderings;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string name;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
        public string @ref;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class FormatsType {
        
        [System.Xml.Serialization.XmlElementAttribute("DocumentFormat", Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string[] DocumentFormat;
        
        [System.Xml.Serialization.XmlElementAttribute("DocumentFormatExt")]
        public string[] DocumentFormatExt;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class SupportedResolutionsType {
        [System.Xml.Serialization.XmlElementAttribute("DiscreteResolutions", typeof(SupportedResolutionsTypeDiscreteResolutions))]
        [System.Xml.Serialization.XmlElementAttribute("ResolutionRange", typeof(SupportedResolutionsTypeResolutionRange))]
        public object Item;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class SupportedResolutionsTypeDiscreteResolutions {

        [System.Xml.Serialization.XmlElementAttribute("DiscreteResolution")]
        public SupportedResolutionsTypeDiscreteResolutionsDiscreteResolution[] DiscreteResolution;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class SupportedResolutionsTypeDiscreteResolutionsDiscreteResolution {

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string XResolution;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string YResolution;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class SupportedResolutionsTypeResolutionRange {
        public RangeAndStepOfIntType XResolutionRange;

        public RangeAndStepOfIntType YResolutionRange;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class RangeAndStepOfIntType {

        public int Min;

        public int Max;

        public int Normal;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NormalSpecified;

        public int Step;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StepSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute("ScannerCapabilities", Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=true)]
    public class ScannerCapabilitiesType {
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string Version;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string MakeAndModel;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string SerialNumber;

        [System.Xml.Serialization.XmlArrayItemAttribute("SettingProfile", IsNullable=false)]
        public SettingProfileType[] SettingProfiles;

        public PlatenType Platen;

        public AdfType Adf;

        public CameraType Camera;

        public bool AutoCrop;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoCropSpecified;

        public bool AutoExposure;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoExposureSpecified;

        public bool DeScreenSupport;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeScreenSupportSpecified;

        public StoredJobRequestSupportType StoredJobRequestSupport;

        public bool BlankPageDetection;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankPageDetectionSpecified;

        public bool BlankPageDetectionAndRemoval;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankPageDetectionAndRemovalSpecified;

        public RangeAndStepOfIntType BrightnessSupport;

        public RangeAndStepOfIntType CompressionFactorSupport;

        public RangeAndStepOfIntType ContrastSupport;

        public RangeAndStepOfIntType GammaSupport;

        public RangeAndStepOfIntType HighlightSupport;

        public RangeAndStepOfIntType NoiseRemovalSupport;

        public RangeAndStepOfIntType ShadowSupport;

        public RangeAndStepOfIntType SharpenSupport;

        public RangeAndStepOfIntType ThresholdSupport;

        public RangeAndStepOfIntType BlankPageSensitivitySupport;

        public RangeAndStepOfIntType ColorSensitivitySupport;

        public RangeAndStepOfIntType ColorRangeSupport;

        public RangeAndStepOfIntType OverscanLengthSupport;

        public eSCLConfigCap eSCLConfigCap;

        public bool JobSourceInfoSupport;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobSourceInfoSupportSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class InputSourceCapsType {

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinWidth;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxWidth;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinHeight;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxHeight;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinPageWidth;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MinPageHeight;

        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string MaxScanRegions;

        [System.Xml.Serialization.XmlArrayItemAttribute("SettingProfile", IsNullable=false)]
        public SettingProfileType[] SettingProfiles;

        [System.Xml.Serialization.XmlArrayItemAttribute("Intent", IsNullable=false)]
        public IntentType[] SupportedIntents;

        public bool BlackBackgroundSelectable;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlackBackgroundSelectableSpecified;

        public BackgroundLabColorType SupportedBackgroundLabColor;

        [System.Xml.Serialization.XmlArrayItemAttribute("SupportedEdge", IsNullable=false)]
        public string[] EdgeAutoDetection;

        [System.Xml.Serialization.XmlArrayItemAttribute("FeedDirection", IsNullable=false)]
        public FeedDirectionsType[] FeedDirections;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxOpticalXResolution;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxOpticalYResolution;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyLeftMargin;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyRightMargin;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyTopMargin;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string RiskyBottomMargin;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxPhysicalWidth;

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxPhysicalHeight;

        [System.Xml.Serialization.XmlArrayItemAttribute("MediaType", IsNullable=false)]
        public MediaTypeType[] SupportedMediaTypes;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class BackgroundLabColorType {
        public RangeAndStepOfFloatType L;

        public RangeAndStepOfFloatType a;

        public RangeAndStepOfFloatType b;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class RangeAndStepOfFloatType {

        public float Min;

        public float Max;

        public float Normal;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NormalSpecified;

        public float Step;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StepSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class AdfType {
        public InputSourceCapsType AdfSimplexInputCaps;

        public InputSourceCapsType AdfDuplexInputCaps;

        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string FeederCapacity;

        public JustificationType Justification;

        [System.Xml.Serialization.XmlArrayItemAttribute("AdfOption", IsNullable=false)]
        public string[] AdfOptions;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    public class JustificationType {

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string XImagePosition;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
        public string YImagePosition;
    }
}
