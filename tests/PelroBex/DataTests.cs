/*
 * Runs the item broker's add, get, batch get, write and named searches under two fixtures, one per
 * broker name, so the same test body runs on MariaDB through ODBC and on SQLite. Before each test,
 * EmptyTables clears the item table and unloads every cached item, relationship and relationship
 * count, so no test is answered from state another test left behind.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Runtime.InteropServices;
using NUnit.Framework;
using PelroBex.Data;
using PelroBex.Data.Pool;
using PelroBex.Data.Query;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Sql;
using PelroBex.Util.Cache;

namespace Tests.PelroBex
{
    /// <summary>
    /// The data jobs (P10, P7) through a broker as a using application calls it, on MariaDB
    /// through ODBC and on SQLite.
    /// </summary>
    [TestFixture("Default"), TestFixture("Sqlite"), NonParallelizable]
    public class DataTests
    {
        /// <summary>
        /// The broker name this fixture instance was built for. It also picks the connection in
        /// EmptyTables: "MariaDb" for "Default" and "Sqlite" otherwise.
        /// </summary>
        private readonly string mBroker;

        public DataTests(string broker)
        {
            mBroker = broker;
        }

        /// <summary>
        /// Resolved by name on each access rather than held in a field.
        /// </summary>
        private ItemBroker Broker
        {
            get { return ItemBroker.Named(mBroker); }
        }

        [SetUp]
        public void EmptyTables()
        {
            // Skips every test of the Sqlite fixture in a process that isn't x64, because the
            // native SQLite library is only present there; the Default fixture runs on any
            // architecture.
            if (mBroker == "Sqlite" && RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Assert.Ignore("System.Data.SQLite.Core 1.0.111 ships its native SQLite.Interop.dll for linux-x64 only");
            using (IDbConnection con = ConnectionProvider.Instance().GetConnection(mBroker == "Default" ? "MariaDb" : "Sqlite"))
            {
                IDbCommand cmd = con.CreateCommand();
                // MariaDB's tables come from the shipped schemas (Setup)
                if (mBroker != "Default")
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS item (id INTEGER PRIMARY KEY AUTOINCREMENT, modified DATETIME NOT NULL, Name VARCHAR(100), Quantity INT NOT NULL DEFAULT 0)";
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = "DELETE FROM item";
                cmd.ExecuteNonQuery();
            }
            // The caches are unloaded after the delete; without this, the broker could still
            // return rows cached by an earlier test.
            Broker.UnloadAll();
            Broker.UnloadAllRelationships();
            Broker.UnloadAllRelationshipCounts();
        }

        [Test]
        public void P10_AddGetWriteAndSearchThroughTheBroker()
        {
            Item hammer = (Item)Broker.Add(new Item("hammer", 3));
            Item nails = (Item)Broker.Add(new Item("nails", 200));
            Assert.Greater(hammer.Id, 0);
            Assert.AreNotEqual(hammer.Id, nails.Id);

            Assert.AreEqual("nails", Broker.Get(nails.Id).Name);
            Assert.AreEqual(new[] { "hammer", "nails" }, Broker.Gets(new[] { hammer.Id, nails.Id }).Select(i => i.Name).ToArray());

            nails.Quantity = 150;
            Broker.Write(nails);
            // A second write of an unchanged item, in the same second as the first, must not fail
            // or change the stored row.
            Broker.Write(nails); // unchanged, within the same second
            // Unloading forces the next Get to read from the database, so the assertion checks
            // what was written and not the cached object.
            Broker.UnloadAll();
            Assert.AreEqual(150, Broker.Get(nails.Id).Quantity);

            SearchCriteria byName = SearchCriteria.GetSearchCriteria(Broker, "ByName", "hammer");
            // "ByName" with "hammer" yields only hammer's id. "AtLeast" with 100 matches nails
            // (quantity 150 after the write) but not hammer (3), so the count is 1 and Gets
            // returns nails alone.
            CollectionAssert.AreEqual(new[] { hammer.Id }, Broker.GetRelationship(byName).Relations);
            SearchCriteria atLeast = SearchCriteria.GetSearchCriteria(Broker, "AtLeast", 100);
            Assert.AreEqual(1L, Broker.GetRelationshipCount(atLeast));
            Assert.AreEqual("nails", Broker.Gets(atLeast).Single().Name);
        }
    }
}
