/*
 * A Windows Forms report window that reads call records from the database named by Database,
 * filters them by date range, call type, partial number and station, and lists them newest first
 * in a read-only grid. Callers assign appSettings and the filter properties before showing the
 * form, because the query runs once, in Load, and fills dsMain. The row context menu and the find
 * box open new instances of this same form with a narrower filter, passing on the settings and
 * database. Export writes the grid to CSV. Print pages through the rows of dsMain, 40 at a time,
 * in a preview dialog, using the shared counters mRowsToPrint and mRowsPrinted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;
using System.Diagnostics;

namespace BCMCallLogger
{
    /// <summary>
    /// A report form that owns one DataSet for its lifetime; it never re-queries, so changing a
    /// filter means opening a new instance.
    /// </summary>
    public class frmReport : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MenuStrip mnuReport;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem reportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.DataGridView gridReport;
        private System.Windows.Forms.ContextMenuStrip cmnuCallOptions;
        private System.Windows.Forms.ToolStripMenuItem lookupCallerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lookupCalledNumberToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allCallsToThisStationToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveExport;
        private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem findByNumberToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox toolStripFindByNumberTxtNumber;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The date filter applies only when both mStartDate and mEndDate differ from
        /// default(DateTime); setting just one of them has no effect.
        /// </summary>
        protected DateTime mStartDate;
        protected DateTime mEndDate;
        /// <summary>
        /// Recognised values are "I", "IT" and "O"; null or any other value adds no type filter.
        /// </summary>
        protected string mCallTypes;
        protected string mLine;
        protected string mStation;
        protected string mDatabase;
        /// <summary>
        /// Matched as a substring against both CalledID and CallerID, after trimming.
        /// </summary>
        protected string mLookupNumber;
        /// <summary>
        /// Filled once in Load; its first table, "Table", feeds the grid and is also read directly
        /// by DrawBody when printing.
        /// </summary>
        protected System.Data.DataSet dsMain = new System.Data.DataSet();
        /// <summary>
        /// Must be set before the form loads, since frmReport_Load reads DatabaseType from it with
        /// no null check.
        /// </summary>
        public Classes.Settings appSettings;
        private System.Drawing.Printing.PrintDocument pdocReport;
        private PrintPreviewDialog prnprevMain;
        /// <summary>
        /// Paging state: mRowsToPrint is set in Load, DrawBody advances mRowsPrinted, and it is
        /// reset when a preview starts or after the last page.
        /// </summary>
        private int mRowsToPrint = 0;
        private int mRowsPerPage = 40;
        private int mRowsPrinted = 0;

        /// <summary>
        /// Disposing the components container also disposes the context menu, which was created
        /// with that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The grid is read-only with single, full-row selection, which the
        /// context menu handlers rely on when they read SelectedRows[0]. The preview dialog is
        /// bound to pdocReport.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReport));
            this.mnuReport = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findByNumberToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripFindByNumberTxtNumber = new System.Windows.Forms.ToolStripTextBox();
            this.gridReport = new System.Windows.Forms.DataGridView();
            this.cmnuCallOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lookupCallerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lookupCalledNumberToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allCallsToThisStationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveExport = new System.Windows.Forms.SaveFileDialog();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pdocReport = new System.Drawing.Printing.PrintDocument();
            this.prnprevMain = new System.Windows.Forms.PrintPreviewDialog();
            this.mnuReport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            this.cmnuCallOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuReport
            // 
            this.mnuReport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.reportToolStripMenuItem,
            this.searchToolStripMenuItem});
            this.mnuReport.Location = new System.Drawing.Point(0, 0);
            this.mnuReport.Name = "mnuReport";
            this.mnuReport.Size = new System.Drawing.Size(765, 24);
            this.mnuReport.TabIndex = 0;
            this.mnuReport.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.closeToolStripMenuItem.Text = "&Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // reportToolStripMenuItem
            // 
            this.reportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToolStripMenuItem,
            this.printToolStripMenuItem});
            this.reportToolStripMenuItem.Name = "reportToolStripMenuItem";
            this.reportToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            this.reportToolStripMenuItem.Text = "&Report";
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.exportToolStripMenuItem.Text = "&Export...";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // searchToolStripMenuItem
            // 
            this.searchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.findByNumberToolStripMenuItem});
            this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            this.searchToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            this.searchToolStripMenuItem.Text = "&Search";
            // 
            // findByNumberToolStripMenuItem
            // 
            this.findByNumberToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripFindByNumberTxtNumber});
            this.findByNumberToolStripMenuItem.Name = "findByNumberToolStripMenuItem";
            this.findByNumberToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.findByNumberToolStripMenuItem.Text = "F&ind by Number";
            // 
            // toolStripFindByNumberTxtNumber
            // 
            this.toolStripFindByNumberTxtNumber.Name = "toolStripFindByNumberTxtNumber";
            this.toolStripFindByNumberTxtNumber.Size = new System.Drawing.Size(100, 23);
            this.toolStripFindByNumberTxtNumber.KeyUp += new System.Windows.Forms.KeyEventHandler(this.toolStripFindByNumberTxtNumber_KeyUp);
            // 
            // gridReport
            // 
            this.gridReport.AllowUserToAddRows = false;
            this.gridReport.AllowUserToDeleteRows = false;
            this.gridReport.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.gridReport.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridReport.ContextMenuStrip = this.cmnuCallOptions;
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.Location = new System.Drawing.Point(0, 24);
            this.gridReport.MultiSelect = false;
            this.gridReport.Name = "gridReport";
            this.gridReport.ReadOnly = true;
            this.gridReport.RowHeadersVisible = false;
            this.gridReport.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridReport.Size = new System.Drawing.Size(765, 530);
            this.gridReport.TabIndex = 1;
            this.gridReport.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridReport_CellFormatting);
            this.gridReport.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridReport_MouseDown);
            // 
            // cmnuCallOptions
            // 
            this.cmnuCallOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lookupCallerToolStripMenuItem,
            this.lookupCalledNumberToolStripMenuItem,
            this.allCallsToThisStationToolStripMenuItem});
            this.cmnuCallOptions.Name = "cmnuCallOptions";
            this.cmnuCallOptions.Size = new System.Drawing.Size(224, 70);
            // 
            // lookupCallerToolStripMenuItem
            // 
            this.lookupCallerToolStripMenuItem.Name = "lookupCallerToolStripMenuItem";
            this.lookupCallerToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.lookupCallerToolStripMenuItem.Text = "&Lookup Calling Number";
            this.lookupCallerToolStripMenuItem.Click += new System.EventHandler(this.lookupCallerToolStripMenuItem_Click);
            // 
            // lookupCalledNumberToolStripMenuItem
            // 
            this.lookupCalledNumberToolStripMenuItem.Name = "lookupCalledNumberToolStripMenuItem";
            this.lookupCalledNumberToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.lookupCalledNumberToolStripMenuItem.Text = "L&ookup Called Number";
            this.lookupCalledNumberToolStripMenuItem.Click += new System.EventHandler(this.lookupCalledNumberToolStripMenuItem_Click);
            // 
            // allCallsToThisStationToolStripMenuItem
            // 
            this.allCallsToThisStationToolStripMenuItem.Name = "allCallsToThisStationToolStripMenuItem";
            this.allCallsToThisStationToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.allCallsToThisStationToolStripMenuItem.Text = "All Calls to/from this &Station";
            this.allCallsToThisStationToolStripMenuItem.Click += new System.EventHandler(this.allCallsToThisStationToolStripMenuItem_Click);
            // 
            // saveExport
            // 
            this.saveExport.DefaultExt = "csv";
            this.saveExport.Filter = "Comma Separated (CSV) files|*.csv|All files|*.*";
            this.saveExport.Title = "Export Call Data to File";
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.printToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.printToolStripMenuItem.Text = "&Print";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // pdocReport
            // 
            this.pdocReport.DocumentName = "Call Report";
            this.pdocReport.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pdocReport_PrintPage);
            // 
            // prnprevMain
            // 
            this.prnprevMain.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.prnprevMain.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.prnprevMain.ClientSize = new System.Drawing.Size(400, 300);
            this.prnprevMain.Document = this.pdocReport;
            this.prnprevMain.Enabled = true;
            this.prnprevMain.Icon = ((System.Drawing.Icon)(resources.GetObject("prnprevMain.Icon")));
            this.prnprevMain.Name = "prnprevMain";
            this.prnprevMain.Visible = false;
            // 
            // frmReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(765, 554);
            this.Controls.Add(this.gridReport);
            this.Controls.Add(this.mnuReport);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mnuReport;
            this.Name = "frmReport";
            this.Text = "Report Results";
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.mnuReport.ResumeLayout(false);
            this.mnuReport.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            this.cmnuCallOptions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Only builds the controls; no query runs until Load, so properties set after construction
        /// and before Show still take effect.
        /// </summary>
        public frmReport()
        {
            InitializeComponent();
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// These properties are plain wrappers over the m-fields; Load reads them once, so changes
        /// after the form is shown are ignored.
        /// </summary>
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

        public string CallTypes
        {
            get { return mCallTypes; }
            set { mCallTypes = value; }
        }

        public string Line
        {
            get { return mLine; }
            set { mLine = value; }
        }

        public string Station
        {
            get { return mStation; }
            set { mStation = value; }
        }

        public string Database
        {
            get { return mDatabase; }
            set { mDatabase = value; }
        }

        public string LookupNumber
        {
            get { return mLookupNumber; }
            set { mLookupNumber = value; }
        }
        /// <summary>
        /// The "id &gt; -1" clause gives the WHERE a base, so each filter can simply append an
        /// "and" clause.
        /// </summary>
        private void frmReport_Load(object sender, EventArgs e)
        {
            string dbType = appSettings.DatabaseType;
            System.Data.IDbConnection con = BCMCallLogger.Classes.ConnectionPool.Instance().getConnection( mDatabase, appSettings.DatabaseType );
            System.Data.IDbCommand cmd = con.CreateCommand();
            System.Text.StringBuilder strcmd = new System.Text.StringBuilder("select CallDateTime, Line, Stn, Type, Result, CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration from calls where id > -1 ");

            // Each date is formatted as "yyyy-MM-dd HH:mm:ss" and wrapped in the delimiter the
            // pool returns for the configured database type, giving "between <d>start<d> and
            // <d>end<d>".
            if (mStartDate != default(DateTime) && mEndDate != default(DateTime))
                strcmd.Append( "and CallDateTime between " + BCMCallLogger.Classes.ConnectionPool.Instance().getDelimiter( dbType ) + mStartDate.ToString("yyyy-MM-dd HH:mm:ss") + BCMCallLogger.Classes.ConnectionPool.Instance().getDelimiter( dbType ) +
                    " and " + BCMCallLogger.Classes.ConnectionPool.Instance().getDelimiter( dbType ) + mEndDate.ToString("yyyy-MM-dd HH:mm:ss")+BCMCallLogger.Classes.ConnectionPool.Instance().getDelimiter( dbType ) );

            // Type codes match the grid mapping: "I" keeps 0 (In), "IT" keeps 0 or 2 (In and
            // FrmTr), "O" keeps 1 (Out).
            switch (mCallTypes)
            {
                case "I":
                    strcmd.Append("and Type = 0");
                    break;
                case "IT":
                    strcmd.Append("and (Type = 0 OR Type = 2)");
                    break;
                case "O":
                    strcmd.Append("and Type = 1");
                    break;
                default:
                    break;
            }

            if (mLookupNumber != null && mLookupNumber != "")
            {
                // The placeholders are "?", which bind by position, so the AddParameter calls must
                // follow the order of the placeholders in the text. A lookup of " 555 " becomes
                // "%555%" for both, matching any number that contains 555.
                strcmd.Append(" and (CalledID like ? OR CallerID like ?)");
                AddParameter(cmd, "@lookupCalled", "%" + mLookupNumber.Trim() + "%");
                AddParameter(cmd, "@lookupCaller", "%" + mLookupNumber.Trim() + "%");
            }

            if (mStation != null && mStation != "")
            {
                // The station is matched exactly, unlike the number lookup.
                strcmd.Append(" and Stn = ?");
                AddParameter(cmd, "@station", mStation);
            }

            // This order also fixes the print order, because DrawBody indexes the table's rows
            // rather than the grid's sorted view.
            strcmd.Append(" order by CallDateTime desc");
            cmd.CommandText = strcmd.ToString();

            // The adapter comes from the provider factory for the configured database type, so it
            // matches the connection's provider.
            System.Data.IDbDataAdapter da = BCMCallLogger.Classes.ConnectionPool.Instance().getFactory( appSettings.DatabaseType ).CreateDataAdapter();

            da.SelectCommand = cmd;
            // Fill names the first result table "Table", which the DataMember and the printing
            // code both rely on.
            da.Fill(dsMain);

            // Columns are renamed by position, so these names depend on the column order in the
            // select. Other code looks cells up by these names ("Incoming No.", "No. Called",
            // "Ext", "Date/Time", "<=>", "Result").
            dsMain.Tables[0].Columns[0].ColumnName = "Date/Time";
            dsMain.Tables[0].Columns[1].ColumnName = "Line";
            dsMain.Tables[0].Columns[2].ColumnName = "Ext";
            dsMain.Tables[0].Columns[3].ColumnName = "<=>";
            dsMain.Tables[0].Columns[4].ColumnName = "Result";
            dsMain.Tables[0].Columns[5].ColumnName = "No. Called";
            dsMain.Tables[0].Columns[6].ColumnName = "Incoming No.";
            dsMain.Tables[0].Columns[7].ColumnName = "Ring Time";
            dsMain.Tables[0].Columns[8].ColumnName = "Hold Time";
            dsMain.Tables[0].Columns[9].ColumnName = "Call Time";

            gridReport.DataSource = dsMain;
            gridReport.DataMember = "Table";
            gridReport.Refresh();
            // Tooltips are set by index after binding, since the grid columns only exist once
            // DataSource and DataMember are set.
            gridReport.Columns[3].ToolTipText = "In = Incoming\nOut = Outgoing\nFrmTr = From Transfer\nUnkn = Unknown";
            gridReport.Columns[4].ToolTipText = "Tran = Transferred\nAban = Abandoned\nOK = Released (success)\nNoAns = No Answer\nUnkn = Unknown";
            gridReport.Columns[5].ToolTipText = "For incoming calls this is the DDI number dialled by the caller. For outgoing calls this is the number the call was made to.";
            gridReport.Columns[6].ToolTipText = "For incoming calls this is the CallerID of the incoming number. For outgoing calls this is the DDI the call originated from.";
            gridReport.Columns[7].ToolTipText = "Time in seconds the call was ringing before pickup.";
            gridReport.Columns[8].ToolTipText = "Time in seconds the call spent on hold.";
            gridReport.Columns[9].ToolTipText = "Total duration of the call in seconds.";

            // Row count for paging; it is taken from the table, so grid sorting does not change
            // what or how much is printed.
            mRowsToPrint = dsMain.Tables["Table"].Rows.Count;
            // The data stays in dsMain after the connection is closed.
            con.Close();
            cmd.Dispose();

            // Landscape gives room for ten columns laid out at grid widths plus padding.
            pdocReport.DefaultPageSettings.Landscape = true; 

            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// The provider-specific parameter comes from the command itself, so this works with
        /// whichever provider created cmd.
        /// </summary>
        private static void AddParameter(System.Data.IDbCommand cmd, string name, object value)
        {
            System.Data.IDbDataParameter param = cmd.CreateParameter();
            param.ParameterName = name;
            param.Value = value;
            cmd.Parameters.Add(param);
        }

        private void lookupCallerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // SelectedRows[0] depends on single, full-row selection; an empty grid has none. A
            // DBNull cell becomes an empty string, and the check below then skips opening a form.
            if (gridReport.SelectedRows.Count == 0) return;
            // "Incoming No." is the renamed CallerID column.
            string newFindNumber = gridReport.SelectedRows[0].Cells["Incoming No."].Value.ToString();
            if (newFindNumber != null && newFindNumber!="")
            {
                // The new form gets no dates or call types, so its lookup covers all stored calls.
                frmReport newfrm = new frmReport();
                newfrm.appSettings = this.appSettings;
                newfrm.Database = mDatabase;
                newfrm.LookupNumber = newFindNumber;
                newfrm.Show();
            }
        }

        /// <summary>
        /// Right-clicking selects the row under the pointer before the context menu opens, so the
        /// menu handlers act on the clicked row.
        /// </summary>
        private void gridReport_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                System.Windows.Forms.DataGridView.HitTestInfo hittest = gridReport.HitTest(e.X, e.Y);
                // HitTest gives -1 for the header or for empty space, and the current selection is
                // then left as it was.
                if (hittest.RowIndex >= 0)
                    gridReport.Rows[hittest.RowIndex].Selected = true;
            }
        }

        private void lookupCalledNumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (gridReport.SelectedRows.Count == 0) return;
            // "No. Called" is the renamed CalledID column; as above, the new form has no date or
            // type filter.
            string newFindNumber = gridReport.SelectedRows[0].Cells["No. Called"].Value.ToString();
            if (newFindNumber != null && newFindNumber != "")
            {
                frmReport newfrm = new frmReport();
                newfrm.appSettings = this.appSettings;
                newfrm.Database = mDatabase;
                newfrm.LookupNumber = newFindNumber;
                newfrm.Show();
            }
        }

        private void allCallsToThisStationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (gridReport.SelectedRows.Count == 0) return;
            // "Ext" is the renamed Stn column; the value is passed as Station, which Load matches
            // with an exact "Stn = ?".
            string newFindStn = gridReport.SelectedRows[0].Cells["Ext"].Value.ToString();
            if (newFindStn != null && newFindStn != "")
            {
                frmReport newfrm = new frmReport();
                newfrm.appSettings = this.appSettings;
                newfrm.Database = mDatabase;
                newfrm.Station = newFindStn;
                newfrm.Show();
            }
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The default file name is stamped from the current time to the minute.
            saveExport.FileName = "export_" + DateTime.Now.ToString("yyyyMMddhhmm") + ".csv";
            DialogResult result = saveExport.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Only success is reported here; exportGrid shows its own message when writing
                // fails.
                bool successful = exportGrid(saveExport.FileName, gridReport);
                if (successful) { MessageBox.Show("Export was successful", "BCM Call Logger"); }
            }
        }
        /// <summary>
        /// Returns false with no message when the grid is null or has no rows. Cell.Value holds the
        /// stored value, not the CellFormatting result, so Type and Result are written as numeric
        /// codes. A null or DBNull value adds nothing before its comma.
        /// </summary>
        private bool exportGrid(string filename, System.Windows.Forms.DataGridView grid)
        {
            try
            {
                if (grid != null && grid.Rows.Count > 0)
                {
                    using (StreamWriter output = File.CreateText(filename))
                    {
                        StringBuilder sb = new StringBuilder();

                        //This will loop through the header and output them to the .csv file.
                        foreach (DataGridViewColumn dataGridViewColumn in grid.Columns)
                        {
                            sb.Append(dataGridViewColumn.HeaderText + ",");
                        }
                        // Removes the trailing comma; the grid has ten columns here, so the
                        // builder is never empty at this point.
                        sb.Length = sb.Length - 1;
                        output.WriteLine(sb.ToString());

                        //This loops through the data within the results and outputs them to the .csv file.
                        foreach (DataGridViewRow dataGridViewRow in grid.Rows)
                        {
                            // The builder is reused for each row; setting its length to zero
                            // clears the previous row.
                            sb.Length = 0;
                            foreach (DataGridViewCell dataGridViewCell in dataGridViewRow.Cells)
                            {
                                sb.Append(dataGridViewCell.Value + ",");
                            }
                            sb.Length = sb.Length - 1;
                            output.WriteLine(sb);
                            output.Flush();
                        }

                        output.Flush();
                        output.Close();
                        return true;
                    }
                }
            }
            catch (IOException ex)
            {
                Debug.WriteLine("Unable to write to file: " + ex.ToString());
                MessageBox.Show("Unable to write to file: " + ex.Message, "BCM Call Logger");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("An error occured trying to export the grid: " + ex.ToString());
                MessageBox.Show("An error occured trying to export the grid: " + ex.Message, "BCM Call Logger");
            }
            return false;
        }

        private void toolStripFindByNumberTxtNumber_KeyUp(object sender, KeyEventArgs e)
        {
            // The search runs only on Return, and an empty box is ignored.
            if (e.KeyCode == Keys.Return)
            {
                if (toolStripFindByNumberTxtNumber.TextBox.Text.Length > 0)
                {
                    SearchByNumber(toolStripFindByNumberTxtNumber.TextBox.Text);
                }
            }
        }

        /// <summary>
        /// Opens a new report with only a number filter. Like the context menu lookups, it carries
        /// no dates or types.
        /// </summary>
        private void SearchByNumber(string number)
        {
            frmReport newfrm = new frmReport();
            newfrm.appSettings = this.appSettings;
            newfrm.Database = mDatabase;
            newfrm.LookupNumber = number;
            newfrm.Show();
        }

        /// <summary>
        /// Display only: it maps the stored codes in column 3 (Type) and column 4 (Result) to short
        /// labels, and any other code is shown unchanged. For example, Type 2 shows as "FrmTr".
        /// </summary>
        private void gridReport_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            switch (e.ColumnIndex)
            {
                case 3: // Type
                    switch (e.Value.ToString())
                    {
                        case "0":
                            e.Value = "In";
                            break;
                        case "1":
                            e.Value = "Out";
                            break;
                        case "2":
                            e.Value = "FrmTr";
                            break;
                        case "3":
                            e.Value = "Unkn";
                            break;
                        default:
                            break;
                    }
                    break;
                case 4: // Result
                    switch (e.Value.ToString())
                    {
                        case "0":
                            e.Value = "Tran";
                            break;
                        case "1":
                            e.Value = "Aban";
                            break;
                        case "2":
                            e.Value = "OK";
                            break;
                        case "3":
                            e.Value = "NoAns";
                            break;
                        case "4":
                            e.Value = "Unkn";
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets paging so the preview renders from the first row; the preview raises PrintPage
        /// once per page.
        /// </summary>
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mRowsPrinted = 0;
            prnprevMain.ShowDialog();
        }

        /// <summary>
        /// The header is drawn at y=25 and the body starts 40 below. With 95 rows the pages get 40,
        /// 40 and 15 rows; after the third page mRowsPrinted returns to 0, so printing again from
        /// the preview starts over.
        /// </summary>
        private void pdocReport_PrintPage(object sender, PrintPageEventArgs e)
        {
            int y_value = 25;
            DrawReportHeader(e.Graphics, ref y_value);
            y_value += 40;
            DrawBody(e.Graphics, y_value);
            if (mRowsPrinted < mRowsToPrint) { e.HasMorePages = true; } else { mRowsPrinted = 0; }
        }

        /// <summary>
        /// Columns start at x=50 and advance by the grid column width plus 40 for the three columns
        /// whose printed words are longer than their grid labels, and plus 10 for the rest.
        /// DrawBody uses the same step so values line up under headers.
        /// </summary>
        private void DrawReportHeader(Graphics g, ref int y_value)
        {
            Font headerFont = new Font(this.Font, FontStyle.Bold);
            int x_value = 50 /*table horizontal start*/;
            foreach (DataGridViewColumn col in gridReport.Columns)
            {
                g.DrawString(col.HeaderText, headerFont, Brushes.Black, x_value, y_value);
                if (col.Name == "Date/Time" || col.Name == "<=>" || col.Name == "Result")
                    x_value += col.Width + 40;
                else
                    x_value += col.Width + 10;
            }
        }

        /// <summary>
        /// Prints up to mRowsPerPage rows starting at mRowsPrinted; at 17 units per row, a full
        /// page of 40 rows uses 680 units below the start.
        /// </summary>
        private void DrawBody(Graphics g, int y_value)
        {
            int x_value;
            int numToPrint = mRowsPerPage; /* 40 */
            int remainingRows = mRowsToPrint - mRowsPrinted;
            // On the last page only the remaining rows are drawn, so the row index never passes
            // the table's end.
            if (remainingRows < numToPrint) { numToPrint = remainingRows; }
            for (int bodyrow = 0; bodyrow < numToPrint; bodyrow++)  /* loop for rows */
            {
                System.Data.DataRow dr = dsMain.Tables["Table"].Rows[bodyrow + mRowsPrinted];
                x_value = 50;
                foreach (DataGridViewColumn col in gridReport.Columns)
                {
                    // DataPropertyName is the renamed column name, so the raw stored value is
                    // read, not the grid's formatted text.
                    string cellText = dr[col.DataPropertyName].ToString();
                    switch (col.Name)
                    {
                        // Print uses full words where the screen uses abbreviations; an unknown
                        // code prints as stored.
                        case "<=>":
                            switch (cellText)
                            {
                                case "0":
                                    cellText = "Incoming";
                                    break;
                                case "1":
                                    cellText = "Outgoing";
                                    break;
                                case "2":
                                    cellText = "From Transfer";
                                    break;
                                case "3":
                                    cellText = "Unknown";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "Result":
                            switch (cellText)
                            {
                                case "0":
                                    cellText = "Transferred";
                                    break;
                                case "1":
                                    cellText = "Abandoned";
                                    break;
                                case "2":
                                    cellText = "OK";
                                    break;
                                case "3":
                                    cellText = "No Answer";
                                    break;
                                case "4":
                                    cellText = "Unknown";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    g.DrawString(cellText, this.Font, Brushes.Black, x_value, y_value + 2);
                    if (col.Name == "Date/Time" || col.Name == "<=>" || col.Name == "Result")
                        x_value += col.Width + 40;
                    else
                        x_value += col.Width + 10;
                }
                y_value += 17;
            }
            // Advancing the counter here is what lets pdocReport_PrintPage decide whether another
            // page follows.
            mRowsPrinted += numToPrint;
        }
    }
}
