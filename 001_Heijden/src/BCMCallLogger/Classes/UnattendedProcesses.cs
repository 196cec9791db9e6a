/*
 * Finds call-log files in a configured folder that the database does not yet list as processed,
 * then runs each one through the shared CallParser with its own database connection. Instance
 * stores the log and database paths from the settings in static fields, and returns the shared
 * object only if the log folder exists. The public appSettings field supplies the database type
 * and must be set on that object before processLogs or GetProcessedFiles run. processLogs gets its
 * list from getFilesToProcess, which filters folder entries against the names returned by
 * GetProcessedFiles.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace BCMCallLogger.Classes
{
    class UnattendedProcesses
    {
        /// <summary>
        /// Instance does not assign this field. Both database-touching methods dereference it for
        /// DatabaseType.
        /// </summary>
        public Settings appSettings;

        protected static UnattendedProcesses mInstance = new UnattendedProcesses();

        /// <summary>
        /// Static and overwritten by every Instance call, so the last settings passed in apply to
        /// all later processing.
        /// </summary>
        protected static string mLogPath;
        protected static string mDatabase;

        public UnattendedProcesses()
        {

        }

        /// <summary>
        /// Returns null when the log folder is missing. Callers must check for null before calling
        /// processLogs.
        /// </summary>
        public static UnattendedProcesses Instance(Settings appSettings)
        {
                if (checkConfig(appSettings))
                {
                    return mInstance;
                }
                else
                {
                    return null;
                }
        }

        private static bool checkConfig(Settings appSettings)
        {
            // The paths are stored even when the check then fails.
            mLogPath = appSettings.LogFilePath;
            mDatabase = appSettings.DatabasePath;

            bool result = false;

            if (Directory.Exists(mLogPath))
            {
                result = true;
            }

            return result;
        }

        public int processLogs()
        {
            return processLogs("");
        }

        /// <summary>
        /// Returns the number of files handed to the parser, not the number of records parsed, or
        /// -2 if anything throws. "en-GB" or "en-US" forces that culture for every file. Any other
        /// value, including "", clears it so each file's format is detected.
        /// </summary>
        public int processLogs(string mDateFormat)
        {
            try
            {
                ArrayList filesToProcess = getFilesToProcess();

                int filesProcessed = 0;

                foreach (string fileName in filesToProcess)
                {
                    // A separate connection is opened per file and closed after that file. A file
                    // whose connection is not open is skipped and not counted.
                    IDbConnection connection = ConnectionPool.Instance().getConnection(mDatabase, appSettings.DatabaseType);

                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        CallParser callParser = CallParser.Instance();

                        // "en-GB" and "en-US" set the culture. Any other value, including "", clears
                        // it, so the parser detects each file's format from that file.
                        switch (mDateFormat)
                        {
                            case "en-GB": callParser.DateFormat = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
                                break;
                            case "en-US": callParser.DateFormat = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                                break;
                            default: callParser.DateFormat = null;
                                break;
                        }

                        callParser.ActiveConnection = connection;
                        // ParseFile's record count is discarded. Only the file count is kept.
                        callParser.ParseFile(Path.Combine(mLogPath, fileName));

                        connection.Close();

                        filesProcessed++; ;
                    }
                }

                return filesProcessed;
            }
            catch (Exception ex)
            {
                // Any exception, from the connection, the file list or a parse, ends the whole run
                // with -2. Files parsed before the failure are not reflected in the return value.
                System.Diagnostics.Debug.Write("Unable to get db connection during unattended log processing operation: " + ex.ToString());

                return -2;
            }

        }

        #region FILE PROCESSING METHODS

        /// <summary>
        /// Returns bare file names, in their original case, for folder entries not yet present in
        /// the files table.
        /// </summary>
        public ArrayList getFilesToProcess()
        {
            ArrayList filesToProcess = new ArrayList();

            DirectoryInfo sourceFolder = new DirectoryInfo(mLogPath);

            // Only names containing "Record.2" are considered.
            FileInfo[] FilesInFolder = sourceFolder.GetFiles("*Record.2*");

            string currentFile;

            Hashtable processedFiles = new Hashtable();

            processedFiles = GetProcessedFiles(); //build the hastable of processed files

            foreach (FileInfo f in FilesInFolder)
            {
                // The name is upper-cased to match the upper-cased keys from GetProcessedFiles, so
                // the lookup ignores case.
                currentFile = Path.GetFileName(f.FullName).ToUpper();

                if (processedFiles.ContainsKey(currentFile))
                {
                    //This file was already processed...
                }
                else
                {
                    filesToProcess.Add(Path.GetFileName(f.FullName));
                }
            }

            return filesToProcess;
        }

        /// <summary>
        /// Maps each upper-cased filename in the files table to its modified_date formatted as
        /// day/month/year text. Only the keys are used by getFilesToProcess.
        /// </summary>
        public Hashtable GetProcessedFiles()
        {
            Hashtable processedFiles = new Hashtable();

            IDbConnection conn = ConnectionPool.Instance().getConnection(mDatabase, appSettings.DatabaseType);

            using (conn)
            {
                // Create and set up a command object.
                IDbCommand dbcmd = conn.CreateCommand();

                //Provide the query string
                dbcmd.CommandText = "select id, filename, modified_date, hash, date_processed, number_items from files";

                // Create a data reader from executing the command
                IDataReader dr = dbcmd.ExecuteReader();

                while (dr.Read())
                {
                    string fileName = (string)dr.GetString(dr.GetOrdinal("filename")).ToUpper();

                    // If a filename appears in more than one row, the first row read is kept.
                    if (!processedFiles.ContainsKey(fileName))
                    {
                        processedFiles.Add(fileName, dr.GetDateTime(dr.GetOrdinal("modified_date")).ToString("dd/MM/yyyy HH:mm:ss"));
                    }
                }

                dr.Close();
            }
            conn.Close();

            return processedFiles;
        }

        #endregion

    }
}
