namespace Chimera.Common.Serialization.LEDM
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="IOConfigDyn", Namespace="http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2009/03/17")]
    [System.Xml.Serialization.XmlRootAttribute("IOConfigDyn", Namespace="http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2009/03/17", IsNullable=false)]
    public class IOConfigDyn1
    {

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
        public Version Version;

        [System.Xml.Serialization.XmlElementAttribute("IOAdaptorConfig", Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06")]
        public IOAdaptorConfig[] IOAdaptorConfig;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2007/11/1")]
        public HostDomainNameSettings HostDomainNameSettings;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2007/11/1")]
        public NetworkSettings NetworkSettings;

    }
}
