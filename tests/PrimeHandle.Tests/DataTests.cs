/*
 * Checks the data wrappers and the Common helpers on XML built in memory, so no warehouse server
 * is involved. Each test parses a literal with Doc and asserts on the lists, tables or strings the
 * wrappers derive from it. These include species names grouped by their type attribute, reaction
 * sides split by coefficient sign, polynomial descriptions from links, and field lookups that work
 * with or without a default namespace. The last test validates against the species.xsd in the test
 * output folder.
 */
using System;
using System.IO;
using System.Xml;
using MivaTia.PrimeHandle;
using MivaTia.PrimeHandle.Data;
using Xunit;

namespace MivaTia.PrimeHandle.Tests
{
    /// <summary>
    /// Reading warehouse documents without a server
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// Spliced straight after a root element name. The leading space keeps the tag well formed,
        /// and the Theory passes either this or an empty string.
        /// </summary>
        private const string Ns = " xmlns=\"http://example.org/warehouse\"";

        /// <summary>
        /// LoadXml throws on malformed text, which fails the test that called it.
        /// </summary>
        private static XmlDocument Doc(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void SpeciesReadsNamesByTypeCompositionAndToString()
        {
            // The formula name carries a source attribute. The two untyped names count as other
            // names.
            PrimeSpecies species = new PrimeSpecies(Doc("<chemicalSpecies" + Ns + " primeID=\"s00000001\"><preferredKey>CH4</preferredKey>"
                + "<chemicalIdentifier><name type=\"CASRegistryNumber\">74-82-8</name><name type=\"formula\" source=\"lit\">CH4</name>"
                + "<name type=\"InChI\">InChI=1S/CH4/h1H4</name><name>methane</name><name>marsh gas</name></chemicalIdentifier>"
                + "<chemicalComposition><atom symbol=\"C\">1</atom><atom symbol=\"H\">4</atom></chemicalComposition></chemicalSpecies>"));

            Assert.Equal(new[] { "74-82-8" }, species.GetCASRegistryNumber());
            Assert.Equal(new[] { "CH4" }, species.GetFormula());
            Assert.Equal(new[] { "InChI=1S/CH4/h1H4" }, species.GetInChI());
            Assert.Equal(new[] { "methane", "marsh gas" }, species.GetOtherName());
            // No name has the CAIndexName type, so that getter yields an empty sequence rather
            // than null.
            Assert.Empty(species.GetCAIndexName());
            // One row per atom element in document order, so row 1 is H. The count stays as the
            // text "4".
            Assert.Equal("H", species.GetComposition().Rows[1]["element"]);
            Assert.Equal("4", species.GetComposition().Rows[1]["nAtoms"]);
            // The preferred key comes first, then "type: value" for each typed name, with a source
            // appended after a comma. Other names are joined by "; " under "other names", and all
            // groups are separated by "; ".
            Assert.Equal("CH4 (CASRegistryNumber: 74-82-8; formula: CH4, lit; InChI: InChI=1S/CH4/h1H4; other names: methane; marsh gas)",
                species.ToString());
        }

        [Fact]
        public void ReactionWritesReactantsLeftAndProductsRightWithCoefficients()
        {
            // Coefficients are signed: -2 and -1 mark reactants and +2 a product, all inside the
            // one reactants element.
            PrimeReaction reaction = new PrimeReaction(Doc("<reaction" + Ns + " primeID=\"r00000001\"><reactants>"
                + "<speciesLink primeID=\"s00000002\" preferredKey=\"H\">-2</speciesLink>"
                + "<speciesLink primeID=\"s00000003\" preferredKey=\"O2\">-1</speciesLink>"
                + "<speciesLink primeID=\"s00000004\" preferredKey=\"OH\">2</speciesLink></reactants></reaction>"));

            // Rows keep document order, so row 1 is the second link, O2.
            Assert.Equal("s00000003", reaction.GetReactants().Rows[1]["primeID"]);
            // -2 H gives "2H" and -1 O2 gives "O2", joined by " + " on the left. +2 OH gives "2OH"
            // after " = ". A magnitude of 1 adds no prefix.
            Assert.Equal("2H + O2 = 2OH", reaction.ToString());
        }

        [Fact]
        public void ThermoPolyNamesSpeciesKeyAndBibliography()
        {
            string links = "<speciesLink primeID=\"s00000001\" preferredKey=\"CH4\" />"
                + "<bibliographyLink primeID=\"b00000001\" preferredKey=\"Smith 1999\" />"
                + "<bibliographyLink primeID=\"b00000002\" preferredKey=\"Jones 2001\" />";
            PrimeThermoPoly named = new PrimeThermoPoly(Doc("<thermodynamicPolynomials" + Ns + " primeID=\"thp00000001\">"
                + "<preferredKey>fit A</preferredKey>" + links + "</thermodynamicPolynomials>"));
            // This one has no preferredKey and no namespace. Its text describes the recommended
            // polynomial for the linked species, and EndsWith skips whatever comes before the
            // hyphen.
            PrimeThermoPoly recommended = new PrimeThermoPoly(Doc("<thermodynamicPolynomials primeID=\"thp00000000\">"
                + links + "</thermodynamicPolynomials>"));

            // Species key, fit key and the bibliography keys joined by "; ", separated by " - ".
            Assert.Equal("CH4 - fit A - Smith 1999; Jones 2001", named.ToString());
            Assert.EndsWith("-recommended thermodynamic polynomial for CH4 - Smith 1999; Jones 2001", recommended.ToString());
        }

        [Theory]
        [InlineData("")]
        [InlineData(Ns)]
        public void CommonReadsTheSameDocumentWithOrWithoutDefaultNamespace(string ns)
        {
            // The second bibliography link has no preferredKey. The ids list still counts both
            // links, while key row 0 comes from the first.
            XmlDocument doc = Doc("<experiment" + ns + " primeID=\"x00000007\"><preferredKey>shock tube</preferredKey>"
                + "<apparatus><kind>shock tube</kind></apparatus>"
                + "<bibliographyLink primeID=\"b00000001\" preferredKey=\"Smith 1999\" /><bibliographyLink primeID=\"b00000002\" />"
                + "<additionalDataItem>first</additionalDataItem><additionalDataItem>second</additionalDataItem></experiment>");

            Assert.Equal("x00000007", Common.GetPrimeID(doc));
            Assert.Equal("shock tube", Common.GetPreferredKey(doc));
            Assert.Equal(new[] { "first", "second" }, Common.GetAdditionalDataItems(doc));
            // A two-step relative path resolves under the document element in both namespace
            // cases.
            Assert.Equal("shock tube", Common.SelectSingleNode(doc.DocumentElement, "apparatus/kind").InnerText);
            XmlNodeList ids = Common.GetField(doc, "bibliographyLink/@primeID");
            Assert.Equal(2, ids.Count);
            Assert.Equal("b00000002", ids[1].InnerText);
            Assert.Equal("Smith 1999", Common.GetBibliography(doc).Rows[0]["key"]);
            // A root without a preferredKey child gives an empty string, not null.
            Assert.Equal("", Common.GetPreferredKey(Doc("<experiment" + ns + " />")));
        }

        [Fact]
        public void ValidateXmlChecksTheSchemaTheDocumentNames()
        {
            // An absolute file URI lets xsi:noNamespaceSchemaLocation resolve whatever the current
            // directory is.
            string schema = new Uri(Path.Combine(AppContext.BaseDirectory, "data", "species.xsd")).AbsoluteUri;
            string head = "<chemicalSpecies xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\""
                + schema + "\"><preferredKey>CH4</preferredKey>";

            // The two documents differ only in the charge value. The schema accepts 0 and rejects
            // "none", and the failure message names the element.
            ResultStruct valid = Common.ValidateXml(head + "<charge>0</charge></chemicalSpecies>");
            ResultStruct invalid = Common.ValidateXml(head + "<charge>none</charge></chemicalSpecies>");

            Assert.True((bool)valid.result);
            Assert.False((bool)invalid.result);
            Assert.Contains("charge", invalid.statusMessage);
        }
    }
}
