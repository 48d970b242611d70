/*
 * Wraps an XmlDocument for a reaction record. Besides the shared Common reads of ID, preferred key
 * and additional data, GetReactants turns each reactants/speciesLink node into a row of primeID,
 * key and a signed coefficient nu. ToString builds an equation from those rows: negative nu goes
 * on the left side and positive nu on the right.
 */
using System;
using System.Xml;
using System.Data;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Summary description for PrimeReaction.
    /// </summary>
    public class PrimeReaction
    { 
        private XmlDocument _document;

        public PrimeReaction()
		{
			_document = null;
		}
        public PrimeReaction(XmlDocument xmldoc)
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
        /// Columns are added without a type, so every cell holds text. A missing primeID or
        /// preferredKey attribute leaves that cell DBNull.
        /// </summary>
        public DataTable GetReactants()
        {
            DataTable table = new DataTable();
            table.Columns.Add("primeID");
            table.Columns.Add("key");
            table.Columns.Add("nu");
            XmlNodeList list     = Common.GetField(this.Document,"reactants/speciesLink");
            foreach (XmlNode node in list)
            {
                DataRow row = table.NewRow();
                XmlAttribute att = node.Attributes["primeID"];
                if(att != null)
                    row["primeID"] = att.Value;
                att = node.Attributes["preferredKey"];
                if(att != null)
                    row["key"] = att.Value;
                // nu is kept as the node's raw inner text; ToString parses it later.
                row["nu"] = node.InnerText;
                table.Rows.Add(row);
            }
            return table;
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            string returnStr = string.Empty;

            string product=""; string reactant="";
            DataTable reactants = GetReactants();
            for(int i=0; i<reactants.Rows.Count; i++)
            {
                // nu must be integer text, otherwise Convert.ToInt32 throws and ToString does not
                // return. A nu of 0 falls into the else branch and is written on the left as "0"
                // followed by the key. For example, nu of -2 with key H2 adds "2H2 + " to the left
                // side.
                int nu = Convert.ToInt32(reactants.Rows[i]["nu"].ToString());
                if(nu>0)
                {
                    if(nu==1)
                        product +=reactants.Rows[i]["key"].ToString() + " + ";
                    else
                        product = product + nu.ToString() + reactants.Rows[i]["key"].ToString() + " + ";
                }
                else
                {
                    if(nu==-1)
                        reactant +=reactants.Rows[i]["key"].ToString() + " + ";
                    else
                        reactant = reactant + (-nu).ToString() + reactants.Rows[i]["key"].ToString() + " + ";
                }
            }
            // Every term ends in " + ", so the last three characters of each side are removed.
            // Math.Max keeps the Remove index at 0 when a side is empty. For example, a left side
            // of "H2 + 2O + " and a right side of "H2O + " give "H2 + 2O = H2O".
            returnStr = returnStr + reactant.Remove(Math.Max(0, reactant.Length - 3)) + " = " + product.Remove(Math.Max(0, product.Length - 3));

            return returnStr;
        }
        #endregion
    }
}
