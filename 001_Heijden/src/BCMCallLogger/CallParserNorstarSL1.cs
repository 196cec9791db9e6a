/*
 * Turns a fixed-column text call report into rows of a calls table, then records the processed
 * file in a files table. ParseFile reads and pads the lines and takes the year from the file name,
 * because records carry only month and day. It then builds one positional insert command inside a
 * transaction and hands the lines to parseChunks. parseChunks reads each record's type letter: N
 * records are written at once through StampCall, S records wait in hashCalls keyed by trunk line,
 * and a later E record on the same line completes and writes them. The single shared instance
 * keeps hashCalls and Year between files, and ActiveConnection must be set before ParseFile runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data;
using BCMCallLogger.Classes;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace BCMCallLogger
{
	/// <summary>
	/// Parses Norstar SL1 call report files and stores the calls in the database.
	/// </summary>
	internal class CallParserNorstarSL1 
	{
      /// <summary> static reference to the single instance of this parser</summary>
      public static readonly CallParserNorstarSL1 mCallParser = new CallParserNorstarSL1();

      /// <summary>
      /// Supplied by the caller. ParseFile begins its transaction and creates its command on it, so
      /// it must be set before any file is parsed.
      /// </summary>
      protected System.Data.IDbConnection mActiveConnection;

      /// <summary>
      /// Appended to each record's month/day when its date is parsed. It starts as the current
      /// year, and ParseFile replaces it from the file name when the name is long enough.
      /// </summary>
      protected string mYear = DateTime.Now.ToString("yyyy");

      /// <summary>
      /// Pending calls from S records, keyed by the trunk line string (for example "012"). An entry
      /// is removed when an E record on the same line completes it. Entries left over stay in this
      /// shared instance for the next file.
      /// </summary>
      private Hashtable hashCalls;

		 /// <summary>
		 /// Allows the singleton access to this resource
		 /// </summary>
		 /// <returns></returns>
		 public static CallParserNorstarSL1 Instance()
		 {
			 return mCallParser;
		 }

		 /// <summary>
		 /// Protected, so outside its class hierarchy the parser is reached only through
		 /// mCallParser or Instance.
		 /// </summary>
		 protected CallParserNorstarSL1()
		 {
          hashCalls = new Hashtable();
		 }

       public string Year
       {
           get
           {
               return mYear;
           }
           set
           {
               mYear = value;
           }
       }

       public System.Data.IDbConnection ActiveConnection
       {
           get
           {
               return mActiveConnection;
           }
           set
           {
               mActiveConnection = value;
           }
       }

		 /// <summary>
		 /// Parses the call report file given
		 /// </summary>
		 /// <param name="strFileName">The file name of the file to pare</param>
		 /// <returns>The number of entry found in the log</returns>
		 public int ParseFile( string strFileName )
		 {
          IList<string> mfileLines = new List<string>();

          if (!File.Exists(strFileName))
              throw new FileNotFoundException("Unable to find the file to parse", strFileName);

          // extract year from filename
          string fileNameOnly = Path.GetFileName(strFileName);
          // Names of 11 or more characters supply Year from the four characters starting at index
          // 7. These are not checked to be digits, so other text there makes the later
          // DateTime.Parse throw and the whole file roll back.
          if (fileNameOnly.Length >= 11)
          {
              Year = fileNameOnly.Substring(7, 4);
          }

          String[] fileLines = File.ReadAllLines(strFileName);
           string strLine;
           
          for (int i = 0; i < fileLines.Length; i++)
          {
              // Padding to 70 characters lets the fixed-column Substring calls succeed on short
              // lines; the furthest reaches index 68 (58 plus 11 characters). An empty line
              // becomes 70 spaces, so it passes the test below and is counted.
              strLine = fileLines[i].PadRight(70);
              // if in the second column there is a space then its a chunk
              if (strLine.Substring(1, 1) == " ")
              {
                  mfileLines.Add(strLine);

              }

          }
          System.Diagnostics.Debug.WriteLine("Number of chunks: " + mfileLines.Count);

          if(mfileLines.Count > -1)
          {

              // The call inserts share one transaction. If any parse or insert throws, it is rolled
              // back, nothing is committed and no files row is written.
              System.Data.IDbTransaction tx = ActiveConnection.BeginTransaction();
              // One command is reused for every insert, and only its parameter values change
              // between rows.
              System.Data.IDbCommand cmd = ActiveConnection.CreateCommand();
              cmd.Transaction = tx;

              // The placeholders are positional and StampCall sets values by index 0 to 9, so the
              // order of the Add calls below must match this column list.
              cmd.CommandText = "insert into calls ( CallDateTime, Line, Stn, Type, Result, CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration ) values ( ?, ?, ?, ?, ?, ?, ?, ?, ?, ? )";
              IDataParameter param = cmd.CreateParameter();

              param.ParameterName = "@calldatetime";
              param.DbType = System.Data.DbType.DateTime;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@line";
              param.DbType = System.Data.DbType.String;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@stn";
              param.DbType = System.Data.DbType.String;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@type";
              param.DbType = System.Data.DbType.String;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@result";
              param.DbType = System.Data.DbType.String;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@calledid";
              param.DbType = System.Data.DbType.String;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@callerid";
              param.DbType = System.Data.DbType.String;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@ringdur";
              param.DbType = System.Data.DbType.Int32;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@holddur";
              param.DbType = System.Data.DbType.Int32;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@calldur";
              param.DbType = System.Data.DbType.Int32;
              cmd.Parameters.Add(param);

              string[] arrayLines = new String[mfileLines.Count];
              mfileLines.CopyTo(arrayLines, 0);

              // Any exception from parsing or inserting rolls back the transaction, disposes it
              // and the command, and is rethrown to the caller.
              try { parseChunks(cmd, arrayLines); }
              catch { tx.Rollback(); tx.Dispose(); cmd.Dispose(); throw; }

              // The calls are committed before the files row is inserted, so a failure in that
              // insert leaves the calls stored.
              tx.Commit();

              // now save the filename and last modified date

              cmd.CommandText = "insert into files (filename, modified_date, date_processed, number_items) values (?,?,?,?)";
              // The files insert has four placeholders, so the ten call parameters are cleared
              // first.
              cmd.Parameters.Clear();
              param = cmd.CreateParameter();
              param.ParameterName = "@filename";
              param.DbType = System.Data.DbType.String;
              param.Value = Path.GetFileName(strFileName);
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@modifieddate";
              param.DbType = System.Data.DbType.Date;
              param.Value = new FileInfo(strFileName).LastWriteTime;
              cmd.Parameters.Add(param);

              param = cmd.CreateParameter();
              param.ParameterName = "@processeddate";
              param.DbType = System.Data.DbType.Date;
              param.Value = DateTime.Now;
              cmd.Parameters.Add(param); 
 
              param = cmd.CreateParameter();
              param.ParameterName = "@noitems";
              param.DbType = System.Data.DbType.Int32;
              // Counts kept lines, not stored calls. Blank padded lines, S records and
              // unknown-type records are all included.
              param.Value = mfileLines.Count;
              cmd.Parameters.Add(param); 
 
              cmd.ExecuteNonQuery();
          }
         

         // Returns the same kept-line count that was written to number_items.
         return mfileLines.Count;
		 }
		 
       /// <summary>
       /// Processes the chunks and stamps the calls to the db
       /// </summary>
       /// <param name="mCmd"></param>
       /// <param name="mChunks"></param>
       /// <returns>Always returns false</returns>
       /// <remarks>
       /// Each record starts with its type in the first column: N for a completed call,
       /// S for a call start and E for a call end.
       /// </remarks>
		 protected bool parseChunks(System.Data.IDbCommand mCmd, string[] mChunks)
		 {
          // need line number, type, line, local#, remote#, date/time, hold time, duration
          DateTime calldatetime;
          // en-US reads the built text month first, so "3/31" + "/" + Year + " 16:38" parses as
          // March 31 of that year at 16:38.
          CultureInfo cultureInfo = new CultureInfo("en-US", true);

          foreach(string strChunk in mChunks)
          {
              // we need something with a length
              if (strChunk.Trim().Length > 0)
              {

                  if (strChunk.Substring(1, 1) == " ")
                  {
                      // something in the first column indicates a call record
                      if (strChunk.Trim().Length > 0
                          && strChunk.Substring(0, 1) != " ")
                      {
                          // Fixed columns: index 0 is the record type, 9-15 the line field, 17-23
                          // the station field, 37-41 month/day, 43-47 time, 49-56 duration and
                          // 58-68 the dialed number.
                          string chkType = strChunk.Substring(0, 1).Trim();
                          string strLine = strChunk.Substring(9, 7).Trim();
                          string strStn = strChunk.Substring(17, 7).Trim();

                          CallTypes mCallType = CallTypes.Unknown;
                          string callLine = "";
                          string callStn = "";

                          // A line field starting with DN marks an outgoing call from the station
                          // after DN. One starting with T names the trunk line by the next three
                          // characters, which must exist, or Substring throws and the file rolls
                          // back.
                          if (strLine != "" && strLine.Length >= 2)
                          {
                              if (strLine.Substring(0, 2) == "DN")
                              {
                                  mCallType = CallTypes.Outgoing;
                                  callStn = strLine.Substring(2);
                              }
                              else if (strLine.Substring(0, 1) == "T")
                              {
                                  callLine = strLine.Substring(1, 3);
                              }
                          }
                          // The station field is checked second, so a DN here overrides the type
                          // with Incoming. With line field "T012" and station "DN2201", the call
                          // is Incoming on line "012" from station "2201". With no DN in either
                          // field the type stays Unknown and StampCall drops the call.
                          if(strStn != "" && strStn.Length >= 2)
                          {
                              if (strStn.Substring(0, 2) == "DN")
                              {
                                  mCallType = CallTypes.Incoming;
                                  callStn = strStn.Substring(2);
                              }
                              else if(strStn.Substring(0, 1) == "T")
                              {
                                  callLine = strStn.Substring(1, 3);
                              }
                          }
                          
                          string strMD = strChunk.Substring(37, 5).Trim();//"3/31"
                          string strTime = strChunk.Substring(43, 5).Trim(); // "16:38"
                          // Used only by N records, through TimeSpan.Parse; "00:02:15" is stored
                          // as 135 seconds.
                          string strDur = strChunk.Substring(49, 8).Trim();

                          // Stored as CalledId only for outgoing calls.
                          string strDN = strChunk.Substring(58, 11).Trim();

                          switch (chkType)
                          {
                              // A complete record carries its own duration and is written at once.
                              case "N":

                                  #region Line_opened

                                  Call m2Call = new Call();
                                  m2Call.Type = mCallType;
                                  m2Call.Result = CallResults.Released;
                                  m2Call.HoldDuration = new System.TimeSpan(0);
                                  m2Call.Line = callLine;
                                  m2Call.Station = callStn;
                                  // Throws FormatException on an unreadable date or time, which
                                  // rolls back the whole file.
                                  calldatetime = DateTime.Parse(strMD + "/" + Year + " " + strTime, cultureInfo);
                                  m2Call.CallDateTime = calldatetime;
                                  m2Call.CallerId = "";

                                  if(m2Call.Type == CallTypes.Outgoing )
                                  {
                                      m2Call.CalledId = strDN;
                                  }else
                                  {
                                      m2Call.CalledId = "";
                                  }
                                  m2Call.Line = callLine;
                                  m2Call.CallDuration = System.TimeSpan.Parse( strDur );
                                  
                                  StampCall(mCmd, m2Call);
                                  #endregion

                                  break;
                              // A start record is held until its end record arrives, and its
                              // duration is not read from the file.
                              case "S":

                                  #region Line_Opened_Dialing

                                  Call mCall = new Call();
                                  mCall.Type = mCallType;
                                  mCall.Result = CallResults.Unknown;
                                  mCall.HoldDuration = new System.TimeSpan(0);
                                  mCall.Line = callLine;
                                  mCall.Station = callStn;
                                  calldatetime = DateTime.Parse(strMD + "/" + Year + " " + strTime, cultureInfo);
                                  mCall.CallDateTime = calldatetime;
                                  mCall.CallerId = "";


                                  if(mCall.Type == CallTypes.Outgoing)
                                  {
                                      mCall.CalledId = strDN;
                                  }else
                                  {
                                      mCall.CalledId = "";
                                  }
                                  mCall.Line = callLine;

                                  // A second start on a line that already has a pending call is
                                  // dropped. Starts without a T field all share the empty key.
                                  if (!hashCalls.ContainsKey(callLine))
                                  {
                                      hashCalls.Add(callLine, mCall);
                                  }
                                  #endregion

                                  break;

                              case "E":
                                  #region Line_Closed

                                  // An end record with no pending start on its line is ignored.
                                  // Otherwise the duration is end time minus start time, so a
                                  // start at 16:38 and an end at 16:41 store 180 seconds.
                                  if (hashCalls.ContainsKey(callLine))
                                  {
                                      mCall = (Call)hashCalls[callLine];
                                      DateTime endDateTime = DateTime.Parse(strMD + "/" + Year + " " + strTime, cultureInfo);
                                      TimeSpan testSpan = endDateTime.Subtract(mCall.CallDateTime);
                                      mCall.CallDuration = testSpan;
                                      mCall.Result = CallResults.Released;
                                      StampCall(mCmd, mCall);
                                      // Removing the entry frees the line for its next start
                                      // record.
                                      hashCalls.Remove(callLine);
                                  }

                                  #endregion

                                  break;
                              default: break;
                          }
                      }
                  }
              }
          }
          
          // The result is always false, and ParseFile does not use it.
          return false;
		 }

       /// <summary>
       /// Stamps the call to the database, making sure that it only does genuinly known calls
       /// </summary>
       /// <param name="mCmd"></param>
       /// <param name="mCall"></param>
       /// <returns></returns>
       private bool StampCall(System.Data.IDbCommand mCmd, Call mCall)
       {
           // if the call is unknown we are not interested
           // get rid of unknowns
           if (mCall.Type != CallTypes.Unknown)
           {
               ((System.Data.IDbDataParameter)mCmd.Parameters[0]).Value = mCall.CallDateTime;
               ((System.Data.IDbDataParameter)mCmd.Parameters[1]).Value = mCall.Line;
               ((System.Data.IDbDataParameter)mCmd.Parameters[2]).Value = mCall.Station;
               ((System.Data.IDbDataParameter)mCmd.Parameters[3]).Value = (int)mCall.Type;
               ((System.Data.IDbDataParameter)mCmd.Parameters[4]).Value = (int)mCall.Result;
               ((System.Data.IDbDataParameter)mCmd.Parameters[5]).Value = mCall.CalledId;
               ((System.Data.IDbDataParameter)mCmd.Parameters[6]).Value = mCall.CallerId;
               ((System.Data.IDbDataParameter)mCmd.Parameters[7]).Value = mCall.RingDuration.TotalSeconds;
               ((System.Data.IDbDataParameter)mCmd.Parameters[8]).Value = mCall.HoldDuration.TotalSeconds;
               ((System.Data.IDbDataParameter)mCmd.Parameters[9]).Value = mCall.CallDuration.TotalSeconds;
               // The values above are set by index in the order ParseFile added the parameters,
               // and each duration is passed as its TotalSeconds value.
               mCmd.ExecuteNonQuery();
               hashCalls.Remove(mCall.Line + " " + mCall.CallerId);
               // True means a row was inserted; parseChunks ignores the result.
               return true;
           }
           else
           {
               hashCalls.Remove(mCall.Line + " " + mCall.CallerId);
               // Unknown-type calls are never inserted, and this branch returns false.
               return false;
           }
       }
	}
}
