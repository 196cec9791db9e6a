using System.Data;

namespace PelroBex.Data
{
    public partial class AbstractedDatasourceDbConnection
    {
        ///<summary>Begins a transaction on the underlying connection; commands created after it join it</summary>
        public IDbTransaction BeginTransaction()
        {
            Open();
            mTransaction = mConnection.BeginTransaction();
            return mTransaction;
        }

        ///<summary>Begins a transaction with the given isolation level on the underlying connection</summary>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            Open();
            mTransaction = mConnection.BeginTransaction(il);
            return mTransaction;
        }

        ///<summary>Changes the database of the underlying connection</summary>
        public void ChangeDatabase(string databaseName)
        {
            mConnection.ChangeDatabase(databaseName);
        }

        string IDbConnection.ConnectionString
        {
            get { return mConnection.ConnectionString; }
            set { mConnection.ConnectionString = value; }
        }
    }
}
