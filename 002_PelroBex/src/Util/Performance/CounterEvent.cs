/*
 * An unchanging record of one counter reading. It holds an id, a time, the originating host and
 * class, a context, a counter name and a value, all set by the constructor and read through
 * getters, and it can be cached.
 */
using System;

using PelroBex.Util.Cache;

namespace PelroBex.Util.Performance
{
	[Serializable]
	public class CounterEvent : Cacheable
	{
        protected long mId;
        protected DateTime mModified;
        protected string mOriginatingHost;
        protected string mOriginatingClass;
        protected string mContext;
        protected string mCounter;
        protected long mValue;

        /// <summary>
        /// For serialisation, so the broker can be published as a web service.
        /// </summary>
        public CounterEvent()
        {
        }

        /// <summary>
        /// Values are stored as given; the string fields may be null, as the database reader passes
        /// null columns through.
        /// </summary>
        public CounterEvent(long id, DateTime modified, string originatingHost, string originatingClass, string context, string counter, long counterValue)
        {
            mId = id;
            mModified = modified;
            mOriginatingHost = originatingHost;
            mOriginatingClass = originatingClass;
            mContext = context;
            mCounter = counter;
            mValue = counterValue;
        }

        public long Id { 
        	get { return mId; }
        }
        public DateTime Modified { 
        	get { return mModified; }
        }
        public string OriginatingHost { 
        	get { return mOriginatingHost; }
        }
        public string OriginatingClass { 
        	get { return mOriginatingClass; }
        }
        public string Context { 
        	get { return mContext; }
        }
        public string Counter { 
        	get { return mCounter; }
        }
        public long Value { 
        	get { return mValue; }
        }

        public override int GetHashCode()
        {
            // The id is cast to int, so ids beyond the int range wrap and can share a hash: ids 1
            // and 4294967297 both give 1.
            return (int)mId;
        }

        public override string ToString()
        {
			// Gives the id as decimal text and leaves out every other field.
			return mId + "";
        }
	}
}
