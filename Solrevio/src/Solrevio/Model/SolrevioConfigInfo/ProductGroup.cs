using System.Xml.Serialization;

namespace Solrevio.Model.SolrevioConfigInfo
{
    /// <summary>
    /// One ServiceGroup element of the configuration: the services of a product group.
    /// </summary>
    public class ProductGroup
    {
        [XmlElement("ServiceList")] public ServiceList ServiceList { get; set; }
    }
}
