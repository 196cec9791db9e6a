using System;
using System.Runtime.Serialization.Formatters.Soap;
using System.Data;
using System.IO;
using PelroBex.Util.Remote;
using PelroBex.Util.Cache;
using PelroBex.Util.Http;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Logging {
    /// <summary>
    /// Logging class
    /// </summary>
    public class Logger {
        /// <summary>
        /// The role of the central logger is currently acted upon by the
        /// Singleton class
        /// </summary>
        private static Logger mInstance;

        /// <summary>
        /// The active variable tells whether the Logger will parse any
        /// information that it is passed
        /// </summary>
        private static bool mActive;

        /// <summary>
        /// The object to synchronise against in order that no object be
        /// instantiated twice
        /// </summary>
        private static Object synchRoot = new Object();

        /// <summary>
        /// Create an instance of the Logger
        /// </summary>
        public static Logger Instance() {
            lock (synchRoot) {
                if (mInstance == null) {
                    mInstance = new Logger();

                    // Created lazily under synchRoot, so only one Logger is built even if the
                    // first calls run at the same time.
                    return mInstance;
                } else {
                    return mInstance;
                }
            }
        }

        /// <summary>
        /// Read from the settings whether logging is active
        /// </summary>
        public Logger() {
            // mActive is static, so every new Logger re-reads the setting for all instances, and
            // only a case-insensitive "true" turns logging on.
            mActive = false;
            
            if (AppSettingsHelper.HasAppSettings("tornenia/logging", "active")
                && (AppSettingsHelper.GetAppSettings("tornenia/logging", "active").ToLower()
                == "true")) {
                mActive = true;
            }
        }

        /// <summary>
        /// Log an object which is spawned from the database
        /// </summary>
        /// <param name="newVersion">the new version of the object that was changed</param>
        /// <param name="oldVersion">the old version of the object that was changed</param>
        /// <param name="userId">the user id which effected the change</param>
        /// <param name="action">the action that was performed</param>
        public void Log(Cacheable newVersion, Cacheable oldVersion, long userId,
            LoggedAction action) {
            if (mActive) {
                // A change with neither version cannot be tied to an object, so it is reported and
                // not logged.
                if (oldVersion == null && newVersion == null) {
                    ExceptionHelper.NotifyException(new Exception(
                        "Failed to log an object. The user #" + userId
                        + " performed a " + action + " action "));
                } else {
                    // The old version supplies the type and Id when there is one, so deletes with
                    // a null new version still log.
                    Cacheable cacheable = oldVersion == null ? newVersion : oldVersion;
                    string type = cacheable.GetType().ToString();

                    try {
                        string rendered = SerialiseObject(newVersion);
                        string old = SerialiseObject(oldVersion);

                        LogBroker.Instance().Add(action, type, cacheable.Id, userId,
                            rendered, old, null, null);
                    } catch (Exception e) {
                        ExceptionHelper.NotifyException(new Exception(
                            "Failed to log " + type + " state changes ", e));
                    }
                }
            }
        }

        private static string SerialiseObject(Cacheable objectAffected) {
            if (objectAffected == null) {
                return null;
            }

            // A failure to serialise throws, and Log catches it and reports it.
            SoapFormatter formatter = new SoapFormatter();
            MemoryStream memStream = new MemoryStream();
            string res = "";

            formatter.Serialize(memStream, objectAffected);
            memStream.Position = 0;

            // Disposing the reader also closes memStream, so the Close call after it does nothing
            // more.
            using (StreamReader reader = new StreamReader(memStream)) {
                res = reader.ReadToEnd();
            }
            memStream.Close();

            return res;
        }

        /// <summary>
        /// Log a sql command which is executed on the database
        /// </summary>
        /// <param name="command">the IDbCommand which was executed</param>
        /// <param name="userId">the user id which effected the change</param>
        public void LogCommandSql(IDbCommand command, long userId) {
            if (mActive) {
                LogBroker.Instance().Add(LoggedAction.RawQuery, null, 0, userId, null,
                    null, null, command.CommandText);
            }
        }

        /// <summary>
        /// Log a successful authentication by a person using a remote
        /// service
        /// </summary>
        /// <param name="userId">the user id of the person who authenticated</param>
        public void LogUserAuthentication(long userId) {
            if (mActive) {
                LogBroker.Instance().Add(LoggedAction.UserAuthentication, null, 0, userId,
                    null, null, null, null);
            }
        }

        /// <summary>
        /// Log a page a user visited
        /// </summary>
        /// <param name="url">the url visited</param>
        /// <param name="userId">the user id who visited</param>
        public void LogVisitedPage(long userId, string url) {
            if (mActive) {
                LogBroker.Instance().Add(LoggedAction.VisitedUrl, null, 0, userId,
                        null, null, url, null);
            }
        }

        /// <summary>
        /// Log an instance of a file being uploaded
        /// </summary>
        /// <param name="repository">the id of repository a file was uploaded to</param>
        /// <param name="path">the path a file was uploaded to</param>
        /// <param name="files">the files that were submitted</param>
        /// <param name="userId">the user id who uploaded the files</param>
        public void LogFilesystemChanges(long repository, string path,
            HttpUploadFile[] files, long userId) {
            if (mActive) {
                // The repository label prepends to each path, for example label "docs", path "a"
                // and file "x.txt" give "docs/a/x.txt".
                string prefix = AppSettingsHelper.GetAppSettings(
                    "confettiNetwork/filesystem", "label" + repository);

                // One log row is written for each uploaded file, and an empty array writes
                // nothing.
                foreach (HttpUploadFile file in files) {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();

                    builder.Append((prefix != null && prefix.Length > 0) ? (prefix + "/")
                        : "");
                    builder.Append((path != null && path.Length > 0) ? (path + "/") : "");
                    builder.Append(file.FileName);

                    LogBroker.Instance().Add(LoggedAction.FilesystemSubmit, null, 0, userId,
                        null, null, builder.ToString(), null);
                }
            }
        }

        /// <summary>
        /// Get the bool status to indicate whether logging is on or
        /// off
        /// </summary>
        public bool Active {
            get { return mActive; }
        }
    }
}
