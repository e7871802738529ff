namespace Chimera.Common.Serialization.LEDM
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable = true)]
	public class WifiNetwork
	{
		[System.Xml.Serialization.XmlElementAttribute(DataType = "hexBinary", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public byte[] SSID;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string BSSID;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public CommunicationMode CommunicationMode;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CommunicationModeSpecified;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string Channel;

		public SignalInfo SignalInfo;

		[System.Xml.Serialization.XmlElementAttribute("EncryptionType", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public EncryptionType[] EncryptionType;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public Compatibility Compatibility;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CompatibilitySpecified;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public EnableDisable WpsSupport;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool WpsSupportSpecified;
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable = false)]
	public class SignalInfo
	{
		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string MinSignalStrength;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string SignalStrength;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string MaxSignalStrength;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public int dBm;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool dBmSpecified;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "positiveInteger", Namespace = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
		public string Rank;
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable = false)]
	public class WepKey
	{
		[System.Xml.Serialization.XmlElementAttribute("WepKey", DataType = "hexBinary", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public byte[] WepKey1;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string WepArrayIndex;
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable = false)]
	public class WpaPassPhraseInfo
	{
		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public RsnEncryption RsnEncryption;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool RsnEncryptionSpecified;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public RsnAuthorization RsnAuthorization;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool RsnAuthorizationSpecified;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "hexBinary", Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public byte[] PassPhrase;
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable = false)]
	public class WepKeys
	{
		[System.Xml.Serialization.XmlElementAttribute("WepKey")]
		public WepKey[] WepKey;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public WEPBitDepth WEPBitDepth;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool WEPBitDepthSpecified;

		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public WEPKeyIndex WEPKeyIndex;
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable = false)]
	public class RadioEnabledFeatures
	{
		[System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public EnableDisable IbssAlwaysUp;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool IbssAlwaysUpSpecified;

		[System.Xml.Serialization.XmlArrayAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		[System.Xml.Serialization.XmlArrayItemAttribute("IEEE802.11Variant", IsNullable = false)]
		public IEEE80211Variants[] IbssProtocol;

		[System.Xml.Serialization.XmlArrayAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		[System.Xml.Serialization.XmlArrayItemAttribute("IEEE802.11Variant", IsNullable = false)]
		public IEEE80211Variants[] EssProtocol;
	}
}
