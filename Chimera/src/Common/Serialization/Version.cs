namespace Chimera.Common.Serialization {
    using System.Xml.Serialization;

    /// <summary>
    /// The dictionary Version element of the LEDM configuration documents. It stands outside the
    /// LEDM namespace so that code importing both System and that namespace still reads Version as
    /// System.Version.
    /// </summary>
    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public class Version {
    }
}
