using System;

namespace PelroBex.Util.Cache.Test
{
	/// <summary>
	/// The cacheable the test factory makes; two are equal when their ids are.
	/// </summary>
	public class CacheableImpl : Cacheable
	{
		protected long mId;
		protected DateTime mModified;

		public CacheableImpl(long id, DateTime modified) {
			mId = id;
			mModified = modified;
		}

		public long Id {
			get { return mId; }
		}

		public DateTime Modified {
			get { return mModified; }
		}

		public override bool Equals(object obj) {
			Cacheable other = obj as Cacheable;
			return other != null && other.Id == mId;
		}

		public override int GetHashCode() {
			return mId.GetHashCode();
		}
	}
}
