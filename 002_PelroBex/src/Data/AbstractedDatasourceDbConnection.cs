using System;
using System.Data;
using PelroBex.Data.Pool;

namespace PelroBex.Data
{
    ///<summary>A generic implementation of <c>IDbConnection</c> that wraps an underlying connection and its transaction.</summary>
    public partial class AbstractedDatasourceDbConnection : AbstractedDatasourceConnection, IDbConnection, IDisposable
    {
        ///<summary>The name of this connection</summary>
        protected string mName;
        ///<summary>The underlying <c>IDbConnection</c></summary>
        protected IDbConnection mConnection;
        ///<summary>The underlying <c>IDbTransaction</c></summary>
        protected IDbTransaction mTransaction;

        ///<summary>Creates a new instance of <c>AbstractedDatasourceDbConnection</c> from the specified parameters</summary>
        ///<param name="name">The connection \ configuration name</param>
        ///<param name="connection">The underlying connection</param>
        ///<param name="transaction">The underlying transaction</param>
        public AbstractedDatasourceDbConnection(string name, IDbConnection connection, IDbTransaction transaction)
            : base()
        {
            mName = name;
            mConnection = connection;
            // The transaction may be null, meaning commands run without one.
            mTransaction = transaction;
        }

        ///<summary>Creates a new instance of <c>AbstractedDatasourceDbConnection</c> from the specified parameters</summary>
        ///<param name="name">The connection \ configuration name</param>
        ///<param name="connection">The underlying connection</param>
        public AbstractedDatasourceDbConnection(string name, IDbConnection connection)
            : this(name, connection, null)
        {
        }

        ///<summary>Returns this connection to the pool</summary>
        public void Dispose()
        {
            // Disposing does not close the underlying connection; it hands this wrapper back to
            // the pool found by mName. The name given at construction must therefore match a
            // configured pool.
            ConnectionPool.Instance(mName).ReleaseConnection(this);
        }

        ///<summary>Gets the name with which this connection was created</summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }
        ///<summary>Gets or sets the <c>IDbConnection</c> from which this connection is derived</summary>
        public IDbConnection Connection
        {
            get
            {
                return mConnection;
            }
            set
            {
                mConnection = value;
            }
        }

        ///<summary>Gets or sets the <c>IDbTransaction</c> associated with this connection</summary>
        public IDbTransaction Transaction
        {
            get
            {
                return mTransaction;
            }
            set
            {
                mTransaction = value;
            }
        }
        ///<summary>Gets whether this connection is transactional (has an open <see cref="IDbTransaction">transaction</see>)</summary>
        ///<seealso cref="IDbTransaction"/>
        public bool IsTransactional
        {
            get
            {
                // A transaction counts as open whenever the field is set; its own state is not
                // checked.
                return mTransaction != null;
            }
        }
        ///<summary>Returns <c>true</c></summary>
        public bool SupportsTransactions()
        {
            return true;
        }
        ///<summary>Creates an <c>IDbCommand</c> from this instance's Connection.<br/>If <see cref="IDbConnection.State">Connection's state</see> is not open, <see cref="IDbConnection.Open()">it will open</see>. <br/>If this connection is transactional, it sets <see cref="IDbCommand.Transaction">Transaction</see> to the <see cref="Transaction">underlying transaction</see></summary>
        ///<seealso cref="IDbConnection.CreateCommand()"/>
        ///<seealso cref="IDbTransaction"/>
        public IDbCommand CreateCommand()
        {
            try
            {
                // The connection is opened lazily, so a pooled wrapper can be handed out closed
                // and opened on first use.
                if(mConnection.State != ConnectionState.Open)
                {
                    mConnection.Open();
                }
            }
            catch(System.Data.Common.DbException ex)
            {
                // Only DbException is wrapped, and the connection string is added to the message.
                // Other exceptions from Open pass through unchanged.
                throw new DbExceptionImpl("An exception occurred opening the connection \""+mConnection.ConnectionString+"\"", ex);
            }
            IDbCommand command = mConnection.CreateCommand();
            // A command must join the connection's open transaction, or its work would run outside
            // that transaction. Commands created while no transaction is set are not attached to
            // any later one.
            if(IsTransactional)
            {
                command.Transaction = mTransaction;
            }
            // The provider command is returned wrapped rather than directly.
            return new AbstractedDatasourceCommand(command);
        }

        ///<summary>If <see cref="IDbConnection.State">Connection's state</see> is not open, <see cref="IDbConnection.Open()">it opens</see></summary>
        public void Open()
        {
            // A null connection is ignored here. Properties such as State and ConnectionString
            // would throw instead.
            if(mConnection != null && mConnection.State != ConnectionState.Open)
			{
                mConnection.Open();
			}
        }

        ///<summary>Gets the connection string from the underlying <see cref="IDbConnection.ConnectionString">Connection</see></summary>
        public string ConnectionString
        {
            get
            {
                return mConnection.ConnectionString;
            }
        }

        ///<summary>Gets the connection timeout from the underlying <see cref="IDbConnection.ConnectionTimeout">Connection</see></summary>
        public int ConnectionTimeout
        {
            get
            {
                return mConnection.ConnectionTimeout;
            }
        }

        ///<summary>Gets database name from the underlying <see cref="IDbConnection.Database">Connection</see></summary>
        public string Database
        {
            get
            {
                return mConnection.Database;
            }
        }

        ///<summary>Gets the state from the underlying <see cref="IDbConnection.State">Connection</see></summary>
        public ConnectionState State
        {
            get
            {
                return mConnection.State;
            }
        }

        ///<summary>Closes the underlying <see cref="IDbConnection">connection</see></summary>
        public void Close()
        {
            // Closes only the underlying connection and leaves any transaction field as it is.
            // This wrapper stays out of the pool unless Dispose is called.
            if(mConnection != null)
            {
                mConnection.Close();
            }
        }
    }
}
