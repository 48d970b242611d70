/*
 * Tests PrimeConnection's document-level operations on the shared warehouse server. These cover
 * per-kind descriptions, Submitfile in its new, NewNoDup and old modes, replacement and removal,
 * duplicate checks and ID allocation. Stored documents live under depository/<kind>/catalog/, and
 * the _attic subfolder keeps earlier versions as id_n.xml, with n counting from 0. Submitfile
 * returns the stored path, which the tests read back with GetXml, Load and PropFind. Its
 * submittedBy and updateReason properties hold the submitter and reason passed in.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using MivaTia.PrimeHandle;
using Xunit;

namespace MivaTia.PrimeHandle.Tests
{
    /// <summary>
    /// Documents: details, submission, revision and duplicates, against the warehouse stand-in
    /// </summary>
    [Collection("Warehouse")]
    public class SubmitTests
    {
        private PrimeConnection _connection = new PrimeConnection();

        private static byte[] Bytes(string xml)
        {
            return Encoding.UTF8.GetBytes(xml);
        }

        private static XmlDocument Doc(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// A namespaced species whose only identifier is the CAS number, with a preferred key of
        /// "X" plus that number. A new submit replaces its primeID attribute, as the stored copy's
        /// primeID matches its file name.
        /// </summary>
        private static string Species(string cas)
        {
            return "<chemicalSpecies xmlns=\"http://example.org/warehouse\" primeID=\"s00000000\"><preferredKey>X" + cas + "</preferredKey>"
                + "<chemicalIdentifier><name type=\"CASRegistryNumber\">" + cas + "</name></chemicalIdentifier></chemicalSpecies>";
        }

        [Fact]
        public void GetDetailsDescribesEachDocumentKind()
        {
            // All these roots, including the unrecognised unknownKind, get the same description:
            // root name, preferred key and additional items. The newline inside the item becomes a
            // space.
            string[] keyed = { "reactionRate", "chemicalModel", "dataset", "dataAttribute", "optimizationVariable", "optimizationVariableBounds",
                "surrogateModel", "experiment", "instrumentalModel", "bibliography", "unknownKind" };
            string tail = "<preferredKey>K</preferredKey><additionalDataItem>a\nb</additionalDataItem>";
            foreach (string kind in keyed)
            {
                WarehouseFixture.Put(_connection, "details/" + kind + ".xml", "<" + kind + " xmlns=\"http://example.org/warehouse\">" + tail + "</" + kind + ">");
                Assert.Equal(kind + ": K a b", _connection.GetDetails("details/" + kind + ".xml").result);
            }
            // For chemicalElement only the preferred key is shown, and its additional item is left
            // out.
            WarehouseFixture.Put(_connection, "details/e.xml", "<chemicalElement>" + tail + "</chemicalElement>");
            // The species text shows other names in parentheses, then the item. The formula name
            // outside chemicalIdentifier does not appear.
            WarehouseFixture.Put(_connection, "details/s.xml", "<chemicalSpecies><preferredKey>H2</preferredKey><name type=\"formula\">H2</name>"
                + "<chemicalIdentifier><name>hydrogen</name></chemicalIdentifier><additionalDataItem>x</additionalDataItem></chemicalSpecies>");
            // Details reuse the equation text: -2 H gives "2H" on the left, and 1 H2 gives "H2" on
            // the right.
            WarehouseFixture.Put(_connection, "details/r.xml", "<reaction><reactants><speciesLink preferredKey=\"H\">-2</speciesLink>"
                + "<speciesLink preferredKey=\"H2\">1</speciesLink></reactants></reaction>");
            WarehouseFixture.Put(_connection, "details/t.xml", "<thermodynamicPolynomials><speciesLink preferredKey=\"H2\" /></thermodynamicPolynomials>");

            Assert.Equal("chemicalElement: K", _connection.GetDetails("details/e.xml").result);
            Assert.Equal("chemicalSpecies: H2 (other names: hydrogen) x", _connection.GetDetails("details/s.xml").result);
            Assert.Equal("reaction: 2H = H2", _connection.GetDetails("details/r.xml").result);
            Assert.Equal("thermodynamicPolynomials: H2", _connection.GetDetails("details/t.xml").result);
            Assert.Equal(0, _connection.GetDetails("details/none.xml").status);
        }

        [Fact]
        public void SubmitNewDuplicateNewnodupAndOldRevisions()
        {
            // A new submit ignores the upload name and places the document by its kind in the
            // species catalog under a fresh ID. Status 1 means it was stored.
            ResultStruct added = _connection.Submitfile(Bytes(Species("7727-37-9")), "upload.xml", "new", "first", "ann");
            string path = (string)added.result;
            string id = Path.GetFileNameWithoutExtension(path);

            Assert.Equal(1, added.status);
            Assert.Matches("^depository/species/catalog/s[0-9]{8}\\.xml$", path);
            // The stored primeID equals the file name, so the submit rewrote the attribute.
            Assert.Equal(id, Common(path));
            Assert.Equal("ann", _connection.PropFind(path, "submittedBy").result);
            Assert.Equal("first", _connection.PropFind(path, "updateReason").result);

            // The same CAS number in new mode is refused. The message lists each matching path
            // followed by "; ".
            ResultStruct duplicate = _connection.Submitfile(Bytes(Species("7727-37-9")), "upload.xml", "new", "again", "ann");
            Assert.Equal(0, duplicate.status);
            Assert.Equal("Possible duplicate found in the warehouse: " + path + "; ", duplicate.statusMessage);
            // NewNoDup stores the same content anyway, under a different fresh ID.
            string second = (string)_connection.Submitfile(Bytes(Species("7727-37-9")), "upload.xml", "NewNoDup", "again", "ann").result;
            Assert.NotEqual(path, second);
            Assert.Matches("^depository/species/catalog/s[0-9]{8}\\.xml$", second);

            // The revision keeps the stored primeID and changes only the preferred key.
            string revised = Species("7727-37-9").Replace("s00000000", id).Replace("<preferredKey>X", "<preferredKey>N2 ");
            // The revision number counts earlier versions: 0 before any old-mode submit, 2 after
            // two.
            Assert.Equal(0, _connection.GetRevisionNumber(path).result);
            // Old mode writes to the given path and returns it. Each revision first moves the
            // current version into _attic, so _0 holds the first upload with X7727 and _1 the
            // first revision.
            Assert.Equal(path, _connection.Submitfile(Bytes(revised), path, "old", "fix", "bob").result);
            Assert.Equal(path, _connection.Submitfile(Bytes(revised), path, "old", "fix again", "bob").result);
            Assert.Equal(2, _connection.GetRevisionNumber(path).result);
            Assert.Contains("N2 ", (string)_connection.GetXml(path).result);
            Assert.Contains("X7727", (string)_connection.GetXml("depository/species/catalog/_attic/" + id + "_0.xml").result);
            Assert.Contains("N2 ", (string)_connection.GetXml("depository/species/catalog/_attic/" + id + "_1.xml").result);
            // After two revisions, updateReason holds the second reason.
            Assert.Equal("fix again", _connection.PropFind(path, "updateReason").result);
            // Old mode on a path that does not exist fails with status 0, and so does asking for
            // its revision number.
            Assert.Equal(0, _connection.Submitfile(Bytes(revised), "depository/species/catalog/s99999999.xml", "old", "r", "bob").status);
            Assert.Equal(0, _connection.GetRevisionNumber("depository/species/catalog/s99999999.xml").status);
        }

        /// <summary>
        /// Fully qualified, because this method's own name hides the Data class of the same name
        /// inside this class.
        /// </summary>
        private string Common(string path)
        {
            return MivaTia.PrimeHandle.Data.Common.GetPrimeID((XmlDocument)_connection.Load(path).result);
        }

        [Fact]
        public void SubmitRefusesUnknownWordsInvalidDocumentsAndStoresAttachments()
        {
            string schema = new Uri(Path.Combine(AppContext.BaseDirectory, "data", "species.xsd")).AbsoluteUri;
            // Names species.xsd but does not satisfy it, so Submitfile refuses it with the schema
            // message.
            string broken = "<chemicalSpecies xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\""
                + schema + "\"><charge>0</charge></chemicalSpecies>";

            // The mode word is checked, and "renew" is refused with a message that names it.
            ResultStruct word = _connection.Submitfile(Bytes(Species("1-1-1")), "u.xml", "renew", "r", "ann");
            Assert.Equal(0, word.status);
            Assert.Contains("renew is an unsupported keyword", word.statusMessage);
            Assert.Equal("The xml is invalid against schema.", _connection.Submitfile(Bytes(broken), "u.xml", "new", "r", "ann").statusMessage);
            // Under depository/attachments the bytes are stored as given at the given path, with
            // no XML parsing and no new ID.
            ResultStruct attachment = _connection.Submitfile(Bytes("plain text"), "depository/attachments/a1/notes.txt", "new", "r", "ann");
            Assert.Equal("depository/attachments/a1/notes.txt", attachment.result);
            Assert.Equal("plain text", _connection.GetXml("depository/attachments/a1/notes.txt").result);
        }

        [Fact]
        public void RemovefileAndReplacefileKeepTheOldVersionInTheAttic()
        {
            WarehouseFixture.Put(_connection, "depository/experiments/catalog/x00000001.xml", "<experiment primeID=\"x00000001\"/>");

            // Replacefile returns true and leaves the prior version in the attic as
            // x00000001_0.xml.
            ResultStruct replaced = _connection.Replacefile(Bytes("<experiment primeID=\"x00000001\">new</experiment>"),
                "depository/experiments/catalog/x00000001.xml", "newer", "ann");
            Assert.True((bool)replaced.result);
            Assert.Contains("new", (string)_connection.GetXml("depository/experiments/catalog/x00000001.xml").result);
            // Removefile moves the current file into the attic as _1 with its reason, so the
            // catalog path is gone. A second remove then reports that the file does not exist.
            ResultStruct removed = _connection.Removefile("depository/experiments/catalog/x00000001.xml", "gone", "bob");
            Assert.True((bool)removed.result);
            Assert.False((bool)_connection.Exist("depository/experiments/catalog/x00000001.xml").result);
            Assert.Equal("gone", _connection.PropFind("depository/experiments/catalog/_attic/x00000001_1.xml", "updateReason").result);
            Assert.True((bool)_connection.Exist("depository/experiments/catalog/_attic/x00000001_0.xml").result);
            Assert.Contains("does not exist", _connection.Removefile("depository/experiments/catalog/x00000001.xml", "r", "bob").statusMessage);
        }

        [Fact]
        public void CheckDuplicateSearchesByKind()
        {
            // Stored entry: two authors, year 1999, pages 120-131.
            WarehouseFixture.Put(_connection, "depository/bibliography/catalog/b00000001.xml", "<bibliography primeID=\"b00000001\">"
                + "<author>Smith, J.</author><author>O'Brien, K.</author><year>1999</year><pages>120-131</pages></bibliography>");
            WarehouseFixture.Put(_connection, "depository/reactions/catalog/r00000001.xml", "<reaction primeID=\"r00000001\"><reactants>"
                + "<speciesLink primeID=\"s00000002\">-1</speciesLink><speciesLink primeID=\"s00000003\">1</speciesLink></reactants></reaction>");
            string found = "depository/bibliography/catalog/b00000001.xml";

            // One stored author plus the pages matches. The spaces around the hyphen in "120 -
            // 131" do not prevent the match.
            Assert.Equal(new[] { found }, _connection.CheckDuplicate(Doc("<bibliography><author>O'Brien, K.</author><pages>120 - 131</pages></bibliography>")).result);
            // The same author with different pages finds nothing, and the result is null.
            Assert.Null(_connection.CheckDuplicate(Doc("<bibliography><author>Smith, J.</author><pages>121</pages></bibliography>")).result);
            // An author string not stored verbatim, with the same year, still matches.
            Assert.Equal(new[] { found }, _connection.CheckDuplicate(Doc("<bibliography><author>Smith, A.</author><year>1999</year></bibliography>")).result);
            // Reactions match on their linked species whichever side each is on. The probe
            // reverses the stored reactant and product.
            Assert.Equal(new[] { "depository/reactions/catalog/r00000001.xml" }, _connection.CheckDuplicate(Doc("<reaction><reactants>"
                + "<speciesLink primeID=\"s00000003\">-1</speciesLink><speciesLink primeID=\"s00000002\">1</speciesLink></reactants></reaction>")).result);
            // A kind with no duplicate rule gives status 0 and a fixed message.
            ResultStruct unknown = _connection.CheckDuplicate(Doc("<unknownKind/>"));
            Assert.Equal(0, unknown.status);
            Assert.Equal("Could not check duplicate.", unknown.statusMessage);
        }

        [Fact]
        public void GetAvailablePrimeIDNumbersPastExistingAndAtticFiles()
        {
            // m00000004 is in the catalog and m00000005 only in the attic. The next free ID skips
            // both, giving m00000006.
            WarehouseFixture.Put(_connection, "depository/models/catalog/m00000004.xml", "<chemicalModel primeID=\"m00000004\"/>");
            WarehouseFixture.Put(_connection, "depository/models/catalog/_attic/m00000005_0.xml", "<chemicalModel primeID=\"m00000005\"/>");

            Assert.Equal("m00000006", _connection.GetAvailablePrimeID(Doc("<chemicalModel/>")));
            // Polynomials use the thp prefix, and with this species link the first free number is
            // thp00000001.
            Assert.Equal("thp00000001", _connection.GetAvailablePrimeID(Doc("<thermodynamicPolynomials><speciesLink primeID=\"s00000001\"/></thermodynamicPolynomials>")));
            // A species link with primeID ".." gives an empty string instead of an ID, and so does
            // an unknown kind.
            Assert.Equal("", _connection.GetAvailablePrimeID(Doc("<thermodynamicPolynomials><speciesLink primeID=\"..\"/></thermodynamicPolynomials>")));
            Assert.Equal("", _connection.GetAvailablePrimeID(Doc("<unknownKind/>")));
        }
    }
}
