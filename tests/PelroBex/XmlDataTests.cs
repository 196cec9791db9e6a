/*
 * Tests an XML-file data source two ways: through the NoteBroker for connection "Xml" (fetch,
 * named search, count, add and write), and through raw commands on an XmlConnection to notes.xml.
 * Those commands use an INSERT/UPDATE/DELETE syntax and XPath queries. Before every test, Fresh
 * empties the broker's object, relationship and count caches, so each test reads the data again
 * rather than reusing objects an earlier test loaded or changed. Command turns a flat list of
 * name/value strings into command parameters.
 */
using System;
using System.Data;
using System.Linq;
using NUnit.Framework;
using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Xml;
using PelroBex.Util.Cache;

namespace Tests.PelroBex
{
    /// <summary>
    /// The XML file datasource (P11): a broker on connection "Xml" through DbFactory, and
    /// XmlCommand's own commands.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class XmlDataTests
    {
        /// <summary>
        /// Every test reaches the broker through this lookup by type and connection name, and Fresh
        /// unloads its caches, so state does not carry from one test to the next.
        /// </summary>
        private static NoteBroker Broker
        {
            get { return (NoteBroker)NoteBroker.Instance(typeof(NoteBroker), "Xml"); }
        }

        [SetUp]
        public void Fresh()
        {
            Broker.UnloadAll();
            Broker.UnloadAllRelationships();
            Broker.UnloadAllRelationshipCounts();
        }

        [Test]
        public void P11_BrokerGetsSearchesAndCountsAnXmlFile()
        {
            Note[] notes = Broker.Gets(new long[] { 3, 1 });
            // Titles are sorted before comparing, so the assertion holds whatever order Gets
            // returns ids 3 and 1 in.
            Assert.AreEqual(new[] { "hammer", "nails" }, notes.Select(n => n.Title).OrderBy(t => t).ToArray());
            Assert.AreEqual(new DateTime(2026, 1, 2, 10, 0, 0), Broker.Get(1).Modified);

            SearchCriteria nails = SearchCriteria.GetSearchCriteria(Broker, "ByTitle", "nails");
            // Both notes 2 and 3 match the "nails" title search, so the relationship and its count
            // both come to 2.
            CollectionAssert.AreEquivalent(new long[] { 2, 3 }, Broker.GetRelationship(nails).Relations);
            Assert.AreEqual(2L, Broker.GetRelationshipCount(nails));
        }

        [Test]
        public void BrokerAddsWithAnIdAndWritesIntoTheDocument()
        {
            Note saw = new Note { Id = 10, Title = "saw" };
            Assert.AreEqual(10, Broker.Add(saw).Id);
            saw.Title = "big saw";
            Broker.Write(saw);
            Broker.Add(new Note { Id = 11, Title = "E=mc2" });
            // Unloading first makes the two Gets read back what Write and Add stored, not the
            // cached objects.
            Broker.UnloadAll();
            Assert.AreEqual("big saw", Broker.Get(10).Title);
            Assert.AreEqual("E=mc2", Broker.Get(11).Title);
        }

        private static IDbCommand Command(IDbConnection con, string text, params string[] parameters)
        {
            IDbCommand cmd = con.CreateCommand();
            cmd.CommandText = text;
            for (int i = 0; i < parameters.Length; i += 2)
                ((XmlParameterCollection)cmd.Parameters).AddParameterWithValue(parameters[i], parameters[i + 1]);
            return cmd;
        }

        [Test]
        public void XmlCommandsInsertUpdateDeleteAndQuery()
        {
            XmlConnection con = new XmlConnection("PelroBex/notes.xml");
            con.Open();
            // The next value is 4 because the file holds three notes, as the count after the
            // delete below confirms.
            long id = Autonumber.NextSequenceValue(new MappingDbFactory(Broker.FactoryConfiguration), con, "/data/note");
            Assert.AreEqual(4, id);

            // Names starting with "@" set attributes and plain names set child elements, as the
            // XPath checks below read @id and Title.
            Command(con, "INSERT @id = ?, Title = ?, @modified = ? IN /data/note", "@id", "4", "Title", "saw", "@modified", "2026-02-01T00:00:00").ExecuteNonQuery();
            Command(con, "UPDATE @id = ?, Title = ? IN /data/note", "@id", "4", "Title", "big saw").ExecuteNonQuery();
            Assert.AreEqual("big saw", con.GetSource().SelectSingleNode("/data/note[@id='4']/Title").InnerText);

            // The value carries its own quotes because it is put into the XPath text as given; a
            // node-set query returns a long count, while count() comes back as the string "4".
            Assert.AreEqual(2L, Command(con, "/data/note[Title = ?1]", "?1", "'nails'").ExecuteScalar());
            Assert.AreEqual("4", Command(con, "count(/data/note)").ExecuteScalar());

            Command(con, "DELETE IN /data/note[@id='4']").ExecuteNonQuery();
            Assert.IsNull(con.GetSource().SelectSingleNode("/data/note[@id='4']"));
            Assert.AreEqual(3, con.GetSource().SelectNodes("/data/note").Count);
        }

        [Test]
        public void NumberedParametersDoNotTakeEachOthersPlace()
        {
            XmlConnection con = new XmlConnection("PelroBex/notes.xml");
            // Builds pairs "?0","100" up to "?10","110".
            string[] parameters = Enumerable.Range(0, 11).SelectMany(i => new[] { "?" + i, (100 + i).ToString() }).ToArray();
            IDbCommand cmd = Command(con, "/data/note[@id = ?0 or @id = ?1 or @id = ?10 or @id=?2 or @id=?3 or @id=?4 or @id=?5 or @id=?6 or @id=?7 or @id=?8 or @id=?9]", parameters);
            // No note has an id from 100 to 110, so nothing matches.
            Assert.AreEqual(0L, cmd.ExecuteScalar());
            // Binding into an XmlQuery exposes the prepared text: "@id = 110 or" shows ?10 got its
            // own value, not ?1's value followed by "0", which would read 1010.
            XmlQuery query = new XmlQuery(cmd.CommandText);
            ((XmlParameterCollection)cmd.Parameters).Bind(query);
            StringAssert.Contains("@id = 110 or", query.Prepared);

            // a named value fills the placeholder after its own name, not after a word holding it
            Assert.AreEqual(2L, Command(con, "/data/note[SubTitle = 'x' or Ab = ? or Title = ?]", "Ab", "'none'", "Title", "'nails'").ExecuteScalar());
        }
    }
}
