using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a optimizationVariableBounds document.
    /// </summary>
    public class PrimeVariableBounds : PrimeDocument
    {
        public PrimeVariableBounds(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
