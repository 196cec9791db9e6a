using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


namespace BCMCallLogger
{
    /// <summary>
    /// This parses fixed-column call records. It keeps unfinished calls in hashCalls between events
    /// and writes each call once an event ends it.
    /// </summary>
    class CallParserNorstarRealTime
    {
        protected System.Data.IDbConnection mActiveConnection;

        /// <summary>
        /// Calls in progress are keyed by "line callerid", e.g. "001 5551234". The parser is a
        /// single shared instance and the table is never cleared here, so a call started in one
        /// file can be finished by an event in a later file.
        /// </summary>
        private System.Collections.Hashtable hashCalls;

        /// <summary>
        /// Holding area for the singleton
        /// </summary>
        public static readonly CallParserNorstarRealTime mCallParser =
            new CallParserNorstarRealTime();

        public static CallParserNorstarRealTime Instance()
        {
            return mCallParser;
        }

        protected CallParserNorstarRealTime()
        {
            // to prevent instancing
            hashCalls = new System.Collections.Hashtable();
        }


        #region Functions and Methods

        /// <summary>
        /// This must be set to an open connection before ParseFile is called. ParseFile starts its
        /// transaction and commands on it.
        /// </summary>
        public System.Data.IDbConnection ActiveConnection
        {
            get { return mActiveConnection; }
            set { mActiveConnection = value; }
        }

        /// <summary>
        /// Parse a file into this class. This takes the fil name and then reads the files contents
        /// into an array of strings. This array is the passed internally
        /// </summary>
        /// <param name="strFileName">File name of the file to parse (full path and name)</param>
        public int ParseFile(string strFileName)
        {
            // A missing file is reported before anything is read or any transaction is started.
            if (!File.Exists(strFileName)) throw new FileNotFoundException("Unable to find the file to parse", strFileName);

            string[] strFile = File.ReadAllLines(strFileName);

            // Begin by identifying the individual chunks into calls from the strFiles content
            IList<string> mChunks = new List<string>();

            for (int i = 0; i < strFile.Length; i++)
            {
                // Padding to 70 characters lets the fixed-column Substring calls below run on
                // short or blank lines. The furthest field read is the event code at column 66. A
                // blank line becomes 70 spaces and fails the "*" test.
                string strLine = strFile[i].PadRight(70);
               
                // A new chunk begins with a * identifier, any line starting with this should be
                // processed as a new call
                if (strLine.Substring(0, 1) == "*")
                {
                    mChunks.Add(strLine);
                }
            } // end for

            Debug.WriteLine("Number of chunks: " + mChunks.Count);

            if (mChunks.Count > (-1))
            {
                // All call inserts share one transaction, so a file's calls are committed
                // together.
                System.Data.IDbTransaction mTransaction = mActiveConnection.BeginTransaction();
                System.Data.IDbCommand mCmd = mActiveConnection.CreateCommand();
                mCmd.Transaction = mTransaction;

                // The placeholders are positional. The parameters below must be added in exactly
                // this column order, because StampCall fills them by index 0 to 9.
                mCmd.CommandText = "insert into calls ( " +
                    "CallDateTime, Line, Stn, Type, Result, " +
                    "CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration " +
                    ") values ( ?, ?, ?, ?, ?, ?, ?, ?, ?, ? )";

                mCmd.Parameters.Clear();

                System.Data.IDbDataParameter mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@calldatetime";
                mParam.DbType = System.Data.DbType.DateTime;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@line";
                mParam.DbType = System.Data.DbType.String;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@stn";
                mParam.DbType = System.Data.DbType.String;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@type";
                mParam.DbType = System.Data.DbType.String;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@result";
                mParam.DbType = System.Data.DbType.String;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@calledid";
                mParam.DbType = System.Data.DbType.String;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@callerid";
                mParam.DbType = System.Data.DbType.String;
                mCmd.Parameters.Add(mParam);

                // These last three are the duration stamps
                mParam = mCmd.CreateParameter();
                // The duration parameters receive TimeSpan.TotalSeconds values from StampCall,
                // e.g. 2 minutes 30 seconds gives 150.
                mParam.ParameterName = "@ringdur";
                mParam.DbType = System.Data.DbType.Int32;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@holddur";
                mParam.DbType = System.Data.DbType.Int32;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@calldur";
                mParam.DbType = System.Data.DbType.Int32;
                mCmd.Parameters.Add(mParam);

                string[] inChunks = new string[mChunks.Count];
                mChunks.CopyTo(inChunks, 0);

                // Calls still waiting for an ending event are left in hashCalls and are not
                // written by this import.
                // A parse or insert that throws rolls the transaction back, so the connection
                // can take the next file.
                try { parseChunks(mCmd, inChunks); }
                catch { mTransaction.Rollback(); mTransaction.Dispose(); mCmd.Dispose(); throw; }

                mTransaction.Commit();

                // Now update the FILE table to indicate the file has been imported
                mCmd.CommandText = "insert into files (" +
                    "filename, modified_date, date_processed, number_items) " +
                    "values (?,?,?,?)";

                // The call parameters are cleared here, so the command now carries only the four
                // file columns.
                mCmd.Parameters.Clear();

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@filename";
                mParam.DbType = System.Data.DbType.String;
                mParam.Value = Path.GetFileName( strFileName );
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@modifieddate";
                mParam.DbType = System.Data.DbType.Date;
                // The modified date is the export file's last write time, and the processed date
                // is the local time of the import.
                mParam.Value = (new FileInfo(strFileName)).LastWriteTime;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@processeddate";
                mParam.DbType = System.Data.DbType.Date;
                mParam.Value = System.DateTime.Now;
                mCmd.Parameters.Add(mParam);

                mParam = mCmd.CreateParameter();
                mParam.ParameterName = "@noitems";
                mParam.DbType = System.Data.DbType.Int32;
                // The item count is the number of "*" records in the file, not the number of calls
                // written.
                mParam.Value = mChunks.Count;
                mCmd.Parameters.Add(mParam);

                mCmd.ExecuteNonQuery();
            }

            // return the number of lines imported into the database
            return mChunks.Count;
        }

        // Work through the chunks, tracking each call by line and caller id and stamping
        // completed calls into the database
        protected bool parseChunks(  System.Data.IDbCommand mCmd, string[] mChunks )
        {
            DateTime mCallTime;
            // A fixed culture keeps date parsing independent of the machine's regional settings.
            System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("en-US", true);

            foreach (string strChunk in mChunks)
            {
                if (strChunk.Trim().Length > 0 && strChunk.Substring(0, 1) == "*")
                {
                    // Parse the Header information from the chunk - stuff that doesn't relate to the call
                    #region Header Information
                    string mRecordDate = strChunk.Substring(1, 6).Trim();
                    // Record layout by zero-based column: date 1-6 as MMddyy, time 8-13 as HHmmss,
                    // line 15-18, station 23-29, caller id 31-42, called id 48-62, event code 66.
                    string mRecordTime = strChunk.Substring(8, 6).Trim();
                    string mLine = strChunk.Substring(15, 4).Trim();
                    string mStation = strChunk.Substring(23, 7).Trim();
                    string mCallerId = strChunk.Substring(31, 12).Trim();
                    string mCalledId = strChunk.Substring(48, 15).Trim();
                    string mEventCode = strChunk.Substring(66, 1).Trim();
                    #endregion

                    // Event codes: G starts a call, D gives dialled digits, A rings at a station,
                    // N is no answer, T is a transfer and R is a release. Any other code is
                    // ignored.
                    switch (mEventCode)
                    {
                        case "G":
                            Classes.Call mCall = new Classes.Call();

                            mCall.Type = Classes.CallTypes.Incoming;
                            mCall.Result = Classes.CallResults.Unknown;
                            mCall.HoldDuration = new TimeSpan(0);
                            mCall.Line = ""; 
                            mCall.Station = ""; 
                            
                            // This should be our new call here
                            // convert the date to a MM/DD/YY HH:MM:SS
                            mCallTime = DateTime.ParseExact(mRecordDate + " " + mRecordTime, "MMddyy HHmmss", enUS);
                            mCall.CallDateTime = mCallTime;
                            mCall.CallerId = mCallerId;
                            mCall.CalledId = "";
                            mCall.Line = mLine;
                            

                            // If a call with the same line and caller id is already open, the
                            // earlier call is kept and this start event is dropped.
                            if (!hashCalls.ContainsKey(mLine + " " + mCallerId))
                            {
                                hashCalls.Add(mLine + " " + mCallerId, mCall);
                            }

                            break;

                        case "D":
                            // This is the dialled digits
                            // First, are we processing a call at the moment?
                            if (hashCalls.ContainsKey(mLine + " " + mCallerId))
                            {
                                Classes.Call mCall2 = (Classes.Call)hashCalls[mLine + " " + mCallerId];
                                mCall2.CalledId = mCalledId;
                            }
                            break;

                        case "A":
                            // This is the 'rings at station'
                            // get the call
                            if (hashCalls.ContainsKey(mLine + " " + mCallerId))
                            {
                                Classes.Call mCall3 = (Classes.Call)hashCalls[mLine + " " + mCallerId];

                                // Get the duration
                                DateTime mCallTime2 = DateTime.ParseExact(mRecordDate + " " + mRecordTime, "MMddyy HHmmss", enUS);
                                // Ring time is measured from the G record. A call starting at
                                // 103015 and ringing at 103027 gives 12 seconds.
                                TimeSpan mDur = mCallTime2.Subtract(mCall3.CallDateTime);

                                mCall3.RingDuration = mDur;
                                mCall3.Station = mStation;
                            }
                            else
                            {
                                // problem with logic - should have created the call already when the first chunk appeared.
                                break;
                            }
                            break;

                        case "N":
                            // This is No Answer for a call...
                            // get the call
                            if (hashCalls.ContainsKey(mLine + " " + mCallerId))
                            {
                                Classes.Call mCall4 = (Classes.Call)hashCalls[mLine + " " + mCallerId];

                                // Get the duration
                                DateTime mCallTime3 = DateTime.ParseExact(mRecordDate + " " + mRecordTime, "MMddyy HHmmss", enUS);
                                // This recomputes the ring duration up to the no-answer event,
                                // replacing any value set by an A event.
                                TimeSpan mDur2 = mCallTime3.Subtract(mCall4.CallDateTime);

                                mCall4.RingDuration = mDur2;

                                // Set the call result to no answer
                                mCall4.Result = Classes.CallResults.NoAnswer;

                                // this call needs to be stamped here or the other is old
                                StampCall(mCmd, mCall4);
                                
                            } // end if call is in list
                            else
                            {
                                // problem with logic - should have created the call already when the first chunk appeared.
                                break;
                            }
                            break;

                        case "T":
                            // Transferred to a another device
                            // get the call
                            if (hashCalls.ContainsKey(mLine + " " + mCallerId))
                            {
                                Classes.Call mCall5 = (Classes.Call)hashCalls[mLine + " " + mCallerId];

                                // Get the duration
                                DateTime mCallTime4 = DateTime.ParseExact(mRecordDate + " " + mRecordTime, "MMddyy HHmmss", enUS);
                                // Call duration runs from this call's start to the transfer. For a
                                // transferred leg, it runs from the transfer time.
                                TimeSpan mDur3 = mCallTime4.Subtract(mCall5.CallDateTime);

                                // This is the called ID at the time of transfer, carried over to the new call
                                string tmpDialled = mCall5.CalledId;

                                mCall5.CallDuration = mDur3;

                                // Set the call result to transferred
                                mCall5.Result = Classes.CallResults.Transferred;

                                // this call needs to be stamped here or the other is old
                                StampCall(mCmd, mCall5);


                                // Now make up a new call for the transferred leg
                                // We have to make this up because we don't get a G chunk for the transferred call - we just assume
                                // that it happens immediately
                                mCall = new Classes.Call();

                                mCall.Type = Classes.CallTypes.FromTransfer;
                                mCall.Result = Classes.CallResults.Unknown;
                                mCall.HoldDuration = new TimeSpan(0);
                                mCall.RingDuration = new TimeSpan(0);
                                mCall.CallDateTime = mCallTime4;
                                mCall.CallerId = mCallerId;
                                mCall.CalledId = tmpDialled;
                                mCall.Line = mLine;
                                mCall.Station = mStation;


                                // StampCall has just removed the old call under this key, so the
                                // transferred leg takes its place. A later R, N or T for the same
                                // line and caller id then applies to this leg.
                                if (!hashCalls.ContainsKey(mLine + " " + mCallerId))
                                {
                                    hashCalls.Add(mLine + " " + mCallerId, mCall);
 
                                    // And don't stamp it here - defer until the next message comes up with details
                                }

                                
                            } // end if call is in list
                            else
                            {
                                // problem with logic - should have created the call already when the first chunk appeared.
                                break;
                            }
                            break;


                        case "R":
                            // Caller hangs up on a device
                            // get the call
                            if (hashCalls.ContainsKey(mLine + " " + mCallerId))
                            {
                                Classes.Call mCall6 = (Classes.Call)hashCalls[mLine + " " + mCallerId];

                                // Get the duration
                                DateTime mCallTime5 = DateTime.ParseExact(mRecordDate + " " + mRecordTime, "MMddyy HHmmss", enUS);
                                // For a start at 103015 and a release at 103245, the duration is
                                // 150 seconds.
                                TimeSpan mDur4 = mCallTime5.Subtract(mCall6.CallDateTime);

                                mCall6.CallDuration = mDur4;
                                mCall6.Result = Classes.CallResults.Released;

                                // this call needs to be stamped here or the other is old
                                StampCall(mCmd, mCall6);

                            }
                            else
                            {
                                // problem with logic - should have created the call already when the first chunk appeared.
                                break;
                            }
                            break;
                    } // end switch
                } // end if
            } // end foreach

            return false;
        }


        // Stamp the call into the datbase and remove it from the arary
        private bool  StampCall(System.Data.IDbCommand mCmd, Classes.Call mCall)
        {
            // Calls of Unknown type are dropped from the open list without being written.
            if (mCall.Type == Classes.CallTypes.Unknown)
            {
                hashCalls.Remove(mCall.Line + " " + mCall.CallerId);
                return false;
            }


            ((System.Data.IDataParameter)mCmd.Parameters[0]).Value = mCall.CallDateTime;
            ((System.Data.IDataParameter)mCmd.Parameters[1]).Value = mCall.Line;
            ((System.Data.IDataParameter)mCmd.Parameters[2]).Value = mCall.Station;
            ((System.Data.IDataParameter)mCmd.Parameters[3]).Value = (int)mCall.Type;
            ((System.Data.IDataParameter)mCmd.Parameters[4]).Value = (int)mCall.Result;
            ((System.Data.IDataParameter)mCmd.Parameters[5]).Value = mCall.CalledId;
            ((System.Data.IDataParameter)mCmd.Parameters[6]).Value = mCall.CallerId;
            ((System.Data.IDataParameter)mCmd.Parameters[7]).Value = mCall.RingDuration.TotalSeconds;
            ((System.Data.IDataParameter)mCmd.Parameters[8]).Value = mCall.HoldDuration.TotalSeconds;
            ((System.Data.IDataParameter)mCmd.Parameters[9]).Value = mCall.CallDuration.TotalSeconds;

            // The row is written within the transaction set on mCmd by ParseFile.
            mCmd.ExecuteNonQuery();

            
            // Removes the particular call from the list
            hashCalls.Remove(mCall.Line + " " + mCall.CallerId);

            return true;
        }


        #endregion

    }
}
