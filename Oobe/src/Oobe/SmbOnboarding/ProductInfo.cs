using System.Collections.Generic;
using System.Xml.Serialization;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Product info of a printer as a server gives it.
    /// </summary>
    public interface IBaseProductInfo
    {
    }

    /// <summary>
    /// The model name mapper (ModelNameMapper.xml): each product class with the model names that
    /// belong to it. NetworkSummaryViewController finds a printer's product class in it, and from
    /// the class the name of the printer's image.
    /// </summary>
    [XmlRoot("ProductInfo")]
    public class ProductInfo
    {
        [XmlElement("Product")]
        public List<ProductInfoModels> Items { get; set; }
    }

    public class ProductInfoModels
    {
        [XmlAttribute("ProductClass")]
        public string ProductClass { get; set; }

        [XmlElement("ModelName")]
        public List<ProductModelName> ModelName { get; set; }
    }

    public class ProductModelName
    {
        [XmlText]
        public string Value { get; set; }
    }
}
