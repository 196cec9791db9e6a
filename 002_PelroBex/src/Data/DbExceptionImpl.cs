/*
 * A concrete DbException, needed because that base type is abstract, built from a message and
 * optionally an inner exception.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;

using PelroBex.Data;

namespace PelroBex.Data {
    public class DbExceptionImpl: DbException {
        public DbExceptionImpl(string message): base(message) { }

        public DbExceptionImpl(string message, Exception innerException): base(message, innerException) { }
    }
}
