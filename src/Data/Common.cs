using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Read functions shared by the warehouse documents.
    /// Paths such as reactants/speciesLink/@primeID find elements whether or not
    /// the document declares a default namespace.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Turns a path such as reactants/speciesLink/@primeID into an XPath that matches
        /// the elements by their local names
        /// </summary>
        /// <param name="path">the path</param>
        /// <returns>the XPath</returns>
        private static string ToXPath(string path)
        {
            string[] steps = path.Split('/');
            for (int i = 0; i < steps.Length; i++)
            {
                if (!steps[i].StartsWith("@"))
                    steps[i] = "*[local-name()='" + steps[i] + "']";
            }
            return string.Join("/", steps);
        }

        /// <summary>
        /// Gets the nodes at a path relative to the document element
        /// </summary>
        /// <param name="doc">the document</param>
        /// <param name="path">the path, such as reactants/speciesLink/@primeID</param>
        /// <returns>the nodes found</returns>
        public static XmlNodeList GetField(XmlDocument doc, string path)
        {
            return doc.DocumentElement.SelectNodes(ToXPath(path));
        }

        /// <summary>
        /// Gets the first node at a path relative to a node
        /// </summary>
        /// <param name="node">the node</param>
        /// <param name="path">the path, such as apparatus/kind</param>
        /// <returns>the node, or null if there is none</returns>
        public static XmlNode SelectSingleNode(XmlNode node, string path)
        {
            return node.SelectSingleNode(ToXPath(path));
        }

        /// <summary>
        /// Gets the primeID attribute of the document element
        /// </summary>
        public static string GetPrimeID(XmlDocument doc)
        {
            return doc.DocumentElement.GetAttribute("primeID");
        }

        /// <summary>
        /// Gets the text of the preferredKey element, or an empty string if there is none
        /// </summary>
        public static string GetPreferredKey(XmlDocument doc)
        {
            return GetText(doc, "preferredKey");
        }

        /// <summary>
        /// Gets the text of the first node at a path relative to the document element
        /// </summary>
        /// <param name="doc">the document</param>
        /// <param name="path">the path</param>
        /// <returns>the text, or an empty string if there is no such node</returns>
        internal static string GetText(XmlDocument doc, string path)
        {
            XmlNode node = SelectSingleNode(doc.DocumentElement, path);
            if (node == null)
                return "";
            return node.InnerText;
        }

        /// <summary>
        /// Gets the texts of the additionalDataItem elements
        /// </summary>
        public static string[] GetAdditionalDataItems(XmlDocument doc)
        {
            return GetTexts(doc, "additionalDataItem");
        }

        /// <summary>
        /// Gets the texts of the nodes at a path relative to the document element
        /// </summary>
        /// <param name="doc">the document</param>
        /// <param name="path">the path</param>
        /// <returns>the texts</returns>
        internal static string[] GetTexts(XmlDocument doc, string path)
        {
            XmlNodeList list = GetField(doc, path);
            string[] texts = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
                texts[i] = list[i].InnerText;
            return texts;
        }

        /// <summary>
        /// Gets the linked bibliography: a table of primeID and key
        /// </summary>
        public static DataTable GetBibliography(XmlDocument doc)
        {
            DataTable table = new DataTable();
            table.Columns.Add("primeID");
            table.Columns.Add("key");
            XmlNodeList list = GetField(doc, "bibliographyLink");
            foreach (XmlNode node in list)
            {
                DataRow row = table.NewRow();
                XmlAttribute att = node.Attributes["primeID"];
                if (att != null)
                    row["primeID"] = att.Value;
                att = node.Attributes["preferredKey"];
                if (att != null)
                    row["key"] = att.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Validates an xml string against the schemas its schemaLocation attributes name
        /// </summary>
        /// <param name="xml">the xml string</param>
        /// <returns>true if there is no schema validation error. Also the status message.</returns>
        public static ResultStruct ValidateXml(string xml)
        {
            ResultStruct tmp;
            bool tresult = true;
            int tstatus = 1;
            string tstatusMessage = "";
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.XmlResolver = new XmlUrlResolver();
            settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
            {
                if (e.Severity == XmlSeverityType.Error)
                {
                    tresult = false;
                    tstatusMessage += e.Message + " ";
                }
            };
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    while (reader.Read()) { }
                }
            }
            catch (Exception ex)
            {
                tresult = false;
                tstatus = 0;
                tstatusMessage += ex.Message;
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = 0;
            return tmp;
        }
    }
}
