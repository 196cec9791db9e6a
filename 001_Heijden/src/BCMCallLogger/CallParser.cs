/*
 * Detects which kind of phone-system call log a file holds and hands it to the matching
 * format-specific parser, recording an empty file directly through Util.WriteFile. AnalyseFile
 * scans every line for marker patterns and returns a format code, which ParseFile switches on. For
 * standard Norstar-style logs, CheckDateFormat picks a date culture by comparing the date in the
 * file name with the dates in the file's dashed header lines. One shared instance carries the
 * database connection and date culture, and callers set both before each ParseFile. ParseFile
 * copies them into the sub-parser instances right before delegating.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Data.Odbc;
using System.Data.SqlClient;
using BCMCallLogger.Classes;

namespace BCMCallLogger
{
    internal class CallParser
    {
        #region SINGLETON
        /// <summary>
        /// The only instance, since the constructor is protected. Every caller shares its
        /// ActiveConnection and DateFormat, so values left by one run carry over to the next unless
        /// they are reset.
        /// </summary>
        public static readonly CallParser mCallParser = new CallParser();

        public static CallParser Instance()
        {
            return mCallParser;
        }
        #endregion    

        #region PROPERTIES

        protected IDbConnection mActiveConnection;

        public CultureInfo DateFormat
        {
            get { return this.mDateFormat; }
            set { this.mDateFormat = value; }
        }
        /// <summary>
        /// Null means the culture is detected from the next standard-format file. Once set, the
        /// value is reused for later files until a caller clears it.
        /// </summary>
        protected CultureInfo mDateFormat = null;



        #endregion

        protected CallParser()
        {

        }

        #region PUBLIC METHODS
        
        public IDbConnection ActiveConnection
        {
            get { return this.mActiveConnection; }
            set { this.mActiveConnection = value; }
        }

        /// <summary>
        /// Returns the record count from the chosen sub-parser. For NONE, BLANKFILE or any other
        /// unmatched code the result stays -1.
        /// </summary>
        public int ParseFile(string strFileName)
        {
            //Parse the file according to the format...
            int numberOfRecordsProcessed = -1;

            // A missing file throws before any analysis, so the caller sees FileNotFoundException
            // rather than a -1 result.
            if (!File.Exists(strFileName))
                throw new FileNotFoundException("Unable to find the file to parse", strFileName);

            //First determine the file format
            switch (AnalyseFile(strFileName))
            {
                case "NORSTARREALTIME":
                    CallParserNorstarRealTime.Instance().ActiveConnection = this.ActiveConnection;
                    numberOfRecordsProcessed = CallParserNorstarRealTime.Instance().ParseFile(strFileName);
                    break;
                case "NORSTARSTANDARD":
                case "NORSTARCLID":
                case "NORSTARALL":
                case "EMPTYLOG":
                    // The format is detected only while unset; callers clear it before each file
                    // whose format is to be detected.
                    if (this.DateFormat == null)
                    {
                        this.DateFormat = this.CheckDateFormat(strFileName);
                    }

                    // The sub-parsers are singletons as well, so the connection and culture are
                    // pushed into them immediately before each parse.
                    CallParserNorstarStandard.Instance().ActiveConnection = this.ActiveConnection;
                    CallParserNorstarStandard.Instance().DateFormat = this.DateFormat;
                    numberOfRecordsProcessed = CallParserNorstarStandard.Instance().ParseFile(strFileName);                   
                    break;
                case "SL-1":
                    CallParserNorstarSL1.Instance().ActiveConnection = this.ActiveConnection;
                    numberOfRecordsProcessed = CallParserNorstarSL1.Instance().ParseFile(strFileName);
                    break;
                case "BLANKFILE":
                    // A file with no lines is written with a count of 0, but this method still
                    // returns -1 for it.
                    Util.WriteFile(this.ActiveConnection, strFileName, 0);
                    break;
            }

            return numberOfRecordsProcessed;
        }

        #endregion

        #region LOG FORMAT ANALYSIS

        /// <summary>
        /// Reads the whole file and sets one flag per marker kind, then maps the flags to a code in
        /// a fixed priority order. Because of that order, a single marker line can decide the
        /// format even when it is surrounded by lines of another kind.
        /// </summary>
        public string AnalyseFile(string mFileName)
        {
            //returns the type of log it is.
            //Possible values: 
            //      NONE - Not one of the above properties
            //      NORSTARSTANDARD - Standard Norstar/Meridian Log with headers of *LOG and LINE
            //      NORSTARCLID - CLID Only Log withut any headers
            //      NORSTARREALTIME - Real Time log with headers
            //      SL-1 - SL-1 System Log

            string retValue = "UNKNOWN";

            bool asteriskFound = false;
            bool lineFound = false;
            bool clidFound = false;
            bool sl1Found = false;
            bool emptyLogFound = false;

            bool blankFile = false;

            //Analyse the file;
            string[] fileContents = File.ReadAllLines(mFileName);

            //Check for empty files

            if (fileContents.Length == 0)
            {
                // An empty array sets no other flag, so this case reaches the BLANKFILE return. A
                // file containing only empty lines is not empty here, yet every line is skipped,
                // so it yields NONE.
                blankFile = true;
            }

            foreach (string line in fileContents)
            {
                #region FILE CONTENT ANALYSIS

                #region CHECK FOR NORSTAR HEADERS

                if (line.Length > 0)
                {
                    // The else-if chain lets each line set at most one flag. A line starting with
                    // "*" is never tested for LINE or CLID text, and a line containing "LINE = "
                    // is never tested for "CLID ".
                    if (line.Substring(0, 1) == "*")
                    {
                        asteriskFound = true;
                    }
                    else
                        if (line.IndexOf("LINE = ") > -1) //English
                        {
                            lineFound = true;
                        }
                        else
                            if (line.IndexOf("LIGNE = ") > -1) //French
                            {
                                lineFound = true;
                            }
                            else
                                if (line.IndexOf("LIJN = ") > -1) //Dutch
                                {
                                    lineFound = true;
                                }
                                else
                                    if (line.IndexOf("CLID ") > -1) //CLID only, without LINE
                                    {
                                        clidFound = true;
                                    }
                                    else
                                    if(line.Length >1)
                                    {
                                        //Check for SL-1 log format, if its a match skip remaining tests...

                                        string First2Chars = line.Substring(0, 1);
                                        string SecondChar = line.Substring(1, 1);

                                        // Reached only for lines of two or more characters that
                                        // matched no earlier test. The switch looks at the first
                                        // character alone.
                                        switch (First2Chars)
                                        {

                                            case "I":
                                            case "N":
                                            case "S":
                                            case "E":
                                            case "A":
                                            case "C":
                                            case "M":
                                            case "X": sl1Found = true;
                                                break;
                                            case "-": //headers starting with ------- (Could be BCM Delivery Service SL-1 log file)
                                                if (line.Length > 8)
                                                {
                                                    // Only lines longer than 8 characters that begin
                                                    // with eight dashes count as the dashed header.
                                                    if (line.Substring(0, 8) == "--------")
                                                    {
                                                        emptyLogFound = true;
                                                    }
                                                }
                                                break;

                                        }
                                    }//end SL-1 log check
                }
                #endregion

                #endregion
            }

            // Example: a file with one line starting "*" and another containing "CLID 123" sets
            // asteriskFound and clidFound, giving NORSTARALL. The same file without the "*" line
            // gives NORSTARCLID, even if SL-1 style lines are also present.
            if (asteriskFound && (lineFound || clidFound))
            {
                return "NORSTARALL";
            }
            else if (asteriskFound)
            {
                return "NORSTARREALTIME";
            }
            else if (clidFound)
            {
                return "NORSTARCLID";
            }
            else if (lineFound)
            {
                return "NORSTARSTANDARD";
            }
            else if (sl1Found)
            {
                return "SL-1";
            }
            else if (emptyLogFound)
            {
                return "EMPTYLOG";
            }
            else if (blankFile)
            {
                return "BLANKFILE";
            }
            else
            {
                return "NONE";
            }
        }

        #endregion

        /// <summary>
        /// Defaults to en-US. It switches to en-GB only when the path contains "Record", at least
        /// 15 characters follow that word in the file name, and a dashed header line's two-digit
        /// fields line up with the day and month taken from the name.
        /// </summary>
        public CultureInfo CheckDateFormat(string mFileName)
        {
            CultureInfo cultInfo = CultureInfo.GetCultureInfo("en-US");

            if (mFileName.IndexOf("Record") > -1)
            {
                string mActualFileName = Path.GetFileName(mFileName);

                string fileDateTime = mActualFileName.Substring(mActualFileName.IndexOf("Record") + 6);
                // Shorter suffixes skip the file scan and fall through to the en-US return.
                if (fileDateTime.Length >= 15)
                {
                    string year = fileDateTime.Substring(1, 4);
                    string month = fileDateTime.Substring(3, 2);
                    string month2 = fileDateTime.Substring(5, 2);
                    string day = fileDateTime.Substring(7, 2);

                    int iYear = 0;
                    int iMonth = 0;
                    int iDay = 0;

                    int.TryParse(year, out iYear);
                    int.TryParse(month2, out iMonth);
                    int.TryParse(day, out iDay);

                    DateTime record_dt = new DateTime(1900, 1, 1);

                    if (iYear > 0 && iMonth > 0 && iDay > 0)
                    {
                        record_dt = new DateTime(iYear, iMonth, iDay);
                    }

                    string[] fileContents = File.ReadAllLines(mFileName);

                    string headerDay = "";
                    string headerMonth = "";
                    string headerMonth2 = "";

                    // Every dashed header line is checked. A later match overwrites the culture
                    // chosen by an earlier one, and a non-matching line leaves it unchanged, so
                    // the last matching header decides.
                    foreach (string line in fileContents)
                    {
                        if (line.Length >= 19)
                        {
                            if (line.Substring(0, 8) == "--------")
                            {
                                // Fixed columns 11, 14 and 17 hold three two-digit fields, which
                                // is why lines shorter than 19 characters are skipped.
                                headerDay = line.Substring(11, 2);
                                headerMonth = line.Substring(14, 2);
                                headerMonth2 = line.Substring(17, 2);

                                int iHeaderDay = 0;
                                int iHeaderMonth = 0;
                                int iHeaderMonth2 = 0;

                                int.TryParse(headerDay, out iHeaderDay);
                                int.TryParse(headerMonth, out iHeaderMonth);
                                int.TryParse(headerMonth2, out iHeaderMonth2);

                                // Example: with day "05" and month2 "03", a header whose columns
                                // 11-12 read "05" and 14-15 read "03" puts the day first, so
                                // day-month British order is chosen. The inequality excludes
                                // headers where both fields are equal, because they cannot tell
                                // the order apart.
                                if (headerDay == day && headerMonth == month2 && headerDay != headerMonth)
                                {
                                    cultInfo = CultureInfo.GetCultureInfo("en-GB");
                                }
                                else if (headerDay == month && headerMonth == month2 && (headerMonth2 == day || headerMonth2 == ""))
                                {
                                    // A new, writable culture is needed here. The instance
                                    // returned by GetCultureInfo is read-only, and assigning its
                                    // DateTimeFormat would throw.
                                    cultInfo = new CultureInfo("en-GB");

                                    // A fresh DateTimeFormatInfo starts from invariant-culture
                                    // settings. Only its short date pattern is changed to
                                    // year/month/day.
                                    DateTimeFormatInfo dfi = new DateTimeFormatInfo();

                                    dfi.ShortDatePattern = "yy/MM/dd";

                                    cultInfo.DateTimeFormat = dfi;
                                }
                            }
                        }
                    }

                    return cultInfo;
                }
            }

            return CultureInfo.GetCultureInfo("en-US");
        }
    }
}
