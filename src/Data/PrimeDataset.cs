using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a dataset document.
    /// </summary>
    public class PrimeDataset : PrimeDocument
    {
        public PrimeDataset(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
