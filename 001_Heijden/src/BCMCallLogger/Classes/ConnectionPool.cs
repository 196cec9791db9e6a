using System;
using System.Configuration;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Diagnostics;

namespace BCMCallLogger.Classes
{
    /// <summary>
    /// Provide a central location from which to serve all database connections.
    /// 
    /// This pool is itself a singleton - as we only need one across the entire application.
    /// </summary>
    class ConnectionPool
    {
        /// <summary>
        /// Instance - via the singleton class
        /// </summary>
        public static readonly ConnectionPool mInstance = new ConnectionPool();

        /// <summary>
        /// std instance accessor
        /// </summary>
        /// <returns>ConnectionPool - the single instance</returns>
        public static ConnectionPool Instance()
        {
            // The same instance is returned on every call, so every caller shares it.
            return mInstance;
        }

        /// <summary>
        /// Protected constructor prevents instancing externally
        /// </summary>
        protected ConnectionPool()
        {

        }

        /// <summary>
        /// Determine the correct character to be used in SQL statements.
        /// Some database types for example must be surrounded by single 'quotes' and
        /// others, such as Access, must be surrounded with #hash chararacters#
        /// </summary>
        /// <param name="mConnectionType">Should be access, odbc or oledb</param>
        /// <returns>' or #</returns>
        public string getDelimiter(string mConnectionType)
        {
            // Only the exact lowercase strings "odbc" and "oledb" get a single quote. Any other
            // value, including null or "access", falls through to the hash character.
            switch (mConnectionType)
            {
                case "odbc":
                case "oledb":
                    
                    // This is the text delimiter for these types of databases
                    return "'";                  
            }

            // This is specifically for use with access and is the default action if none of the
            // other connection types were set
            return "#";
        }

        /// <summary>
        /// Determine the connection type from the value passed in, falling back to access
        /// when nothing was given.
        /// </summary>
        /// <returns>The passed connection type, or access if it was empty</returns>
        public string getConnectionType( string mConnType )
        {
            try
            {
                // A non-empty value is returned as it is, with no check against the known types.
                // Only a null or empty string becomes "access".
                if (string.IsNullOrEmpty(mConnType))
                    return "access";
                else
                    return mConnType;
            }
            catch (ConfigurationException)
            {
                // probably a config file error
                return "access";
            }
        }

        /// <summary>
        /// Get the correct connection factory
        /// </summary>
        /// <param name="mConnectionType">The type of connection to request (access, odbc or oledb)</param>
        /// <returns>The ODBC factory for odbc, otherwise the OleDb factory</returns>
        public System.Data.Common.DbProviderFactory getFactory(string mConnectionType)
        {
            // Only "odbc" selects the ODBC factory. "oledb", "access" and anything else, null
            // included, get the OleDb factory. This matches the provider chosen in getConnection.
            switch (mConnectionType)
            {
                case "odbc":
                    return System.Data.Odbc.OdbcFactory.Instance;
            }

            return System.Data.OleDb.OleDbFactory.Instance;
        }

        /// <summary>
        /// Return a database connection
        /// </summary>
        /// <param name="mFileName">The name of the database to connect to (the full connection string for odbc and oledb)</param>
        /// <param name="mConnectionType">The connection type (odbc, oledb, anything else uses the configured connection string)</param>
        /// <returns>The database connection object</returns>
        public System.Data.IDbConnection getConnection(string mFileName, string mConnectionType)
        {
            // Only configuration and OleDb exceptions turn into a null return. Any other exception
            // from building or opening the connection reaches the caller. Callers must check for
            // null before using the result.
            try
            {
                // The "default" connection string is read for every type, even though odbc and
                // oledb then replace it with mFileName.
                string strConn = System.Configuration.ConfigurationManager.ConnectionStrings["default"].ConnectionString;

                switch (mConnectionType)
                {
                    // For odbc and oledb, mFileName is the complete connection string, not a file
                    // name.
                    case "odbc":
                    case "oledb":
                        strConn = mFileName;
                        break;

                    // For access and any other type, the configured string is a template. Every
                    // "[filename]" in it becomes mFileName, e.g. "Data Source=[filename]" with
                    // "calls.mdb" gives "Data Source=calls.mdb".
                    default:
                        // replace [filename] in connect string
                        strConn = strConn.Replace("[filename]", mFileName);
                        break;
                }

                System.Data.IDbConnection mConn;

                // The provider here must agree with getFactory and getDelimiter. Only "odbc" uses
                // ODBC, and every other type opens through OleDb.
                switch (mConnectionType)
                {
                    case "odbc":
                        mConn = new OdbcConnection(strConn);
                        break;

                    default:
                        mConn = new OleDbConnection(strConn);
                        break;

                }

                // The connection is returned already open. The caller owns it and closes it, for
                // example through closeConnection.
                mConn.Open();

                return mConn;
            }
            catch (ConfigurationException ex)
            {
                Debug.WriteLine("Unable to return connection: " + ex.ToString());
                return null;
            }
            catch (OleDbException ex)
            {
                Debug.WriteLine("Unable to return connection: " + ex.ToString());
                return null;
            }
        }

        public void closeConnection(System.Data.IDbConnection conn)
        {
            conn.Close();
        }

    } // end class ConnectionPool

} // end namespace BCMCallLogger.Classes
