/*
 * NUnit tests for RelationshipCachingBrokerImpl's object cache and relationship cache, covering
 * instance identity, size ceilings, unloading, time-to-live expiry, detached loading and Gets
 * results. The caches come from static Instance calls, so state set by one test stays for the
 * next. For that reason, tests unload first or put Ceiling back to 100 at the end. mCriteria is
 * built with the fixture, and Init adds a term to it before each test. The TTL and detached tests
 * rely on 100 ms sleeps.
 */
using System;
using System.Threading;
using NUnit.Framework;
using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Sql;

namespace PelroBex.Util.Cache.Test {
	[TestFixture]
	public class CacheTestCase {

		/// <summary>
		/// NUnit runs this before each test, and each run adds the term to the same criteria object
		/// the field holds.
		/// </summary>
		[SetUp]
		public void Init() {
			mCriteria.Add(new SqlSearchTerm("All", 0, MatchType.StrictEquality));
		}

		[Test]
		public void TestFactoryIdentity() {
			// Instance must give the same cache for the same broker and a different one for
			// another broker.
			Assert.AreSame(Cache.Instance(RelationshipCachingBrokerImpl.Instance()),
				Cache.Instance(RelationshipCachingBrokerImpl.Instance()));
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance())
			   != Cache.Instance(OtherRelationshipCachingBrokerImpl.Instance()));
		}

		[Test]
		public void TestRFactoryIdentity() {
			Assert.AreSame(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()),
				RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()));
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance())
            	!= RelationshipCache.Instance(OtherRelationshipCachingBrokerImpl.Instance()));
		}

		[Test]
		public void TestCeiling() {
			// A ceiling of 5 with six ids fetched checks that the cache holds only five entries
			// while the call still returns all six.
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Ceiling = 5;
			Cacheable[] cacheables = RelationshipCachingBrokerImpl.Instance().Gets(
				new long[] { 1, 2, 3, 4, 5, 6 });
			Assert.AreEqual(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Size, 5);
			Assert.AreEqual(cacheables.Length, 6);
			int i = 0;
			foreach (Cacheable cacheable in cacheables)
				Assert.IsNotNull(cacheable, "Cacheable " + i++ + " is null.");
			// Put back so later tests are not limited; this line is skipped if an assertion above
			// fails.
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Ceiling = 100;
		}

		[Test]
		public void TestRCeiling() {
			// Three criteria that differ only in the All value (0, -1, -2) are fetched into a
			// cache with room for one.
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Ceiling = 1;
			Relationship r1 = RelationshipCachingBrokerImpl.Instance().GetRelationship(mCriteria);
			SearchCriteria criteria = SearchCriteria.GetSearchCriteria(RelationshipCachingBrokerImpl.Instance());
			criteria.Add(new SqlSearchTerm("All", -1, MatchType.StrictEquality));
			Relationship r2 = RelationshipCachingBrokerImpl.Instance().GetRelationship(criteria);
			criteria = SearchCriteria.GetSearchCriteria(RelationshipCachingBrokerImpl.Instance());
			criteria.Add(new SqlSearchTerm("All", -2, MatchType.StrictEquality));
			Relationship r3 = RelationshipCachingBrokerImpl.Instance().GetRelationship(criteria);

			Assert.AreEqual(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Size, 1);
			Assert.IsNotNull(r1);
			Assert.IsNotNull(r2);
			Assert.IsNotNull(r3);
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Ceiling = 100;
		}

		[Test]
		public void TestUnloads() {
			// After one entry is loaded, both UnloadAll and Unload by id must leave the cache
			// empty.
			RelationshipCachingBrokerImpl.Instance().Gets(new long[] { 1 });
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Size > 0);
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Size == 0);

			RelationshipCachingBrokerImpl.Instance().Gets(new long[] { 1 });
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Unload(new long[] { 1 });
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Size == 0);
		}

		[Test]
		public void TestRUnloads() {
			RelationshipCachingBrokerImpl.Instance().GetRelationship(mCriteria);
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Size > 0);
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Size == 0);

			RelationshipCachingBrokerImpl.Instance().GetRelationship(mCriteria);
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Unload(mCriteria);
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Size == 0);
		}

		[Test]
		public void TestTtlExpiry() {
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			// As the test reads it, Ttl 0 keeps the entry past the sleep, 50 lets it expire within
			// 100 ms, and 3600000 (one hour in milliseconds) keeps it.
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Ttl = 0;
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Get(1);
			Thread.Sleep(100);
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(1));

			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Ttl = 50;
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Get(1);
			Thread.Sleep(100);
			Assert.IsFalse(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(1));

			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			// This last setting, 3600000, stays in force for the tests that follow.
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Ttl = 3600000;
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Get(1);
			Thread.Sleep(100);
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(1));
		}

		[Test]
		public void TestRTtlExpiry() {
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			// The same three TTL cases, run on the relationship cache and keyed by mCriteria.
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Ttl = 0;
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).GetRelationship(mCriteria);
			Thread.Sleep(100);
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(mCriteria));

			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Ttl = 50;
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).GetRelationship(mCriteria);
			Thread.Sleep(100);
			Assert.IsFalse(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(mCriteria));

			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Ttl = 3600000;
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).GetRelationship(mCriteria);
			Thread.Sleep(100);
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(mCriteria));
		}

		[Test]
		public void TestDetachedGets() {
			// Emptied first, so Contains can only pass through the detached load.
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			// The detached fetch stores the entry from a thread of its own within 100 ms.
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).GetsDetached(new long[] { 1 });
			// That thread may already be done here, so only its result is checked.
			Thread.Sleep(100);
			Assert.IsTrue(Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(1));
		}

		[Test]
		public void TestDetachedGetRelationship() {
			// Emptied first, so Contains can only pass through the detached get.
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).GetRelationshipDetached(mCriteria);
			// As above: the detached get may already be done here.
			Thread.Sleep(100);
			Assert.IsTrue(RelationshipCache.Instance(RelationshipCachingBrokerImpl.Instance()).Contains(mCriteria));
		}

		[Test]
		public void TestGets() {
			Cache.Instance(RelationshipCachingBrokerImpl.Instance()).UnloadAll();
			Cacheable cacheable = Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Get(1);
			// The cached item must equal, by Equals, one fetched directly from FactoryImpl.
			Assert.AreEqual(cacheable, new FactoryImpl().GetsUncached(new long[] { 1 })[0]);

			// Overlapping requests, partly cached and partly not, must still return ids 1 to 5 in
			// request order, each with Modified set.
			Cacheable[] cacheables = Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Gets(new long[] { 3, 4, 5 });
			cacheables = Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Gets(new long[] { 1, 2 });
			cacheables = Cache.Instance(RelationshipCachingBrokerImpl.Instance()).Gets(new long[] { 1, 2, 3, 4, 5 });

			int i = 0;
			foreach (Cacheable c in cacheables) {
				Assert.IsNotNull(c);
				Assert.IsNotNull(c.Modified);
				Assert.AreEqual(c.Id, ++i);
			}
		}

		/// <summary>
		/// Made when the fixture object is built, before any SetUp runs.
		/// </summary>
		protected SearchCriteria mCriteria = SearchCriteria.GetSearchCriteria(RelationshipCachingBrokerImpl.Instance());

	}
}
