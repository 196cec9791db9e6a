/*
 * Keeps one pool of database connections per configured service, created on demand through
 * Instance and shared across the process. GetConnection hands out a free connection, creates a new
 * one while under the size cap, or waits for ReleaseConnection to return one. ReleaseConnection
 * puts open connections back and wakes any waiters. Flush rereads the settings and marks every
 * tracked connection dirty, so each one is destroyed the next time it leaves the free list. List
 * changes happen under mPoolLock, and mInstances is guarded by mStaticPoolLock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text;
using PelroBex.Util;
using PelroBex.Util.Settings;

namespace PelroBex.Data.Pool {
	public class ConnectionPool {
		/// <summary>
		/// Turns on the trace lines written each time a connection is issued from the free list or
		/// released.
		/// </summary>
		public static Boolean DEBUG_MODE = true;
		protected static Object mStaticPoolLock = new Object();
		protected static Dictionary<String, ConnectionPool> mInstances = new Dictionary<String, ConnectionPool>();
		protected String mName;
		protected Int32 mMaximumPoolSize;
		protected Int32 mWaitOnNoFree;
		protected Object mPoolLock = new Object();
		/// <summary>
		/// Holds the connections waiting to be reissued, as a subset of mAllConnections.
		/// </summary>
		protected List<AbstractedDatasourceDbConnection> mFreeConnections = new List<AbstractedDatasourceDbConnection>();
		protected List<AbstractedDatasourceDbConnection> mAllConnections = new List<AbstractedDatasourceDbConnection>();
		/// <summary>
		/// Filled by Flush; a connection listed here is destroyed instead of being reissued.
		/// </summary>
		protected List<AbstractedDatasourceDbConnection> mDirtyConnections = new List<AbstractedDatasourceDbConnection>();
		protected Boolean mEnabled;

		protected ConnectionPool() {}

		protected ConnectionPool(String service) {
			mName = service;
			// Each setting is looked up in the tornenia/connectionPools section as "<name>:<Key>",
			// falling back to the default key. For a service "orders", the cap comes from
			// "orders:MaximumNumberOfConnections", or else from
			// "defaultMaximumNumberOfConnections". Int32.Parse and Boolean.Parse throw on a
			// malformed value.
			if (AppSettingsHelper.HasAppSettings("tornenia/connectionPools", mName+":MaximumNumberOfConnections"))
				mMaximumPoolSize = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", mName+":MaximumNumberOfConnections"));
			else
				mMaximumPoolSize = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", "defaultMaximumNumberOfConnections"));
			if (AppSettingsHelper.HasAppSettings("tornenia/connectionPools", mName+":WaitOnNoFree"))
				mWaitOnNoFree = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", mName+":WaitOnNoFree"));
			else
				mWaitOnNoFree = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", "defaultWaitOnNoFree"));
			if (AppSettingsHelper.HasAppSettings("tornenia/connectionPools", mName+":PoolEnabled"))
				mEnabled = Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", mName+":PoolEnabled"));
			else
				mEnabled = Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", "defaultPoolEnabled"));
		}

		/// <summary>
		/// Returns a copied array, so callers can iterate it while other threads add pools.
		/// </summary>
		public static ConnectionPool[] Instances() {
			lock (mStaticPoolLock) {
				ConnectionPool[] pools = new ConnectionPool[mInstances.Count];
				mInstances.Values.CopyTo(pools, 0);
				return pools;
			}
		}

		/// <summary>
		/// The first call for a name builds the pool from settings, and later calls with that name
		/// get the same instance.
		/// </summary>
		public static ConnectionPool Instance(String service) {
			lock (mStaticPoolLock) {
				if (!mInstances.ContainsKey(service))
					mInstances[service] = new ConnectionPool(service);
				return mInstances[service];
			}
		}

		public String Name {
			get {return mName;}
		}

		public Int32 DirtyConnections {
			get {return mDirtyConnections.Count;}
		}

		public Int32 TotalConnections {
			get {return mAllConnections.Count;}
		}

		public Int32 FreeConnections {
			get {return mFreeConnections.Count;}
		}

		public Int32 MaximumPoolSize {
			get {return mMaximumPoolSize;}
		}

		public Int32 WaitOnNoFree {
			get {return mWaitOnNoFree;}
		}

		public Boolean Enabled {
			get {return mEnabled;}
		}

		/// <summary>
		/// Applies changed settings without rebuilding the pool. Connections are not closed here:
		/// checked-out ones stay usable and are destroyed only after they are released and drawn
		/// again.
		/// </summary>
		public void Flush() {
			Trace.WriteLine("Pool flush triggered. Existing connections will be invalidated and destroyed.", "PelroBex.Data.Pool.ConnectionPool");
			lock (mPoolLock) {
				if (AppSettingsHelper.HasAppSettings("tornenia/connectionPools", mName+":MaximumNumberOfConnections"))
					mMaximumPoolSize = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", mName+":MaximumNumberOfConnections"));
				else
					mMaximumPoolSize = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", "defaultMaximumNumberOfConnections"));
				if (AppSettingsHelper.HasAppSettings("tornenia/connectionPools", mName+":WaitOnNoFree"))
					mWaitOnNoFree = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", mName+":WaitOnNoFree"));
				else
					mWaitOnNoFree = Int32.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", "defaultWaitOnNoFree"));
				if (AppSettingsHelper.HasAppSettings("tornenia/connectionPools", mName+":PoolEnabled"))
					mEnabled = Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", mName+":PoolEnabled"));
				else
					mEnabled = Boolean.Parse(AppSettingsHelper.GetAppSettings("tornenia/connectionPools", "defaultPoolEnabled"));
				// Clearing first keeps the dirty list free of duplicates when Flush runs more than
				// once.
				mDirtyConnections.Clear();
				mDirtyConnections.AddRange(mAllConnections);
			}
		}

		public AbstractedDatasourceDbConnection GetConnection() {
			lock (mPoolLock) {
				if (mFreeConnections.Count > 0) {
					// Takes the last free entry, so the most recently released connection is
					// reused first.
					AbstractedDatasourceDbConnection connection = mFreeConnections[mFreeConnections.Count-1];
					mFreeConnections.RemoveAt(mFreeConnections.Count-1);
					if (DEBUG_MODE)
						Trace.WriteLine("Connection #"+connection.GetHashCode()+" issued from warm pool for "+mName+".", "PelroBex.Data.Pool.ConnectionPool");
					// A dirty connection is closed and dropped, then the lookup repeats. Each
					// repeat uses up one free entry, so it ends at a clean connection, a new one
					// or the wait path. The monitor is reentrant, so the recursive call does not
					// block on mPoolLock.
					if (mDirtyConnections.Contains(connection)) {
						DestroyConnection(connection);
						return GetConnection();
					}
					return connection;
				} else if (mAllConnections.Count < mMaximumPoolSize) {
					return CreateConnection();
				} else {
					Trace.WriteLine("Maximum pool size of "+mMaximumPoolSize+" reached for "+mName+", but no free connections are available. I'll idle for "+mWaitOnNoFree+" milliseconds before trying once more. I'll fail otherwise.", "PelroBex.Data.Pool.ConnectionPool");
					// With WaitOnNoFree at 500, the loop below polls every 100 ms for up to about
					// half a second.
					DateTime timeLimit = DateTime.Now.AddMilliseconds(mWaitOnNoFree);
					// Waiting releases the lock, so a connection can be handed back meanwhile.
					while (mFreeConnections.Count == 0 && timeLimit > DateTime.Now)
						Monitor.Wait(mPoolLock, 100);
					// If a connection came back, the normal path takes it. Otherwise
					// CreateConnection throws EmptyPoolException, unless a destroyed connection
					// has made room in the meantime.
					return mFreeConnections.Count > 0 ? GetConnection() : CreateConnection();
				}
			}
		}

		public override String ToString() {
			StringBuilder builder = new StringBuilder();
			for (int index = 0; index < mAllConnections.Count; index++) {
				AbstractedDatasourceDbConnection conn = mAllConnections[index];
				builder.AppendLine("PC #"+index+" = "+conn.GetHashCode()+", dirty = "+mDirtyConnections.Contains(conn)+", free = "+mFreeConnections.Contains(conn)+".");
			}
			return builder.ToString();
		}

		/// <summary>
		/// Called from GetConnection while mPoolLock is held, so the cap check and the Add below
		/// cannot interleave with other issuers.
		/// </summary>
		protected AbstractedDatasourceDbConnection CreateConnection() {
			if (!(mAllConnections.Count < mMaximumPoolSize))
				throw new EmptyPoolException("Unable to provide client with connection for "+mName+", pool has hit configured maximum of "+mMaximumPoolSize);
			// Ticks divided by 10000 give milliseconds, and creations slower than 100 ms are
			// traced.
			long tension = DateTime.Now.Ticks/10000;
			ConnectionStringSettings connSettings = AppSettingsHelper.ConnectionStrings[mName];
			if (connSettings == null)
				throw new FactoryActionFailureException("Failed to get connection by name \""+mName+"\"");
			// Type.GetType with true throws if the provider type cannot be loaded. The instance is
			// then built through its public constructor that takes the connection string.
			Type connType = Type.GetType(connSettings.ProviderName, true);
			IDbConnection connection = (IDbConnection)connType.InvokeMember("", BindingFlags.Public|BindingFlags.Instance|BindingFlags.CreateInstance, null, null, new String[] { AppSettingsHelper.ConnectionStrings[mName].ConnectionString });
			AbstractedDatasourceDbConnection poolableConnection = new AbstractedDatasourceDbConnection(mName, connection);
			long detente = DateTime.Now.Ticks/10000;
			if (detente-tension > 100L)
				Trace.WriteLine((detente-tension)+"ms getting connection #"+mName+".", "PelroBex.Data.Pool.ConnectionPool");
			Trace.WriteLine("Creating and issuing "+(mEnabled?"":"non-")+"pooled connection #"+poolableConnection.GetHashCode()+" (currently "+mAllConnections.Count+"/"+mMaximumPoolSize+") for "+mName+".", "PelroBex.Data.Pool.ConnectionPool");
			// In a disabled pool the connection is not tracked, so the count never grows and a
			// later release only closes it.
			if (mEnabled)
				mAllConnections.Add(poolableConnection);
			return poolableConnection;
		}

		public void ReleaseConnection(AbstractedDatasourceDbConnection connection) {
			if (!mEnabled) {
				DestroyConnection(connection);
				return;
			}
			if (DEBUG_MODE)
				Trace.WriteLine("Connection #"+connection.GetHashCode()+" released to "+mName+" pool.", "PelroBex.Data.Pool.ConnectionPool");
			// A closed connection cannot be reused. A count above the cap, which is possible after
			// Flush lowers it, shrinks the pool as connections come back.
			if ((connection.Connection.State == ConnectionState.Closed) || (mAllConnections.Count > mMaximumPoolSize))
				DestroyConnection(connection);
			else {
				lock (mPoolLock) {
					// Stops a double release from listing the same connection twice as free.
					if (!mFreeConnections.Contains(connection))
						mFreeConnections.Add(connection);
					// Wakes threads waiting in GetConnection so they can take the returned
					// connection at once.
					Monitor.PulseAll(mPoolLock);
				}
			}
		}

		public void DestroyConnection(AbstractedDatasourceDbConnection connection) {
			if (mEnabled)
				Trace.WriteLine("Pooled connection #"+connection.GetHashCode()+" (currently "+mAllConnections.Count+"/"+mMaximumPoolSize+") for "+mName+" is being destroyed.", "PelroBex.Data.Pool.ConnectionPool");
			lock (mPoolLock) {
				if (!(connection.Connection.State == ConnectionState.Closed))
					connection.Connection.Close();
				if (mEnabled) {
					mAllConnections.Remove(connection);
					mDirtyConnections.Remove(connection);
				}
			}
		}
	}
}
