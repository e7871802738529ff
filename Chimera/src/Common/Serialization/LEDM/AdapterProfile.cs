namespace Chimera.Common.Serialization.LEDM
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable=false)]
	public class AdapterProfile {
		
		[System.Xml.Serialization.XmlElementAttribute("AccessPointProfile", typeof(AccessPointProfile))]
		[System.Xml.Serialization.XmlElementAttribute("EthProfile", typeof(EthProfile))]
		[System.Xml.Serialization.XmlElementAttribute("WifiProfile", typeof(WifiProfile))]
		public object Item;
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30", IsNullable=false)]
	public class WifiProfile {
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public byte[] SSID;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string BSSID;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public CommunicationMode CommunicationMode;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CommunicationModeSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string Channel;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public EncryptionType EncryptionType;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool EncryptionTypeSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public AuthenticationMode AuthenticationMode;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool AuthenticationModeSpecified;
		
		public KeyInfo KeyInfo;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public Locale Locale;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LocaleSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string IbssChannel;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string FragmentationThreshold;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string RTSThreshold;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string MaxTransmitRate;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string IbssBeaconPeriod;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public string IbssAtimWindow;
		
		public RadioEnabledFeatures RadioEnabledFeatures;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public TxBufferSize TxBufferSize;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TxBufferSizeSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public ChannelWidth ChannelWidth;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ChannelWidthSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public bool AmpduAggregation;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool AmpduAggregationSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public bool AmsduAggregation;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool AmsduAggregationSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public bool Greenfield;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool GreenfieldSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public WMM WMM;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool WMMSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
		public GuardInterval GuardInterval;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool GuardIntervalSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
		public OnOff PowerSave;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool PowerSaveSpecified;
		
		public WPA2Enterprise WPA2Enterprise;
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
	public class WPA2Enterprise {
		
		[System.Xml.Serialization.XmlElementAttribute("Protocols802.1x")]
		public Protocols8021x Protocols8021x;
		
		public string UserName;
		
		public string Password;
		
		public string ServerID;
		
		public EncryptionStrength EncryptionStrength;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool EncryptionStrengthSpecified;
		
		public bool RequireExactServerMatch;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool RequireExactServerMatchSpecified;
		
		public bool Reauthenticate;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ReauthenticateSpecified;
	}
}
