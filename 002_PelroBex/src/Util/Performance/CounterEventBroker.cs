/*
 * Buffers counter events in memory, writes them to the database in batches and answers aggregate
 * queries over what was stored. Brokers are kept one per name. Add calls Flush once the buffer
 * passes a configured size, and each Flush records the time that Analyse uses as the end of its
 * time windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Sql;
using PelroBex.Util;
using PelroBex.Util.Cache;
using PelroBex.Util.Http;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Performance
{
	public class CounterEventBroker : WebServiceRelationshipCachingBroker<CounterEvent>
	{
        protected IList<CounterEventFlyweight> mBuffer = new List<CounterEventFlyweight>();
        protected DateTime mLastFlush = DateTime.Now;

        public CounterEventBroker() {
            mName = "Default";
        }

        public CounterEventBroker(string name) {
            mName = name;
        }

        new public static CounterEventBroker Instance() { 
            return Instance("Default");
        }

        new public static CounterEventBroker Instance(string name) { 
            lock(typeof(CounterEventBroker)) { 
                // Creates the broker for a name on its first request and returns that same broker
                // afterwards; the type lock keeps two threads from adding the same name.
                if(mInstances.ContainsKey(name) == false) mInstances.Add(name, new CounterEventBroker(name));
                return (CounterEventBroker)mInstances[name];
            }
        }

        public long Analyse(AnalysisType aType, AnalysisRange aRange, 
                                string originatingHost, string originatingClass, 
                                string context, string counter, 
                                long range) {
			bool fuzzyContext = StringHelper.NoNull(context).EndsWith("*");
            // A trailing star turns the context into a LIKE pattern: "web*" becomes "web%", and
            // "web**" also becomes "web%" because every trailing star is trimmed.
            if(fuzzyContext) context = context.TrimEnd(new[]{'*'}) + "%";

            SearchCriteria criteria = new SqlSearchCriteria(this);

            // Each non-null filter adds one term; a null filter leaves that field unrestricted.
            if(originatingHost != null) criteria.Add(new SearchTerm("originatingHost", originatingHost));
            if(originatingClass != null) criteria.Add(new SearchTerm("originatingClass", originatingClass));
            if(context != null) criteria.Add(new SearchTerm("context", context, fuzzyContext ? MatchType.Like : MatchType.StrictEquality));
            if(counter != null) criteria.Add(new SearchTerm("counter", counter));

            return ((CounterEventDbFactory)GetFactory()).Analyse(aType, aRange, criteria, range, mLastFlush);
        }

        public void Add(CounterEventFlyweight flyweight) {
            lock(mBuffer) { 
                mBuffer.Add(flyweight);

                // The setting is parsed on every Add. With 100, the 101st buffered item triggers a
                // flush, and zero or less never flushes here. A value that long.Parse can't read
                // throws after the item is already buffered.
                if(long.Parse(AppSettingsHelper.GetAppSettings("tornenia/performance", "counterEventPersistanceBuffer")) > 0 && mBuffer.Count > long.Parse(AppSettingsHelper.GetAppSettings("tornenia/performance", "counterEventPersistanceBuffer")))
                    Flush();
            }
        }

        public int BufferSize() {
            return mBuffer.Count;
        }

        public void Flush() {
            lock(mBuffer) { 
                // An empty buffer writes nothing and leaves the last flush time unchanged.
                if(mBuffer.Count == 0) return;

                ((CounterEventDbFactory)GetFactory()).Add(mBuffer);

                // The time is stamped and the buffer cleared only after the write returns, so if
                // the factory throws, the items stay buffered for the next flush.
                mLastFlush = DateTime.Now;
                mBuffer.Clear();
            }
        }
	}
}
