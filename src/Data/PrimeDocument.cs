using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a warehouse document whose description is its preferred key.
    /// </summary>
    public class PrimeDocument
    {
        protected XmlDocument _document;

        public PrimeDocument(XmlDocument xmldoc)
        {
            _document = xmldoc;
        }

        #region Read functions
        public string[] GetAdditionalDataItems()
        {
            return Common.GetAdditionalDataItems(_document);
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return Common.GetPreferredKey(_document);
        }
        #endregion
    }
}
