using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a instrumentalModel document.
    /// </summary>
    public class PrimeInstrumentalModel : PrimeDocument
    {
        public PrimeInstrumentalModel(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
