/*
 * Decorates an IDbCommand so each member forwards to the wrapped command, while the four execute
 * methods also time the call and report the elapsed milliseconds with the command text to the
 * QueryAnalyser singleton. UnderlyingCommand lets code such as SqlServerSqlClientScheme unwrap it
 * to reach the provider's SqlCommand.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using PelroBex.Data.Query;

namespace PelroBex.Data
{
	/// <summary>
	/// Wraps a command and reports the execution time of each query to the query analyser.
	/// </summary>
	public class AbstractedDatasourceCommand : IDbCommand
	{
		/// <summary>
		/// Every member dereferences this, so the constructor argument must be non-null.
		/// </summary>
		protected IDbCommand mCommand;

		public AbstractedDatasourceCommand( IDbCommand command )
		{
			mCommand = command;
		}

		public void Cancel()
		{
			mCommand.Cancel();
		}

		public string CommandText
		{
			get
			{
				return mCommand.CommandText;
			}
			set
			{
				mCommand.CommandText = value;
			}
		}

		public int CommandTimeout
		{
			get
			{
				return mCommand.CommandTimeout;
			}
			set
			{
				mCommand.CommandTimeout = value;
			}
		}

		public CommandType CommandType
		{
			get
			{
				return mCommand.CommandType;
			}
			set
			{
				mCommand.CommandType = value;
			}
		}

		public IDbConnection Connection
		{
			get
			{
				return mCommand.Connection;
			}
			set
			{
				mCommand.Connection = value;
			}
		}

		public IDbDataParameter CreateParameter()
		{
			return mCommand.CreateParameter();
		}

		public int ExecuteNonQuery()
		{
			long start = DateTime.Now.Ticks;

			int ret = mCommand.ExecuteNonQuery();

			// Ticks are 100 ns units, so dividing by 10000 gives whole milliseconds; for example,
			// 25,000,000 ticks becomes 2500 ms, and any fraction of a millisecond is truncated.
			long time = ( DateTime.Now.Ticks - start ) / 10000;

			// This is reached only if the command returns, so a query that throws is never
			// reported.
			QueryAnalyser.Instance().ReportQuery( time, this.CommandText );

			return ret;
		}

		public IDataReader ExecuteReader( CommandBehavior behavior )
		{
			long start = DateTime.Now.Ticks;

			IDataReader ret = mCommand.ExecuteReader( behavior );

			// The time covers only opening the reader, not reading its rows, which happens later
			// in the caller.
			long time = ( DateTime.Now.Ticks - start ) / 10000;

			QueryAnalyser.Instance().ReportQuery( time, this.CommandText );

			return ret;
		}

		public IDataReader ExecuteReader()
		{
			long start = DateTime.Now.Ticks;

			IDataReader ret = mCommand.ExecuteReader();

			long time = ( DateTime.Now.Ticks - start ) / 10000;

			QueryAnalyser.Instance().ReportQuery( time, this.CommandText );

			return ret;
		}

		public object ExecuteScalar()
		{
			long start = DateTime.Now.Ticks;

			object ret = mCommand.ExecuteScalar();

			long time = ( DateTime.Now.Ticks - start ) / 10000;

			QueryAnalyser.Instance().ReportQuery( time, this.CommandText );

			return ret;
		}

		public IDataParameterCollection Parameters
		{
			get
			{
				return mCommand.Parameters;
			}
		}

		public void Prepare()
		{
			mCommand.Prepare();
		}

		public IDbTransaction Transaction
		{
			get
			{
				return mCommand.Transaction;
			}
			set
			{
				mCommand.Transaction = value;
			}
		}

		public UpdateRowSource UpdatedRowSource
		{
			get
			{
				return mCommand.UpdatedRowSource;
			}
			set
			{
				mCommand.UpdatedRowSource = value;
			}
		}

		/// <summary>
		/// Disposing the wrapper disposes the wrapped command, so the wrapper owns it.
		/// </summary>
		public void Dispose()
		{
			mCommand.Dispose();
		}

		public IDbCommand UnderlyingCommand
		{
			get
			{
				return mCommand;
			}
		}
	}
}
