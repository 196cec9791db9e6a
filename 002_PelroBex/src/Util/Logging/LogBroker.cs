/*
 * Per-name singleton broker for log entries: Add stamps a new Log with the current time and hands
 * it to its factory to store.
 */
using System;

using PelroBex.Data;

namespace PelroBex.Util.Logging
{
	/// <summary>
	/// The audit log: each Add writes one Log row through LogDbFactory.
	/// </summary>
	public class LogBroker : WebServiceRelationshipCachingBroker<Log>
	{
        public LogBroker() {
            mName = "Default";
        }

        public LogBroker(string name) {
            mName = name;
        }

        new public static LogBroker Instance() {
            return Instance("Default");
        }

        /// <summary>
        /// The check and insert run under a lock on the type, so concurrent first calls with one
        /// name still share a single broker.
        /// </summary>
        new public static LogBroker Instance(string name) {
            lock(typeof(LogBroker)) {
                if(mInstances.ContainsKey(name) == false) mInstances.Add(name, new LogBroker(name));
                return (LogBroker)mInstances[name];
            }
        }

        public void Add(LoggedAction action, string objectType, long objectId, long userId,
                string serialisedNewObject, string serialisedOldObject, string filename, string rawQuery) {
            // Created and modified get the same local time, and the id passed is 0.
            DateTime now = DateTime.Now;
            ((LogDbFactory)GetFactory()).Add(new Log(0, now, action, objectType, objectId, now, userId,
                serialisedNewObject, serialisedOldObject, filename, rawQuery));
        }
	}
}
