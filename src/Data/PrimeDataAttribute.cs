using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a dataAttribute document.
    /// </summary>
    public class PrimeDataAttribute : PrimeDocument
    {
        public PrimeDataAttribute(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
