/*
 * Wraps an XmlDocument for a thermodynamic polynomial record. To the shared Common reads it adds a
 * bibliography table from Common and a table of the speciesLink nodes the record points to.
 * ToString joins the linked species keys, the record's own preferred key and the bibliography keys
 * into one line, separated by " - ".
 */
using System;
using System.Xml;
using System.Data;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Summary description for PrimeThermoPoly.
    /// </summary>
    public class PrimeThermoPoly
    { 
        private XmlDocument _document;

        public PrimeThermoPoly()
		{
			_document = null;
		}
        public PrimeThermoPoly(XmlDocument xmldoc)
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
        public DataTable GetBibliography()
        {
            return Common.GetBibliography(this.Document);
        }
        /// <summary>
        /// Only the primeID and preferredKey attributes of each speciesLink are read. A missing
        /// attribute leaves DBNull, which ToString prints as an empty string.
        /// </summary>
        public DataTable GetSpecies()
        {
            DataTable table = new DataTable();
            table.Columns.Add("primeID");
            table.Columns.Add("key");
            XmlNodeList list     = Common.GetField(this.Document,"speciesLink");
            foreach (XmlNode node in list)
            {
                DataRow row = table.NewRow();
                XmlAttribute att = node.Attributes["primeID"];
                if(att != null)
                    row["primeID"] = att.Value;
                att = node.Attributes["preferredKey"];
                if(att != null)
                    row["key"] = att.Value;
                table.Rows.Add(row);
            }
            return table;
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            string returnStr = string.Empty;

            string name     = GetPreferredKey();
            string speciesKeys = "";
            DataTable species = GetSpecies();
            for(int i=0; i<species.Rows.Count; i++)
                speciesKeys += (i > 0 ? "; " : "") + species.Rows[i]["key"].ToString();

            // The prefix is added only when the ID equals this literal.
            if(this.GetPrimeID()=="thp00000000")
                returnStr +="PrIMe-recommended thermodynamic polynomial for ";
            // With an empty preferred key the species keys stand alone. Otherwise " - " and the
            // key follow them.
            if(name=="")
                returnStr += speciesKeys;
            else
                returnStr = returnStr + speciesKeys + " - " + name;

            DataTable biblio = GetBibliography();
            if(biblio.Rows.Count>0)
                returnStr +=  " - ";
            for(int i=0; i<biblio.Rows.Count; i++)
                returnStr = returnStr + biblio.Rows[i]["key"].ToString()+"; ";
            // Each bibliography key is followed by "; ", and TrimEnd drops the final separator.
            // For example, species H2O, key k1 and one bibliography key b1 give "H2O - k1 - b1".
            returnStr = returnStr.TrimEnd("; ".ToCharArray());

            return returnStr;
        }
        #endregion
    }
}
