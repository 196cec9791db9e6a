/*
 * Gets the next value of a named sequence by handing the connection and sequence name to the
 * scheme that ConnectionProvider returns for the factory.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace PelroBex.Data
{
    public class Autonumber
    {
        protected static Object mLockObject = new Object();

        public static long NextSequenceValue(Factory factory, IDbConnection connection, string sequence)
        {
            return ConnectionProvider.GetScheme(factory).NextSequenceValue(connection, sequence);
        }
    }
}
