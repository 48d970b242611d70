using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a surrogateModel document.
    /// </summary>
    public class PrimeSurrogateModel : PrimeDocument
    {
        public PrimeSurrogateModel(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
