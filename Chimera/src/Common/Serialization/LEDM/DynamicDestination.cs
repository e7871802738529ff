namespace Chimera.Common.Serialization.LEDM
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/httpdestination/2011/10/13")]
	[System.Xml.Serialization.XmlRootAttribute("HttpDestination", Namespace="http://schemas.hp.com/imaging/httpdestination/2011/10/13", IsNullable=false)]
	public class HttpDestinationType : DestinationDefaultType {
		
		public HttpMethodType HttpMethod;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("HttpHeader", IsNullable=false)]
		public string[] httpHeaders;
		
		public bool CertificateValidation;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CertificateValidationSpecified;
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(HttpDestinationType))]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.hp.com/imaging/httpdestination/2011/10/13")]
	public class DestinationDefaultType {
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="anyURI", Namespace="http://www.pwg.org/schemas/2010/12/sm")]
		public string DestinationUri;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
		public RetryInfo RetryInfo;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
		public string JobOriginatingUserName;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Namespace="http://www.pwg.org/schemas/2010/12/sm")]
		public byte[] JobPassword;
		
		public string FilenamePrefix;
		
		public string FilenameSuffix;
	}
}
