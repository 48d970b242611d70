using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads a bibliography document.
    /// </summary>
    public class PrimeBibliography : PrimeDocument
    {
        public PrimeBibliography(XmlDocument xmldoc) : base(xmldoc)
        {
        }

        #region Read functions
        public string[] GetAuthors()
        {
            return Common.GetTexts(_document, "author");
        }
        public string GetFirstPage()
        {
            XmlNode node = Common.SelectSingleNode(_document.DocumentElement, "pages");
            if (node == null)
                return "";
            return node.InnerText.Split('-')[0].Trim();
        }
        public string GetYear()
        {
            XmlNode node = Common.SelectSingleNode(_document.DocumentElement, "year");
            if (node == null)
                return "";
            return node.InnerText.Trim();
        }
        #endregion
    }
}
