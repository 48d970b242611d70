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
            return Common.GetText(_document, "pages").Split('-')[0].Trim();
        }
        public string GetYear()
        {
            return Common.GetText(_document, "year").Trim();
        }
        #endregion
    }
}
