/*
 * Produces an ActiveReports listing of call records grouped by station, with per-station and
 * overall ring, hold and call durations. DataInitialize takes the Call array from DataSource,
 * registers the report fields and zeroes the shared row index and sums. The engine then calls
 * FetchData once per row, which copies one Call into the fields and adds its second counts to the
 * sums. The station footer turns the engine's second subtotals into time text, and the report
 * footer prints the grand sums.
 */
using System;
using System.ComponentModel;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Document;

namespace BCMCallLogger.Reports
{
	public class CallSummaryByStation : DataDynamics.ActiveReports.ActiveReport
	{
		public CallSummaryByStation()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Set from DataSource in DataInitialize, so DataSource must be a Call array before the
		/// report runs.
		/// </summary>
		protected BCMCallLogger.Classes.Call[] arr;
		/// <summary>
		/// Index of the next row FetchData will hand to the engine.
		/// </summary>
		protected int iRow;
		/// <summary>
		/// Running totals in whole seconds, read by the report footer.
		/// </summary>
		protected int mTotalRingTime = 0;
		protected int mTotalHoldTime = 0;
		protected int mTotalCallTime = 0;


		private void reportHeader1_BeforePrint(object sender, System.EventArgs e)
		{
			lblReportPrinted.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
		}

		private void CallSummaryByStation_DataInitialize(object sender, System.EventArgs e)
		{
			// An invalid cast exception is thrown here if DataSource holds any other type.
			arr = (BCMCallLogger.Classes.Call[])this.DataSource;

			// Fields must exist before FetchData assigns them by name; the Secs fields carry raw
			// seconds for the station subtotals.
			Fields.Add("Station");
			Fields.Add("Line");
			Fields.Add("CallDateTime");
			Fields.Add("NumberCalled");
			Fields.Add("NumberCalling");
			Fields.Add("Result");
			Fields.Add("RingTime");
			Fields.Add("HoldTime");
			Fields.Add("CallTime");
			Fields.Add("RingTimeSecs");
			Fields.Add("HoldTimeSecs");
			Fields.Add("CallTimeSecs");

			iRow = 0;
			mTotalRingTime = mTotalHoldTime = mTotalCallTime = 0;
		}

		private void CallSummaryByStation_FetchData(object sender, DataDynamics.ActiveReports.ActiveReport.FetchEventArgs eArgs)
		{
			// An empty array ends the data at once, so no detail rows print and every total shows
			// 00:00:00.
			if (!(iRow < arr.Length))
			{
				eArgs.EOF = true;
			}
			else
			{
				eArgs.EOF = false;
			
				Fields["Station"].Value = arr[iRow].Station;
				Fields["Line"].Value = arr[iRow].Line;
				Fields["CallDateTime"].Value = arr[iRow].CallDateTime.ToString("yyyy-MM-dd HH:mm:ss");
				Fields["NumberCalled"].Value = arr[iRow].CalledId;
				Fields["NumberCalling"].Value = arr[iRow].CallerId;
				Fields["Result"].Value = arr[iRow].ResultText;
				Fields["RingTime"].Value = arr[iRow].RingDuration;
				Fields["HoldTime"].Value = arr[iRow].HoldDuration;
				Fields["CallTime"].Value = arr[iRow].CallDuration;
				Fields["RingTimeSecs"].Value = arr[iRow].RingDurationInSecs;
				Fields["HoldTimeSecs"].Value = arr[iRow].HoldDurationInSecs;
				Fields["CallTimeSecs"].Value = arr[iRow].CallDurationInSecs;

				// These sums start again at DataInitialize, so each run totals its own rows.
				mTotalRingTime += arr[iRow].RingDurationInSecs;
				mTotalHoldTime += arr[iRow].HoldDurationInSecs;
				mTotalCallTime += arr[iRow].CallDurationInSecs;

				// Advancing here lets the next FetchData call read the following Call.
				iRow += 1;
			}
		}

		private void reportFooter1_BeforePrint(object sender, System.EventArgs e)
		{
			// The int seconds are widened to long ticks, for example 3725 seconds gives 01:02:05.
			System.TimeSpan tsRingTime = new TimeSpan((mTotalRingTime * TimeSpan.TicksPerSecond));
			System.TimeSpan tsHoldTime = new TimeSpan((mTotalHoldTime * TimeSpan.TicksPerSecond));
			System.TimeSpan tsCallTime = new TimeSpan((mTotalCallTime * TimeSpan.TicksPerSecond));

			// Replaces whatever the grand-total summary computed with text built from the seconds
			// summed in FetchData.
			txtTotalRingTime.Value = tsRingTime.ToString();
			txtTotalHoldTime.Value = tsHoldTime.ToString();
			txtTotalCallTime.Value = tsCallTime.ToString();
		}

		private void grpStationFooter_Format(object sender, System.EventArgs e)
		{
			// By Format time the engine has put the station's subtotal in seconds into Value, so
			// 90 becomes 00:01:30 before the text is shown.
			System.TimeSpan tsRingTime = new TimeSpan((Convert.ToInt32(txtGrpRingTime.Value) * TimeSpan.TicksPerSecond));
			System.TimeSpan tsHoldTime = new TimeSpan((Convert.ToInt32(txtGrpHoldTime.Value) * TimeSpan.TicksPerSecond));
			System.TimeSpan tsCallTime = new TimeSpan((Convert.ToInt32(txtGrpCallTime.Value) * TimeSpan.TicksPerSecond));

			txtGrpRingTime.Value = tsRingTime.ToString();
			txtGrpHoldTime.Value = tsHoldTime.ToString();
			txtGrpCallTime.Value = tsCallTime.ToString();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
			}
			base.Dispose( disposing );
		}

		#region ActiveReports Designer generated code

        private PageHeader pageHeader;
        private Detail detail;
        private PageFooter pageFooter;
        private ReportHeader reportHeader1;
        private Label lblHeader;
        private ReportFooter reportFooter1;
        private Label lblReportPrintedHeader;
        private Label lblReportPrinted;
        private Label lblStation;
        private Label lblLine;
        private Label lblCallDateTime;
        private Label lblNumberCalled;
        private Label lblNumberCalling;
        private Label lblResult;
        private Label lblRingTime;
        private Label lblHoldTime;
        private Label lblCallTime;
        private TextBox txtStation;
        private TextBox txtLine;
        private TextBox txtCallDateTime;
        private TextBox txtNumberCalled;
        private TextBox txtNumberCalling;
        private TextBox txtResult;
        private TextBox txtRingTime;
        private TextBox txtHoldTime;
        private TextBox txtCallTime;
        private TextBox txtTotalRingTime;
        private TextBox txtTotalHoldTime;
        private TextBox txtTotalCallTime;
        /// <summary>
        /// A new group starts whenever Station differs from the previous row, so rows should arrive
        /// ordered by station to get one group each.
        /// </summary>
        private GroupHeader grpStationHeader;
        private GroupFooter grpStationFooter;
        private Label lblCopyright;
        private TextBox txtGrpRingTime;
        private TextBox txtGrpHoldTime;
        private TextBox txtGrpCallTime;
        private TextBox textBox4;
        private Line line1;
        /// <summary>
        /// Lays out the sections and wires the BeforePrint, Format, FetchData and DataInitialize
        /// handlers.
        /// </summary>
        private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CallSummaryByStation));
			this.pageHeader = new DataDynamics.ActiveReports.PageHeader();
			this.lblStation = new DataDynamics.ActiveReports.Label();
			this.lblLine = new DataDynamics.ActiveReports.Label();
			this.lblCallDateTime = new DataDynamics.ActiveReports.Label();
			this.lblNumberCalled = new DataDynamics.ActiveReports.Label();
			this.lblNumberCalling = new DataDynamics.ActiveReports.Label();
			this.lblResult = new DataDynamics.ActiveReports.Label();
			this.lblRingTime = new DataDynamics.ActiveReports.Label();
			this.lblHoldTime = new DataDynamics.ActiveReports.Label();
			this.lblCallTime = new DataDynamics.ActiveReports.Label();
			this.detail = new DataDynamics.ActiveReports.Detail();
			this.txtStation = new DataDynamics.ActiveReports.TextBox();
			this.txtLine = new DataDynamics.ActiveReports.TextBox();
			this.txtCallDateTime = new DataDynamics.ActiveReports.TextBox();
			this.txtNumberCalled = new DataDynamics.ActiveReports.TextBox();
			this.txtNumberCalling = new DataDynamics.ActiveReports.TextBox();
			this.txtResult = new DataDynamics.ActiveReports.TextBox();
			this.txtRingTime = new DataDynamics.ActiveReports.TextBox();
			this.txtHoldTime = new DataDynamics.ActiveReports.TextBox();
			this.txtCallTime = new DataDynamics.ActiveReports.TextBox();
			this.pageFooter = new DataDynamics.ActiveReports.PageFooter();
			this.lblCopyright = new DataDynamics.ActiveReports.Label();
			this.reportHeader1 = new DataDynamics.ActiveReports.ReportHeader();
			this.lblHeader = new DataDynamics.ActiveReports.Label();
			this.lblReportPrintedHeader = new DataDynamics.ActiveReports.Label();
			this.lblReportPrinted = new DataDynamics.ActiveReports.Label();
			this.reportFooter1 = new DataDynamics.ActiveReports.ReportFooter();
			this.txtTotalRingTime = new DataDynamics.ActiveReports.TextBox();
			this.txtTotalHoldTime = new DataDynamics.ActiveReports.TextBox();
			this.txtTotalCallTime = new DataDynamics.ActiveReports.TextBox();
			this.grpStationHeader = new DataDynamics.ActiveReports.GroupHeader();
			this.grpStationFooter = new DataDynamics.ActiveReports.GroupFooter();
			this.txtGrpRingTime = new DataDynamics.ActiveReports.TextBox();
			this.txtGrpHoldTime = new DataDynamics.ActiveReports.TextBox();
			this.txtGrpCallTime = new DataDynamics.ActiveReports.TextBox();
			this.textBox4 = new DataDynamics.ActiveReports.TextBox();
			this.line1 = new DataDynamics.ActiveReports.Line();
			((System.ComponentModel.ISupportInitialize)(this.lblStation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblLine)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblCallDateTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblNumberCalled)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblNumberCalling)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblRingTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblHoldTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblCallTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtStation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtLine)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtCallDateTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtNumberCalled)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtNumberCalling)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtRingTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtHoldTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtCallTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblCopyright)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblHeader)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblReportPrintedHeader)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblReportPrinted)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtTotalRingTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtTotalHoldTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtTotalCallTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtGrpRingTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtGrpHoldTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtGrpCallTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBox4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			// 
			// pageHeader
			// 
			this.pageHeader.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.lblStation,
            this.lblLine,
            this.lblCallDateTime,
            this.lblNumberCalled,
            this.lblNumberCalling,
            this.lblResult,
            this.lblRingTime,
            this.lblHoldTime,
            this.lblCallTime});
			this.pageHeader.Height = 0.2916666F;
			this.pageHeader.Name = "pageHeader";
			// 
			// lblStation
			// 
			this.lblStation.Height = 0.2F;
			this.lblStation.HyperLink = null;
			this.lblStation.Left = 0.105F;
			this.lblStation.Name = "lblStation";
			this.lblStation.Style = "";
			this.lblStation.Text = "Station";
			this.lblStation.Top = 0.052F;
			this.lblStation.Width = 0.594F;
			// 
			// lblLine
			// 
			this.lblLine.Height = 0.2F;
			this.lblLine.HyperLink = null;
			this.lblLine.Left = 0.6990001F;
			this.lblLine.Name = "lblLine";
			this.lblLine.Style = "";
			this.lblLine.Text = "Line";
			this.lblLine.Top = 0.052F;
			this.lblLine.Width = 0.4899999F;
			// 
			// lblCallDateTime
			// 
			this.lblCallDateTime.Height = 0.2F;
			this.lblCallDateTime.HyperLink = null;
			this.lblCallDateTime.Left = 1.189F;
			this.lblCallDateTime.Name = "lblCallDateTime";
			this.lblCallDateTime.Style = "";
			this.lblCallDateTime.Text = "Call Date/Time";
			this.lblCallDateTime.Top = 0.052F;
			this.lblCallDateTime.Width = 1.261F;
			// 
			// lblNumberCalled
			// 
			this.lblNumberCalled.Height = 0.2F;
			this.lblNumberCalled.HyperLink = null;
			this.lblNumberCalled.Left = 2.45F;
			this.lblNumberCalled.Name = "lblNumberCalled";
			this.lblNumberCalled.Style = "";
			this.lblNumberCalled.Text = "Number Called";
			this.lblNumberCalled.Top = 0.052F;
			this.lblNumberCalled.Width = 1.302F;
			// 
			// lblNumberCalling
			// 
			this.lblNumberCalling.Height = 0.2F;
			this.lblNumberCalling.HyperLink = null;
			this.lblNumberCalling.Left = 3.752F;
			this.lblNumberCalling.Name = "lblNumberCalling";
			this.lblNumberCalling.Style = "";
			this.lblNumberCalling.Text = "Number Calling";
			this.lblNumberCalling.Top = 0.052F;
			this.lblNumberCalling.Width = 1.334F;
			// 
			// lblResult
			// 
			this.lblResult.Height = 0.2F;
			this.lblResult.HyperLink = null;
			this.lblResult.Left = 5.086F;
			this.lblResult.Name = "lblResult";
			this.lblResult.Style = "";
			this.lblResult.Text = "Result";
			this.lblResult.Top = 0.052F;
			this.lblResult.Width = 0.5629998F;
			// 
			// lblRingTime
			// 
			this.lblRingTime.Height = 0.2F;
			this.lblRingTime.HyperLink = null;
			this.lblRingTime.Left = 5.649F;
			this.lblRingTime.Name = "lblRingTime";
			this.lblRingTime.Style = "";
			this.lblRingTime.Text = "Ring Time";
			this.lblRingTime.Top = 0.052F;
			this.lblRingTime.Width = 0.6770001F;
			// 
			// lblHoldTime
			// 
			this.lblHoldTime.Height = 0.2F;
			this.lblHoldTime.HyperLink = null;
			this.lblHoldTime.Left = 6.326F;
			this.lblHoldTime.Name = "lblHoldTime";
			this.lblHoldTime.Style = "";
			this.lblHoldTime.Text = "Hold Time";
			this.lblHoldTime.Top = 0.052F;
			this.lblHoldTime.Width = 0.6770001F;
			// 
			// lblCallTime
			// 
			this.lblCallTime.Height = 0.2F;
			this.lblCallTime.HyperLink = null;
			this.lblCallTime.Left = 7.003F;
			this.lblCallTime.Name = "lblCallTime";
			this.lblCallTime.Style = "";
			this.lblCallTime.Text = "Call Time";
			this.lblCallTime.Top = 0.052F;
			this.lblCallTime.Width = 0.6770001F;
			// 
			// detail
			// 
			this.detail.ColumnSpacing = 0F;
			this.detail.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.txtStation,
            this.txtLine,
            this.txtCallDateTime,
            this.txtNumberCalled,
            this.txtNumberCalling,
            this.txtResult,
            this.txtRingTime,
            this.txtHoldTime,
            this.txtCallTime});
			this.detail.Height = 0.1770834F;
			this.detail.Name = "detail";
			// 
			// txtStation
			// 
			this.txtStation.DataField = "Station";
			this.txtStation.Height = 0.2F;
			this.txtStation.Left = 0.105F;
			this.txtStation.Name = "txtStation";
			this.txtStation.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.txtStation.Text = "[station]";
			this.txtStation.Top = 0F;
			this.txtStation.Width = 0.594F;
			// 
			// txtLine
			// 
			this.txtLine.DataField = "Line";
			this.txtLine.Height = 0.2F;
			this.txtLine.Left = 0.6990001F;
			this.txtLine.Name = "txtLine";
			this.txtLine.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.txtLine.Text = "[line]";
			this.txtLine.Top = 0F;
			this.txtLine.Width = 0.49F;
			// 
			// txtCallDateTime
			// 
			this.txtCallDateTime.DataField = "CallDateTime";
			this.txtCallDateTime.Height = 0.2F;
			this.txtCallDateTime.Left = 1.189F;
			this.txtCallDateTime.Name = "txtCallDateTime";
			this.txtCallDateTime.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.txtCallDateTime.Text = "[call date/time]";
			this.txtCallDateTime.Top = 0F;
			this.txtCallDateTime.Width = 1.261F;
			// 
			// txtNumberCalled
			// 
			this.txtNumberCalled.DataField = "NumberCalled";
			this.txtNumberCalled.Height = 0.2F;
			this.txtNumberCalled.Left = 2.45F;
			this.txtNumberCalled.Name = "txtNumberCalled";
			this.txtNumberCalled.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.txtNumberCalled.Text = "[numbercalled]";
			this.txtNumberCalled.Top = 0F;
			this.txtNumberCalled.Width = 1.302F;
			// 
			// txtNumberCalling
			// 
			this.txtNumberCalling.DataField = "NumberCalling";
			this.txtNumberCalling.Height = 0.2F;
			this.txtNumberCalling.Left = 3.752F;
			this.txtNumberCalling.Name = "txtNumberCalling";
			this.txtNumberCalling.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.txtNumberCalling.Text = "[numbercalling]";
			this.txtNumberCalling.Top = 0F;
			this.txtNumberCalling.Width = 1.334F;
			// 
			// txtResult
			// 
			this.txtResult.DataField = "Result";
			this.txtResult.Height = 0.2F;
			this.txtResult.Left = 5.086F;
			this.txtResult.Name = "txtResult";
			this.txtResult.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.txtResult.Text = "[result]";
			this.txtResult.Top = 0F;
			this.txtResult.Width = 0.5629998F;
			// 
			// txtRingTime
			// 
			this.txtRingTime.DataField = "RingTime";
			this.txtRingTime.Height = 0.2F;
			this.txtRingTime.Left = 5.649F;
			this.txtRingTime.Name = "txtRingTime";
			this.txtRingTime.Style = "font-size: 8.25pt; text-align: right; ddo-char-set: 0";
			this.txtRingTime.Text = "[ringtime]";
			this.txtRingTime.Top = 0F;
			this.txtRingTime.Width = 0.6770002F;
			// 
			// txtHoldTime
			// 
			this.txtHoldTime.DataField = "HoldTime";
			this.txtHoldTime.Height = 0.2F;
			this.txtHoldTime.Left = 6.326F;
			this.txtHoldTime.Name = "txtHoldTime";
			this.txtHoldTime.Style = "font-size: 8.25pt; text-align: right; ddo-char-set: 0";
			this.txtHoldTime.Text = "[holdtime]";
			this.txtHoldTime.Top = 0F;
			this.txtHoldTime.Width = 0.6770002F;
			// 
			// txtCallTime
			// 
			this.txtCallTime.DataField = "CallTime";
			this.txtCallTime.Height = 0.2F;
			this.txtCallTime.Left = 7.003F;
			this.txtCallTime.Name = "txtCallTime";
			this.txtCallTime.Style = "font-size: 8.25pt; text-align: right; ddo-char-set: 0";
			this.txtCallTime.Text = "[calltime]";
			this.txtCallTime.Top = 0F;
			this.txtCallTime.Width = 0.6770002F;
			// 
			// pageFooter
			// 
			this.pageFooter.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.lblCopyright});
			this.pageFooter.Height = 0.25F;
			this.pageFooter.Name = "pageFooter";
			// 
			// lblCopyright
			// 
			this.lblCopyright.Height = 0.2F;
			this.lblCopyright.HyperLink = null;
			this.lblCopyright.Left = 0.105F;
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Style = "font-size: 8.25pt; ddo-char-set: 0";
			this.lblCopyright.Text = "This report generated by BCM Call Logger. Copyright (c) 2014 Zallarex Ltd";
			this.lblCopyright.Top = 0.05F;
			this.lblCopyright.Width = 5.544F;
			// 
			// reportHeader1
			// 
			this.reportHeader1.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.lblHeader,
            this.lblReportPrintedHeader,
            this.lblReportPrinted});
			this.reportHeader1.Height = 0.4895833F;
			this.reportHeader1.Name = "reportHeader1";
			this.reportHeader1.BeforePrint += new System.EventHandler(this.reportHeader1_BeforePrint);
			// 
			// lblHeader
			// 
			this.lblHeader.Height = 0.356F;
			this.lblHeader.HyperLink = null;
			this.lblHeader.Left = 0.105F;
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Style = "font-size: 18pt; font-weight: bold; ddo-char-set: 0";
			this.lblHeader.Text = "Call Summary by Station";
			this.lblHeader.Top = 0.083F;
			this.lblHeader.Width = 3.647F;
			// 
			// lblReportPrintedHeader
			// 
			this.lblReportPrintedHeader.Height = 0.2F;
			this.lblReportPrintedHeader.HyperLink = null;
			this.lblReportPrintedHeader.Left = 5.086F;
			this.lblReportPrintedHeader.Name = "lblReportPrintedHeader";
			this.lblReportPrintedHeader.Style = "";
			this.lblReportPrintedHeader.Text = "Date:";
			this.lblReportPrintedHeader.Top = 0.083F;
			this.lblReportPrintedHeader.Width = 0.5629997F;
			// 
			// lblReportPrinted
			// 
			this.lblReportPrinted.Height = 0.2F;
			this.lblReportPrinted.HyperLink = null;
			this.lblReportPrinted.Left = 5.649F;
			this.lblReportPrinted.Name = "lblReportPrinted";
			this.lblReportPrinted.Style = "";
			this.lblReportPrinted.Text = "[date]";
			this.lblReportPrinted.Top = 0.083F;
			this.lblReportPrinted.Width = 2.038F;
			// 
			// reportFooter1
			// 
			this.reportFooter1.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.txtTotalRingTime,
            this.txtTotalHoldTime,
            this.txtTotalCallTime,
            this.line1});
			this.reportFooter1.Height = 0.4062499F;
			this.reportFooter1.Name = "reportFooter1";
			this.reportFooter1.BeforePrint += new System.EventHandler(this.reportFooter1_BeforePrint);
			// 
			// txtTotalRingTime
			// 
			this.txtTotalRingTime.DataField = "RingTime";
			this.txtTotalRingTime.Height = 0.2F;
			this.txtTotalRingTime.Left = 5.649F;
			this.txtTotalRingTime.Name = "txtTotalRingTime";
			this.txtTotalRingTime.OutputFormat = resources.GetString("txtTotalRingTime.OutputFormat");
			this.txtTotalRingTime.Style = "font-size: 8.25pt; font-weight: bold; text-align: right; ddo-char-set: 0";
			this.txtTotalRingTime.SummaryRunning = DataDynamics.ActiveReports.SummaryRunning.All;
			this.txtTotalRingTime.SummaryType = DataDynamics.ActiveReports.SummaryType.GrandTotal;
			this.txtTotalRingTime.Text = "[ringtime]";
			this.txtTotalRingTime.Top = 0.02F;
			this.txtTotalRingTime.Width = 0.6770001F;
			// 
			// txtTotalHoldTime
			// 
			this.txtTotalHoldTime.DataField = "HoldTime";
			this.txtTotalHoldTime.Height = 0.2F;
			this.txtTotalHoldTime.Left = 6.326F;
			this.txtTotalHoldTime.Name = "txtTotalHoldTime";
			this.txtTotalHoldTime.Style = "font-size: 8.25pt; font-weight: bold; text-align: right; ddo-char-set: 0";
			this.txtTotalHoldTime.SummaryRunning = DataDynamics.ActiveReports.SummaryRunning.All;
			this.txtTotalHoldTime.SummaryType = DataDynamics.ActiveReports.SummaryType.GrandTotal;
			this.txtTotalHoldTime.Text = "[holdtime]";
			this.txtTotalHoldTime.Top = 0.02F;
			this.txtTotalHoldTime.Width = 0.6770001F;
			// 
			// txtTotalCallTime
			// 
			this.txtTotalCallTime.DataField = "CallTime";
			this.txtTotalCallTime.Height = 0.2F;
			this.txtTotalCallTime.Left = 7.003F;
			this.txtTotalCallTime.Name = "txtTotalCallTime";
			this.txtTotalCallTime.Style = "font-size: 8.25pt; font-weight: bold; text-align: right; ddo-char-set: 0";
			this.txtTotalCallTime.SummaryRunning = DataDynamics.ActiveReports.SummaryRunning.All;
			this.txtTotalCallTime.SummaryType = DataDynamics.ActiveReports.SummaryType.GrandTotal;
			this.txtTotalCallTime.Text = "[calltime]";
			this.txtTotalCallTime.Top = 0.02F;
			this.txtTotalCallTime.Width = 0.6770001F;
			// 
			// grpStationHeader
			// 
			this.grpStationHeader.DataField = "Station";
			this.grpStationHeader.Height = 0.25F;
			this.grpStationHeader.Name = "grpStationHeader";
			// 
			// grpStationFooter
			// 
			this.grpStationFooter.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.txtGrpRingTime,
            this.txtGrpHoldTime,
            this.txtGrpCallTime,
            this.textBox4});
			this.grpStationFooter.Height = 0.2708333F;
			this.grpStationFooter.Name = "grpStationFooter";
			this.grpStationFooter.Format += new System.EventHandler(this.grpStationFooter_Format);
			// 
			// txtGrpRingTime
			// 
			this.txtGrpRingTime.DataField = "RingTimeSecs";
			this.txtGrpRingTime.Height = 0.2F;
			this.txtGrpRingTime.Left = 5.649F;
			this.txtGrpRingTime.Name = "txtGrpRingTime";
			this.txtGrpRingTime.OutputFormat = resources.GetString("txtGrpRingTime.OutputFormat");
			this.txtGrpRingTime.Style = "font-size: 8.25pt; font-weight: bold; text-align: right; ddo-char-set: 0";
			this.txtGrpRingTime.SummaryGroup = "grpStationHeader";
			this.txtGrpRingTime.SummaryRunning = DataDynamics.ActiveReports.SummaryRunning.Group;
			this.txtGrpRingTime.SummaryType = DataDynamics.ActiveReports.SummaryType.SubTotal;
			this.txtGrpRingTime.Text = "[ringtime]";
			this.txtGrpRingTime.Top = 0F;
			this.txtGrpRingTime.Width = 0.6770001F;
			// 
			// txtGrpHoldTime
			// 
			this.txtGrpHoldTime.DataField = "HoldTimeSecs";
			this.txtGrpHoldTime.Height = 0.2F;
			this.txtGrpHoldTime.Left = 6.326F;
			this.txtGrpHoldTime.Name = "txtGrpHoldTime";
			this.txtGrpHoldTime.OutputFormat = resources.GetString("txtGrpHoldTime.OutputFormat");
			this.txtGrpHoldTime.Style = "font-size: 8.25pt; font-weight: bold; text-align: right; ddo-char-set: 0";
			this.txtGrpHoldTime.SummaryGroup = "grpStationHeader";
			this.txtGrpHoldTime.SummaryRunning = DataDynamics.ActiveReports.SummaryRunning.Group;
			this.txtGrpHoldTime.SummaryType = DataDynamics.ActiveReports.SummaryType.SubTotal;
			this.txtGrpHoldTime.Text = "[holdtime]";
			this.txtGrpHoldTime.Top = 0F;
			this.txtGrpHoldTime.Width = 0.6770001F;
			// 
			// txtGrpCallTime
			// 
			this.txtGrpCallTime.DataField = "CallTimeSecs";
			this.txtGrpCallTime.Height = 0.2F;
			this.txtGrpCallTime.Left = 7.003F;
			this.txtGrpCallTime.Name = "txtGrpCallTime";
			this.txtGrpCallTime.OutputFormat = resources.GetString("txtGrpCallTime.OutputFormat");
			this.txtGrpCallTime.Style = "font-size: 8.25pt; font-weight: bold; text-align: right; ddo-char-set: 0";
			this.txtGrpCallTime.SummaryGroup = "grpStationHeader";
			this.txtGrpCallTime.SummaryRunning = DataDynamics.ActiveReports.SummaryRunning.Group;
			this.txtGrpCallTime.SummaryType = DataDynamics.ActiveReports.SummaryType.SubTotal;
			this.txtGrpCallTime.Text = "[calltime]";
			this.txtGrpCallTime.Top = 0F;
			this.txtGrpCallTime.Width = 0.6770001F;
			// 
			// textBox4
			// 
			this.textBox4.DataField = "Station";
			this.textBox4.Height = 0.2F;
			this.textBox4.Left = 0.105F;
			this.textBox4.Name = "textBox4";
			this.textBox4.Style = "font-size: 8.25pt; font-weight: bold; ddo-char-set: 0";
			this.textBox4.Text = "[station]";
			this.textBox4.Top = 0F;
			this.textBox4.Width = 0.594F;
			// 
			// line1
			// 
			this.line1.Height = 0F;
			this.line1.Left = 0.105F;
			this.line1.LineWeight = 1F;
			this.line1.Name = "line1";
			this.line1.Top = 0F;
			this.line1.Width = 7.572083F;
			this.line1.X1 = 0.105F;
			this.line1.X2 = 7.677083F;
			this.line1.Y1 = 0F;
			this.line1.Y2 = 0F;
			// 
			// CallSummaryByStation
			// 
			this.MasterReport = false;
			this.PageSettings.Margins.Left = 0.25F;
			this.PageSettings.Margins.Right = 0.25F;
			this.PageSettings.PaperHeight = 11F;
			this.PageSettings.PaperWidth = 8.5F;
			this.PrintWidth = 7.6875F;
            this.Sections.Add(this.reportHeader1);
            this.Sections.Add(this.pageHeader);
            this.Sections.Add(this.grpStationHeader);
            this.Sections.Add(this.detail);
            this.Sections.Add(this.grpStationFooter);
            this.Sections.Add(this.pageFooter);
            this.Sections.Add(this.reportFooter1);
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-family: Arial; font-style: normal; text-decoration: none; font-weight: normal; font" +
                        "-size: 10pt; color: Black", "Normal"));
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-size: 16pt; font-weight: bold", "Heading1", "Normal"));
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-family: Times New Roman; font-size: 14pt; font-weight: bold; font-style: " +
                        "italic", "Heading2", "Normal"));
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-size: 13pt; font-weight: bold", "Heading3", "Normal"));
            this.FetchData += new DataDynamics.ActiveReports.ActiveReport.FetchEventHandler(this.CallSummaryByStation_FetchData);
            this.DataInitialize += new System.EventHandler(this.CallSummaryByStation_DataInitialize);
            ((System.ComponentModel.ISupportInitialize)(this.lblStation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblLine)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblCallDateTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblNumberCalled)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblNumberCalling)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblRingTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblHoldTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblCallTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtStation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtLine)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtCallDateTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtNumberCalled)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtNumberCalling)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtRingTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtHoldTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtCallTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblCopyright)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblHeader)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblReportPrintedHeader)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblReportPrinted)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtTotalRingTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtTotalHoldTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtTotalCallTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtGrpRingTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtGrpHoldTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtGrpCallTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBox4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();

		}
		
		#endregion
	}
}
