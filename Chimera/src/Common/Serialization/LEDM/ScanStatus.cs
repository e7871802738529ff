namespace Chimera.Common.Serialization.LEDM
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=true)]
    public class ScanStatus
    {
        
        private ScannerState scannerStateField;
        
        private AdfState adfStateField;

        private bool adfStateFieldSpecified;

        public ScannerState ScannerState
        {
            get
            {
                return this.scannerStateField;
            }
            set
            {
                this.scannerStateField = value;
            }
        }
        
        public AdfState AdfState
        {
            get
            {
                return this.adfStateField;
            }
            set
            {
                this.adfStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AdfStateSpecified
        {
            get
            {
                return this.adfStateFieldSpecified;
            }
            set
            {
                this.adfStateFieldSpecified = value;
            }
        }
    }
}
