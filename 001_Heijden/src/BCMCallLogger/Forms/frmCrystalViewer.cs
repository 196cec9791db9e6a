/*
 * Shows one of three call reports in a Crystal report viewer. The caller sets the public
 * properties and `appSettings` before the form loads. The Load handler then picks a report by
 * `ReportNo` and builds a SQL select over the `calls` table from the date, call-type,
 * lookup-number and station fields. It reads each row into a `Call`, gives the resulting array to
 * the report as its data source and shows it in `crvMain`. The three report cases run the same
 * query and differ only in the report class they fill.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Text;
using BCMCallLogger.Classes;
using BCMCallLogger.Reports.Old;
using CrystalDecisions.Shared;

namespace BCMCallLogger.Forms
{
	/// <summary>
	/// Summary description for frmCrystalViewer.
	/// </summary>
	public class frmCrystalViewer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Viewer docked to fill the form; each report case sets its `ReportSource` as its last
		/// step.
		/// </summary>
		private CrystalDecisions.Windows.Forms.CrystalReportViewer crvMain;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Chooses the report in the Load handler: 2 is `Overview`, 3 is `ExtensionOverview`, 4 is
		/// `LineOverview`; any other value leaves the viewer empty.
		/// </summary>
		private int mReportNo;
		/// <summary>
		/// The date range filter is added only when both dates differ from `new DateTime()`; if
		/// either is left at its default, all dates are included.
		/// </summary>
		protected DateTime mStartDate;
		protected DateTime mEndDate;
		/// <summary>
		/// Matched in the Load handler: "I" keeps Type 0, "IT" keeps Type 0 or 2, "O" keeps Type 1;
		/// any other value, null included, adds no type filter.
		/// </summary>
		protected String mCallTypes;
		protected String mLine;
		protected String mStation;
		protected String mLookupNumber;
		/// <summary>
		/// Must be assigned before the form loads, because the Load handler reads `DatabaseType`
		/// from it first and a null value would throw there.
		/// </summary>
		public Settings appSettings;
		/// <summary>
		/// Passed with the database type to `ConnectionPool.getConnection` to open the connection
		/// for the report query.
		/// </summary>
		private String mDatabase;
		private Hashtable mParams;

		public frmCrystalViewer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public int ReportNo
		{
			get { return mReportNo; }
			set { mReportNo = value; }
		}

		public String Database
		{
			get { return mDatabase; }
			set { mDatabase = value; }
		}

		public Hashtable Params
		{
			get { return mParams; }
			set { mParams = value; }
		}

		public DateTime StartDate
		{
			get { return mStartDate; }
			set { mStartDate = value; }
		}

		public DateTime EndDate
		{
			get { return mEndDate; }
			set { mEndDate = value; }
		}

		public String CallTypes
		{
			get { return mCallTypes; }
			set { mCallTypes = value; }
		}

		public String Line
		{
			get { return mLine; }
			set { mLine = value; }
		}

		public String Station
		{
			get { return mStation; }
			set { mStation = value; }
		}

		public String LookupNumber
		{
			get { return mLookupNumber; }
			set { mLookupNumber = value; }
		}

		/// <summary>
		/// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. `O'Neil`
		/// becomes `O''Neil`; callers check for null and empty before calling, since `Replace` on
		/// null would throw.
		/// </summary>
		private static String SqlEscape( String value )
		{
			return value.Replace("'", "''");
		}

		/// <summary>
		/// Runs once when the form loads, so every property must already be set; changing them
		/// afterwards does not rebuild the report.
		/// </summary>
		private void frmCrystalViewer_Load(object sender, System.EventArgs e)
		{
			// Used only to fetch the date delimiter from the pool for the chosen database type.
			String dbType = appSettings.DatabaseType;

			switch( mReportNo )
			{

				case 3:
				{
					ArrayList arrCalls = new ArrayList();

					#region generate the select command

					IDbConnection cn = ConnectionPool.Instance().getConnection( mDatabase, appSettings.DatabaseType );
					// A database the pool could not open leaves the viewer empty.
					if( cn == null ) break;
					IDbCommand cmd = cn.CreateCommand();
					// The base condition lets each optional filter below be appended as another
					// `and` clause.
					StringBuilder strSqlCmd = new StringBuilder("select id, CallDateTime, Line, Stn, Type, Result, CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration from calls where id > -1 ");
					
					// Each formatted date is wrapped on both sides in the delimiter the pool
					// returns for this database type; the format puts year first and uses a
					// 24-hour clock.
					if( mStartDate != new DateTime() && mEndDate != new DateTime() )
						strSqlCmd.Append("and CallDateTime between " + 
							ConnectionPool.Instance().getDelimiter(dbType)
							+ mStartDate.ToString("yyyy-MM-dd HH:mm:ss") + 
							ConnectionPool.Instance().getDelimiter(dbType) + 
							" and " + 
							ConnectionPool.Instance().getDelimiter(dbType)
							+ mEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
							ConnectionPool.Instance().getDelimiter(dbType) );

					switch( mCallTypes )
					{
						case "I":
							strSqlCmd.Append("and Type = 0");
							break;
						case "IT":
							strSqlCmd.Append("and (Type = 0 OR Type = 2)");
							break;
						case "O":
							strSqlCmd.Append("and Type = 1");
							break;
						default:
							break;
					}

					// One lookup number matches a call whether it was the called or the calling
					// party.
					if( mLookupNumber != null && mLookupNumber != "" )
						strSqlCmd.Append(" and (CalledID = '" + SqlEscape( mLookupNumber ) + "' OR CallerID = '" + SqlEscape( mLookupNumber ) + "')");
					
					// Station filter compares the `Stn` column exactly.
					if( mStation != null && mStation != "" )
						strSqlCmd.Append(" and Stn = '" + SqlEscape( mStation ) + "'");

					// Newest calls come first in the data handed to the report.
					strSqlCmd.Append(" order by CallDateTime desc");
					cmd.CommandText = strSqlCmd.ToString();

					#endregion

					#region fire db command and iterate results

					IDataReader dr = cmd.ExecuteReader();

					while( dr.Read() ){
						// Reader ordinals follow the select list order, so a change to the column
						// list must be matched here; Type and Result are read as 16-bit values and
						// cast to the `CallTypes` and `CallResults` enums.
						arrCalls.Add( new Call( dr.GetInt32(0), dr.GetDateTime(1), 
							dr.GetString(2), dr.GetString(3), (CallTypes)Util.GetInt16(dr, 4),
							(CallResults)Util.GetInt16(dr, 5), dr.GetString(6), dr.GetString(7), 
							dr.GetInt32(8), dr.GetInt32(9), dr.GetInt32(10) ) );
					}

					// The reader is closed before its connection.
					dr.Close();
					cn.Close();

					#endregion

					ExtensionOverview objRpt = new ExtensionOverview();
					// Copies the untyped list into a `Call[]` of the same length, which is what
					// `SetDataSource` receives.
					Call[] calls = new Call[arrCalls.Count];
					arrCalls.CopyTo( calls, 0 );

					objRpt.SetDataSource( calls );
					// When `CheckLicenseStatus` returns true for the licensee and code, `Section2`
					// of the report is suppressed; otherwise it is printed.
					if( Util.CheckLicenseStatus( appSettings.Licensee, appSettings.LicenseCode ) )
					{
						objRpt.Section2.SectionFormat.EnableSuppress = true;
					}
					objRpt.Refresh();

					// Hands the filled report to the viewer and redraws it.
					crvMain.ReportSource = objRpt;
					crvMain.Refresh();
					// Restores the normal cursor once the report is shown.
					Cursor.Current = System.Windows.Forms.Cursors.Default;
					break;
				}

				case 2:
				{
					// Same query and row reading as case 3; only the report class differs.
					ArrayList arrCalls = new ArrayList();

					#region generate the select command

					IDbConnection cn = ConnectionPool.Instance().getConnection( mDatabase, appSettings.DatabaseType );
					// A database the pool could not open leaves the viewer empty.
					if( cn == null ) break;
					IDbCommand cmd = cn.CreateCommand();
					StringBuilder strSqlCmd = new StringBuilder("select id, CallDateTime, Line, Stn, Type, Result, CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration from calls where id > -1 ");
					
					if( mStartDate != new DateTime() && mEndDate != new DateTime() )
						strSqlCmd.Append("and CallDateTime between " + 
							ConnectionPool.Instance().getDelimiter(dbType)
							+ mStartDate.ToString("yyyy-MM-dd HH:mm:ss") + 
							ConnectionPool.Instance().getDelimiter(dbType) + 
							" and " + 
							ConnectionPool.Instance().getDelimiter(dbType)
							+ mEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
							ConnectionPool.Instance().getDelimiter(dbType) );

					switch( mCallTypes )
					{
						case "I":
							strSqlCmd.Append("and Type = 0");
							break;
						case "IT":
							strSqlCmd.Append("and (Type = 0 OR Type = 2)");
							break;
						case "O":
							strSqlCmd.Append("and Type = 1");
							break;
						default:
							break;
					}

					if( mLookupNumber != null && mLookupNumber != "" )
						strSqlCmd.Append(" and (CalledID = '" + SqlEscape( mLookupNumber ) + "' OR CallerID = '" + SqlEscape( mLookupNumber ) + "')");
				
					if( mStation != null && mStation != "" )
						strSqlCmd.Append(" and Stn = '" + SqlEscape( mStation ) + "'");

					strSqlCmd.Append(" order by CallDateTime desc");
					cmd.CommandText = strSqlCmd.ToString();

					#endregion

					#region fire db command and iterate results

					IDataReader dr = cmd.ExecuteReader();

					while( dr.Read() ){
						arrCalls.Add( new Call( dr.GetInt32(0), dr.GetDateTime(1), 
							dr.GetString(2), dr.GetString(3), (CallTypes)Util.GetInt16(dr, 4),
							(CallResults)Util.GetInt16(dr, 5), dr.GetString(6), dr.GetString(7), 
							dr.GetInt32(8), dr.GetInt32(9), dr.GetInt32(10) ) );
					}

					dr.Close();
					cn.Close();

					#endregion

					// Case 2 fills the `Overview` report.
					Overview objRpt = new Overview();
					Call[] calls = new Call[arrCalls.Count];
					arrCalls.CopyTo( calls, 0 );

					objRpt.SetDataSource( calls );
					if( Util.CheckLicenseStatus( appSettings.Licensee, appSettings.LicenseCode ) )
					{
						objRpt.Section2.SectionFormat.EnableSuppress = true;
					}
					objRpt.Refresh();

					crvMain.ReportSource = objRpt;
					crvMain.Refresh();
					Cursor.Current = System.Windows.Forms.Cursors.Default;
					break;
				}

				case 4:
				{
					// Same query and row reading as case 3; only the report class differs.
					ArrayList arrCalls = new ArrayList();

					#region generate the select command

					IDbConnection cn = ConnectionPool.Instance().getConnection( mDatabase, appSettings.DatabaseType );
					// A database the pool could not open leaves the viewer empty.
					if( cn == null ) break;
					IDbCommand cmd = cn.CreateCommand();
					StringBuilder strSqlCmd = new StringBuilder("select id, CallDateTime, Line, Stn, Type, Result, CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration from calls where id > -1 ");
					
					if( mStartDate != new DateTime() && mEndDate != new DateTime() )
						strSqlCmd.Append("and CallDateTime between " + 
							ConnectionPool.Instance().getDelimiter(dbType)
							+ mStartDate.ToString("yyyy-MM-dd HH:mm:ss") + 
							ConnectionPool.Instance().getDelimiter(dbType) + 
							" and " + 
							ConnectionPool.Instance().getDelimiter(dbType)
							+ mEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
							ConnectionPool.Instance().getDelimiter(dbType) );

					switch( mCallTypes )
					{
						case "I":
							strSqlCmd.Append("and Type = 0");
							break;
						case "IT":
							strSqlCmd.Append("and (Type = 0 OR Type = 2)");
							break;
						case "O":
							strSqlCmd.Append("and Type = 1");
							break;
						default:
							break;
					}

					if( mLookupNumber != null && mLookupNumber != "" )
						strSqlCmd.Append(" and (CalledID = '" + SqlEscape( mLookupNumber ) + "' OR CallerID = '" + SqlEscape( mLookupNumber ) + "')");
				
					if( mStation != null && mStation != "" )
						strSqlCmd.Append(" and Stn = '" + SqlEscape( mStation ) + "'");

					strSqlCmd.Append(" order by CallDateTime desc");
					cmd.CommandText = strSqlCmd.ToString();

					#endregion

					#region fire db command and iterate results

					IDataReader dr = cmd.ExecuteReader();

					while( dr.Read() ){
						arrCalls.Add( new Call( dr.GetInt32(0), dr.GetDateTime(1), 
							dr.GetString(2), dr.GetString(3), (CallTypes)Util.GetInt16(dr, 4),
							(CallResults)Util.GetInt16(dr, 5), dr.GetString(6), dr.GetString(7), 
							dr.GetInt32(8), dr.GetInt32(9), dr.GetInt32(10) ) );
					}

					dr.Close();
					cn.Close();

					#endregion

					// Case 4 fills the `LineOverview` report.
					LineOverview objRpt = new LineOverview();
					Call[] calls = new Call[arrCalls.Count];
					arrCalls.CopyTo( calls, 0 );
					
					objRpt.SetDataSource( calls );
					if( Util.CheckLicenseStatus( appSettings.Licensee, appSettings.LicenseCode ) )
					{
						objRpt.Section2.SectionFormat.EnableSuppress = true;
					}
					objRpt.Refresh();

					crvMain.ReportSource = objRpt;
					crvMain.Refresh();
					Cursor.Current = System.Windows.Forms.Cursors.Default;
					break;
				}

				// Any other report number leaves the viewer without a report source.
				default:
					break;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit dispose; the base form is
			// disposed in either case.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCrystalViewer));
			this.crvMain = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
			this.SuspendLayout();
			// 
			// crvMain
			// 
			this.crvMain.ActiveViewIndex = -1;
			this.crvMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.crvMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crvMain.Location = new System.Drawing.Point(0, 0);
			this.crvMain.Name = "crvMain";
			this.crvMain.SelectionFormula = "";
			this.crvMain.Size = new System.Drawing.Size(628, 521);
			this.crvMain.TabIndex = 0;
			this.crvMain.ViewTimeSelectionFormula = "";
			// 
			// frmCrystalViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(628, 521);
			this.Controls.Add(this.crvMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmCrystalViewer";
			this.Text = "Crystal Report Viewer";
			this.Load += new System.EventHandler(this.frmCrystalViewer_Load);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
