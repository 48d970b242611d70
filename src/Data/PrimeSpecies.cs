/*
 * Wraps an XmlDocument for a species record. Beyond the shared Common reads, GetComposition
 * tabulates chemicalComposition/atom nodes as an element and an atom count. GetNames tabulates
 * chemicalIdentifier/name nodes with their type and source. The CAS, formula, InChI, CA index and
 * other-name readers each rebuild GetNames and filter it on one type value. ToString combines the
 * preferred key with the typed names and then the untyped names.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Summary description for PrimeSpecies.
    /// </summary>
    public class PrimeSpecies
    { 
        private XmlDocument _document;

        public PrimeSpecies()
		{
			_document = null;
		}
        public PrimeSpecies(XmlDocument xmldoc)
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
        /// <summary>
        /// element comes from the symbol attribute and stays DBNull when that attribute is missing.
        /// nAtoms is the node's inner text and is not parsed.
        /// </summary>
        public DataTable GetComposition()
        {
            DataTable table = new DataTable();
            table.Columns.Add("element");
            table.Columns.Add("nAtoms");
            XmlNodeList list     = Common.GetField(this.Document,"chemicalComposition/atom");
            foreach (XmlNode node in list)
            {
                DataRow row = table.NewRow();
                XmlAttribute att = node.Attributes["symbol"];
                if(att != null)
                    row["element"] = att.Value;
                row["nAtoms"] = node.InnerText;
                table.Rows.Add(row);
            }
            return table;
        }
        /// <summary>
        /// Unlike the other tables here, type and source are preset to empty strings, so a name
        /// node without those attributes holds "" rather than DBNull. GetOtherName's filter type =
        /// '' relies on this, because a DBNull cell would not match it.
        /// </summary>
        public DataTable GetNames()
        {
            DataTable table = new DataTable();
            table.Columns.Add("name");
            table.Columns.Add("type");
            table.Columns.Add("source");
            XmlNodeList list     = Common.GetField(this.Document,"chemicalIdentifier/name");
            foreach (XmlNode node in list)
            {
                DataRow row = table.NewRow();
                XmlAttribute att = node.Attributes["type"] ;
                row["name"] = node.InnerText;
                row["type"] = "";
                row["source"] = "";
                if(att != null)
                    row["type"] = att.Value;
                att = node.Attributes["source"];
                if(att != null)
                    row["source"] = att.Value;
                table.Rows.Add(row);
            }
            return table;
        }
        /// <summary>
        /// Each call rebuilds the whole names table and keeps only the rows whose type is exactly
        /// CASRegistryNumber. The cast to string holds because name is always set from InnerText.
        /// The result is an empty array, not null, when nothing matches. The next three readers
        /// follow the same pattern with other type values.
        /// </summary>
        public string[] GetCASRegistryNumber()
        { 
            DataTable table = GetNames();
            DataRow[] rows = table.Select("type = 'CASRegistryNumber'");
            string[] names = new string[rows.Length];
            for (int i=0; i<rows.Length; i++)
                names[i] =  (string)rows[i]["name"];
            return names;
        }
        public string[] GetFormula()
        { 
            DataTable table = GetNames();
            DataRow[] rows = table.Select("type = 'formula'");
            string[] names = new string[rows.Length];
            for (int i=0; i<rows.Length; i++)
                names[i] =  (string)rows[i]["name"];
            return names;
        }
        public string[] GetInChI()
        { 
            DataTable table = GetNames();
            DataRow[] rows = table.Select("type = 'InChI'");
            string[] names = new string[rows.Length];
            for (int i=0; i<rows.Length; i++)
                names[i] =  (string)rows[i]["name"];
            return names;
        }
        public string[] GetCAIndexName()
        { 
            DataTable table = GetNames();
            DataRow[] rows = table.Select("type = 'CAIndexName'");
            string[] names = new string[rows.Length];
            for (int i=0; i<rows.Length; i++)
                names[i] =  (string)rows[i]["name"];
            return names;
        }
        /// <summary>
        /// Matches name nodes that have no type attribute or an empty one, because GetNames presets
        /// type to "".
        /// </summary>
        public string[] GetOtherName()
        { 
            DataTable table = GetNames();
            DataRow[] rows = table.Select("type = ''");
            string[] names = new string[rows.Length];
            for (int i=0; i<rows.Length; i++)
                names[i] =  (string)rows[i]["name"];
            return names;
        }
        #endregion

        #region ToString
        /// <summary>
        /// The first part lists only typed names, each as "type: name", followed by ", source" when
        /// a source exists. The untyped names are added afterwards behind an "other names: " label.
        /// </summary>
        public override string ToString()
        {
            string returnStr = string.Empty;

            returnStr = returnStr + this.GetPreferredKey() + " (";
            DataTable table = GetNames();
            for(int i=0; i<table.Rows.Count; i++)
            {
                if(table.Rows[i]["type"].ToString()!="")
                {
                    returnStr = returnStr + table.Rows[i]["type"].ToString(); 
                    returnStr = returnStr + ": " + table.Rows[i]["name"].ToString() ;
                    if(table.Rows[i]["source"].ToString()!="")
                        returnStr = returnStr + ", " + table.Rows[i]["source"].ToString()+"; ";
                    else
                        returnStr += "; ";
                }
            }
            string[] other = GetOtherName();
            if(other.Length>0)
                returnStr += "other names: ";
            for(int i=0; i<other.Length; i++)
                returnStr = returnStr + other[i] +"; ";
            // TrimEnd strips all trailing ';' and ' ' characters, which removes the last
            // separator. For example, key CH4 with one formula name CH4 and source x gives "CH4
            // (formula: CH4, x)". A species with no names gives "CH4 ()".
            returnStr = returnStr.TrimEnd("; ".ToCharArray());

            returnStr += ")";

            return returnStr;
        }
        #endregion
    }
}
