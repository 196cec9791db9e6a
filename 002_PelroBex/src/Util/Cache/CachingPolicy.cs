/*
 * Hands out one shared policy object per name, creating it on first request and caching it in a
 * static dictionary. Lookup and the reload-all walk lock on the same type object, so no entry is
 * added while the dictionary is being enumerated.
 */
using System.Collections.Generic;

namespace PelroBex.Util.Cache
{
	/// <summary>
	/// Caching policy.
	/// </summary>
	public class CachingPolicy
	{
		protected const string CACHINGPOLICY_UNSPECIFIED = "Unspecified";
		#region Static operations
		public static CachingPolicy Instance(string name)
		{
			// A null name falls back to the "Unspecified" policy, since Dictionary rejects null
			// keys.
			if (name == null) name = CachingPolicy.CACHINGPOLICY_UNSPECIFIED;
			lock (typeof(CachingPolicy))
			{
				// Checking and inserting under one lock gives concurrent callers the same
				// instance.
				if (!mPolicies.ContainsKey(name))
					mPolicies[name] = new CachingPolicy(name);
				return mPolicies[name];
			}
		}

		public static void ReloadAll()
		{
			// This walks the shared dictionary under the lock that Instance uses.
			lock (typeof(CachingPolicy))
				foreach (CachingPolicy cntl in mPolicies.Values)
					cntl.Reload();
		}
		#endregion

		#region Members and accessors
		protected string mName;

		public string Name { get { return mName; } }

		#endregion

		#region Constructors and defaults

		protected static Dictionary<string, CachingPolicy> mPolicies = new Dictionary<string, CachingPolicy>();

		protected CachingPolicy(string name)
		{
			mName = name;
			Reload();
		}

		public void Reload()
		{
		}
		#endregion
	}
}
