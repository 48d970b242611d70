using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a experiment document.
    /// </summary>
    public class PrimeExperiment : PrimeDocument
    {
        public PrimeExperiment(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
