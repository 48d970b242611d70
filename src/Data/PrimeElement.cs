using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a chemicalElement document.
    /// </summary>
    public class PrimeElement : PrimeDocument
    {
        public PrimeElement(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
