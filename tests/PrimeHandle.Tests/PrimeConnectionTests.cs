/*
 * Calls PrimeConnection's WebDAV operations one at a time against the warehouse server that
 * WarehouseFixture shares across the Warehouse collection. Each test seeds paths with
 * WarehouseFixture.Put under its own top-level folder and then inspects the ResultStruct. Its
 * result holds the payload or a bool, status tells whether the call got an answer the method can
 * use, and statusCode keeps the HTTP code. What counts as usable depends on the method. For Exist
 * and Search, a 404 or an empty hit list is an answer with status 1, while for GetXml, Load and
 * PropPatch a missing path gives status 0.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using MivaTia.PrimeHandle;
using Xunit;

namespace MivaTia.PrimeHandle.Tests
{
    /// <summary>
    /// PrimeConnection's raw WebDAV calls against the warehouse stand-in
    /// </summary>
    [Collection("Warehouse")]
    public class PrimeConnectionTests
    {
        /// <summary>
        /// Used only for its Root directory, to place a scratch folder beside it.
        /// </summary>
        private WarehouseFixture _fixture;
        /// <summary>
        /// A connection with default settings. The first test builds a second one that changes only
        /// Password.
        /// </summary>
        private PrimeConnection _connection = new PrimeConnection();

        public PrimeConnectionTests(WarehouseFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void AvailabilityAndExistence()
        {
            WarehouseFixture.Put(_connection, "exist/a.xml", "<a/>");
            PrimeConnection wrong = new PrimeConnection();
            // Only the password differs from the default, so the 401 below comes from
            // authentication, not from the path.
            wrong.Password = "wrong";

            Assert.True(_connection.IsAvailable());
            Assert.True((bool)_connection.Exist("exist/a.xml").result);
            ResultStruct missing = _connection.Exist("exist/none.xml");
            Assert.False((bool)missing.result);
            // A missing file is a valid answer: status 1 with result false, and the 404 kept in
            // statusCode.
            Assert.Equal(1, missing.status);
            Assert.Equal(404, missing.statusCode);
            ResultStruct refused = wrong.Exist("exist/a.xml");
            Assert.Equal(0, refused.status);
            Assert.Equal(401, refused.statusCode);
            // IsAvailable also reports false on a 401, not only when the server cannot be reached.
            Assert.False(wrong.IsAvailable());
            // ServicePointManager's callback is process-wide, so the calls above must leave it
            // unset for every other HTTPS request.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }

        [Fact]
        public void ReadingAsTextDocumentFileAndBytes()
        {
            string xml = "<note><preferredKey>read me</preferredKey></note>";
            WarehouseFixture.Put(_connection, "read/n.xml", xml);
            // A sibling of the fixture root named by a GUID in N format, 32 hex digits, so
            // repeated runs do not collide.
            string local = Path.Combine(_fixture.Root, "..", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);

            Assert.Equal(xml, _connection.GetXml("read/n.xml").result);
            Assert.Equal("read me", ((XmlDocument)_connection.Load("read/n.xml").result).DocumentElement.InnerText);
            ResultStruct file = _connection.GetFile("read/n.xml", local);
            // GetFile saves under the remote file name inside the given folder and returns the
            // full local path.
            Assert.Equal(Path.Combine(Path.GetFullPath(local), "n.xml"), file.result);
            Assert.Equal(xml, File.ReadAllText((string)file.result));
            // GetFile1 returns the raw bytes instead, decoded here as UTF-8.
            Assert.Equal(xml, Encoding.UTF8.GetString((byte[])_connection.GetFile1("read/n.xml").result));
            ResultStruct missing = _connection.GetXml("read/none.xml");
            Assert.Equal(0, missing.status);
            Assert.Equal(404, missing.statusCode);
            Assert.Equal(0, _connection.Load("read/none.xml").status);
            // A failed download gives an empty string as the result, not null.
            Assert.Equal("", _connection.GetFile("read/none.xml", local).result);
            Directory.Delete(local, true);
        }

        [Fact]
        public void WritingUploadDirectoriesMoveCopyDelete()
        {
            string local = Path.GetTempFileName();
            File.WriteAllText(local, "<one/>");

            // Creating a folder that already exists reports false, which the second call checks.
            Assert.True((bool)_connection.CreateDir("write/").result);
            Assert.False((bool)_connection.CreateDir("write/").result);
            Assert.True((bool)_connection.Upload(local, "write/one.xml").result);
            Assert.True((bool)_connection.Upload1(Encoding.UTF8.GetBytes("<two/>"), "write/two.xml").result);
            // An upload into a folder that does not exist yields 409 Conflict.
            Assert.Equal(409, _connection.Upload1(new byte[1], "write/no/such.xml").statusCode);
            Assert.True((bool)_connection.Copy("write/one.xml", "write/copy.xml").result);
            Assert.True((bool)_connection.Move("write/two.xml", "write/moved.xml").result);
            Assert.Equal("<one/>", _connection.GetXml("write/copy.xml").result);
            Assert.False((bool)_connection.Exist("write/two.xml").result);
            // moved.xml already exists, and Move and Copy do not overwrite. The server answers 412
            // and the message says the Overwrite header is off.
            ResultStruct refused = _connection.Move("write/one.xml", "write/moved.xml");
            Assert.Equal(412, refused.statusCode);
            Assert.Contains("Overwrite header is disabled", refused.statusMessage);
            Assert.Equal(412, _connection.Copy("write/one.xml", "write/moved.xml").statusCode);
            // Deleting the folder takes its remaining members with it, so copy.xml is gone
            // afterwards.
            Assert.True((bool)_connection.Delete("write/one.xml").result);
            Assert.True((bool)_connection.Delete("write/").result);
            Assert.False((bool)_connection.Exist("write/copy.xml").result);
            File.Delete(local);
        }

        [Fact]
        public void PropertiesAreSetReadListedAndMovedAlong()
        {
            WarehouseFixture.Put(_connection, "props/p.xml", "<p/>");

            // The ampersand must survive the XML property body on the way in and on the way out.
            Assert.True((bool)_connection.PropPatch("props/p.xml", "submittedBy", "ann & bob").result);
            Assert.Equal("ann & bob", _connection.PropFind("props/p.xml", "submittedBy").result);
            // A property never set reads as an empty string.
            Assert.Equal("", _connection.PropFind("props/p.xml", "updateReason").result);
            Assert.Contains("submittedBy", (string[])_connection.GetPropertyNames("props/p.xml").result);
            // The property moves with the resource, so it is read back from the new path.
            _connection.Move("props/p.xml", "props/q.xml");
            Assert.Equal("ann & bob", _connection.PropFind("props/q.xml", "submittedBy").result);
            Assert.Equal(0, _connection.PropPatch("props/none.xml", "submittedBy", "x").status);
        }

        [Fact]
        public void ListFilesNamesTheMembersOfAFolder()
        {
            WarehouseFixture.Put(_connection, "list/b.xml", "<b/>");
            WarehouseFixture.Put(_connection, "list/sub/c.xml", "<c/>");

            // Only direct members are listed, and subfolders carry a trailing slash, so
            // list/sub/c.xml appears only as "sub/".
            Assert.Equal(new[] { "b.xml", "sub/" }, _connection.ListFiles("list/").result);
            // A missing folder gives null rather than an empty array.
            Assert.Null(_connection.ListFiles("list/none/").result);
        }

        [Fact]
        public void SearchMatchesWordsAndPhrasesInItsScope()
        {
            WarehouseFixture.Put(_connection, "search/s1.xml", "<s kind=\"shock tube\"><name>Methane flame</name></s>");
            WarehouseFixture.Put(_connection, "search/deep/s2.xml", "<s><name>methane</name><kind>tube shock</kind></s>");

            // SHALLOW covers only the folder's own files. The field match ignores case: "METHANE"
            // finds "Methane".
            Assert.Equal(new[] { "search/s1.xml" }, _connection.Search("search/", "CONTAINS(name, 'METHANE')", "SHALLOW").result);
            // DEEP also reaches the subfolder, and CONTAINS without a field searches all text.
            Assert.Equal(new[] { "search/deep/s2.xml", "search/s1.xml" }, _connection.Search("search/", "CONTAINS('methane')", "DEEP").result);
            // The quoted phrase matches s1's kind attribute in that word order, while s2 only has
            // "tube shock". AND then also needs "flame".
            Assert.Equal(new[] { "search/s1.xml" }, _connection.Search("search/", "CONTAINS('\"shock tube\"') AND CONTAINS('flame')", "DEEP").result);
            // Terms match whole words, so "meth" finds nothing. That is reported as status 1 with
            // a null result, not as a failure.
            ResultStruct none = _connection.Search("search/", "CONTAINS('meth')", "DEEP");
            Assert.Equal(1, none.status);
            Assert.Null(none.result);
            Assert.Null(_connection.Search("search/none/", "CONTAINS('methane')", "DEEP").result);
            // Criteria the server cannot parse come back as 500 with a hint about the criteria.
            ResultStruct bad = _connection.Search("search/", "LIKE methane", "DEEP");
            Assert.Equal(500, bad.statusCode);
            Assert.Contains("Possible error in search criteria.", bad.statusMessage);
        }

        [Fact]
        public void GetIndexFieldsReadsTheColumnsAfterTheHeader()
        {
            // The index header yields the field names. The list starts at bibliography_author and
            // leaves out primeID.
            string[] fields = (string[])_connection.GetIndexFields().result;

            Assert.Equal("bibliography_author", fields[0]);
            Assert.Contains("species_CASRegistryNumber", fields);
            Assert.DoesNotContain("primeID", fields);
        }
    }
}
