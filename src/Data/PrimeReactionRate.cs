using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a reactionRate document.
    /// </summary>
    public class PrimeReactionRate : PrimeDocument
    {
        public PrimeReactionRate(XmlDocument xmldoc) : base(xmldoc)
        {
        }
    }
}
