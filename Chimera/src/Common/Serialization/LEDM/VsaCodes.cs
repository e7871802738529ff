namespace Chimera.Common.Serialization.LEDM
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable=true)]
	public class VsaCodes {
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string VsaVersion;
		
		[System.Xml.Serialization.XmlElementAttribute("VsaCode", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public VsaCode[] VsaCode;
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable=true)]
	public class WpsSession {
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string WpsPin;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public WpsStatus WpsStatus;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool WpsStatusSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public WpsReason WpsReason;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool WpsReasonSpecified;
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.pwg.org/schemas/2010/12/sm")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
	public class ScanRegions {
		
		[System.Xml.Serialization.XmlElementAttribute("ScanRegion")]
		public ContentRegionType[] ScanRegion;
		
		[System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		public bool MustHonor;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MustHonorSpecified;
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
	[System.Xml.Serialization.XmlRootAttribute("ImageBox", Namespace="http://www.pwg.org/schemas/2010/12/sm", IsNullable=false)]
	public class ContentRegionType {
		
		public int Height;
		
		public string ContentRegionUnits;
		
		public int Width;
		
		public int XOffset;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool XOffsetSpecified;
		
		public int YOffset;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool YOffsetSpecified;
	}
}
