using System;
using System.Collections;

namespace BCMCallLogger.Classes
{
	/// <summary>
	/// Summary description for Call.
	/// </summary>
	public class Call
	{
		#region Fields
		protected int mId;
		protected DateTime mCallDateTime;

		protected string mLine;
		protected string mStation;
		protected CallTypes mType;
		protected CallResults mResult;
		protected string mCalledId;
		protected string mCallerId;
		protected TimeSpan mRingDuration;
		protected TimeSpan mHoldDuration;
		protected TimeSpan mCallDuration;
		#endregion 
		
		/// <summary>
		/// No Arguments constructor for serialization
		/// </summary>
		public Call()
		{
		}

		/// <summary>
		/// Constructor of a Call object, used to load from the data store
		/// </summary>
		/// <param name="id"></param>
		/// <param name="dateCallDateTime"></param>
		/// <param name="strLine"></param>
		/// <param name="strStation"></param>
		/// <param name="strType"></param>
		/// <param name="strResult"></param>
		/// <param name="strCalledId"></param>
		/// <param name="strCallerId"></param>
		/// <param name="ringDuration"></param>
		/// <param name="holdDuration"></param>
		/// <param name="callDuration"></param>
		public Call(int id, DateTime dateCallDateTime, string strLine, string strStation, CallTypes strType, CallResults strResult, string strCalledId, string strCallerId, int ringDuration, int holdDuration, int callDuration)
		{
			// Loads a stored row. The three duration arguments are whole seconds, so a
			// ringDuration of 125 becomes 00:02:05.
			mId = id;
			mCallDateTime = dateCallDateTime;

			mLine  = strLine;
			mStation = strStation;
			mType = strType;
			mResult = strResult;
			mCallerId = strCallerId;
			mCalledId = strCalledId;
			mRingDuration = new TimeSpan(0,0,ringDuration);
			mHoldDuration = new TimeSpan(0,0,holdDuration);
			mCallDuration = new TimeSpan(0,0,callDuration);
		}

		public int Id
		{
			get{return mId;}
			set{mId = value;}
		}

		public DateTime CallDateTime
		{
			get{return mCallDateTime;}
			set{mCallDateTime = value;}
		}

		public string Line
		{
			get{return mLine;}
			set{mLine = value;}
		}

		public string Station
		{
			get{return mStation;}
			set{mStation=value;}
		}

		public CallTypes Type
		{
			get{return mType;}
			set{mType=value;}
		}

		public CallResults Result
		{
			get{return mResult;}
			set{mResult=value;}
		}

		public string CalledId
		{
			get{return mCalledId;}
			set{mCalledId=value;}
		}

		public string CallerId
		{
			get{return mCallerId;}
			set{mCallerId=value;}
		}

		public TimeSpan RingDuration
		{
			get{return mRingDuration;}
			set{mRingDuration=value;}
		}

		public TimeSpan HoldDuration
		{
			get{return mHoldDuration;}
			set{mHoldDuration=value;}
		}

		public TimeSpan CallDuration
		{
			get{return mCallDuration;}
			set{mCallDuration=value;}
		}

		/// <summary>
		/// Casting TotalSeconds to int drops any fraction, so a duration of 2.9 seconds set through
		/// the property reads back as 2.
		/// </summary>
		public int RingDurationInSecs
		{
			get{return (int)mRingDuration.TotalSeconds;}
		}

		public int HoldDurationInSecs
		{
			get{return (int)mHoldDuration.TotalSeconds;}
		}

		public int CallDurationInSecs
		{
			get{return (int)mCallDuration.TotalSeconds;}
		}
	
		/// <summary>
		/// One-letter code for the result. Any value not listed here maps to "U", including values
		/// added to CallResults later.
		/// </summary>
		public string ResultText
		{
			get
			{
				switch(mResult)
				{
					case CallResults.Abandoned:
						return "A";
					case CallResults.NoAnswer:
						return "N";
					case CallResults.Transferred:
						return "T";
					case CallResults.Released:
						return "R";
					default:
						return "U";
				}
			}
		}
		/// <summary>
		/// One-letter code for the direction. Unlisted values map to "U", the same letter used for
		/// an unknown result.
		/// </summary>
		public string TypeText
		{
			get
			{
				switch(mType)
				{
					case CallTypes.FromTransfer:
						return "F";
					case CallTypes.Incoming:
						return "I";
					case CallTypes.Outgoing:
						return "O";
					default:
						return "U";
				}
			}
		}
	}

	#region CallComparer Implementation
	/// <summary>
	/// CallComparer is used to compare 2 calls, for use in sorting
	/// </summary>
	public class CallComparer : IComparer
	{
		/// <summary>
		/// Only the exact string "StationThenTime" is recognised. Any other value, including null,
		/// sorts by time alone.
		/// </summary>
		private string mSortField;
		/// <summary>
		/// A value of 1 means descending order; every other value keeps ascending order.
		/// </summary>
		private int mSortType;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strField"></param>
		/// <param name="sortOrder"></param>
		public CallComparer(string strField, int sortOrder)
		{
			mSortField = strField;
			mSortType = sortOrder;
		}

		#region IComparer Implementation
		/// <summary>
		/// Compare - The main function
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(Object x, Object y)
		{
			int rc = 0;
			// deal with nulls
			if (x==null || y==null) return 0;

			// string.CompareTo follows the current culture, so station order can differ between
			// machines. Calls on the same station are then ordered by time.
			switch (mSortField)
			{
				case "StationThenTime" : 
					rc = ((Call)x).Station.CompareTo(((Call)y).Station);
					if (rc == 0)
						rc = ((Call)x).CallDateTime.CompareTo(((Call)y).CallDateTime);
					break;
				default:
					rc = ((Call)x).CallDateTime.CompareTo(((Call)y).CallDateTime);
					break;
			}
			// invert the result if neccesary
			if (mSortType == 1)
			{
				// Negating reverses both keys, so a descending sort also puts later calls first
				// within one station.
				rc = -rc;
			}

			return rc;
		}
		#endregion
	}
	#endregion
}
