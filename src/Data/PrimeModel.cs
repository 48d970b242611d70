using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a chemicalModel document.
    /// </summary>
    public class PrimeModel : PrimeDocument
    {
        public PrimeModel(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
