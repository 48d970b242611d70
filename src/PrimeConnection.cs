/*
 * Sends HTTP or HTTPS WebDAV requests to a document warehouse and reports each outcome as a
 * ResultStruct holding a result object, a status flag (1 for success, 0 for failure), a status
 * message and an HTTP status code. Every request builds its address from GetUrl and goes through
 * HTTPRequest. Failures are caught inside each method, and the numeric code is pulled out of the
 * exception text, so callers check status instead of catching exceptions. The only shared state is
 * the connection settings held in the fields. Submitfile validates an XML document, checks it for
 * duplicates, allocates a primeID and uploads it. Replacefile and Removefile keep older revisions
 * in an "_attic" folder beside the file, and the attic count sets each revision's number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using MivaTia.PrimeHandle.Data;

namespace MivaTia.PrimeHandle
{
    /// <summary>
    /// This class handles http or https requests to a WebDaV server.
    /// Call the IsAvailable method to check if the server is up.
    /// If that returns true, other methods should be usable.
    /// </summary>
    public class PrimeConnection
    {
        string primeserver;
        string protocol;
        string host;
        /// <summary>
        /// Port as text; the empty string means GetUrl leaves the ":port" part out of the address
        /// entirely.
        /// </summary>
        string port;
        string username;
        string password;
        /// <summary>
        /// Path prefix appended straight after host and port by GetUrl, and also placed inside the
        /// SCOPE clause that Search builds, so it must start and end with "/" for resource paths to
        /// join correctly.
        /// </summary>
        string webdavroot;
        /// <summary>
        /// Catalog name written before "..SCOPE" in the FROM clause of every Search statement; it
        /// picks which server index the search runs against.
        /// </summary>
        string indexcatalog;

        /// <summary>
        /// This constructor builds a PrimeConnection object with read location on the Prime Warehouse
        /// </summary>
        public PrimeConnection()
        {
            // Every connection setting is read from Config when the object is built, so later
            // changes to the configuration do not affect an existing instance unless the
            // properties are set again.
            primeserver = Config.GetPrimeServer();
            protocol = Config.GetPrimeProtocol();
            host = Config.GetPrimeHost();
            port = Config.GetPrimePort();
            username = Config.GetWarehouseLogin();
            password = Config.GetWarehousePassword();
            webdavroot = Config.GetWebDavRoot();
            indexcatalog = Config.GetIndexCatalog();
        }

        /// <summary>
        /// This constructor builds a PrimeConnection object based on the specific Warehouse user credentials.
        /// </summary>
        /// <param name="webdavUserId">Specific user ID</param>
        /// <param name="webdavPassword">Specific user pasword</param>
        public PrimeConnection(string webdavUserId, string webdavPassword)
        {
            // Fixed server settings are paired with the caller's credentials; only the user name
            // and password vary between instances built this way.
            primeserver = "PrIMe Data Server";
            protocol = "http";
            host = "webdav.example";
            // An empty port makes GetUrl produce an address without a port number, which leaves
            // the choice to the protocol's default.
            port = "";
            username = webdavUserId;
            password = webdavPassword;
            webdavroot = "/";
            indexcatalog = "prime";
        }

        /// <summary>
        /// URL protocol: http; https
        /// </summary>
        public string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        /// <summary>
        /// URL host
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// URL port
        /// </summary>
        public string Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// URL webdav root
        /// </summary>
        public string WebDAVRoot
        {
            get { return webdavroot; }
            set { webdavroot = value; }
        }

        /// <summary>
        /// Server index catalog
        /// </summary>
        public string IndexCatalog
        {
            get { return indexcatalog; }
            set { indexcatalog = value; }
        }

        /// <summary>
        /// User name
        /// </summary>
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        /// User password
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Request URL
        /// </summary>
        /// <returns>URL string</returns>
        public string GetUrl()
        {
            string url = this.protocol + "://" + this.host;
            if (this.port == "")
            {
                url += this.webdavroot;
            }
            else
            {
                url += ":" + this.port + this.webdavroot;
            }
            return url;
        }

        /// <summary>
        /// Build a full URL for a resource.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>The full URL</returns>
        public string GetUrl(string strPath)
        {
            // The path is joined with no separator added, so relative paths such as
            // "depository/x.xml" rely on the WebDAV root ending in "/"; a leading "/" on strPath
            // after a "/" root would give a double slash.
            return this.GetUrl() + strPath;
        }

        /// <summary>
        /// Registered as the certificate callback for each request in HTTPRequest. It accepts the
        /// server certificate only when the TLS layer reported no policy errors, such as a name
        /// mismatch or an untrusted chain.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Escape a value used as a string literal in a search condition.
        /// </summary>
        /// <param name="value">The literal value</param>
        /// <returns>The escaped value</returns>
        private static string EscapeLiteral(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted literal in a search
            // condition; "O'Neil" becomes "O''Neil". A null value is passed through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Check that a linked primeID names a single folder in the warehouse.
        /// </summary>
        /// <param name="id">The linked primeID</param>
        /// <returns>The primeID</returns>
        private static string PathSegment(string id)
        {
            // Rejects null, "." and "..", and any text with a character from
            // Path.GetInvalidFileNameChars, which on every platform includes "/". A linked ID such
            // as "r1/../x" throws ArgumentException here, so each ID used to build a folder path
            // is kept to one folder name.
            if (id == null || id == "." || id == ".." || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid primeID: " + id);
            }
            return id;
        }

        /// <summary>
        /// Check if a resource exists. It is put here because it is often used by other methods in this class.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>Check if the resource exists. Also the status message and the status code.</returns>
        public ResultStruct Exist(string strPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                // A HEAD request asks only for headers, so existence can be checked without
                // downloading the body. Only status 200 counts as existing; any other success code
                // returns result false with status 1.
                HttpWebResponse response = this.HTTPRequest(uri, "HEAD", null, null, null);
                tstatusCode = (int)response.StatusCode;
                tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                tresult = response.StatusCode == HttpStatusCode.OK;
                // Status 1 here means the server answered the question, not that the resource
                // exists; callers that only care about presence read result.
                tstatus = 1;
                response.Close();
            }
            catch (Exception webexcp)
            {
                // HttpWebRequest reports 4xx and 5xx responses as exceptions, so the code is taken
                // from the message text. For a message like "The remote server returned an error:
                // (404) Not Found." the part after the first "(" is "404) Not Found.", and the
                // text before ")" parses to 404. Messages without that pattern fail silently and
                // leave the code 0.
                try
                {
                    string message = webexcp.Message;
                    
                    string ss = message.Split('(')[1];
                    
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
                // A 404 is a definite "does not exist" answer, so it is reported with status 1.
                // Every other failure, including network errors with code 0, gives status 0
                // because existence could not be decided.
                if (tstatusCode == 404)
                {
                    tresult = false;
                    tstatus = 1;
                    tstatusMessage = webexcp.Message;
                }
                else 
                {
                    tresult = false;
                    tstatus = 0;
                    tstatusMessage = webexcp.Message;
                }
            }

            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Check if the Prime Warehouse is currently available.
        /// </summary>
        /// <returns>True/false</returns>
        public bool IsAvailable()
        {
            // Sends a HEAD request for the WebDAV root itself, the empty path. The cast assumes
            // Exist always fills result with a bool, which every branch of Exist does.
            return (bool)this.Exist("").result;
        }

        /// <summary>
        /// Get a binary file from the Prime Warehouse, and save it to disk.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <param name="localDir">The local directory to save the file</param>
        /// <returns>The file's local path. Also the status message and the status code.</returns>
        public ResultStruct GetFile(string strPath, string localDir)
        {
            ResultStruct tmp;
            string tresult = "";
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                // The local file keeps only the last segment of the remote path:
                // "depository/species/catalog/s00000001.xml" with localDir "tmp" is written to the
                // full path of "tmp" plus "s00000001.xml". An existing file with that name is
                // overwritten, because Download opens it with FileMode.Create.
                tresult = Path.Combine(Path.GetFullPath(localDir), Path.GetFileName(strPath));
                ResultStruct res = this.Download(strPath, tresult);
                tstatus = res.status;
                tstatusMessage = res.statusMessage;
                tstatusCode = res.statusCode;
                // On a failed download the returned path is blanked, so a non-empty result means
                // the file was written; the status fields from Download are passed through
                // unchanged.
                if (res.status == 0)
                {
                    tresult = "";
                }
            }
            catch (Exception webexcp)
            {
                tresult = "";
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Download a binary file from the Prime Warehouse.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>The requested binary file. Also the status message and the status code.</returns>
        public ResultStruct GetFile1(string strPath)
        {
            // Stays null unless the whole body was read, so callers receive a byte array only
            // together with status 1.
            byte[] buffer = null;
            ResultStruct tmp;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                // Reads the whole body into memory, unlike GetFile, which streams to disk; large
                // resources are held entirely in the returned array.
                HttpWebResponse response = this.HTTPRequest(uri, "GET", null, null, null);
                tstatusCode = (int)response.StatusCode;
                Stream s = response.GetResponseStream();
                MemoryStream ms = new MemoryStream();
                const int bufferLength = 4096;
                byte[] buf = new byte[bufferLength];
                int count = 0;
                // Copies in 4096-byte blocks until Read returns 0. The final zero-length Write is
                // harmless and marks the end of the stream.
                do
                {
                    count = s.Read(buf, 0, buf.Length);
                    ms.Write(buf, 0, count);
                } while (count > 0);
                buffer = ms.ToArray();
                tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                tstatus = 1;
                s.Close();
                response.Close();
            }
            catch (Exception webexcp)
            {
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = buffer;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Get an xml string from the Prime Warehouse.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>The requested xml string. Also the status message and the status code.</returns>
        public ResultStruct GetXml(string strPath)
        {
            ResultStruct tmp;
            string tresult = "";
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                // Returns the response body as text without parsing it, so a non-XML body is
                // returned as it is; only the HTTP request can fail here.
                HttpWebResponse response = this.HTTPRequest(uri, "GET", null, null, null);
                tstatusCode = (int)response.StatusCode;
                Stream s = response.GetResponseStream();
                // StreamReader's default decoding is UTF-8, with byte-order-mark detection,
                // whatever charset the server declares.
                StreamReader strReader = new StreamReader(s);
                tresult = strReader.ReadToEnd();
                strReader.Close();
                tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                tstatus = 1;
                s.Close();
                response.Close();
            }
            catch (Exception webexcp)
            {
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Load an XML document from a resource.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>The XML document. Also the status message and the status code.</returns>
        public ResultStruct Load(string strPath)
        {
            ResultStruct tmp;
            // The document object is created before the request, so on failure result still holds
            // an empty XmlDocument rather than null; callers must check status before reading it.
            XmlDocument tresult = new XmlDocument();
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                XmlUrlResolver res = new XmlUrlResolver();
                
                CredentialCache c = new CredentialCache();
                // Credentials are supplied through a CredentialCache entry for Basic
                // authentication on this exact URL, because XmlReader fetches the document itself
                // through the resolver instead of through HTTPRequest.
                c.Add(new Uri(this.GetUrl(strPath)), "Basic", new NetworkCredential(username, password));
                res.Credentials = c;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = res;
                // The reader downloads and parses in one step; malformed XML and HTTP errors both
                // end in the catch block below.
                using (XmlReader reader = XmlReader.Create(url, settings))
                    tresult.Load(reader);
                tstatus = 1;
                // XmlReader does not expose the HTTP response, so a successful load is reported as
                // a fixed 200 status instead of the server's actual code and description.
                tstatusMessage = "200: OK";
                tstatusCode = 200;
            }
            catch (Exception webexcp)
            {
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Method to give an indication of what kind of prime data format an xml string is.
        /// It also gives primeID, preferredKey and authorship information where appropriate.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>Gives an indication of what kind of prime data format an xml string is. Also the status message and the status code.</returns>
        public ResultStruct GetDetails(string strPath)
        {
            ResultStruct tmp;
            string tresult = "";
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                // Loads and parses the resource first; the status fields of the load are copied so
                // a failed load is passed through with an empty result.
                ResultStruct tmprs = this.Load(strPath);
                tstatus = tmprs.status;
                tstatusMessage = tmprs.statusMessage;
                tstatusCode = tmprs.statusCode;
                if (tmprs.status == 1)
                {
                    XmlDocument tmpdoc = (XmlDocument)tmprs.result;
                    // The root element name chooses the data class used to summarise the document.
                    // Each known case writes "name: " followed by that class's ToString text and
                    // then each additional data item after a space.
                    string xmlelement = tmpdoc.DocumentElement.Name;
                    switch (xmlelement)
                    {
                        case "chemicalElement":
                            tresult += xmlelement + ": ";
                            PrimeElement ele = new PrimeElement(tmpdoc);
                            tresult += ele.ToString();
                            break;
                        case "chemicalSpecies":
                            tresult += xmlelement + ": ";
                            PrimeSpecies spe = new PrimeSpecies(tmpdoc);
                            tresult += spe.ToString();
                            string[] additionalDataItems = spe.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                // Newlines inside an item become spaces so the whole summary stays
                                // on one line, for example "chemicalSpecies: H2O note text".
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "reaction":
                            tresult += xmlelement + ": ";
                            PrimeReaction rct = new PrimeReaction(tmpdoc);
                            tresult += rct.ToString();
                            additionalDataItems = rct.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "reactionRate":
                            tresult += xmlelement + ": ";
                            PrimeReactionRate rtt = new PrimeReactionRate(tmpdoc);
                            tresult += rtt.ToString();
                            additionalDataItems = rtt.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "thermodynamicPolynomials":
                            tresult += xmlelement + ": ";
                            PrimeThermoPoly tpo = new PrimeThermoPoly(tmpdoc);
                            tresult += tpo.ToString();
                            additionalDataItems = tpo.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "chemicalModel":
                            tresult += xmlelement + ": ";
                            PrimeModel mod = new PrimeModel(tmpdoc);
                            tresult += mod.ToString();
                            additionalDataItems = mod.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "dataset":
                            tresult += xmlelement + ": ";
                            PrimeDataset dat = new PrimeDataset(tmpdoc);
                            tresult += dat.ToString();
                            additionalDataItems = dat.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "dataAttribute":
                            tresult += xmlelement + ": ";
                            PrimeDataAttribute atr = new PrimeDataAttribute(tmpdoc);
                            tresult += atr.ToString();
                            additionalDataItems = atr.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "optimizationVariable":
                            tresult += xmlelement + ": ";
                            PrimeOptimizationVariable vbl = new PrimeOptimizationVariable(tmpdoc);
                            tresult += vbl.ToString();
                            additionalDataItems = vbl.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "optimizationVariableBounds":
                            tresult += xmlelement + ": ";
                            PrimeVariableBounds vb = new PrimeVariableBounds(tmpdoc);
                            tresult += vb.ToString();
                            additionalDataItems = vb.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "surrogateModel":
                            tresult += xmlelement + ": ";
                            PrimeSurrogateModel sgm = new PrimeSurrogateModel(tmpdoc);
                            tresult += sgm.ToString();
                            additionalDataItems = sgm.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "experiment":
                            tresult += xmlelement + ": ";
                            PrimeExperiment exp = new PrimeExperiment(tmpdoc);
                            tresult += exp.ToString();
                            additionalDataItems = exp.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "instrumentalModel":
                            tresult += xmlelement + ": ";
                            PrimeInstrumentalModel ins = new PrimeInstrumentalModel(tmpdoc);
                            tresult += ins.ToString();
                            additionalDataItems = ins.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        case "bibliography":
                            tresult += xmlelement + ": ";
                            PrimeBibliography bib = new PrimeBibliography(tmpdoc);
                            tresult += bib.ToString();
                            additionalDataItems = bib.GetAdditionalDataItems();
                            for (int i = 0; i < additionalDataItems.Length; i++)
                            {
                                tresult += " " + additionalDataItems[i].Replace("\n", " ");
                            }
                            break;
                        // Unknown root elements are summarised generically from every preferredKey
                        // element, joined with no separator, followed by each additionalDataItem
                        // element anywhere in the document.
                        default:
                            tresult += xmlelement + ": ";
                            XmlNodeList pk = tmpdoc.GetElementsByTagName("preferredKey");
                            foreach (XmlNode at in pk)
                            {
                                tresult += at.InnerText.Replace("\n", " ");
                            }
                            XmlNodeList ad = tmpdoc.GetElementsByTagName("additionalDataItem");
                            foreach (XmlNode di in ad)
                            {
                                tresult += " " + di.InnerText.Replace("\n", " ");
                            }
                            break;
                    }
                }
            }
            catch (Exception webexcp)
            {
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Get the index column names of the Prime Warehouse.
        /// </summary>
        /// <returns>The index column names string array. Also the status message and the status code.</returns>
        public ResultStruct GetIndexFields()
        {
            ResultStruct tmp;
            string[] tresult = null;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                // The column list is read from a fixed text file under the WebDAV root instead of
                // being queried from the index itself.
                string url = this.GetUrl("IndexColumnNames.txt");
                Uri uri = new Uri(url);
                HttpWebResponse response = this.HTTPRequest(uri, "GET", null, null, null);
                tstatusCode = (int)response.StatusCode;
                tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                Stream strm = response.GetResponseStream();
                StreamReader sr = new StreamReader(strm);
                List<string> lst = new List<string>();
                // Five lines are read before the loop starts, and the loop examines the fifth line
                // first, so only the first four lines of the file are skipped as a header.
                string line = sr.ReadLine();
                line = sr.ReadLine();
                line = sr.ReadLine();
                line = sr.ReadLine();
                line = sr.ReadLine();
                while (line != null)
                {
                    // Only lines with an underscore are taken as column entries; for example,
                    // "species_formula  some text" yields "species_formula", the text up to the
                    // first space.
                    if (line.Contains("_"))
                    {
                        string cn = line.Split(" ".ToCharArray())[0];
                        lst.Add(cn);
                    }
                    line = sr.ReadLine();
                }
                if (sr != null)
                {
                    sr.Close();
                }

                if (strm != null)
                {
                    strm.Close();
                }
                tresult = lst.ToArray();
                tstatus = 1;
            }
            catch (Exception webexcp)
            {
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Search by collection.
        /// </summary>
        /// <param name="collection">The collection to be searched</param>
        /// <param name="searchArg">Search condition as part of the SQL statement</param>
        /// <param name="depth">Search depth: DEEP; SHALLOW</param>
        /// <returns>The resource paths. Also the status message and the status code.</returns>
        public ResultStruct Search(string collection, string searchArg, string depth)
        {
            ResultStruct tmp;
            string[] tresult = null;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                // The caller's condition is placed after WHERE as it is given, so callers must
                // escape literal values, as the calls in this document do with EscapeLiteral.
                // depth is expected to be "DEEP" or "SHALLOW", and the scope path is the WebDAV
                // root plus the collection.
                string searchStatement = "<?xml version=\"1.0\"?><D:searchrequest xmlns:D= \"DAV:\"><D:sql>SELECT \"DAV:displayname\""
                + "FROM " + IndexCatalog + "..SCOPE('" + depth + " TRAVERSAL OF \"" + WebDAVRoot + collection + "\"') WHERE " + searchArg + "</D:sql></D:searchrequest>";
                string url = this.GetUrl();
                Uri uri = new Uri(url);
                // The SEARCH request goes to the root URL; the collection to search is chosen by
                // the SCOPE clause in the body and not by the request address.
                HttpWebResponse resp = HTTPRequest(uri, "SEARCH", null, Encoding.UTF8.GetBytes(searchStatement), null);
                tstatusCode = (int)resp.StatusCode;
                // 207 Multi-Status is the only success response here; any other non-error status
                // gives status 0 and a null result.
                if (tstatusCode == 207)
                {
                    tstatusMessage = tstatusCode + ": " + resp.StatusDescription;
                    tstatus = 1;
                    Stream s = resp.GetResponseStream();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(s);
                    // Results are located by the literal tag name "a:href", so the code depends on
                    // the server writing the DAV namespace with the "a" prefix; other prefixes
                    // would give no matches and a null result with status 1.
                    XmlNodeList xl = doc.GetElementsByTagName("a:href");
                    // The base URL is taken in Uri's normalized form so that its length matches
                    // the prefix of the returned hrefs.
                    url = uri.ToString();
                    if (xl.Count > 0)
                    {
                        tresult = new string[xl.Count];
                        for (int i = 0; i < xl.Count; i++)
                        {
                            tresult[i] = xl[i].InnerText.Substring(url.Length);
                        }
                    }
                    s.Close();
                }
                else 
                {
                    tstatusMessage = tstatusCode + ": " + resp.StatusDescription;
                    tstatus = 0;
                }
                resp.Close();
            }
            catch (Exception webexcp)
            {
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
                // Adds a hint to the message for the codes this search commonly hits. A code of 0,
                // meaning no code was found in the message, falls into the default hint.
                switch (tstatusCode)
                {
                     case 400: 
                        tstatusMessage += " The query word might be excluded from indexing.";
                        break;
                    case 404: 
                        tstatusMessage += " PrIMe server technical problem - indexing server off-line.";
                        break;
                    case 500: 
                        tstatusMessage += " Possible error in search criteria.";
                        break;
                    default: 
                        tstatusMessage +=  " Technical problem during search.";
                        break;
                }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }
        
        /// <summary>
        /// Calculate the revision number of a resource
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>Number indicating how many times the resource has been revised (older revisions ready in the attic folder). Also the status message and the status code.</returns>
        public ResultStruct GetRevisionNumber(string strPath)
        {
            ResultStruct tmp;
            int tresult = -1;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                // The primeID is taken as the file name without its extension:
                // "depository/species/catalog/s00000001.xml" gives "s00000001".
                string primeID = Path.GetFileNameWithoutExtension(strPath);
                ResultStruct existresult = this.Exist(strPath);
                tstatusMessage = existresult.statusMessage;
                tstatusCode = existresult.statusCode;
                if ((bool)existresult.result) //if file exists, get how many revision were there. this revision will be revision+1.
                {
                    // Older revisions sit in an "_attic" folder inside the file's own folder, so
                    // the search is scoped to that folder with a shallow traversal.
                    strPath = Path.GetDirectoryName(strPath);
                    strPath += "/_attic/";
                    // The count is the number of attic entries whose indexed primeID contains this
                    // ID, so it relies on archived revisions still carrying their primeID
                    // property.
                    ResultStruct atticFiles = this.Search(strPath, "CONTAINS(primeID, '" + EscapeLiteral(primeID) + "')", "SHALLOW");
                    tstatus = atticFiles.status;
                    tstatusMessage = atticFiles.statusMessage;
                    tstatusCode = atticFiles.statusCode;
                    if (atticFiles.status == 1)
                    {
                        string[] oldResources = (string[])atticFiles.result;
                        if (oldResources != null)
                        {
                            // With three earlier revisions in the attic the result is 3, and
                            // Removefile then archives the current file with suffix "_3".
                            tresult = oldResources.Length;
                        }
                        else
                        {
                            // A successful search with no matches gives null, which is counted as
                            // zero revisions.
                            tresult = 0;
                        }
                    }
                }
                else
                {
                    // A missing file gives status 0 while result stays -1. Removefile casts this
                    // result directly, so a failure here produces the number -1 in the archived
                    // name.
                    tstatus = 0;
                    tstatusMessage += " The specified file doesn't exist.";
                }
            }
            catch (Exception webexcp)
            {
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// List all the files and folders in the specified directory.
        /// </summary>
        /// <param name="strPath">The directory path</param>
        /// <returns>An array containing all the subdirectories and files. Also the status message and the status code.</returns>
        public ResultStruct ListFiles(string strPath)
        {
            // Depth 1 lists only the direct children of the collection and not deeper descendants.
            return this.List(strPath, 1);
        }

        /// <summary>
        /// Enumerate all the resources in a specified collection.
        /// </summary>
        /// <param name="strPath">The resource path</param>
        /// <param name="depth">Search depth</param>
        /// <returns>The list of resources in the collection.  Also the status message and the status code</returns>
        private ResultStruct List(string strPath, int? depth)
        {
            ResultStruct tmp;
            string[] tresult = null;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                /*
                 * The third attribute of the HTTPRequest method is a dictionary. It is used to specify the headers.
                 * You can create a new Dictionary and add key,value pairs.
                 */
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                // The propname request asks only for property names, which is the smallest
                // PROPFIND body that still returns one response entry, and so one href, per
                // resource.
                sb.Append("<propfind xmlns=\"DAV:\">");
                sb.Append("<propname/>");
                sb.Append("</propfind>");
                IDictionary<string, string> dict = new Dictionary<string, string>();
                if (depth.HasValue)
                {
                    // The Depth header is added only when a value is given; the nullable int's
                    // ToString turns 1 into "1".
                    dict.Add("Depth", depth.ToString());
                }
                HttpWebResponse resp = this.HTTPRequest(uri, "PROPFIND", dict, Encoding.UTF8.GetBytes(sb.ToString()), null);
                tstatusCode = (int)resp.StatusCode;
                if (tstatusCode == 207)
                {
                    tstatusMessage = tstatusCode + ": " + resp.StatusDescription;
                    tstatus = 1;
                    Stream s = resp.GetResponseStream();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(s);
                    XmlNodeList xl = doc.GetElementsByTagName("a:href");
                    List<string> lst = new List<string>();
                    if (xl.Count > 0)
                    {
                        // The first href in the reply is used as the prefix of every entry and cut
                        // from each one, so the listing relies on the server returning the
                        // requested collection first.
                        url = xl[0].InnerText;
                        for (int i = 0; i < xl.Count; i++)
                        {
                            string cn = xl[i].InnerText.Substring(url.Length);
                            // The collection's own entry shrinks to "" and a trailing slash to
                            // "/", and both are dropped, leaving names like "s00000001.xml" or
                            // "sub/" for the children.
                            if (cn != null && cn != "" && cn != "/")
                            {
                                lst.Add(cn);
                            }
                        }
                    }
                    tresult = lst.ToArray();
                    s.Close();
                }
                else
                {
                    tstatus = 0;
                    tstatusMessage = tstatusCode + ": " + resp.StatusDescription;
                }
                resp.Close();
            }
            catch (Exception webexcp)
            {
                tstatus = 0;
                tstatusMessage = webexcp.Message;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Get a binary file from the Prime Warehouse, and save it to disk.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <param name="localPath">The local path to save the file.</param>
        /// <returns>The downloaded file. Also the status message and the status code.</returns>
        private ResultStruct Download(string strPath, string localPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            // Declared outside the try so the finally block can close the response even when
            // writing the local file fails part way.
            HttpWebResponse response = null;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                response = this.HTTPRequest(uri, "GET", null, null, null);
                tstatusCode = (int)response.StatusCode;
                Stream s = response.GetResponseStream();
                // FileMode.Create truncates an existing file; if the copy fails part way, the
                // partly written file is left on disk and only status 0 reports the failure.
                using (FileStream fileStream = new FileStream(@localPath, FileMode.Create, FileAccess.Write))
                {
                    const int bufferLength = 4096;
                    byte[] buffer = new byte[bufferLength];
                    int count = 0;
                    // Streams in 4096-byte blocks, so the download never needs to fit in memory;
                    // the loop ends when Read returns 0.
                    do
                    {
                        count = s.Read(buffer, 0, buffer.Length);
                        fileStream.Write(buffer, 0, count);
                    } while (count > 0);
                }
                tresult = true;
                tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                tstatus = 1;
                s.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            finally
            {
                // Closing in finally releases the connection on both success and failure; the
                // response is null when the request itself threw.
                if (response != null)
                    response.Close();
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Upload a binary file, by its local path.
        /// </summary>
        /// <param name="localPath">The local path</param>
        /// <param name="strPath">The resource URL</param>
        /// <returns>Upload the file or not. Also the status message and the status code.</returns>
        public ResultStruct Upload(string localPath, string strPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                // Reading Length throws FileNotFoundException for a missing local file, which is
                // caught below before any request is sent.
                FileInfo localFileInfo = new FileInfo(localPath);
                long fileLength = localFileInfo.Length;
                string url = this.GetUrl(strPath);
                Uri destUri = new Uri(url);
                // The path is passed as uploadFilePath so HTTPRequest streams the file from disk
                // instead of loading it into an array.
                HttpWebResponse response = this.HTTPRequest(destUri, "PUT", null, null, localPath);
                tstatusCode = (int)response.StatusCode;
                // 201 means a new resource was created and 200 means an existing one was
                // overwritten; both count as a successful upload.
                if (tstatusCode == 201 || tstatusCode == 200)
                {
                    tresult = true;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                }
                else
                {
                    tresult = false;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Upload a binary file, by the binary array.
        /// </summary>
        /// <param name="buffer">The file's binary array</param>
        /// <param name="strPath">The resource URL</param>
        /// <returns>Upload the file or not. Also the status message and the status code.</returns>
        public ResultStruct Upload1(byte[] buffer, string strPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri destUri = new Uri(url);
                // The array is sent as the whole request body, so HTTPRequest sets the content
                // length from its size.
                HttpWebResponse response = this.HTTPRequest(destUri, "PUT", null, buffer, null);
                tstatusCode = (int)response.StatusCode;
                if (tstatusCode == 201 || tstatusCode == 200)
                {
                    tresult = true;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                }
                else
                {
                    tresult = false;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Create a new directory in the Prime Warehouse.
        /// </summary>
        /// <param name="strPath">The directory to be created</param>
        /// <returns>Create the directory or not. Also the status message and the status code.</returns>
        public ResultStruct CreateDir(string strPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                // The existence check comes first, so creating a path that already exists fails
                // with code 0 and a message instead of sending MKCOL. If the HEAD check itself
                // fails, result is false and MKCOL is still tried.
                if ((bool)this.Exist(strPath).result)
                {
                    tresult = false;
                    tstatusMessage = "The resource already exists. The CreateDir method can only be performed on a non-existent resource.";
                    tstatus = 0;
                    tstatusCode = 0;
                }
                else
                {
                    HttpWebResponse response = this.HTTPRequest(uri, "MKCOL", null, null, null);
                    tstatusCode = (int)response.StatusCode;
                    // Only 201 Created counts as success; any other non-error status is reported
                    // as a failure together with its code.
                    if (tstatusCode == 201)
                    {
                        tresult = true;
                        tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                        tstatus = 1;
                    }
                    else
                    {
                        tresult = false;
                        tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                        tstatus = 0;
                    }
                    response.Close();
                }
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Remove a directory or file from the Prime Warehouse.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>Remove the resource or not. Also the status message and the status code.</returns>
        public ResultStruct Delete(string strPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                HttpWebResponse response = this.HTTPRequest(uri, "DELETE", null, null, null);
                tstatusCode = (int)response.StatusCode;
                // Either 200 or 204 No Content counts as a successful delete.
                if (tstatusCode == 200 || tstatusCode == 204)
                {
                    tresult = true;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                }
                else
                {
                    tresult = false;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Set the property of a resource.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <param name="propName">The property name</param>
        /// <param name="propValue">The property value</param>
        /// <returns>Set the property or not. Also the status message and the status code.</returns>
        public ResultStruct PropPatch(string strPath, string propName, string propValue)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            /*
             * Because the ontology terms have uris ending in the form .../terms#reactionCode,
             * for setting property in that namespace, there can be two approaches.
             * 1) Set a new target namespace in the PROPPATCH query, and then set a property, for ex, term:reactionCode.
             * 2) Use default namespace, and pass the property as reactionCode.
             * The second approach is used.
             */
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sb.Append("<propertyupdate xmlns=\"DAV:\">");
                sb.Append("<set>");
                sb.Append("<prop>");
                // The property name is written as an element in the default DAV namespace without
                // escaping, so it must be a valid XML name. The value is escaped with
                // SecurityElement.Escape, so characters such as "<" and "&" are stored as entities
                // and become text again when the XML is parsed.
                sb.Append("<" + propName + ">" + System.Security.SecurityElement.Escape(propValue) + "</" + propName + ">");
                sb.Append("</prop>");
                sb.Append("</set>");
                sb.Append("</propertyupdate>");
                IDictionary<string, string> dict = new Dictionary<string, string>();
                // The Translate: F header is added to this request only; it goes out with the
                // PROPPATCH body and has no effect on other calls.
                dict.Add("Translate", "F");
                HttpWebResponse response = this.HTTPRequest(uri, "PROPPATCH", dict, Encoding.UTF8.GetBytes(sb.ToString()), null);
                tstatusCode = (int)response.StatusCode;
                // A 207 response is treated as success without reading the per-property statuses
                // inside the body.
                if (tstatusCode == 207)
                {
                    tresult = true;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                }
                else
                {
                    tresult = false;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Get the property of a resource.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <param name="propName">The property name</param>
        /// <returns>The property's value. Also the status message and the status code.</returns>
        public ResultStruct PropFind(string strPath, string propName)
        {
            ResultStruct tmp;
            string tresult = "";
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sb.Append("<propfind xmlns=\"DAV:\">");
                sb.Append("<prop>");
                // Asks for a single property by name in the default DAV namespace, matching the
                // way PropPatch stores it.
                sb.Append("<" + propName + "/>");
                sb.Append("</prop>");
                sb.Append("</propfind>");
                IDictionary<string, string> dict = new Dictionary<string, string>();
                // Depth 1 can also return entries for children of a collection; the value of the
                // first match is used.
                dict.Add("Depth", "1");
                HttpWebResponse response = this.HTTPRequest(uri, "PROPFIND", dict, Encoding.UTF8.GetBytes(sb.ToString()), null);
                tstatusCode = (int)response.StatusCode;

                if (tstatusCode == 207)
                {
                    Stream str = response.GetResponseStream();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(str);
                    // The property is looked up with the literal "a:" prefix, so the result
                    // depends on the server using that prefix in its reply. When no element
                    // matches, the result stays "" with status 1, the same as an empty property
                    // value.
                    XmlNodeList xl = doc.GetElementsByTagName("a:" + propName);
                    if (xl.Count > 0)
                    {
                        tresult = xl[0].InnerText;
                    }
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                    str.Close();
                }
                else
                {
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Retrieve the names of the supported properties of a resource.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <returns>The property name string array. Also the status message and the status code.</returns>
        public ResultStruct GetPropertyNames(string strPath)
        {
            ResultStruct tmp;
            string[] tresult = null;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                string url = this.GetUrl(strPath);
                Uri uri = new Uri(url);
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sb.Append("<propfind xmlns=\"DAV:\" >");
                // allprop asks for every property with its value, although only the names are
                // kept.
                sb.Append("<allprop/>");
                sb.Append("</propfind>");
                IDictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("Depth", "1");
                HttpWebResponse response = this.HTTPRequest(uri, "PROPFIND", dict, Encoding.UTF8.GetBytes(sb.ToString()), null);
                tstatusCode = (int)response.StatusCode;
                if (tstatusCode == 207)
                {
                    Stream str = response.GetResponseStream();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(str);
                    // Only the first prop block is read, which belongs to the first response
                    // entry, normally the requested resource itself; properties of children
                    // returned by Depth 1 are ignored.
                    XmlNodeList xl = doc.GetElementsByTagName("a:prop");
                    if (xl.Count > 0)
                    {
                        List<string> lst = new List<string>();
                        XmlNodeList xls = xl[0].ChildNodes;
                        foreach(XmlNode xn in xls)
                        {
                           // LocalName drops the namespace prefix, so "a:getcontentlength" is
                           // reported as "getcontentlength".
                           lst.Add(xn.LocalName);
                        }
                        tresult = lst.ToArray();
                    }
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                    str.Close();
                }
                else
                {
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Move a resource from one location to another.
        /// </summary>
        /// <param name="sourcePath">The old resource URL</param>
        /// <param name="destPath">The new resource URL</param>
        /// <returns>Move successfully or not. Also the status message and the status code.</returns>
        public ResultStruct Move(string sourcePath, string destPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                Uri srcUri = new Uri(this.GetUrl(sourcePath));
                IDictionary<string, string> dict = new Dictionary<string, string>();
                // The destination header carries a full absolute URL built from the same settings
                // as the source.
                dict.Add("Destination", this.GetUrl(destPath));
                // Overwrite F makes the server refuse the move when the destination exists; this
                // is what keeps Removefile from replacing an archived revision.
                dict.Add("Overwrite", "F");
                HttpWebResponse response = this.HTTPRequest(srcUri, "MOVE", dict, null, null);
                tstatusCode = (int)response.StatusCode;
                // 201 means the destination was new and 204 means an existing resource was
                // replaced; both are accepted.
                if (tstatusCode == 201 || tstatusCode == 204) 
                {
                    tresult = true;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                }
                else
                {
                    tresult = false;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
                switch (tstatusCode) 
                {
                    // 412 Precondition Failed is the answer to Overwrite F when the destination is
                    // taken, so the message explains that case.
                    case 412: 
                        tstatusMessage += " The destination resource exists and the Overwrite header is disabled.";
                        break;
                }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// Copy a resource and its properties to a destination.
        /// </summary>
        /// <param name="sourcePath">The old resource URL</param>
        /// <param name="destPath">The new resource URL</param>
        /// <returns>Copy successfully or not. Also the status message and the status code.</returns>
        public ResultStruct Copy(string sourcePath, string destPath)
        {
            ResultStruct tmp;
            bool tresult = false;
            int tstatus = 0;
            string tstatusMessage = "";
            int tstatusCode = 0;
            try
            {
                Uri srcUri = new Uri(this.GetUrl(sourcePath));
                IDictionary<string, string> dict = new Dictionary<string, string>();
                // As with Move, Overwrite F stops the copy when the destination already exists and
                // leads to the 412 explanation below.
                dict.Add("Destination", this.GetUrl(destPath));
                dict.Add("Overwrite", "F");
                HttpWebResponse response = this.HTTPRequest(srcUri, "COPY", dict, null, null);
                tstatusCode = (int)response.StatusCode;
                if (tstatusCode == 201 || tstatusCode == 204)
                {
                    tresult = true;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 1;
                }
                else
                {
                    tresult = false;
                    tstatusMessage = tstatusCode + ": " + response.StatusDescription;
                    tstatus = 0;
                }
                response.Close();
            }
            catch (Exception webexcp)
            {
                tresult = false;
                tstatusMessage = webexcp.Message;
                tstatus = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
                switch (tstatusCode)
                {
                    case 412:
                        tstatusMessage += " The destination resource exists and the Overwrite header is disabled.";
                        break;
                }
            }
            tmp.result = tresult;
            tmp.status = tstatus;
            tmp.statusMessage = tstatusMessage;
            tmp.statusCode = tstatusCode;
            return tmp;
        }

        /// <summary>
        /// This method is mainly used for WebDav operations, like, PROPFIND, PROPPATCH, MOVE
        /// </summary>
        /// <param name="uri">The resource URL</param>
        /// <param name="requestMethod">HTTP request method: GET, HEAD, PUT, DELETE, POST,  
        /// OPTIONS, PROPFIND, PROPPATCH, MKCOL, COPY, MOVE, LOCK, UNLOCK</param>
        /// <param name="headers">Dictionary for headers</param>
        /// <param name="content">Upload file binary array</param>
        /// <param name="uploadFilePath">Local file path to be uploaded</param>
        /// <returns>The HttpWebResponse result</returns>
        private HttpWebResponse HTTPRequest(Uri uri, string requestMethod, IDictionary<string,string> headers, byte[] content, string uploadFilePath)
        {
            // Builds and sends one request and returns the open response; the caller owns it and
            // must close it. Responses with 4xx or 5xx codes do not come back here, because
            // GetResponse throws a WebException for them.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
            // The validation callback is set on each request, so certificate checking applies only
            // to requests made through this method.
            request.ServerCertificateValidationCallback = ValidateRemoteCertificate;
            // Credentials are attached only when both name and password are set; PreAuthenticate
            // lets later requests to the same address send them without waiting for a challenge.
            if (username != null && password != null)
            {
                NetworkCredential userpass = new NetworkCredential(username, password);
                request.Credentials = userpass;
                request.PreAuthenticate = true;
            }
            request.Method = requestMethod;
            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    // Set replaces any existing value, so each key in the dictionary appears once
                    // in the request.
                    request.Headers.Set(key, headers[key]);
                }
            }
            // content takes priority over uploadFilePath when both are given; with neither, no
            // body is sent.
            if (content != null || uploadFilePath != null)
            {
                Stream requestStream;
                if (content != null)
                {
                    // Every body is labelled text/xml, including binary uploads and files sent
                    // from disk.
                    request.ContentType = "text/xml";
                    request.ContentLength = content.Length;
                    requestStream = request.GetRequestStream();
                    requestStream.Write(content, 0, content.Length);
                }
                else
                {
                    request.ContentType = "text/xml";
                    // The content length is taken from the file size before the stream is opened,
                    // so the file must not change size during the upload or the write will not
                    // match the declared length.
                    request.ContentLength = new FileInfo(uploadFilePath).Length;
                    requestStream = request.GetRequestStream();
                    using (FileStream fileStream = new FileStream(uploadFilePath, FileMode.Open, FileAccess.Read))
                    {
                        const int bufferLength = 4096;
                        byte[] buffer = new byte[bufferLength];
                        int count = 0;
                        // The file is copied in 4096-byte blocks, so files of any size are
                        // uploaded without loading them whole.
                        do
                        {
                            count = fileStream.Read(buffer, 0, buffer.Length);
                            requestStream.Write(buffer, 0, count);
                        } while (count > 0);
                    }
                }
                // The request stream is closed before GetResponse, which completes the body the
                // server is waiting for.
                requestStream.Close();
            }
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            return response;
        }

        /// <summary>
        /// Add a new file to the warehouse.
        /// </summary>
        /// <param name="buffer">The file's binary array</param>
        /// <param name="strPath">The resource URL</param>
        /// <param name="reason">The reason why user add this file</param>
        /// <param name="un">User name</param>
        /// <returns>The result of the operation. Also the status message and the status code.</returns>
        public ResultStruct Addnewfile(byte[] buffer, string strPath, string reason, string un)
        {
            // The upload comes first; the file must exist on the server before properties can be
            // recorded on it.
            ResultStruct tmp = Upload1(buffer, strPath);
            if ((bool)tmp.result)
            {
                tmp.statusMessage = tmp.statusMessage + " " + strPath + ": the file was uploaded. ";
            }
            else
            {
                tmp.statusMessage = tmp.statusMessage + " " + strPath + ": could not upload. ";
                // A failed upload returns at once, so no property requests are sent for a file
                // that is not there.
                return tmp;
            }

            // The user name and reason are saved as WebDAV properties. Failures are only noted in
            // the message; result stays true from the upload, so callers see success even if the
            // properties are missing.
            ResultStruct tmp2 = this.PropPatch(strPath, "submittedBy", un);
            if ((bool)tmp2.result)
            {
                tmp.statusMessage = tmp.statusMessage + tmp2.statusMessage + " " + strPath + ": username was recorded. ";
            }
            else
            {
                tmp.statusMessage = tmp.statusMessage + tmp2.statusMessage + " " + strPath + ": could not record username. ";
            }

            tmp2 = this.PropPatch(strPath, "updateReason", reason);
            if ((bool)tmp2.result)
            {
                tmp.statusMessage = tmp.statusMessage + tmp2.statusMessage + " " + strPath + ": reason was recorded. ";
            }
            else
            {
                tmp.statusMessage = tmp.statusMessage + tmp2.statusMessage + " " + strPath + ": could not record reason. ";
            }

            return tmp;
        }

        /// <summary>
        /// Replace an old file on the warehouse with a new one.
        /// </summary>
        /// <param name="buffer">The file's binary array</param>
        /// <param name="strPath">The resource URL</param>
        /// <param name="reason">The reason why user add this file</param>
        /// <param name="un">User name</param>
        /// <returns>The result of the operation. Also the status message and the status code.</returns>
        public ResultStruct Replacefile(byte[] buffer, string strPath, string reason, string un)
        {
            // The current file is archived to the attic first; the new content is uploaded only if
            // the file is then gone from its path.
            ResultStruct tmp = this.Removefile(strPath, reason, un);
            // The path is checked again instead of trusting Removefile's result, so the upload is
            // skipped whenever the old file is still in place for any reason.
            if(!(bool) this.Exist(strPath).result)
            {
                tmp = this.Addnewfile(buffer, strPath, reason, un);
            }
            else
            {
                tmp.result = false;
                tmp.statusMessage = tmp.statusMessage + " " + strPath + ": could not upload. ";
            }
            return tmp;
        }

        /// <summary>
        /// Remove an existing file on the warehouse.
        /// </summary>
        /// <param name="strPath">The resource URL</param>
        /// <param name="reason">The reason why user add this file</param>
        /// <param name="un">User name</param>
        /// <returns>The result of the operation. Also the status message and the status code.</returns>
        public ResultStruct Removefile(string strPath, string reason, string un)
        {
            ResultStruct tmp;
            string stmpMsg = "";
            // A missing file ends the call at once with Exist's own result, result false, extended
            // with a "does not exist" note.
            ResultStruct tmpexist = this.Exist(strPath);
            if (!(bool)tmpexist.result)
            {
                tmpexist.statusMessage += " " + strPath + ": does not exist. ";
                return tmpexist;
            }
            // The user name and reason are written onto the current file before it is moved; under
            // WebDAV MOVE the properties travel with the resource, so the archived copy records
            // who replaced it and why.
            ResultStruct tmp2 = this.PropPatch(strPath, "submittedBy", un);
            if ((bool)tmp2.result)
            {
                stmpMsg = stmpMsg + tmp2.statusMessage + " " + strPath + ": username was recorded. ";
            }
            else
            {
                stmpMsg = stmpMsg + tmp2.statusMessage + " " + strPath + ": could not record username. ";
            }
            tmp2 = this.PropPatch(strPath, "updateReason", reason);
            if ((bool)tmp2.result)
            {
                stmpMsg = stmpMsg + tmp2.statusMessage + " " + strPath + ": reason was recorded. ";
            }
            else
            {
                stmpMsg = stmpMsg + tmp2.statusMessage + " " + strPath + ": could not record reason. ";
            }
            // The revision count must be read before the move, while the file is still in place,
            // because GetRevisionNumber requires the file to exist.
            int revisionNumber = (int)this.GetRevisionNumber(strPath).result;
            string attic = Path.GetDirectoryName(strPath) + "/_attic/";
            // The archive name adds the revision count before the extension: "dir/s00000001.xml"
            // with two earlier revisions becomes "dir/_attic/s00000001_2.xml".
            string atticPath = attic + Path.GetFileNameWithoutExtension(strPath) + "_" + revisionNumber.ToString()
                + Path.GetExtension(strPath);
            // The attic folder is created on first use; if that fails the call returns at once
            // without moving the file.
            if (!(bool)this.Exist(attic).result)
            {
                tmp2 = this.CreateDir(attic);
                if ((bool)tmp2.result)
                {
                    stmpMsg = stmpMsg + tmp2.statusMessage + " " + attic + " was created. ";
                }
                else
                {
                    stmpMsg = stmpMsg + tmp2.statusMessage + " " + attic + ": could not create. ";
                    tmp2.statusMessage = stmpMsg;
                    return tmp2;
                }
            }
            // The move uses Overwrite F, so an archive name that is already taken makes the move
            // fail instead of replacing the earlier revision.
            tmp = this.Move(strPath, atticPath);
            if ((bool)tmp.result)
            {
                stmpMsg = stmpMsg + tmp.statusMessage + " " + strPath + " was moved to attic. ";
            }
            else
            {
                stmpMsg = stmpMsg + tmp.statusMessage + " " + strPath + ": could not move old file to attic. ";
            }
            // The returned struct is the move result, with the message replaced by every step's
            // notes joined in order.
            tmp.statusMessage = stmpMsg;
            return tmp; 
        }

        /// <summary>
        /// Submit a file to the warehouse.
        /// </summary>
        /// <param name="buffer">The file's binary array</param>
        /// <param name="strPath">The resource URL</param>
        /// <param name="newOrOld">new, if this is a new file and it should be checked for duplicacy; or old, 
        /// if this is a revised version and it is ok to overwrite.</param>
        /// <param name="reason">The reason why user add this file</param>
        /// <param name="un">User name</param>
        /// <returns>The result of the operation. Also the status message</returns>
        public ResultStruct Submitfile(byte[] buffer, string strPath, string newOrOld, string reason, string un)
        {
            ResultStruct tmp;
            int tstatusCode = 0;
            // Starts as the requested path; for XML submissions it is replaced by the path the
            // document is filed under, and it is the final result when the submission succeeds.
            string tresult = strPath;
            byte[] b = buffer;
            try
            {
                string extension = Path.GetExtension(strPath).ToLower();
                string name = Path.GetFileNameWithoutExtension(strPath);
                string folder = Path.GetDirectoryName(strPath);
                bool newFile = true;
                // Case and surrounding spaces are ignored, so " New " is read as "new". A null
                // value throws here and is reported through the catch block.
                newOrOld = newOrOld.ToLower().Trim();
                if (newOrOld == "new")
                {
                    newFile = true;
                }
                else if (newOrOld == "old")
                {
                    newFile = false;
                }
                else if (newOrOld == "newnodup") {
                    // "newnodup" is treated as a new file but skips the duplicate search further
                    // down.
                    newFile = true;
                }
                else
                {
                    throw new Exception(newOrOld + " is an unsupported keyword for variable newOrOld. Please choose 'new' or 'old'.");
                }
                // Only an ".xml" extension, compared without case, goes through validation, ID
                // allocation and catalog placement; any other file is uploaded as it is to the
                // requested path.
                if (extension == ".xml") //save to database or update, only if this is xml
                {
                    XmlDocument tmpdoc = new XmlDocument();
                    tmpdoc.XmlResolver = null;
                    MemoryStream ms = new MemoryStream(buffer);
                    // The document is parsed with XmlResolver set to null, so no external
                    // resources are fetched; malformed XML throws and is reported through the
                    // catch block.
                    tmpdoc.Load(ms);
                    ms.Close();
                    // Schema validation runs on the re-serialised text of the parsed document, and
                    // any invalid result stops the submission.
                    ResultStruct valres = Common.ValidateXml(tmpdoc.OuterXml);
                    if (!(bool)valres.result)
                    {
                        throw new Exception("The xml is invalid against schema.");
                    }
                    string primeId = name;
                    string rootkey = tmpdoc.DocumentElement.Name;
                    //check duplicacy
                    if (newFile)
                    {
                        // The duplicate search runs only for "new". A failed search aborts with
                        // the search's message, and any match aborts with a message listing the
                        // matched paths.
                        if (newOrOld != "newnodup") {
                            valres = this.CheckDuplicate(tmpdoc);
                            if (valres.status == 0)
                            {
                                throw new Exception(valres.statusMessage);
                            }
                            string[] duplicatePrimeIds = (string[])valres.result;
                            if (duplicatePrimeIds != null && duplicatePrimeIds.Length > 0)
                            {
                                string tmsg = "Possible duplicate found in the warehouse: ";
                                for (int i = 0; i < duplicatePrimeIds.Length; i++)
                                {
                                    tmsg += duplicatePrimeIds[i] + "; ";
                                }
                                throw new Exception(tmsg);
                            }
                        }

                        //generate new prime id
                        primeId = this.GetAvailablePrimeID(tmpdoc);
                        // A fresh ID is always allocated for new files, whatever primeID the
                        // document already had, and the chosen ID is written into the root's
                        // primeID attribute.
                        if (primeId == null || primeId == "")
                        {
                            throw new Exception("Could not obtain new primeID for the xml document.");
                        }
                        //set prime id for this xml
                        tmpdoc.DocumentElement.SetAttribute("primeID", primeId);
                        //save this file as buffer
                        MemoryStream outMs = new MemoryStream();
                        // The re-serialised document, now carrying the new primeID, replaces the
                        // original bytes for the upload that follows.
                        tmpdoc.Save(outMs);
                        b = outMs.ToArray();
                        outMs.Close();
                    }
                    // The root element chooses the catalog folder. Linked types are filed under
                    // their parent's folder: a reactionRate linked to reaction "r1" with ID
                    // "rk00000002" goes to "depository/reactions/data/r1/rk00000002.xml".
                    switch (rootkey)
                    {
                        case "bibliography":
                            tresult = "depository/bibliography/catalog/" + primeId + ".xml";
                            break;
                        case "experiment":
                            tresult = "depository/experiments/catalog/" + primeId + ".xml";
                            break;
                        case "reactionRate":
                            // The linked ID becomes a folder name, so PathSegment checks it first;
                            // a missing reactionLink attribute makes InnerText throw, which is
                            // reported through the catch block.
                            string reactionPrimeId = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "reactionLink/@primeID").InnerText);
                            tresult = "depository/reactions/data/" + reactionPrimeId + "/" + primeId + ".xml";
                            break;
                        case "reaction":
                            tresult = "depository/reactions/catalog/" + primeId + ".xml";
                            break;
                        case "chemicalSpecies":
                            tresult = "depository/species/catalog/" + primeId + ".xml";
                            break;
                        case "thermodynamicPolynomials":
                            string speciesPrimeId = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "speciesLink/@primeID").InnerText);
                            tresult = "depository/species/data/" + speciesPrimeId + "/" + primeId + ".xml";
                            break;
                        case "chemicalModel":
                            tresult = "depository/models/catalog/" + primeId + ".xml";
                            break;
                        case "dataAttribute":
                            tresult = "depository/dataAttributes/catalog/" + primeId + ".xml";
                            break;
                        case "optimizationVariable":
                            tresult = "depository/optimizationVariables/catalog/" + primeId + ".xml";
                            break;
                        case "optimizationVariableBounds":
                            string ovlpid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "optimizationVariableLink/@primeID").InnerText);
                            tresult = "depository/optimizationVariables/data/" + ovlpid + "/" + primeId + ".xml";
                            break;
                        case "dataset":
                            tresult = "depository/datasets/catalog/" + primeId + ".xml";
                            break;
                        case "surrogateModel":
                            string dlpid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "datasetLink/@primeID").InnerText);
                            tresult = "depository/datasets/data/" + dlpid + "/surrogateModels/catalog/" + primeId + ".xml";
                            break;
                        case "instrumentalModel":
                            tresult = "depository/dataAttributes/instrumentalModels/catalog/" + primeId + ".xml";
                            break;
                        default:
                            // Root types with no catalog folder are refused here, after validation
                            // but before anything is uploaded.
                            throw new Exception("Submission method for the prime xml data format is not available.");
                    }
                    if (newFile)
                    {
                        // The freshly allocated path should be free; if it now exists the
                        // submission stops instead of overwriting another document.
                        if ((bool)this.Exist(tresult).result)
                        {
                            throw new Exception("An error occurred during submission. Please try again.");
                        }
                        //check if there exists a folder here; if not, create a folder
                        string tfolder = Path.GetDirectoryName(tresult);
                        // The parent folder is created when missing. Only one level is created,
                        // and its result is not checked; a failure shows up in the upload result
                        // that follows.
                        ResultStruct tpresult = this.Exist(tfolder);
                        if (!(bool)tpresult.result)
                        {
                            tpresult = this.CreateDir(tfolder);
                        }
                        tmp = Addnewfile(b, tresult, reason, un);
                    }
                    else
                    {
                        // For "old" the document keeps its own primeID, which must match the file
                        // name; "s00000001.xml" must hold primeID "s00000001".
                        primeId = Common.GetPrimeID(tmpdoc);
                        if (primeId != name)
                        {
                            throw new Exception("Xml document primeID and file name are inconsistent.");
                        }
                        //replace
                        tresult = strPath;
                        // The original bytes are sent to the requested path, and the earlier
                        // version is moved to the attic by Replacefile.
                        tmp = Replacefile(buffer, strPath, reason, un);
                    }
                }
                else //save to attachments or root directory
                {
                    // For files other than XML, the folder is created when missing and the bytes
                    // are uploaded straight to the requested path, with no properties recorded.
                    ResultStruct tpresult = this.Exist(folder);
                    if (!(bool)tpresult.result)
                    {
                        tpresult = this.CreateDir(folder);
                    }
                    tmp = this.Upload1(buffer, strPath);
                }
            }
            catch (Exception webexcp)
            {
                // Every failure ends here with status 0, the exception text as the message, and
                // the code parsed from the message when it has the "(code)" pattern, otherwise 0.
                tmp.result = false;
                tmp.statusMessage = webexcp.Message;
                tmp.status = 0;
                try
                {
                    string message = webexcp.Message;
                    string ss = message.Split('(')[1];
                    tstatusCode = Int32.Parse(ss.Split(')')[0]);
                }
                catch { }
                tmp.statusCode = tstatusCode;
            }
            // The outcome is reduced to a status and a result: a successful submission returns the
            // stored path, anything else returns "".
            if ((bool)tmp.result)
            {
                tmp.status = 1;
                tmp.result = tresult;
            }
            else
            {
                tmp.status = 0;
                tmp.result = "";
            }
            return tmp;
        }

        /// <summary>
        /// Check if this xml document is a duplicate or not.
        /// </summary>
        /// <param name="tmpdoc">The xml document</param>
        /// <returns>The searched arguments' primeIDs; If it returns null or nothing, it means no duplicate</returns>
        public ResultStruct CheckDuplicate(XmlDocument tmpdoc)
        {
            ResultStruct tmp;
            string args = "";
            // One search condition is built per root type, from the fields that mark the same
            // item, and the search runs in that type's catalog folder. A successful search with
            // any matches means possible duplicates; a null result means none.
            switch (tmpdoc.DocumentElement.Name)
            {
                case "bibliography":
                    PrimeBibliography bm = new PrimeBibliography(tmpdoc);
                    string[] tauthors = bm.GetAuthors();
                    string tfirstPage = bm.GetFirstPage();
                    string tyear = bm.GetYear();
                    // Only the text before the first comma of each author is used, so "Smith, J."
                    // is matched as "Smith", and every author must match. An empty author list
                    // throws at index 0, and the exception reaches the caller's catch.
                    args += "CONTAINS(bibliography_author, '" + EscapeLiteral(tauthors[0].Split(',')[0]) + "')";
                    for (int i = 1; i < tauthors.Length; i++)
                    {
                        args += " AND CONTAINS(bibliography_author, '" + EscapeLiteral(tauthors[i].Split(',')[0]) + "')";
                    }
                    if (tfirstPage != null && tfirstPage != "")
                    {
                        args += " AND CONTAINS(bibliography_pages, '" + EscapeLiteral(tfirstPage) + "')";
                    }
                    else
                    {
                        // When there is no first page the year is compared as a number instead,
                        // and is placed in the condition without quotes.
                        args += " AND bibliography_year = " + tyear;
                    }
                    tmp = this.Search("depository/bibliography/catalog/", args, "SHALLOW");
                    break;
                case "experiment":
                    XmlNodeList experimentBibliographyIds = Common.GetField(tmpdoc, "bibliographyLink/@primeID");
                    XmlNode kindNode = Common.SelectSingleNode(tmpdoc.DocumentElement, "apparatus/kind");
                    string tkind = kindNode.InnerText;
                    // A kind containing spaces is wrapped in double quotes so the full-text
                    // CONTAINS treats it as one phrase instead of separate words.
                    if (tkind.Contains(" ")) {
                        tkind = "\"" + tkind + "\"";
                    }
                    args += "CONTAINS(experiment_apparatus_kind, '" + EscapeLiteral(tkind) + "')";
                    if (experimentBibliographyIds != null)
                    {
                        for (int i = 0; i < experimentBibliographyIds.Count; i++)
                        {
                            args += " AND CONTAINS(experiment_bibliography_primeID, '" + EscapeLiteral(experimentBibliographyIds[i].InnerText) + "')";
                        }
                    }
                    tmp = this.Search("depository/experiments/catalog/", args, "SHALLOW");
                    break;
                case "reactionRate":
                    // The linked reaction ID names the folder to search, so it is checked with
                    // PathSegment before it is placed in the path.
                    string tlpid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "reactionLink/@primeID").InnerText);
                    XmlNodeList tlpl = Common.GetField(tmpdoc, "bibliographyLink/@primeID");
                    args += "CONTAINS(reactionRate_reaction_primeID, '" + EscapeLiteral(tlpid) + "')";
                    if (tlpl != null)
                    {
                        for (int i = 0; i < tlpl.Count; i++)
                        {
                            args += " AND CONTAINS(reactionRate_bibliography_primeID, '" + EscapeLiteral(tlpl[i].InnerText) + "')";
                        }
                    }
                    tmp = this.Search("depository/reactions/data/" + tlpid + "/", args, "SHALLOW");
                    break;
                case "reaction":
                    XmlNodeList reactantIds = Common.GetField(tmpdoc, "reactants/speciesLink/@primeID");
                    // Every reactant ID must match; a document with no reactant links throws at
                    // index 0.
                    args += "CONTAINS(reaction_reactant_primeID, '" + EscapeLiteral(reactantIds[0].InnerText) + "')";
                    for (int i = 1; i < reactantIds.Count; i++)
                    {
                        args += " AND CONTAINS(reaction_reactant_primeID, '" + EscapeLiteral(reactantIds[i].InnerText) + "')";
                    }
                    tmp = this.Search("depository/reactions/catalog/", args, "SHALLOW");
                    break;
                case "chemicalModel":
                    XmlNodeList tmpl = Common.GetField(tmpdoc, "bibliographyLink/@primeID");
                    args += "CONTAINS(model_bibliography_primeID, '" + EscapeLiteral(tmpl[0].InnerText) + "')";
                    for (int i = 1; i < tmpl.Count; i++)
                    {
                        args += " AND CONTAINS(model_bibliography_primeID, '" + EscapeLiteral(tmpl[i].InnerText) + "')";
                    }
                    tmp = this.Search("depository/models/catalog/", args, "SHALLOW");
                    break;
                case "dataset":
                    XmlNodeList tdlpl = Common.GetField(tmpdoc, "bibliographyLink/@primeID");
                    // These conditions name no column, so each CONTAINS is applied to the text of
                    // the indexed document as a whole and not to one field.
                    args += "CONTAINS('" + EscapeLiteral(tdlpl[0].InnerText) + "')";
                    for (int i = 1; i < tdlpl.Count; i++)
                    {
                        args += " AND CONTAINS('" + EscapeLiteral(tdlpl[i].InnerText) + "')";
                    }
                    string tmpmlpid = Common.SelectSingleNode(tmpdoc.DocumentElement, "modelLink/@primeID").InnerText;
                    args += " AND CONTAINS('" + EscapeLiteral(tmpmlpid) + "')";
                    tmp = this.Search("depository/datasets/catalog/", args, "SHALLOW");
                    break;
                case "optimizationVariable":
                    // A reaction property link is preferred; a species property link is used only
                    // when there is no reaction link.
                    XmlNode xn = Common.SelectSingleNode(tmpdoc.DocumentElement, "variable/actualVariable/propertyLink/@reactionPrimeID");
                    if (xn == null)
                    {
                        xn = Common.SelectSingleNode(tmpdoc.DocumentElement, "variable/actualVariable/propertyLink/@speciesPrimeID");
                    }
                    if (xn != null)
                    {
                        string tpid = xn.InnerText;
                        args += "CONTAINS('" + EscapeLiteral(tpid) + "')";
                        tmp = this.Search("depository/optimizationVariables/catalog/", args, "SHALLOW");
                    }
                    else
                    {
                        // Without either link no search is made, and status 0 makes Submitfile
                        // refuse the document.
                        tmp.result = null;
                        tmp.status = 0;
                        tmp.statusMessage = "Could not check duplicate.";
                        tmp.statusCode = 0;
                    }
                    break;
                case "optimizationVariableBounds":
                    string topvid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "optimizationVariableLink/@primeID").InnerText);
                    XmlNodeList boundsBibliographyIds = Common.GetField(tmpdoc, "bibliographyLink/@primeID");
                    args += "CONTAINS('" + EscapeLiteral(topvid) + "')";
                    if (boundsBibliographyIds != null)
                    {
                        for (int i = 0; i < boundsBibliographyIds.Count; i++)
                        {
                            args += " AND CONTAINS('" + EscapeLiteral(boundsBibliographyIds[i].InnerText) + "')";
                        }
                    }
                    tmp = this.Search("depository/optimizationVariables/data/" + topvid + "/", args, "SHALLOW");
                    break;
                case "dataAttribute":
                    string torigin = Common.SelectSingleNode(tmpdoc.DocumentElement, "origin").InnerText;
                    string tplid = Common.SelectSingleNode(tmpdoc.DocumentElement, "propertyLink/@experimentPrimeID").InnerText;
                    args += "CONTAINS('" + EscapeLiteral(torigin) + "')";
                    args += " AND CONTAINS('" + EscapeLiteral(tplid) + "')";
                    tmp = this.Search("depository/dataAttributes/catalog/", args, "SHALLOW");
                    break;
                case "chemicalSpecies":
                    PrimeSpecies psp = new PrimeSpecies(tmpdoc);
                    string[] tcns = psp.GetCASRegistryNumber();
                    string[] tformula = psp.GetFormula();
                    string tpk = psp.GetPreferredKey();
                    // The first identifier found is used, in this order: CAS registry number, then
                    // formula, then preferred key. If none is present, args stays empty and Search
                    // is still called with an empty condition.
                    if (tcns.Length > 0)
                    {
                        args += "CONTAINS(species_CASRegistryNumber, '" + EscapeLiteral(tcns[0]) + "')";
                    }
                    else if (tformula.Length > 0)
                    {
                        args += "CONTAINS(species_formula, '" + EscapeLiteral(tformula[0]) + "')";
                    }
                    else if (tpk != null && tpk != "")
                    {
                        args += "CONTAINS(species_preferredKey, '" + EscapeLiteral(tpk) + "')";
                    }
                    tmp = this.Search("depository/species/catalog/", args, "SHALLOW");
                    break;
                case "thermodynamicPolynomials":
                    // The linked species ID is both part of the condition and the folder searched,
                    // so it is checked with PathSegment first.
                    string tspid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "speciesLink/@primeID").InnerText);
                    XmlNodeList thermoBibliographyIds = Common.GetField(tmpdoc, "bibliographyLink/@primeID");
                    args += "CONTAINS(thermodynamicData_species_primeID, '" + EscapeLiteral(tspid) + "')";
                    if (thermoBibliographyIds != null)
                    {
                        for (int i = 0; i < thermoBibliographyIds.Count; i++)
                        {
                            args += " AND CONTAINS(thermodynamicData_bibliography_primeID, '" + EscapeLiteral(thermoBibliographyIds[i].InnerText) + "')";
                        }
                    }
                    tmp = this.Search("depository/species/data/" + tspid + "/", args, "SHALLOW");
                    break;
                case "surrogateModel":
                    XmlNode xndlpid = Common.SelectSingleNode(tmpdoc.DocumentElement, "datasetLink/@primeID");
                    XmlNode xndalpid = Common.SelectSingleNode(tmpdoc.DocumentElement, "dataAttributeLink/@primeID");
                    // Only the dataset ID becomes part of the search folder and is checked with
                    // PathSegment; the data attribute ID is used only in the condition.
                    string tdlpid = PathSegment(xndlpid.InnerText);
                    args += "CONTAINS('" + EscapeLiteral(tdlpid) + "')";
                    args += " AND CONTAINS('" + EscapeLiteral(xndalpid.InnerText) + "')";
                    tmp = this.Search("depository/datasets/data/" + tdlpid + "/surrogateModels/catalog/", args, "SHALLOW");
                    break;
                default:
                    // Root types without a rule, such as instrumentalModel and chemicalElement,
                    // return status 0, which makes Submitfile refuse them unless "newnodup" skips
                    // the check.
                    tmp.result = null;
                    tmp.status = 0;
                    tmp.statusMessage = "Could not check duplicate.";
                    tmp.statusCode = 0;
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Get first available primeID
        /// </summary>
        /// <param name="tmpdoc">The xml document</param>
        /// <returns>The primeID string</returns>
        public string GetAvailablePrimeID(XmlDocument tmpdoc)
        {
            string tmp = "";
            try
            {
                string tpath = "";
                // The root element chooses the catalog folder and the ID prefix; linked types use
                // a folder under their parent, such as "depository/species/data/<speciesID>/" with
                // prefix "thp".
                switch (tmpdoc.DocumentElement.Name)
                {
                    case "bibliography":
                        tpath = "depository/bibliography/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "b");
                        break;
                    case "experiment":
                        tpath = "depository/experiments/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "x");
                        break;
                    case "reactionRate":
                        string trpid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "reactionLink/@primeID").InnerText);
                        tpath = "depository/reactions/data/" + trpid + "/";
                        tmp = this.GetAvailablePrimeID(tpath, "rk");
                        break;
                    case "reaction":
                        tpath = "depository/reactions/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "r");
                        break;
                    case "chemicalSpecies":
                        tpath = "depository/species/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "s");
                        break;
                    case "thermodynamicPolynomials":
                        string tspid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "speciesLink/@primeID").InnerText);
                        tpath = "depository/species/data/" + tspid + "/";
                        tmp = this.GetAvailablePrimeID(tpath, "thp");
                        break;
                    case "chemicalModel":
                        tpath = "depository/models/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "m");
                        break;
                    case "dataAttribute":
                        tpath = "depository/dataAttributes/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "a");
                        break;
                    case "optimizationVariable":
                        tpath = "depository/optimizationVariables/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "v");
                        break;
                    case "optimizationVariableBounds":
                        string tovpid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "optimizationVariableLink/@primeID").InnerText);
                        tpath = "depository/optimizationVariables/data/" + tovpid + "/";
                        tmp = this.GetAvailablePrimeID(tpath, "vb");
                        break;
                    case "dataset":
                        tpath = "depository/datasets/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "d");
                        break;
                    case "surrogateModel":
                        string tdpid = PathSegment(Common.SelectSingleNode(tmpdoc.DocumentElement, "datasetLink/@primeID").InnerText);
                        tpath = "depository/datasets/data/" + tdpid + "/surrogateModels/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "sm");
                        break;
                    case "instrumentalModel":
                        tpath = "depository/dataAttributes/instrumentalModels/catalog/";
                        tmp = this.GetAvailablePrimeID(tpath, "im");
                        break;
                    default:
                        throw new Exception("Unsupported prime xml data format.");
                }
            }
            catch
            { 
                // Any failure, whether an unsupported type, a missing link or an invalid linked
                // ID, gives "", which Submitfile treats as no ID available.
                tmp = "";
            }
            return tmp;
        }

        /// <summary>
        /// Get the primeID
        /// </summary>
        /// <param name="catalogPath">The path</param>
        /// <param name="pre">The ID prefix</param>
        /// <returns>The primeID string</returns>
        private string GetAvailablePrimeID(string catalogPath, string pre)
        {
            string tmp = "";
            try
            {
                // The highest number already used in the folder is found first, and the search for
                // a free ID starts just above it.
                int biggestNum = 0;
                ResultStruct rs = this.ListFiles(catalogPath);
                string[] tlist = (string[])rs.result;
                if (tlist != null)
                {
                    for (int i = 0; i < tlist.Length; i++)
                    {
                        if (Path.GetExtension(tlist[i]).ToLower() == ".xml")
                        {
                            string pid = Path.GetFileNameWithoutExtension(tlist[i]);
                            // Only names of nine or more characters are parsed, enough for a
                            // one-letter prefix plus eight digits.
                            if (pid.Length >= 9)
                            {
                                // The last eight characters are read as the number: "s00000012"
                                // gives 12 and "thp00000003" gives 3. A name whose last eight
                                // characters are not digits throws, and the catch below returns
                                // "".
                                int ctmpNum = (int.Parse(pid.Substring(pid.Length - 8, 8)));
                                if (ctmpNum > biggestNum)
                                {
                                    biggestNum = ctmpNum;
                                }
                            }
                        }
                    }
                }
                bool available = false;
                do
                {
                    // Each pass tries the next number, so a taken candidate moves on by one until
                    // a free one is found.
                    biggestNum++;
                    tmp = pre;
                    // The number is left-padded with zeros to eight digits: prefix "s" and 13 give
                    // "s00000013". Numbers longer than eight digits get no padding.
                    for (int i = 0; i < (8 - biggestNum.ToString().Length); i++)
                    {
                        tmp += "0";
                    }
                    tmp += biggestNum.ToString();
                    // A candidate is taken if the file exists in the folder or any attic entry's
                    // primeID contains it, so numbers of archived revisions are never used again.
                    rs = this.Exist(catalogPath + tmp + ".xml");
                    ResultStruct rs2 = this.Search(catalogPath + "_attic/", "CONTAINS(primeID, '" + tmp + "')", "DEEP");
                    string[] atticresults = (string[])rs2.result;
                    // Exist returns result false for any failed check as well as for 404, and a
                    // failed attic search leaves its result null, so both checks count as free
                    // when the server cannot answer.
                    if (!(bool)rs.result && (atticresults == null || atticresults.Length < 1))
                    {
                        available = true;
                    }
                } while (!available);
            }
            catch {
                // Any exception, including a failed parse or a failed cast of a listing result,
                // gives an empty ID, which the callers treat as no ID available.
                tmp = "";
            }
            return tmp;
        }

    }
}
