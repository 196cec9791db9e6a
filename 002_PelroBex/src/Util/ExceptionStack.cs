using System;
using System.Collections.Generic;
using PelroBex.Util.Settings;

namespace PelroBex.Util
{
	/// <summary>
	/// Maintain an easily-retrievable stack of exceptions that recently occurred within the appdomain
	/// 
	/// Singleton
	/// </summary>
	public class ExceptionStack
	{
		/// <summary>
		/// Kept when "stackSize" is missing or not an integer.
		/// </summary>
		protected int mCeiling = 2000; // Default in case of AppSettings screw-ups
		protected static ExceptionStack mInstance = new ExceptionStack();
		protected List<ExceptionEvent> mExceptions = new List<ExceptionEvent>();
		protected object mLockObject = new object();

		public static ExceptionStack Instance()
		{
			return mInstance;
		}

		// CONSTRUCTOR

		/// <summary>
		/// Constructor. Ensures the AppSettings are sorted out
		/// </summary>
		protected ExceptionStack()
		{
			// Retrieve settings
			try
			{
				mCeiling = int.Parse(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "stackSize"));
			}
			catch (MissingAppSettingsException) { } // Use whatever default has been implemented directly in the stack
			catch (FormatException fe)
			{
				// A non-numeric stackSize is recorded as the first entry so it shows in
				// introspection, and the default ceiling stays.
				ExceptionEvent ee = new ExceptionEvent();

				ee.Exception = fe;
				ee.DateTime = DateTime.Now;
				mExceptions.Insert(0, ee);
			}
		}

		/// <summary>
		/// Return the date of the exception that occurred $n$ exceptions ago
		/// </summary>
		public DateTime GetDateNthBack(int n)
		{
			lock (mLockObject)
			{
				// Zero-based from the newest: n = 0 is the newest entry. With too few entries,
				// MinValue is older than any real time.
				if (mExceptions.Count > n)
					return mExceptions[n].DateTime;
				else
					return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Add an exception to the head of the stack and purge older exceptions
		/// </summary>
		public void Add(Exception e)
		{
			lock (mLockObject)
			{
				// Trimming runs before the insert, so after Add the list holds up to mCeiling + 1
				// entries. Example: 2000 becomes 2001.
				if (mExceptions.Count >= mCeiling)
					mExceptions.RemoveRange(mCeiling, mExceptions.Count - mCeiling);

				ExceptionEvent ee = new ExceptionEvent();

				ee.Exception = e;
				ee.DateTime = DateTime.Now;
				mExceptions.Insert(0, ee);
			}
		}

		/// <summary>
		/// Empty the stack of recent exceptions
		/// </summary>
		public void Flush()
		{
			lock (mLockObject)
			{
				mExceptions.Clear();
			}
		}

		public int Ceiling
		{
			get { return mCeiling; }
		}

		/// <summary>
		/// The current number of Exceptions in the stack
		/// </summary>
		public int Count
		{
			get { return Events.Count; }
		}

		/// <summary>
		/// The most recent exception
		/// </summary>
		public ExceptionEvent Newest
		{
			// Throws ArgumentOutOfRangeException when the stack is empty, as Oldest does.
			get { return Events[0]; }
		}

		/// <summary>
		/// The last exception on the stack
		/// </summary>
		public ExceptionEvent Oldest
		{
			get
			{
				lock (mLockObject)
				{
					return Events[Events.Count - 1];
				}
			}
		}

		/// <summary>
		/// The stored exceptions and their recorded time of occurrence (for introspection)
		/// </summary>
		public List<ExceptionEvent> Events
		{
			// Returns the internal list itself, not a copy. Later Add and Flush calls change what
			// callers hold.
			get { return mExceptions; }
		}
	}
}
