using System;
using System.Data;
using System.IO;
using PelroBex.Data.Xml.XQuery;

namespace PelroBex.Data.Xml
{
	/// <summary>
	/// A connection to an XML file: the connection string is the file's path (relative to the
	/// application's folder). The document is loaded on first use and kept in memory; Flush
	/// writes it to the source file, which SetSource can change.
	/// </summary>
	public class XmlConnection : IDbConnection
	{
		protected string mConnectionString;
		protected string mSourceFile;
		protected System.Xml.XmlDocument mSource;
		protected ConnectionState mState = ConnectionState.Closed;

		public XmlConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public System.Xml.XmlDocument GetSource()
		{
			if (mSource == null)
			{
				mSource = new System.Xml.XmlDocument();
				if (File.Exists(mSourceFile))
					mSource.Load(mSourceFile);
				else
					mSource.AppendChild(mSource.CreateElement("data"));
			}
			return mSource;
		}

		public void SetSource(string fileName)
		{
			GetSource();
			mSourceFile = fileName;
		}

		public void Flush()
		{
			GetSource().Save(mSourceFile);
		}

		public string ConnectionString
		{
			get { return mConnectionString; }
			set
			{
				mConnectionString = value;
				mSourceFile = Path.IsPathRooted(value) ? value : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value);
				mSource = null;
			}
		}

		public int ConnectionTimeout
		{
			get { return 0; }
		}

		public string Database
		{
			get { return mSourceFile; }
		}

		public ConnectionState State
		{
			get { return mState; }
		}

		public void Open()
		{
			GetSource();
			mState = ConnectionState.Open;
		}

		public void Close()
		{
			mState = ConnectionState.Closed;
		}

		public void ChangeDatabase(string databaseName)
		{
			ConnectionString = databaseName;
		}

		public IDbTransaction BeginTransaction()
		{
			throw new NotSupportedException("XML connections have no transactions.");
		}

		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			return BeginTransaction();
		}

		public IDbCommand CreateCommand()
		{
			return new XmlCommand(this, new XQueryProcessor(this));
		}

		public void Dispose()
		{
			Close();
		}
	}
}
