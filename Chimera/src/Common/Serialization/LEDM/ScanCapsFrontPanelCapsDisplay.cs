namespace Chimera.Common.Serialization.LEDM
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    public class ScanCapsFrontPanelCapsDisplay
    {
        
        private string maxStringCharactersField;
        
        private string maxDisplayEntryField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxStringCharacters
        {
            get
            {
                return this.maxStringCharactersField;
            }
            set
            {
                this.maxStringCharactersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MaxDisplayEntry
        {
            get
            {
                return this.maxDisplayEntryField;
            }
            set
            {
                this.maxDisplayEntryField = value;
            }
        }
    }
}
