using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a dataset document.
    /// </summary>
    public class PrimeDataset
    {
        private XmlDocument _document;

        public PrimeDataset(XmlDocument xmldoc)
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
