/*
 * Wraps an XmlDocument for an optimization variable record and answers reads of its ID, preferred
 * key and additional data items by passing the document to the shared Common helpers. ToString
 * shows only the preferred key.
 */
using System.Xml;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Summary optimizationVariable for PrimeOptimizationVariable.
    /// </summary>
    public class PrimeOptimizationVariable
    { 
        private XmlDocument _document;

        /// <summary>
        /// The parameterless constructor leaves the document null until it is assigned through
        /// Document.
        /// </summary>
        public PrimeOptimizationVariable()
		{
			_document = null;
		}
        public PrimeOptimizationVariable(XmlDocument xmldoc)
		{
			_document = xmldoc;
		}

        #region Members
		/// <summary>
		/// Gets or sets XmlDocument
		/// </summary>
        public XmlDocument Document
		{
			get {return _document;}
			set {_document = value;}
		}
        #endregion

        #region Read functions
		public string GetPrimeID()
		{
			return Common.GetPrimeID(this.Document);
		}
		public string GetPreferredKey()
		{
			return Common.GetPreferredKey(this.Document);
		}
        public string[] GetAdditionalDataItems()
        {
            return Common.GetAdditionalDataItems(this.Document);
        }
        #endregion

        #region ToString
        /// <summary>
        /// The display text is just the preferred key. An empty or null key gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string returnStr = string.Empty;

            string name = GetPreferredKey();
            returnStr += name ;

            return returnStr;
        }
        #endregion
    }
}
