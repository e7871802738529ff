namespace Chimera.Common.Serialization.LEDM
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanCapsFrontPanelCaps
    {
        
        private Button[] buttonsField;
        
        private ScanCapsFrontPanelCapsDisplay displayField;
        
        public Button[] Buttons
        {
            get
            {
                return this.buttonsField;
            }
            set
            {
                this.buttonsField = value;
            }
        }
        
        public ScanCapsFrontPanelCapsDisplay Display
        {
            get
            {
                return this.displayField;
            }
            set
            {
                this.displayField = value;
            }
        }
    }
}
