using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using BCMCallLogger.Classes;

namespace BCMCallLogger
{
    /// <summary>
    /// Parses Norstar standard (All/CLID) call logs. A header line of dashes carries the date of
    /// the records below it, in the file's date format (see CallParser.CheckDateFormat):
    ///
    ///   ---------- 05/07/13 ----------
    ///   001 10:30:15 LINE = 001 STN = 221 IN  00:00:12 00:02:30 CLID 5551234 DNIS 2000
    ///   002 11:00:00 LINE = 002 STN = 222 OUT 00:00:00 00:01:05 DIAL 5559876
    ///   003 11:05:00 LINE = 001 STN = 223 TR  00:00:03 00:00:40 CLID 5551234
    ///
    /// Each record gives its time, line ("LIGNE =" and "LIJN =" in French and Dutch logs),
    /// station, direction (IN incoming, OUT outgoing, TR from a transfer), ring time, call time,
    /// then the caller (CLID), the number dialled in (DNIS) or out (DIAL). Records before any
    /// header take the date of the file's last change.
    /// </summary>
    internal class CallParserNorstarStandard
    {
        public static readonly CallParserNorstarStandard mCallParser = new CallParserNorstarStandard();

        private static readonly Regex RE_RECORD = new Regex(
            @"^\s*\d*\s*(?<time>\d{1,2}:\d{2}(:\d{2})?)\s+(LINE|LIGNE|LIJN) = (?<line>\S*)\s+\S+ = (?<stn>\S*)\s+(?<dir>IN|OUT|TR)\s+(?<ring>\d+:\d{2}(:\d{2})?)\s+(?<dur>\d+:\d{2}(:\d{2})?)(?<numbers>.*)$");

        private static readonly Regex RE_NUMBER = new Regex(@"(?<kind>CLID|DNIS|DIAL)\s+(?<number>\S+)");

        protected IDbConnection mActiveConnection;
        protected CultureInfo mDateFormat = null;

        public static CallParserNorstarStandard Instance()
        {
            return mCallParser;
        }

        protected CallParserNorstarStandard()
        {
        }

        public IDbConnection ActiveConnection
        {
            get { return mActiveConnection; }
            set { mActiveConnection = value; }
        }

        /// <summary>
        /// The culture the header dates are read in; when null, it is detected from the file.
        /// </summary>
        public CultureInfo DateFormat
        {
            get { return mDateFormat; }
            set { mDateFormat = value; }
        }

        /// <summary>
        /// Writes the file's calls in one transaction, then its files row; returns the number of
        /// records found.
        /// </summary>
        public int ParseFile(string strFileName)
        {
            if (!File.Exists(strFileName))
                throw new FileNotFoundException("Unable to find the file to parse", strFileName);

            CultureInfo dateFormat = mDateFormat ?? CallParser.Instance().CheckDateFormat(strFileName);
            DateTime day = new FileInfo(strFileName).LastWriteTime.Date;
            List<Call> calls = new List<Call>();
            int records = 0;

            foreach (string strLine in File.ReadAllLines(strFileName))
            {
                if (strLine.Length >= 19 && strLine.Substring(0, 8) == "--------")
                {
                    day = DateTime.Parse(strLine.Substring(11, 8), dateFormat).Date;
                    continue;
                }

                Match record = RE_RECORD.Match(strLine);
                if (!record.Success)
                    continue;
                records++;

                Call call = new Call();
                call.CallDateTime = day.Add(ParseDuration(record.Groups["time"].Value));
                call.Line = record.Groups["line"].Value;
                call.Station = record.Groups["stn"].Value;
                call.RingDuration = ParseDuration(record.Groups["ring"].Value);
                call.HoldDuration = new TimeSpan(0);
                call.CallDuration = ParseDuration(record.Groups["dur"].Value);
                call.Result = CallResults.Released;
                call.CallerId = "";
                call.CalledId = "";
                switch (record.Groups["dir"].Value)
                {
                    case "IN": call.Type = CallTypes.Incoming; break;
                    case "OUT": call.Type = CallTypes.Outgoing; break;
                    default: call.Type = CallTypes.FromTransfer; break;
                }
                foreach (Match number in RE_NUMBER.Matches(record.Groups["numbers"].Value))
                {
                    if (number.Groups["kind"].Value == "CLID")
                        call.CallerId = number.Groups["number"].Value;
                    else
                        call.CalledId = number.Groups["number"].Value;
                }
                calls.Add(call);
            }

            IDbTransaction mTransaction = mActiveConnection.BeginTransaction();
            IDbCommand mCmd = mActiveConnection.CreateCommand();
            mCmd.Transaction = mTransaction;
            mCmd.CommandText = "insert into calls ( " +
                "CallDateTime, Line, Stn, Type, Result, " +
                "CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration " +
                ") values ( ?, ?, ?, ?, ?, ?, ?, ?, ?, ? )";
            foreach (Call call in calls)
            {
                mCmd.Parameters.Clear();
                Util.AddParameter(mCmd, "@calldatetime", DbType.DateTime, call.CallDateTime);
                Util.AddParameter(mCmd, "@line", DbType.String, call.Line);
                Util.AddParameter(mCmd, "@stn", DbType.String, call.Station);
                Util.AddParameter(mCmd, "@type", DbType.Int32, (int)call.Type);
                Util.AddParameter(mCmd, "@result", DbType.Int32, (int)call.Result);
                Util.AddParameter(mCmd, "@calledid", DbType.String, call.CalledId);
                Util.AddParameter(mCmd, "@callerid", DbType.String, call.CallerId);
                Util.AddParameter(mCmd, "@ringdur", DbType.Int32, call.RingDurationInSecs);
                Util.AddParameter(mCmd, "@holddur", DbType.Int32, call.HoldDurationInSecs);
                Util.AddParameter(mCmd, "@calldur", DbType.Int32, call.CallDurationInSecs);
                mCmd.ExecuteNonQuery();
            }
            mTransaction.Commit();

            Util.WriteFile(mActiveConnection, strFileName, records);

            return records;
        }

        /// <summary>
        /// "hh:mm:ss", or "hh:mm".
        /// </summary>
        private static TimeSpan ParseDuration(string value)
        {
            string[] parts = value.Split(':');
            return new TimeSpan(int.Parse(parts[0]), int.Parse(parts[1]), parts.Length > 2 ? int.Parse(parts[2]) : 0);
        }
    }
}
