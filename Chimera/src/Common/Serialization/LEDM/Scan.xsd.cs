namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum PageState {
        
        CanceledByClient,
        
        CanceledByDevice,
        
        PreparingScan,
        
        ReadyToUpload,
        
        UploadCompleted,
        
        Uploading,
    }
}
