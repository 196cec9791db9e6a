/*
 * Tests the PelroBex data layer against two configured brokers, Default (used as MariaDb) and
 * Sqlite, using an Item with Name and Quantity. Searches go through SqlSearchCriteria with extra
 * SqlSearchTerm objects and read uncached relationships, so they see the table as it stands. Other
 * tests go through the broker's object, relationship and count caches and check when these serve
 * stale data and when they reload. Further tests cover a second application domain that reads its
 * settings from a config file, the connection pool's wait, sequence numbers, query statistics and
 * the MariaDb integer readers. Before every test, EmptyTables clears the Default tables only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using PelroBex.Data;
using PelroBex.Data.Pool;
using PelroBex.Data.Query;
using PelroBex.Data.Scheme;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Sql;
using PelroBex.Util.Cache;
using PelroBex.Util.Settings;

namespace Tests.PelroBex
{
    /// <summary>
    /// The rules the data jobs rest on: binding that follows the rendered SQL, add with a new
    /// id, gets through ranges, the caches, pool limits, sequences and query statistics.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class DataRuleTests
    {
        private static ItemBroker MariaDb { get { return ItemBroker.Named("Default"); } }
        private static ItemBroker Sqlite { get { return ItemBroker.Named("Sqlite"); } }

        [SetUp]
        public void EmptyTables()
        {
            // Only the Default tables are emptied here; a test that uses Sqlite clears those
            // tables itself.
            new DataTests("Default").EmptyTables();
        }

        private static long[] Search(ItemBroker broker, params SearchTerm[] terms)
        {
            // Each term is added to the ByName criteria. GetUncachedRelationship reads the ids
            // from the database, so the cache plays no part in what these searches return.
            SearchCriteria criteria = new SqlSearchCriteria(broker, "ByName");
            foreach (SearchTerm term in terms)
                criteria.Add(term);
            return broker.GetUncachedRelationship(criteria).Relations;
        }

        [Test]
        public void EachMatchTypeBindsOnlyTheValuesItRenders()
        {
            Item a = (Item)MariaDb.Add(new Item("Alpha", 1));
            Item b = (Item)MariaDb.Add(new Item("beta", 2));
            Item c = (Item)MariaDb.Add(new Item("gamma", 3));
            // IsNull and IsNotNull are given a value they don't use. No Name is null, so the first
            // search finds nothing.
            Assert.AreEqual(new long[0], Search(MariaDb, new SqlSearchTerm("Name", "x", MatchType.IsNull), new SqlSearchTerm("Quantity", 2, MatchType.StrictEquality)));
            // ExclusiveMinimum 1 keeps quantities above 1, so beta and gamma match, but Alpha, at
            // exactly 1, does not.
            Assert.AreEqual(new[] { b.Id, c.Id }, Search(MariaDb, new SqlSearchTerm("Name", "x", MatchType.IsNotNull), new SqlSearchTerm("Quantity", 1, MatchType.ExclusiveMinimum)));
            // ALPHA finds Alpha only because the match ignores case.
            Assert.AreEqual(new[] { a.Id }, Search(MariaDb, new SqlSearchTerm("Name", "ALPHA", MatchType.CaseInsensitive)));
            Assert.AreEqual(new[] { c.Id }, Search(MariaDb, new SqlSearchTerm("Quantity", 3, MatchType.In)));
            Assert.AreEqual(new[] { c.Id }, Search(MariaDb, new SqlSearchTerm("Name", "gam%", MatchType.Like)));
            // A LiteralStatement uses its field text, Quantity > 1, as the condition and leaves
            // its value out. Combined with Name = gamma, it finds only c.
            SearchTerm literal = new SqlSearchTerm("Quantity > 1", "ignored", MatchType.LiteralStatement);
            Assert.AreEqual(new[] { c.Id }, Search(MariaDb, literal, new SqlSearchTerm("Name", "gamma", MatchType.StrictEquality)));
        }

        [Test]
        public void TextIsBoundAndSortTermsKeepOrGroupsApart()
        {
            Item a = (Item)MariaDb.Add(new Item("O'Brien", 1));
            Item c = (Item)MariaDb.Add(new Item("gamma", 3));
            SearchTerm unbound = new SqlSearchTerm("Name", "O'Brien", MatchType.StrictEquality);
            // Binding is turned off for this term, and a name holding an apostrophe is still
            // expected to find a.
            unbound.Bound = false;
            Assert.AreEqual(new[] { a.Id }, Search(MariaDb, unbound));

            // a sort term standing in the second OR group leaves the groups joined by OR
            SearchTerm sort = new SqlSearchTerm("Quantity", true, 1);
            sort.OrGroup = new[] { 1, -1 };
            // The result a, c comes from Name = O'Brien in group 0 or Quantity = 3 in group 1.
            Assert.AreEqual(new[] { a.Id, c.Id }, Search(MariaDb, new SqlSearchTerm("Name", "O'Brien", MatchType.StrictEquality, new[] { 0, -1 }),
                sort, new SqlSearchTerm("Quantity", 3, MatchType.StrictEquality, new[] { 1, -1 })));

            // a term whose group is a shorter run of another's sorts first
            Assert.AreEqual(-1, new SqlSearchTerm("Name", "x", MatchType.StrictEquality, new[] { 0 })
                .CompareTo(new SqlSearchTerm("Name", "y", MatchType.StrictEquality, new[] { 0, -1 })));
        }

        [Test]
        public void CachesListACriteriaOnceAndKeepBelowALoweredCeiling()
        {
            // Loading the same criteria twice leaves one entry, not two.
            SearchCriteria one = SearchCriteria.GetSearchCriteria(MariaDb, "AtLeast", 1);
            RelationshipCache.Instance(MariaDb).Load(one, MariaDb.GetUncachedRelationship(one));
            RelationshipCache.Instance(MariaDb).Load(one, MariaDb.GetUncachedRelationship(one));
            Assert.AreEqual(1, RelationshipCache.Instance(MariaDb).Size);

            RelationshipCountCache counts = RelationshipCountCache.Instance(MariaDb);
            // The ceiling is saved so the finally block can put it back whatever the asserts do.
            int ceiling = counts.Ceiling;
            try
            {
                for (int i = 1; i <= 3; i++)
                    MariaDb.GetRelationshipCount(SearchCriteria.GetSearchCriteria(MariaDb, "AtLeast", i));
                // After three counts are cached, the ceiling drops to 1. The next count, 0 on the
                // empty table, leaves one entry rather than four.
                counts.Ceiling = 1;
                Assert.AreEqual(0L, MariaDb.GetRelationshipCount(SearchCriteria.GetSearchCriteria(MariaDb, "AtLeast", 4)));
                Assert.AreEqual(1, counts.Size);
            }
            finally
            {
                counts.Ceiling = ceiling;
            }
        }

        [Test]
        public void AConsoleApplicationConfiguredAsReadmeSaysServesItsFirstCall()
        {
            // The second domain gets the test directory as its base and readme.config as its
            // configuration file.
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = TestContext.CurrentContext.TestDirectory;
            setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, "PelroBex", "readme.config");
            AppDomain console = AppDomain.CreateDomain("console", null, setup);
            try
            {
                // DoCallBack runs the static ConsoleApplication inside that domain, so no object
                // has to be carried across. The result comes back as a string through SetData and
                // GetData.
                console.DoCallBack(ConsoleApplication);
                Assert.AreEqual("console 2, found 1, counted 1", console.GetData("result"));
            }
            finally
            {
                // Unloading in finally drops the domain even when an assert fails.
                AppDomain.Unload(console);
            }
        }

        private static void ConsoleApplication()
        {
            // Settings are pointed at the domain's own configuration file before any broker is
            // named.
            AppSettingsHelper.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            ItemBroker broker = ItemBroker.Named("Default");
            Item added = (Item)broker.Add(new Item("console", 2));
            SearchCriteria byName = SearchCriteria.GetSearchCriteria(broker, "ByName", "console");
            Item got = broker.Get(added.Id);
            // The text joins the name and quantity from Get with the ByName relationship's length
            // and its count, expected as "console 2, found 1, counted 1".
            AppDomain.CurrentDomain.SetData("result", got.Name + " " + got.Quantity + ", found " + broker.GetRelationship(byName).Relations.Length + ", counted " + broker.GetRelationshipCount(byName));
        }

        [Test]
        public void AddWithANewIdInsertsIt()
        {
            Item item = new Item("fixed", 7);
            // A preset id of 500 is kept by Add, not replaced by a generated one.
            item.Id = 500;
            Item added = (Item)MariaDb.Add(item);
            Assert.AreEqual(500, added.Id);
            Assert.AreEqual("fixed", MariaDb.Get(500).Name);
            Assert.AreEqual(500, ((Item)MariaDb.Add(item)).Id, "an existing id is returned, not added again");
            // The uncached AtLeast 0 lookup returns one id, which shows the second Add wrote no
            // second row.
            Assert.AreEqual(1, MariaDb.GetUncachedRelationship(SearchCriteria.GetSearchCriteria(MariaDb, "AtLeast", 0)).Relations.Length);
        }

        [Test]
        public void GetsBeyondTheBindLimitUseRanges()
        {
            new DataTests("Sqlite").EmptyTables();
            List<long> ids = new List<long>();
            for (int i = 0; i < 130; i++)
                ids.Add(Sqlite.Add(new Item("n" + i, i)).Id);
            // All 130 ids go to Gets in one call, and every item is expected back, however the
            // broker splits the ids into ranges.
            Item[] items = Sqlite.Gets(ids.ToArray());
            Assert.AreEqual(130, items.Length);
            CollectionAssert.AreEquivalent(ids, items.Select(i => i.Id));
        }

        [Test]
        public void CachedObjectsStayUntilUnloaded()
        {
            Item item = (Item)MariaDb.Add(new Item("old", 1));
            SearchCriteria byName = SearchCriteria.GetSearchCriteria(MariaDb, "ByName", "new");
            Assert.AreEqual(0, MariaDb.GetRelationship(byName).Relations.Length);
            // The update runs straight on the table and bypasses the broker, so the cached item
            // and the cached empty relationship still answer the next two reads.
            Support.Execute("update item set Name = 'new' where id = " + item.Id);
            Assert.AreEqual("old", MariaDb.Get(item.Id).Name);
            Assert.AreEqual(0, MariaDb.GetRelationship(byName).Relations.Length);

            // Unload and UnloadRelationship drop both entries, so the next Get and lookup read the
            // new name from the database.
            MariaDb.Unload(item);
            MariaDb.UnloadRelationship(byName);
            Assert.AreEqual("new", MariaDb.Get(item.Id).Name);
            Assert.AreEqual(1, MariaDb.GetRelationship(byName).Relations.Length);

            // the hit and the miss fall in one second's statistic
            Thread.Sleep(1100);
            // The three-second window covers the earlier cached Get, a hit, and the Get after
            // Unload, a miss.
            CacheMonitorStatistic recent = Cache.Instance(MariaDb).GetAggregatedLastNSeconds(3);
            Assert.GreaterOrEqual(recent.Hits, 1);
            Assert.GreaterOrEqual(recent.Misses, 1);
        }

        [Test]
        public void RelationshipLookupExpiresACachedObjectByItsOwnTimestamp()
        {
            Item a = (Item)MariaDb.Add(new Item("tool", 1));
            Item b = (Item)MariaDb.Add(new Item("tool", 2));
            // a is older than b, and UnloadAll empties the cache before b alone is fetched again.
            Support.Execute("update item set modified = '2020-01-01' where id = " + a.Id, "update item set modified = '2020-01-02' where id = " + b.Id);
            MariaDb.UnloadAll();
            MariaDb.Get(b.Id);
            SearchCriteria tools = SearchCriteria.GetSearchCriteria(MariaDb, "ByName", "tool");

            // only b is cached, behind the uncached a: unchanged, it stays
            Assert.AreEqual(new[] { a.Id, b.Id }, MariaDb.GetRelationship(tools).Relations);
            Assert.IsTrue(Cache.Instance(MariaDb).Contains(b.Id));

            // changed (with a now holding b's old timestamp), it goes
            Support.Execute("update item set modified = '2020-01-02' where id = " + a.Id, "update item set Quantity = 9, modified = '2020-01-03' where id = " + b.Id);
            MariaDb.UnloadRelationship(tools);
            // The fresh lookup is expected to find that b's own timestamp has moved on and expire
            // the cached b, so the next Get returns quantity 9.
            MariaDb.GetRelationship(tools);
            Assert.AreEqual(9, MariaDb.Get(b.Id).Quantity);
        }

        [Test]
        public void PoolWaitsForAReleasedConnectionThenGivesUp()
        {
            // The second request gets the very connection first held, so this pool hands out that
            // one connection here.
            ConnectionPool pool = ConnectionPool.Instance("Pool");
            AbstractedDatasourceDbConnection first = pool.GetConnection();
            first.Open();
            // first is released on another thread after 200 ms while this thread waits in
            // GetConnection.
            ThreadPool.QueueUserWorkItem(s => { Thread.Sleep(200); first.Dispose(); });
            Stopwatch watch = Stopwatch.StartNew();
            AbstractedDatasourceDbConnection second = pool.GetConnection();
            Assert.AreSame(first, second);
            // The wait ends soon after the release, well under 450 ms.
            Assert.Less(watch.ElapsedMilliseconds, 450);

            watch.Restart();
            // With second held and nothing releasing it, GetConnection waits at least 450 ms and
            // then throws EmptyPoolException.
            Assert.Throws<EmptyPoolException>(() => pool.GetConnection());
            Assert.GreaterOrEqual(watch.ElapsedMilliseconds, 450);
            // Disposing second returns it to the pool, as first's disposal did.
            second.Dispose();
        }

        [Test]
        public void SequencesCountUpAndQueriesAreProfiled()
        {
            // The order sequence starts with nextId 1, and each call returns the next value: 2,
            // then 3.
            Support.Execute("delete from sequence", "insert into sequence (name, nextId) values ('order', 1)");
            Factory factory = new MappingDbFactory(MariaDb.FactoryConfiguration);
            using (IDbConnection con = ConnectionProvider.Instance().GetConnection("MariaDb"))
            {
                Assert.AreEqual(2, Autonumber.NextSequenceValue(factory, con, "order"));
                Assert.AreEqual(3, Autonumber.NextSequenceValue(factory, con, "order"));
                // An unknown sequence name throws FactoryActionFailureException.
                Assert.Throws<FactoryActionFailureException>(() => Autonumber.NextSequenceValue(factory, con, "none"));
            }

            Item item = (Item)MariaDb.Add(new Item("x", 1));
            // Flushing before the Gets and calling UnloadAll before each Get leaves exactly two
            // runs of the item select to count.
            QueryAnalyser.Instance().Flush();
            MariaDb.UnloadAll();
            MariaDb.Get(item.Id);
            MariaDb.UnloadAll();
            MariaDb.Get(item.Id);
            QueryStat gets = QueryAnalyser.Instance().GetStats().Single(q => q.Query.StartsWith("SELECT id, modified, Name, Quantity FROM item"));
            Assert.AreEqual(2, gets.Invocations);
        }

        [Test]
        public void IntegerReadersAcceptWhatMariaDbReturns()
        {
            // MariaDB returns COUNT(*) and CAST AS SIGNED as BIGINT and a SUM of integers as
            // DECIMAL, and the scheme's readers are expected to turn each into the requested
            // integer type.
            MySqlOdbcScheme scheme = new MySqlOdbcScheme("MariaDb");
            using (IDbConnection con = ConnectionProvider.Instance().GetConnection("MariaDb"))
            {
                IDbCommand cmd = con.CreateCommand();
                cmd.CommandText = "SELECT COUNT(*) c, SUM(2) s, CAST(5 AS SIGNED) b";
                using (IDataReader r = cmd.ExecuteReader())
                {
                    r.Read();
                    Assert.AreEqual(1, scheme.GetInt32(r, "c"));
                    Assert.AreEqual(2, scheme.GetInt64(r, "s"));
                    Assert.AreEqual(5, scheme.GetInt32(r, "b"));
                }
            }
        }
    }
}
