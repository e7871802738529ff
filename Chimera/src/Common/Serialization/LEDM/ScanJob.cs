namespace Chimera.Common.Serialization.LEDM
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=true)]
    public class ScanJob
    {
        
        private PostScanPage postScanPageField;
        
        private PreScanPage preScanPageField;
        
        public PostScanPage PostScanPage
        {
            get
            {
                return this.postScanPageField;
            }
            set
            {
                this.postScanPageField = value;
            }
        }
        
        public PreScanPage PreScanPage
        {
            get
            {
                return this.preScanPageField;
            }
            set
            {
                this.preScanPageField = value;
            }
        }
    }
}
