/*
 * Main window of a call-logging tool. It keeps the chosen database and log folder in a shared
 * settings object, feeds log files through call parsers into that database, and shows totals and
 * reports built from the stored calls. frmMain_Load copies the settings into mLogPath, mDatabase
 * and mDatabaseType, runs the setup wizard when CheckSettings fails, then fills the home tab.
 * After that, each tab switch goes through tabMain_SelectedIndexChanged, which refreshes or
 * enables that tab's controls. Unset locations are held as the literal "n/a", and most handlers
 * test for it before touching the database. Each database use takes a connection from
 * ConnectionPool and closes it afterwards.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using BCMCallLogger.Classes;
using BCMCallLogger.Reports;
using BCMCallLogger.Forms;

namespace BCMCallLogger
{
	/// <summary>
	/// The creator must assign appSettings before the form loads, since frmMain_Load reads it at
	/// once.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuStrip mnuMain;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.TabControl tabMain;
		private System.Windows.Forms.TabPage tabPageHome;
		private System.Windows.Forms.TabPage tabPageReporting;
		private System.Windows.Forms.TabPage tabPageCallData;
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.GroupBox grpStats;
		private System.Windows.Forms.GroupBox grpDBOptions;
		private System.Windows.Forms.Label lblTotalTimeInValue;
		private System.Windows.Forms.Label lblTotalMinsIn;
		private System.Windows.Forms.Label lblTotalTimeOutValue;
		private System.Windows.Forms.Label lblTotalMinsOut;
		private System.Windows.Forms.Label lblNumFilesValue;
		private System.Windows.Forms.Label lblNumDays;
		private System.Windows.Forms.Label lblNumCallsValue;
		private System.Windows.Forms.Label lblNumCalls;
		private System.Windows.Forms.Label lblLogLocValue;
		private System.Windows.Forms.Label lblLogLocation;
		private System.Windows.Forms.Label lblDBLocValue;
		private System.Windows.Forms.Label lblDBLocation;
		private System.Windows.Forms.TabPage tabPageSettings;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button cmdSetLogLocation;
		private System.Windows.Forms.Button cmdOpenDB;
		private System.Windows.Forms.Label lblLogLocationValue;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblDBLocationValue;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button cmdCreateDB;
		private System.Windows.Forms.OpenFileDialog ofdDatabase;
		private System.Windows.Forms.FolderBrowserDialog fldLogLocation;
		private System.Windows.Forms.Panel pnlWarning;
		private System.Windows.Forms.Label lblWarning;
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.ToolStripMenuItem mnuFile;
		private System.Windows.Forms.ToolStripMenuItem mnuFileExit;
		private System.Windows.Forms.ToolStripMenuItem mnuHelp;
		private System.Windows.Forms.ToolStripMenuItem mnuHelpAbout;
		private System.Windows.Forms.GroupBox grpProcessIndividualFile;
		private System.Windows.Forms.Button cmdProcessFile;
		private System.Windows.Forms.Button cmdSelectFileToProcess;
		private System.Windows.Forms.TextBox txtFileToProcess;
		private System.Windows.Forms.GroupBox grpProcessBatch;
		private System.Windows.Forms.ProgressBar progProcessing;
		private System.Windows.Forms.CheckedListBox clistFilesToProcess;
		private System.Windows.Forms.Button cmdProcessSelected;
		private System.Windows.Forms.GroupBox grpReporting;
		private System.Windows.Forms.GroupBox grpReportTimePeriod;
		private System.Windows.Forms.RadioButton radPeriodAll;
		private System.Windows.Forms.GroupBox grpReportCallTypes;
		private System.Windows.Forms.DateTimePicker dtpTo;
		private System.Windows.Forms.Label lblBetweenAnd;
		private System.Windows.Forms.DateTimePicker dtpFrom;
		private System.Windows.Forms.RadioButton radPeriodBetween;
		private System.Windows.Forms.RadioButton radPeriodMonth;
		private System.Windows.Forms.CheckBox chkCallFilterIncomingTransferred;
		private System.Windows.Forms.RadioButton radCallFilterOutgoing;
		private System.Windows.Forms.RadioButton radCallFilterIncoming;
		private System.Windows.Forms.RadioButton radCallFilterAll;
		private System.Windows.Forms.Button cmdReport;
		private SaveFileDialog saveDatabase;
		private Button cmdAdvanced;
		private ComboBox cmbAdvancedReport;
		private Panel pnlIndividualProcessType;
		private Label lblLogFormat;
		private RadioButton radSL1;
		private RadioButton radNorstarRealTime;
		private RadioButton radNorstarAll;
		private PictureBox pictureBox1;
		private GroupBox grpLicensing;
		private TextBox txtLicenseCode;
		private Label lblLicenseCodeHeader;
		private TextBox txtLicensee;
		private Label lblLicensedToHeader;
		private Button cmdChangeLicense;
		private Button cmdUpdateLicense;
		private Button cmdCancelLicenseUpdate;
		private LinkLabel linkGetLicense;
		private Label lblChooseReport;
		private RadioButton radAutoFormat;
		private Panel pnlDateFormat;
		private RadioButton radDateFormatUS;
		private Label lblDateFormat;
		private RadioButton radDateFormatUK;
		private RadioButton radDateFormatAuto;
		private BackgroundWorker workerCheckin;
		private Button cmdAdvancedDatabase;

		/// <summary>
		/// Working copies of the log folder, database location and database type. They are read
		/// from appSettings on load and updated together with it whenever a setting changes; "n/a"
		/// marks an unset value.
		/// </summary>
		protected String mLogPath;
		protected String mDatabase;
		protected String mDatabaseType;

		// settings as stored in the config file
		public BCMCallLogger.Classes.Settings appSettings;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMain));
			this.mnuMain = new MenuStrip();
			this.mnuFile = new ToolStripMenuItem();
			this.mnuFileExit = new ToolStripMenuItem();
			this.mnuHelp = new ToolStripMenuItem();
			this.mnuHelpAbout = new ToolStripMenuItem();
			this.fileToolStripMenuItem = new ToolStripMenuItem();
			this.exitToolStripMenuItem = new ToolStripMenuItem();
			this.helpToolStripMenuItem = new ToolStripMenuItem();
			this.aboutToolStripMenuItem = new ToolStripMenuItem();
			this.tabMain = new TabControl();
			this.tabPageHome = new System.Windows.Forms.TabPage();
			this.pictureBox1 = new PictureBox();
			this.pnlWarning = new Panel();
			this.lblWarning = new Label();
			this.picIcon = new PictureBox();
			this.grpDBOptions = new GroupBox();
			this.lblLogLocValue = new Label();
			this.lblLogLocation = new Label();
			this.lblDBLocValue = new Label();
			this.lblDBLocation = new Label();
			this.grpStats = new GroupBox();
			this.lblTotalTimeInValue = new Label();
			this.lblTotalMinsIn = new Label();
			this.lblTotalTimeOutValue = new Label();
			this.lblTotalMinsOut = new Label();
			this.lblNumFilesValue = new Label();
			this.lblNumDays = new Label();
			this.lblNumCallsValue = new Label();
			this.lblNumCalls = new Label();
			this.lblWelcome = new Label();
			this.tabPageReporting = new System.Windows.Forms.TabPage();
			this.grpReporting = new GroupBox();
			this.lblChooseReport = new Label();
			this.cmbAdvancedReport = new ComboBox();
			this.cmdAdvanced = new Button();
			this.cmdReport = new Button();
			this.grpReportCallTypes = new GroupBox();
			this.chkCallFilterIncomingTransferred = new CheckBox();
			this.radCallFilterOutgoing = new RadioButton();
			this.radCallFilterIncoming = new RadioButton();
			this.radCallFilterAll = new RadioButton();
			this.grpReportTimePeriod = new GroupBox();
			this.dtpTo = new DateTimePicker();
			this.lblBetweenAnd = new Label();
			this.dtpFrom = new DateTimePicker();
			this.radPeriodBetween = new RadioButton();
			this.radPeriodMonth = new RadioButton();
			this.radPeriodAll = new RadioButton();
			this.tabPageCallData = new System.Windows.Forms.TabPage();
			this.grpProcessBatch = new GroupBox();
			this.cmdProcessSelected = new Button();
			this.progProcessing = new ProgressBar();
			this.clistFilesToProcess = new CheckedListBox();
			this.grpProcessIndividualFile = new GroupBox();
			this.pnlDateFormat = new Panel();
			this.radDateFormatAuto = new RadioButton();
			this.radDateFormatUS = new RadioButton();
			this.lblDateFormat = new Label();
			this.radDateFormatUK = new RadioButton();
			this.pnlIndividualProcessType = new Panel();
			this.radAutoFormat = new RadioButton();
			this.lblLogFormat = new Label();
			this.radSL1 = new RadioButton();
			this.radNorstarRealTime = new RadioButton();
			this.radNorstarAll = new RadioButton();
			this.cmdProcessFile = new Button();
			this.cmdSelectFileToProcess = new Button();
			this.txtFileToProcess = new TextBox();
			this.tabPageSettings = new TabPage();
			this.grpLicensing = new GroupBox();
			this.linkGetLicense = new LinkLabel();
			this.cmdCancelLicenseUpdate = new Button();
			this.cmdUpdateLicense = new Button();
			this.cmdChangeLicense = new Button();
			this.txtLicenseCode = new TextBox();
			this.lblLicenseCodeHeader = new Label();
			this.txtLicensee = new TextBox();
			this.lblLicensedToHeader = new Label();
			this.groupBox1 = new GroupBox();
			this.cmdAdvancedDatabase = new Button();
			this.cmdCreateDB = new Button();
			this.cmdSetLogLocation = new Button();
			this.cmdOpenDB = new Button();
			this.lblLogLocationValue = new Label();
			this.label3 = new Label();
			this.lblDBLocationValue = new Label();
			this.label5 = new Label();
			this.ofdDatabase = new OpenFileDialog();
			this.fldLogLocation = new FolderBrowserDialog();
			this.saveDatabase = new SaveFileDialog();
			this.workerCheckin = new BackgroundWorker();
			this.mnuMain.SuspendLayout();
			this.tabMain.SuspendLayout();
			this.tabPageHome.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.pnlWarning.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
			this.grpDBOptions.SuspendLayout();
			this.grpStats.SuspendLayout();
			this.tabPageReporting.SuspendLayout();
			this.grpReporting.SuspendLayout();
			this.grpReportCallTypes.SuspendLayout();
			this.grpReportTimePeriod.SuspendLayout();
			this.tabPageCallData.SuspendLayout();
			this.grpProcessBatch.SuspendLayout();
			this.grpProcessIndividualFile.SuspendLayout();
			this.pnlDateFormat.SuspendLayout();
			this.pnlIndividualProcessType.SuspendLayout();
			this.tabPageSettings.SuspendLayout();
			this.grpLicensing.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuHelp});
			this.mnuMain.Location = new System.Drawing.Point(0, 0);
			this.mnuMain.Name = "mnuMain";
			this.mnuMain.Size = new System.Drawing.Size(478, 24);
			this.mnuMain.TabIndex = 0;
			this.mnuMain.Text = "menuStrip1";
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFileExit});
			this.mnuFile.Name = "mnuFile";
			this.mnuFile.Size = new System.Drawing.Size(37, 20);
			this.mnuFile.Text = "&File";
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Name = "mnuFileExit";
			this.mnuFileExit.Size = new System.Drawing.Size(92, 22);
			this.mnuFileExit.Text = "E&xit";
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelpAbout});
			this.mnuHelp.Name = "mnuHelp";
			this.mnuHelp.Size = new System.Drawing.Size(44, 20);
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Name = "mnuHelpAbout";
			this.mnuHelpAbout.Size = new System.Drawing.Size(107, 22);
			this.mnuHelpAbout.Text = "&About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.aboutToolStripMenuItem.Text = "A&bout";
			// 
			// tabMain
			// 
			this.tabMain.Controls.Add(this.tabPageHome);
			this.tabMain.Controls.Add(this.tabPageReporting);
			this.tabMain.Controls.Add(this.tabPageCallData);
			this.tabMain.Controls.Add(this.tabPageSettings);
			this.tabMain.Location = new System.Drawing.Point(0, 27);
			this.tabMain.Name = "tabMain";
			this.tabMain.SelectedIndex = 0;
			this.tabMain.Size = new System.Drawing.Size(477, 356);
			this.tabMain.TabIndex = 1;
			this.tabMain.SelectedIndexChanged += new System.EventHandler(this.tabMain_SelectedIndexChanged);
			// 
			// tabPageHome
			// 
			this.tabPageHome.Controls.Add(this.pictureBox1);
			this.tabPageHome.Controls.Add(this.pnlWarning);
			this.tabPageHome.Controls.Add(this.grpDBOptions);
			this.tabPageHome.Controls.Add(this.grpStats);
			this.tabPageHome.Controls.Add(this.lblWelcome);
			this.tabPageHome.Location = new System.Drawing.Point(4, 22);
			this.tabPageHome.Name = "tabPageHome";
			this.tabPageHome.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageHome.Size = new System.Drawing.Size(469, 330);
			this.tabPageHome.TabIndex = 0;
			this.tabPageHome.Text = "Home";
			this.tabPageHome.UseVisualStyleBackColor = true;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::BCMCallLogger.Properties.Resources.zallarex_logo;
			this.pictureBox1.Location = new System.Drawing.Point(311, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(147, 34);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// pnlWarning
			// 
			this.pnlWarning.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
			this.pnlWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlWarning.Controls.Add(this.lblWarning);
			this.pnlWarning.Controls.Add(this.picIcon);
			this.pnlWarning.Location = new System.Drawing.Point(10, 41);
			this.pnlWarning.Name = "pnlWarning";
			this.pnlWarning.Size = new System.Drawing.Size(448, 19);
			this.pnlWarning.TabIndex = 3;
			this.pnlWarning.Visible = false;
			// 
			// lblWarning
			// 
			this.lblWarning.AutoSize = true;
			this.lblWarning.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWarning.Location = new System.Drawing.Point(23, 3);
			this.lblWarning.Name = "lblWarning";
			this.lblWarning.Size = new System.Drawing.Size(383, 12);
			this.lblWarning.TabIndex = 1;
			this.lblWarning.Text = "No database has been selected. You must choose or create a database before contin" +
    "uing.";
			this.lblWarning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// picIcon
			// 
			this.picIcon.Dock = System.Windows.Forms.DockStyle.Left;
			this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
			this.picIcon.InitialImage = global::BCMCallLogger.Properties.Resources.Exclamation;
			this.picIcon.Location = new System.Drawing.Point(0, 0);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(20, 17);
			this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.picIcon.TabIndex = 0;
			this.picIcon.TabStop = false;
			// 
			// grpDBOptions
			// 
			this.grpDBOptions.Controls.Add(this.lblLogLocValue);
			this.grpDBOptions.Controls.Add(this.lblLogLocation);
			this.grpDBOptions.Controls.Add(this.lblDBLocValue);
			this.grpDBOptions.Controls.Add(this.lblDBLocation);
			this.grpDBOptions.Location = new System.Drawing.Point(10, 70);
			this.grpDBOptions.Name = "grpDBOptions";
			this.grpDBOptions.Size = new System.Drawing.Size(448, 119);
			this.grpDBOptions.TabIndex = 2;
			this.grpDBOptions.TabStop = false;
			this.grpDBOptions.Text = "Settings";
			// 
			// lblLogLocValue
			// 
			this.lblLogLocValue.AutoSize = true;
			this.lblLogLocValue.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLogLocValue.Location = new System.Drawing.Point(6, 91);
			this.lblLogLocValue.Name = "lblLogLocValue";
			this.lblLogLocValue.Size = new System.Drawing.Size(27, 14);
			this.lblLogLocValue.TabIndex = 9;
			this.lblLogLocValue.Text = "[loc]";
			this.lblLogLocValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLogLocation
			// 
			this.lblLogLocation.AutoSize = true;
			this.lblLogLocation.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLogLocation.Location = new System.Drawing.Point(6, 66);
			this.lblLogLocation.Name = "lblLogLocation";
			this.lblLogLocation.Size = new System.Drawing.Size(160, 16);
			this.lblLogLocation.TabIndex = 8;
			this.lblLogLocation.Text = "BCM Log File Location :";
			// 
			// lblDBLocValue
			// 
			this.lblDBLocValue.AutoSize = true;
			this.lblDBLocValue.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDBLocValue.Location = new System.Drawing.Point(6, 41);
			this.lblDBLocValue.Name = "lblDBLocValue";
			this.lblDBLocValue.Size = new System.Drawing.Size(27, 14);
			this.lblDBLocValue.TabIndex = 7;
			this.lblDBLocValue.Text = "[loc]";
			this.lblDBLocValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblDBLocation
			// 
			this.lblDBLocation.AutoSize = true;
			this.lblDBLocation.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDBLocation.Location = new System.Drawing.Point(6, 16);
			this.lblDBLocation.Name = "lblDBLocation";
			this.lblDBLocation.Size = new System.Drawing.Size(134, 16);
			this.lblDBLocation.TabIndex = 6;
			this.lblDBLocation.Text = "Database Location :";
			// 
			// grpStats
			// 
			this.grpStats.Controls.Add(this.lblTotalTimeInValue);
			this.grpStats.Controls.Add(this.lblTotalMinsIn);
			this.grpStats.Controls.Add(this.lblTotalTimeOutValue);
			this.grpStats.Controls.Add(this.lblTotalMinsOut);
			this.grpStats.Controls.Add(this.lblNumFilesValue);
			this.grpStats.Controls.Add(this.lblNumDays);
			this.grpStats.Controls.Add(this.lblNumCallsValue);
			this.grpStats.Controls.Add(this.lblNumCalls);
			this.grpStats.Location = new System.Drawing.Point(10, 195);
			this.grpStats.Name = "grpStats";
			this.grpStats.Size = new System.Drawing.Size(449, 124);
			this.grpStats.TabIndex = 1;
			this.grpStats.TabStop = false;
			this.grpStats.Text = "Quick Stats";
			// 
			// lblTotalTimeInValue
			// 
			this.lblTotalTimeInValue.AutoSize = true;
			this.lblTotalTimeInValue.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTotalTimeInValue.Location = new System.Drawing.Point(261, 91);
			this.lblTotalTimeInValue.Name = "lblTotalTimeInValue";
			this.lblTotalTimeInValue.Size = new System.Drawing.Size(26, 16);
			this.lblTotalTimeInValue.TabIndex = 10;
			this.lblTotalTimeInValue.Text = "n/a";
			// 
			// lblTotalMinsIn
			// 
			this.lblTotalMinsIn.AutoSize = true;
			this.lblTotalMinsIn.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTotalMinsIn.Location = new System.Drawing.Point(50, 91);
			this.lblTotalMinsIn.Name = "lblTotalMinsIn";
			this.lblTotalMinsIn.Size = new System.Drawing.Size(146, 16);
			this.lblTotalMinsIn.TabIndex = 9;
			this.lblTotalMinsIn.Text = "Total Time Incoming :";
			// 
			// lblTotalTimeOutValue
			// 
			this.lblTotalTimeOutValue.AutoSize = true;
			this.lblTotalTimeOutValue.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTotalTimeOutValue.Location = new System.Drawing.Point(261, 66);
			this.lblTotalTimeOutValue.Name = "lblTotalTimeOutValue";
			this.lblTotalTimeOutValue.Size = new System.Drawing.Size(26, 16);
			this.lblTotalTimeOutValue.TabIndex = 8;
			this.lblTotalTimeOutValue.Text = "n/a";
			// 
			// lblTotalMinsOut
			// 
			this.lblTotalMinsOut.AutoSize = true;
			this.lblTotalMinsOut.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTotalMinsOut.Location = new System.Drawing.Point(50, 66);
			this.lblTotalMinsOut.Name = "lblTotalMinsOut";
			this.lblTotalMinsOut.Size = new System.Drawing.Size(145, 16);
			this.lblTotalMinsOut.TabIndex = 7;
			this.lblTotalMinsOut.Text = "Total Time Outgoing :";
			// 
			// lblNumFilesValue
			// 
			this.lblNumFilesValue.AutoSize = true;
			this.lblNumFilesValue.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblNumFilesValue.Location = new System.Drawing.Point(261, 41);
			this.lblNumFilesValue.Name = "lblNumFilesValue";
			this.lblNumFilesValue.Size = new System.Drawing.Size(26, 16);
			this.lblNumFilesValue.TabIndex = 6;
			this.lblNumFilesValue.Text = "n/a";
			// 
			// lblNumDays
			// 
			this.lblNumDays.AutoSize = true;
			this.lblNumDays.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblNumDays.Location = new System.Drawing.Point(50, 41);
			this.lblNumDays.Name = "lblNumDays";
			this.lblNumDays.Size = new System.Drawing.Size(199, 16);
			this.lblNumDays.TabIndex = 5;
			this.lblNumDays.Text = "Total Number of Files Parsed :";
			// 
			// lblNumCallsValue
			// 
			this.lblNumCallsValue.AutoSize = true;
			this.lblNumCallsValue.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblNumCallsValue.Location = new System.Drawing.Point(261, 16);
			this.lblNumCallsValue.Name = "lblNumCallsValue";
			this.lblNumCallsValue.Size = new System.Drawing.Size(26, 16);
			this.lblNumCallsValue.TabIndex = 4;
			this.lblNumCallsValue.Text = "n/a";
			// 
			// lblNumCalls
			// 
			this.lblNumCalls.AutoSize = true;
			this.lblNumCalls.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblNumCalls.Location = new System.Drawing.Point(50, 16);
			this.lblNumCalls.Name = "lblNumCalls";
			this.lblNumCalls.Size = new System.Drawing.Size(204, 16);
			this.lblNumCalls.TabIndex = 3;
			this.lblNumCalls.Text = "Total Number of Calls Logged :";
			// 
			// lblWelcome
			// 
			this.lblWelcome.AutoSize = true;
			this.lblWelcome.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWelcome.Location = new System.Drawing.Point(6, 13);
			this.lblWelcome.Name = "lblWelcome";
			this.lblWelcome.Size = new System.Drawing.Size(178, 24);
			this.lblWelcome.TabIndex = 0;
			this.lblWelcome.Text = "BCM Call Logger";
			// 
			// tabPageReporting
			// 
			this.tabPageReporting.Controls.Add(this.grpReporting);
			this.tabPageReporting.Location = new System.Drawing.Point(4, 22);
			this.tabPageReporting.Name = "tabPageReporting";
			this.tabPageReporting.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageReporting.Size = new System.Drawing.Size(469, 330);
			this.tabPageReporting.TabIndex = 1;
			this.tabPageReporting.Text = "Reporting";
			this.tabPageReporting.UseVisualStyleBackColor = true;
			// 
			// grpReporting
			// 
			this.grpReporting.Controls.Add(this.lblChooseReport);
			this.grpReporting.Controls.Add(this.cmbAdvancedReport);
			this.grpReporting.Controls.Add(this.cmdAdvanced);
			this.grpReporting.Controls.Add(this.cmdReport);
			this.grpReporting.Controls.Add(this.grpReportCallTypes);
			this.grpReporting.Controls.Add(this.grpReportTimePeriod);
			this.grpReporting.Location = new System.Drawing.Point(8, 6);
			this.grpReporting.Name = "grpReporting";
			this.grpReporting.Size = new System.Drawing.Size(454, 313);
			this.grpReporting.TabIndex = 0;
			this.grpReporting.TabStop = false;
			this.grpReporting.Text = "Call List / Report Options";
			// 
			// lblChooseReport
			// 
			this.lblChooseReport.AutoSize = true;
			this.lblChooseReport.Location = new System.Drawing.Point(9, 282);
			this.lblChooseReport.Name = "lblChooseReport";
			this.lblChooseReport.Size = new System.Drawing.Size(78, 13);
			this.lblChooseReport.TabIndex = 5;
			this.lblChooseReport.Text = "Choose Report";
			// 
			// cmbAdvancedReport
			// 
			this.cmbAdvancedReport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAdvancedReport.FormattingEnabled = true;
			this.cmbAdvancedReport.Items.AddRange(new object[] {
            "Overview Report",
            "Extension Summary Report",
            "Line Summary Report",
            "Call Detail Report"});
			this.cmbAdvancedReport.Location = new System.Drawing.Point(93, 279);
			this.cmbAdvancedReport.Name = "cmbAdvancedReport";
			this.cmbAdvancedReport.Size = new System.Drawing.Size(139, 21);
			this.cmbAdvancedReport.TabIndex = 4;
			// 
			// cmdAdvanced
			// 
			this.cmdAdvanced.Location = new System.Drawing.Point(251, 277);
			this.cmdAdvanced.Name = "cmdAdvanced";
			this.cmdAdvanced.Size = new System.Drawing.Size(95, 23);
			this.cmdAdvanced.TabIndex = 3;
			this.cmdAdvanced.Text = "&Display Report";
			this.cmdAdvanced.UseVisualStyleBackColor = true;
			this.cmdAdvanced.Click += new System.EventHandler(this.cmdAdvanced_Click);
			// 
			// cmdReport
			// 
			this.cmdReport.Location = new System.Drawing.Point(170, 242);
			this.cmdReport.Name = "cmdReport";
			this.cmdReport.Size = new System.Drawing.Size(95, 23);
			this.cmdReport.TabIndex = 2;
			this.cmdReport.Text = "&Display Calls";
			this.cmdReport.UseVisualStyleBackColor = true;
			this.cmdReport.Click += new System.EventHandler(this.cmdReport_Click);
			// 
			// grpReportCallTypes
			// 
			this.grpReportCallTypes.Controls.Add(this.chkCallFilterIncomingTransferred);
			this.grpReportCallTypes.Controls.Add(this.radCallFilterOutgoing);
			this.grpReportCallTypes.Controls.Add(this.radCallFilterIncoming);
			this.grpReportCallTypes.Controls.Add(this.radCallFilterAll);
			this.grpReportCallTypes.Location = new System.Drawing.Point(6, 122);
			this.grpReportCallTypes.Name = "grpReportCallTypes";
			this.grpReportCallTypes.Size = new System.Drawing.Size(441, 114);
			this.grpReportCallTypes.TabIndex = 1;
			this.grpReportCallTypes.TabStop = false;
			this.grpReportCallTypes.Text = "Call Types";
			// 
			// chkCallFilterIncomingTransferred
			// 
			this.chkCallFilterIncomingTransferred.AutoSize = true;
			this.chkCallFilterIncomingTransferred.Location = new System.Drawing.Point(39, 65);
			this.chkCallFilterIncomingTransferred.Name = "chkCallFilterIncomingTransferred";
			this.chkCallFilterIncomingTransferred.Size = new System.Drawing.Size(356, 17);
			this.chkCallFilterIncomingTransferred.TabIndex = 3;
			this.chkCallFilterIncomingTransferred.Text = "Include incoming calls that have been transferred in by another station";
			this.chkCallFilterIncomingTransferred.UseVisualStyleBackColor = true;
			// 
			// radCallFilterOutgoing
			// 
			this.radCallFilterOutgoing.AutoSize = true;
			this.radCallFilterOutgoing.Location = new System.Drawing.Point(6, 88);
			this.radCallFilterOutgoing.Name = "radCallFilterOutgoing";
			this.radCallFilterOutgoing.Size = new System.Drawing.Size(92, 17);
			this.radCallFilterOutgoing.TabIndex = 2;
			this.radCallFilterOutgoing.Text = "Outgoing Only";
			this.radCallFilterOutgoing.UseVisualStyleBackColor = true;
			// 
			// radCallFilterIncoming
			// 
			this.radCallFilterIncoming.AutoSize = true;
			this.radCallFilterIncoming.Location = new System.Drawing.Point(6, 42);
			this.radCallFilterIncoming.Name = "radCallFilterIncoming";
			this.radCallFilterIncoming.Size = new System.Drawing.Size(92, 17);
			this.radCallFilterIncoming.TabIndex = 1;
			this.radCallFilterIncoming.Text = "Incoming Only";
			this.radCallFilterIncoming.UseVisualStyleBackColor = true;
			// 
			// radCallFilterAll
			// 
			this.radCallFilterAll.AutoSize = true;
			this.radCallFilterAll.Checked = true;
			this.radCallFilterAll.Location = new System.Drawing.Point(6, 19);
			this.radCallFilterAll.Name = "radCallFilterAll";
			this.radCallFilterAll.Size = new System.Drawing.Size(61, 17);
			this.radCallFilterAll.TabIndex = 0;
			this.radCallFilterAll.TabStop = true;
			this.radCallFilterAll.Text = "All Calls";
			this.radCallFilterAll.UseVisualStyleBackColor = true;
			// 
			// grpReportTimePeriod
			// 
			this.grpReportTimePeriod.Controls.Add(this.dtpTo);
			this.grpReportTimePeriod.Controls.Add(this.lblBetweenAnd);
			this.grpReportTimePeriod.Controls.Add(this.dtpFrom);
			this.grpReportTimePeriod.Controls.Add(this.radPeriodBetween);
			this.grpReportTimePeriod.Controls.Add(this.radPeriodMonth);
			this.grpReportTimePeriod.Controls.Add(this.radPeriodAll);
			this.grpReportTimePeriod.Location = new System.Drawing.Point(6, 19);
			this.grpReportTimePeriod.Name = "grpReportTimePeriod";
			this.grpReportTimePeriod.Size = new System.Drawing.Size(442, 94);
			this.grpReportTimePeriod.TabIndex = 0;
			this.grpReportTimePeriod.TabStop = false;
			this.grpReportTimePeriod.Text = "Time Period";
			// 
			// dtpTo
			// 
			this.dtpTo.Location = new System.Drawing.Point(245, 64);
			this.dtpTo.Name = "dtpTo";
			this.dtpTo.Size = new System.Drawing.Size(124, 20);
			this.dtpTo.TabIndex = 5;
			this.dtpTo.ValueChanged += new System.EventHandler(this.dtpTo_ValueChanged);
			// 
			// lblBetweenAnd
			// 
			this.lblBetweenAnd.AutoSize = true;
			this.lblBetweenAnd.Location = new System.Drawing.Point(214, 68);
			this.lblBetweenAnd.Name = "lblBetweenAnd";
			this.lblBetweenAnd.Size = new System.Drawing.Size(25, 13);
			this.lblBetweenAnd.TabIndex = 4;
			this.lblBetweenAnd.Text = "and";
			// 
			// dtpFrom
			// 
			this.dtpFrom.Location = new System.Drawing.Point(84, 64);
			this.dtpFrom.Name = "dtpFrom";
			this.dtpFrom.Size = new System.Drawing.Size(124, 20);
			this.dtpFrom.TabIndex = 3;
			this.dtpFrom.ValueChanged += new System.EventHandler(this.dtpFrom_ValueChanged);
			// 
			// radPeriodBetween
			// 
			this.radPeriodBetween.AutoSize = true;
			this.radPeriodBetween.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radPeriodBetween.Location = new System.Drawing.Point(6, 65);
			this.radPeriodBetween.Name = "radPeriodBetween";
			this.radPeriodBetween.Size = new System.Drawing.Size(67, 17);
			this.radPeriodBetween.TabIndex = 2;
			this.radPeriodBetween.Text = "Between";
			this.radPeriodBetween.UseVisualStyleBackColor = true;
			// 
			// radPeriodMonth
			// 
			this.radPeriodMonth.AutoSize = true;
			this.radPeriodMonth.Checked = true;
			this.radPeriodMonth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radPeriodMonth.Location = new System.Drawing.Point(6, 42);
			this.radPeriodMonth.Name = "radPeriodMonth";
			this.radPeriodMonth.Size = new System.Drawing.Size(85, 17);
			this.radPeriodMonth.TabIndex = 1;
			this.radPeriodMonth.TabStop = true;
			this.radPeriodMonth.Text = "Last 30 days";
			this.radPeriodMonth.UseVisualStyleBackColor = true;
			// 
			// radPeriodAll
			// 
			this.radPeriodAll.AutoSize = true;
			this.radPeriodAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radPeriodAll.Location = new System.Drawing.Point(6, 19);
			this.radPeriodAll.Name = "radPeriodAll";
			this.radPeriodAll.Size = new System.Drawing.Size(113, 17);
			this.radPeriodAll.TabIndex = 0;
			this.radPeriodAll.Text = "All Available Dates";
			this.radPeriodAll.UseVisualStyleBackColor = true;
			// 
			// tabPageCallData
			// 
			this.tabPageCallData.Controls.Add(this.grpProcessBatch);
			this.tabPageCallData.Controls.Add(this.grpProcessIndividualFile);
			this.tabPageCallData.Location = new System.Drawing.Point(4, 22);
			this.tabPageCallData.Name = "tabPageCallData";
			this.tabPageCallData.Size = new System.Drawing.Size(469, 330);
			this.tabPageCallData.TabIndex = 2;
			this.tabPageCallData.Text = "Process Call Data";
			this.tabPageCallData.UseVisualStyleBackColor = true;
			// 
			// grpProcessBatch
			// 
			this.grpProcessBatch.Controls.Add(this.cmdProcessSelected);
			this.grpProcessBatch.Controls.Add(this.progProcessing);
			this.grpProcessBatch.Controls.Add(this.clistFilesToProcess);
			this.grpProcessBatch.Location = new System.Drawing.Point(8, 11);
			this.grpProcessBatch.Name = "grpProcessBatch";
			this.grpProcessBatch.Size = new System.Drawing.Size(445, 200);
			this.grpProcessBatch.TabIndex = 1;
			this.grpProcessBatch.TabStop = false;
			this.grpProcessBatch.Text = "Process Log Files Automatically";
			// 
			// cmdProcessSelected
			// 
			this.cmdProcessSelected.Location = new System.Drawing.Point(169, 137);
			this.cmdProcessSelected.Name = "cmdProcessSelected";
			this.cmdProcessSelected.Size = new System.Drawing.Size(115, 22);
			this.cmdProcessSelected.TabIndex = 2;
			this.cmdProcessSelected.Text = "Process &Selected";
			this.cmdProcessSelected.UseVisualStyleBackColor = true;
			this.cmdProcessSelected.Click += new System.EventHandler(this.cmdProcessSelected_Click);
			// 
			// progProcessing
			// 
			this.progProcessing.Location = new System.Drawing.Point(7, 165);
			this.progProcessing.Name = "progProcessing";
			this.progProcessing.Size = new System.Drawing.Size(433, 21);
			this.progProcessing.TabIndex = 1;
			// 
			// clistFilesToProcess
			// 
			this.clistFilesToProcess.FormattingEnabled = true;
			this.clistFilesToProcess.Location = new System.Drawing.Point(6, 22);
			this.clistFilesToProcess.Name = "clistFilesToProcess";
			this.clistFilesToProcess.Size = new System.Drawing.Size(433, 109);
			this.clistFilesToProcess.TabIndex = 0;
			// 
			// grpProcessIndividualFile
			// 
			this.grpProcessIndividualFile.Controls.Add(this.pnlDateFormat);
			this.grpProcessIndividualFile.Controls.Add(this.pnlIndividualProcessType);
			this.grpProcessIndividualFile.Controls.Add(this.cmdProcessFile);
			this.grpProcessIndividualFile.Controls.Add(this.cmdSelectFileToProcess);
			this.grpProcessIndividualFile.Controls.Add(this.txtFileToProcess);
			this.grpProcessIndividualFile.Location = new System.Drawing.Point(8, 217);
			this.grpProcessIndividualFile.Name = "grpProcessIndividualFile";
			this.grpProcessIndividualFile.Size = new System.Drawing.Size(446, 102);
			this.grpProcessIndividualFile.TabIndex = 0;
			this.grpProcessIndividualFile.TabStop = false;
			this.grpProcessIndividualFile.Text = "Process Individual File";
			// 
			// pnlDateFormat
			// 
			this.pnlDateFormat.Controls.Add(this.radDateFormatAuto);
			this.pnlDateFormat.Controls.Add(this.radDateFormatUS);
			this.pnlDateFormat.Controls.Add(this.lblDateFormat);
			this.pnlDateFormat.Controls.Add(this.radDateFormatUK);
			this.pnlDateFormat.Location = new System.Drawing.Point(6, 73);
			this.pnlDateFormat.Name = "pnlDateFormat";
			this.pnlDateFormat.Size = new System.Drawing.Size(433, 29);
			this.pnlDateFormat.TabIndex = 4;
			// 
			// radDateFormatAuto
			// 
			this.radDateFormatAuto.AutoSize = true;
			this.radDateFormatAuto.Checked = true;
			this.radDateFormatAuto.Location = new System.Drawing.Point(88, 7);
			this.radDateFormatAuto.Name = "radDateFormatAuto";
			this.radDateFormatAuto.Size = new System.Drawing.Size(47, 17);
			this.radDateFormatAuto.TabIndex = 5;
			this.radDateFormatAuto.TabStop = true;
			this.radDateFormatAuto.Text = "Auto";
			this.radDateFormatAuto.UseVisualStyleBackColor = true;
			// 
			// radDateFormatUS
			// 
			this.radDateFormatUS.AutoSize = true;
			this.radDateFormatUS.Location = new System.Drawing.Point(142, 7);
			this.radDateFormatUS.Name = "radDateFormatUS";
			this.radDateFormatUS.Size = new System.Drawing.Size(107, 17);
			this.radDateFormatUS.TabIndex = 4;
			this.radDateFormatUS.Text = "US (mm/dd/yyyy)";
			this.radDateFormatUS.UseVisualStyleBackColor = true;
			// 
			// lblDateFormat
			// 
			this.lblDateFormat.AutoSize = true;
			this.lblDateFormat.Location = new System.Drawing.Point(3, 9);
			this.lblDateFormat.Name = "lblDateFormat";
			this.lblDateFormat.Size = new System.Drawing.Size(65, 13);
			this.lblDateFormat.TabIndex = 3;
			this.lblDateFormat.Text = "Date Format";
			// 
			// radDateFormatUK
			// 
			this.radDateFormatUK.AutoSize = true;
			this.radDateFormatUK.Location = new System.Drawing.Point(256, 6);
			this.radDateFormatUK.Name = "radDateFormatUK";
			this.radDateFormatUK.Size = new System.Drawing.Size(107, 17);
			this.radDateFormatUK.TabIndex = 0;
			this.radDateFormatUK.Text = "UK (dd/mm/yyyy)";
			this.radDateFormatUK.UseVisualStyleBackColor = true;
			// 
			// pnlIndividualProcessType
			// 
			this.pnlIndividualProcessType.Controls.Add(this.radAutoFormat);
			this.pnlIndividualProcessType.Controls.Add(this.lblLogFormat);
			this.pnlIndividualProcessType.Controls.Add(this.radSL1);
			this.pnlIndividualProcessType.Controls.Add(this.radNorstarRealTime);
			this.pnlIndividualProcessType.Controls.Add(this.radNorstarAll);
			this.pnlIndividualProcessType.Location = new System.Drawing.Point(6, 46);
			this.pnlIndividualProcessType.Name = "pnlIndividualProcessType";
			this.pnlIndividualProcessType.Size = new System.Drawing.Size(433, 29);
			this.pnlIndividualProcessType.TabIndex = 3;
			// 
			// radAutoFormat
			// 
			this.radAutoFormat.AutoSize = true;
			this.radAutoFormat.Checked = true;
			this.radAutoFormat.Location = new System.Drawing.Point(88, 7);
			this.radAutoFormat.Name = "radAutoFormat";
			this.radAutoFormat.Size = new System.Drawing.Size(47, 17);
			this.radAutoFormat.TabIndex = 4;
			this.radAutoFormat.TabStop = true;
			this.radAutoFormat.Text = "Auto";
			this.radAutoFormat.UseVisualStyleBackColor = true;
			// 
			// lblLogFormat
			// 
			this.lblLogFormat.AutoSize = true;
			this.lblLogFormat.Location = new System.Drawing.Point(3, 9);
			this.lblLogFormat.Name = "lblLogFormat";
			this.lblLogFormat.Size = new System.Drawing.Size(79, 13);
			this.lblLogFormat.TabIndex = 3;
			this.lblLogFormat.Text = "Log File Format";
			// 
			// radSL1
			// 
			this.radSL1.AutoSize = true;
			this.radSL1.Location = new System.Drawing.Point(372, 7);
			this.radSL1.Name = "radSL1";
			this.radSL1.Size = new System.Drawing.Size(47, 17);
			this.radSL1.TabIndex = 2;
			this.radSL1.Text = "SL-1";
			this.radSL1.UseVisualStyleBackColor = true;
			this.radSL1.CheckedChanged += new System.EventHandler(this.radSL1_CheckedChanged);
			// 
			// radNorstarRealTime
			// 
			this.radNorstarRealTime.AutoSize = true;
			this.radNorstarRealTime.Location = new System.Drawing.Point(256, 7);
			this.radNorstarRealTime.Name = "radNorstarRealTime";
			this.radNorstarRealTime.Size = new System.Drawing.Size(110, 17);
			this.radNorstarRealTime.TabIndex = 1;
			this.radNorstarRealTime.Text = "Norstar Real Time";
			this.radNorstarRealTime.UseVisualStyleBackColor = true;
			this.radNorstarRealTime.CheckedChanged += new System.EventHandler(this.radNorstarRealTime_CheckedChanged);
			// 
			// radNorstarAll
			// 
			this.radNorstarAll.AutoSize = true;
			this.radNorstarAll.Location = new System.Drawing.Point(142, 7);
			this.radNorstarAll.Name = "radNorstarAll";
			this.radNorstarAll.Size = new System.Drawing.Size(108, 17);
			this.radNorstarAll.TabIndex = 0;
			this.radNorstarAll.Text = "Norstar All / CLID";
			this.radNorstarAll.UseVisualStyleBackColor = true;
			// 
			// cmdProcessFile
			// 
			this.cmdProcessFile.Enabled = false;
			this.cmdProcessFile.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cmdProcessFile.Location = new System.Drawing.Point(358, 19);
			this.cmdProcessFile.Name = "cmdProcessFile";
			this.cmdProcessFile.Size = new System.Drawing.Size(82, 20);
			this.cmdProcessFile.TabIndex = 2;
			this.cmdProcessFile.Text = "&Process";
			this.cmdProcessFile.UseVisualStyleBackColor = true;
			this.cmdProcessFile.Click += new System.EventHandler(this.cmdProcessFile_Click);
			// 
			// cmdSelectFileToProcess
			// 
			this.cmdSelectFileToProcess.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cmdSelectFileToProcess.Location = new System.Drawing.Point(270, 19);
			this.cmdSelectFileToProcess.Name = "cmdSelectFileToProcess";
			this.cmdSelectFileToProcess.Size = new System.Drawing.Size(82, 20);
			this.cmdSelectFileToProcess.TabIndex = 1;
			this.cmdSelectFileToProcess.Text = "&Choose";
			this.cmdSelectFileToProcess.UseVisualStyleBackColor = true;
			this.cmdSelectFileToProcess.Click += new System.EventHandler(this.cmdSelectFileToProcess_Click);
			// 
			// txtFileToProcess
			// 
			this.txtFileToProcess.Location = new System.Drawing.Point(6, 19);
			this.txtFileToProcess.Name = "txtFileToProcess";
			this.txtFileToProcess.Size = new System.Drawing.Size(258, 20);
			this.txtFileToProcess.TabIndex = 0;
			// 
			// tabPageSettings
			// 
			this.tabPageSettings.Controls.Add(this.grpLicensing);
			this.tabPageSettings.Controls.Add(this.groupBox1);
			this.tabPageSettings.Location = new System.Drawing.Point(4, 22);
			this.tabPageSettings.Name = "tabPageSettings";
			this.tabPageSettings.Size = new System.Drawing.Size(469, 330);
			this.tabPageSettings.TabIndex = 3;
			this.tabPageSettings.Text = "Settings";
			this.tabPageSettings.UseVisualStyleBackColor = true;
			// 
			// grpLicensing
			// 
			this.grpLicensing.Controls.Add(this.linkGetLicense);
			this.grpLicensing.Controls.Add(this.cmdCancelLicenseUpdate);
			this.grpLicensing.Controls.Add(this.cmdUpdateLicense);
			this.grpLicensing.Controls.Add(this.cmdChangeLicense);
			this.grpLicensing.Controls.Add(this.txtLicenseCode);
			this.grpLicensing.Controls.Add(this.lblLicenseCodeHeader);
			this.grpLicensing.Controls.Add(this.txtLicensee);
			this.grpLicensing.Controls.Add(this.lblLicensedToHeader);
			this.grpLicensing.Location = new System.Drawing.Point(8, 146);
			this.grpLicensing.Name = "grpLicensing";
			this.grpLicensing.Size = new System.Drawing.Size(448, 173);
			this.grpLicensing.TabIndex = 4;
			this.grpLicensing.TabStop = false;
			this.grpLicensing.Text = "Licensing";
			// 
			// linkGetLicense
			// 
			this.linkGetLicense.AutoSize = true;
			this.linkGetLicense.Location = new System.Drawing.Point(6, 146);
			this.linkGetLicense.Name = "linkGetLicense";
			this.linkGetLicense.Size = new System.Drawing.Size(209, 13);
			this.linkGetLicense.TabIndex = 8;
			this.linkGetLicense.TabStop = true;
			this.linkGetLicense.Text = "Purchase BCM Call Logger and get license";
			this.linkGetLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkGetLicense_LinkClicked);
			// 
			// cmdCancelLicenseUpdate
			// 
			this.cmdCancelLicenseUpdate.Enabled = false;
			this.cmdCancelLicenseUpdate.Location = new System.Drawing.Point(290, 96);
			this.cmdCancelLicenseUpdate.Name = "cmdCancelLicenseUpdate";
			this.cmdCancelLicenseUpdate.Size = new System.Drawing.Size(127, 23);
			this.cmdCancelLicenseUpdate.TabIndex = 7;
			this.cmdCancelLicenseUpdate.Text = "Cancel";
			this.cmdCancelLicenseUpdate.UseVisualStyleBackColor = true;
			this.cmdCancelLicenseUpdate.Click += new System.EventHandler(this.cmdCancelLicenseUpdate_Click);
			// 
			// cmdUpdateLicense
			// 
			this.cmdUpdateLicense.Enabled = false;
			this.cmdUpdateLicense.Location = new System.Drawing.Point(157, 96);
			this.cmdUpdateLicense.Name = "cmdUpdateLicense";
			this.cmdUpdateLicense.Size = new System.Drawing.Size(127, 23);
			this.cmdUpdateLicense.TabIndex = 6;
			this.cmdUpdateLicense.Text = "Update License Details";
			this.cmdUpdateLicense.UseVisualStyleBackColor = true;
			this.cmdUpdateLicense.Click += new System.EventHandler(this.cmdUpdateLicense_Click);
			// 
			// cmdChangeLicense
			// 
			this.cmdChangeLicense.Location = new System.Drawing.Point(24, 96);
			this.cmdChangeLicense.Name = "cmdChangeLicense";
			this.cmdChangeLicense.Size = new System.Drawing.Size(127, 23);
			this.cmdChangeLicense.TabIndex = 5;
			this.cmdChangeLicense.Text = "Change License Details";
			this.cmdChangeLicense.UseVisualStyleBackColor = true;
			this.cmdChangeLicense.Click += new System.EventHandler(this.cmdChangeLicense_Click);
			// 
			// txtLicenseCode
			// 
			this.txtLicenseCode.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtLicenseCode.Location = new System.Drawing.Point(120, 57);
			this.txtLicenseCode.Name = "txtLicenseCode";
			this.txtLicenseCode.ReadOnly = true;
			this.txtLicenseCode.Size = new System.Drawing.Size(310, 20);
			this.txtLicenseCode.TabIndex = 3;
			// 
			// lblLicenseCodeHeader
			// 
			this.lblLicenseCodeHeader.AutoSize = true;
			this.lblLicenseCodeHeader.Location = new System.Drawing.Point(6, 60);
			this.lblLicenseCodeHeader.Name = "lblLicenseCodeHeader";
			this.lblLicenseCodeHeader.Size = new System.Drawing.Size(75, 13);
			this.lblLicenseCodeHeader.TabIndex = 2;
			this.lblLicenseCodeHeader.Text = "License Code:";
			// 
			// txtLicensee
			// 
			this.txtLicensee.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtLicensee.Location = new System.Drawing.Point(120, 31);
			this.txtLicensee.Name = "txtLicensee";
			this.txtLicensee.ReadOnly = true;
			this.txtLicensee.Size = new System.Drawing.Size(310, 20);
			this.txtLicensee.TabIndex = 1;
			this.txtLicensee.Text = "UNLICENSED DEMO";
			// 
			// lblLicensedToHeader
			// 
			this.lblLicensedToHeader.AutoSize = true;
			this.lblLicensedToHeader.Location = new System.Drawing.Point(6, 34);
			this.lblLicensedToHeader.Name = "lblLicensedToHeader";
			this.lblLicensedToHeader.Size = new System.Drawing.Size(53, 13);
			this.lblLicensedToHeader.TabIndex = 0;
			this.lblLicensedToHeader.Text = "Licensee:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cmdAdvancedDatabase);
			this.groupBox1.Controls.Add(this.cmdCreateDB);
			this.groupBox1.Controls.Add(this.cmdSetLogLocation);
			this.groupBox1.Controls.Add(this.cmdOpenDB);
			this.groupBox1.Controls.Add(this.lblLogLocationValue);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.lblDBLocationValue);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Location = new System.Drawing.Point(8, 21);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(448, 119);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Settings";
			// 
			// cmdAdvancedDatabase
			// 
			this.cmdAdvancedDatabase.Location = new System.Drawing.Point(348, 13);
			this.cmdAdvancedDatabase.Name = "cmdAdvancedDatabase";
			this.cmdAdvancedDatabase.Size = new System.Drawing.Size(94, 22);
			this.cmdAdvancedDatabase.TabIndex = 13;
			this.cmdAdvancedDatabase.Text = "&Advanced";
			this.cmdAdvancedDatabase.UseVisualStyleBackColor = true;
			this.cmdAdvancedDatabase.Click += new System.EventHandler(this.cmdAdvancedDatabase_Click);
			// 
			// cmdCreateDB
			// 
			this.cmdCreateDB.Location = new System.Drawing.Point(152, 13);
			this.cmdCreateDB.Name = "cmdCreateDB";
			this.cmdCreateDB.Size = new System.Drawing.Size(94, 22);
			this.cmdCreateDB.TabIndex = 12;
			this.cmdCreateDB.Text = "&Create New";
			this.cmdCreateDB.UseVisualStyleBackColor = true;
			this.cmdCreateDB.Click += new System.EventHandler(this.cmdCreateDB_Click);
			// 
			// cmdSetLogLocation
			// 
			this.cmdSetLogLocation.Location = new System.Drawing.Point(348, 63);
			this.cmdSetLogLocation.Name = "cmdSetLogLocation";
			this.cmdSetLogLocation.Size = new System.Drawing.Size(94, 22);
			this.cmdSetLogLocation.TabIndex = 11;
			this.cmdSetLogLocation.Text = "&Set";
			this.cmdSetLogLocation.UseVisualStyleBackColor = true;
			this.cmdSetLogLocation.Click += new System.EventHandler(this.cmdSetLogLocation_Click);
			// 
			// cmdOpenDB
			// 
			this.cmdOpenDB.Location = new System.Drawing.Point(250, 13);
			this.cmdOpenDB.Name = "cmdOpenDB";
			this.cmdOpenDB.Size = new System.Drawing.Size(94, 22);
			this.cmdOpenDB.TabIndex = 10;
			this.cmdOpenDB.Text = "&Open Existing";
			this.cmdOpenDB.UseVisualStyleBackColor = true;
			this.cmdOpenDB.Click += new System.EventHandler(this.cmdOpenDB_Click);
			// 
			// lblLogLocationValue
			// 
			this.lblLogLocationValue.AutoSize = true;
			this.lblLogLocationValue.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLogLocationValue.Location = new System.Drawing.Point(6, 91);
			this.lblLogLocationValue.Name = "lblLogLocationValue";
			this.lblLogLocationValue.Size = new System.Drawing.Size(27, 14);
			this.lblLogLocationValue.TabIndex = 9;
			this.lblLogLocationValue.Text = "[loc]";
			this.lblLogLocationValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(6, 66);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(160, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "BCM Log File Location :";
			// 
			// lblDBLocationValue
			// 
			this.lblDBLocationValue.AutoSize = true;
			this.lblDBLocationValue.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDBLocationValue.Location = new System.Drawing.Point(6, 41);
			this.lblDBLocationValue.Name = "lblDBLocationValue";
			this.lblDBLocationValue.Size = new System.Drawing.Size(27, 14);
			this.lblDBLocationValue.TabIndex = 7;
			this.lblDBLocationValue.Text = "[loc]";
			this.lblDBLocationValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label5.Location = new System.Drawing.Point(6, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(134, 16);
			this.label5.TabIndex = 6;
			this.label5.Text = "Database Location :";
			// 
			// ofdDatabase
			// 
			this.ofdDatabase.FileName = "call_database.mdb";
			this.ofdDatabase.Filter = "Database Files|*.mdb|All files|*.*";
			this.ofdDatabase.Title = "Choose Database to open";
			// 
			// fldLogLocation
			// 
			this.fldLogLocation.Description = "Locate the folder where the BCM logs can be found";
			// 
			// saveDatabase
			// 
			this.saveDatabase.DefaultExt = "mdb";
			this.saveDatabase.Filter = "Database files|*.mdb|All files|*.*";
			// 
			// workerCheckin
			// 
			this.workerCheckin.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerCheckin_DoWork);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(478, 380);
			this.Controls.Add(this.tabMain);
			this.Controls.Add(this.mnuMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.mnuMain;
			this.Name = "frmMain";
			this.Text = "BCM Call Logger";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.mnuMain.ResumeLayout(false);
			this.mnuMain.PerformLayout();
			this.tabMain.ResumeLayout(false);
			this.tabPageHome.ResumeLayout(false);
			this.tabPageHome.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.pnlWarning.ResumeLayout(false);
			this.pnlWarning.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
			this.grpDBOptions.ResumeLayout(false);
			this.grpDBOptions.PerformLayout();
			this.grpStats.ResumeLayout(false);
			this.grpStats.PerformLayout();
			this.tabPageReporting.ResumeLayout(false);
			this.grpReporting.ResumeLayout(false);
			this.grpReporting.PerformLayout();
			this.grpReportCallTypes.ResumeLayout(false);
			this.grpReportCallTypes.PerformLayout();
			this.grpReportTimePeriod.ResumeLayout(false);
			this.grpReportTimePeriod.PerformLayout();
			this.tabPageCallData.ResumeLayout(false);
			this.grpProcessBatch.ResumeLayout(false);
			this.grpProcessIndividualFile.ResumeLayout(false);
			this.grpProcessIndividualFile.PerformLayout();
			this.pnlDateFormat.ResumeLayout(false);
			this.pnlDateFormat.PerformLayout();
			this.pnlIndividualProcessType.ResumeLayout(false);
			this.pnlIndividualProcessType.PerformLayout();
			this.tabPageSettings.ResumeLayout(false);
			this.grpLicensing.ResumeLayout(false);
			this.grpLicensing.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.ComponentModel.IContainer components = null;

		public frmMain()
		{
			InitializeComponent();
		}

		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void cmdSetLogLocation_Click(object sender, EventArgs e)
		{
			// On cancel the dialog keeps its previous SelectedPath, so a cancel after an earlier
			// choice saves that same folder again. Only a dialog that has never been used yields
			// an empty path.
			fldLogLocation.ShowDialog();

			if (fldLogLocation.SelectedPath != "")
			{
				mLogPath = fldLogLocation.SelectedPath;
				lblLogLocationValue.Text = fldLogLocation.SelectedPath;

				// store data in settings
				appSettings.LogFilePath = mLogPath;
				appSettings.Save();
			}
		}

		private void cmdOpenDB_Click(object sender, EventArgs e)
		{
			// a cancelled dialog chooses nothing
			if (ofdDatabase.ShowDialog() == DialogResult.OK && ofdDatabase.FileName != "")
			{
				// Only an existing file is accepted. A database chosen here is always typed
				// "access", which is the type CheckSettings tests with File.Exists.
				if (File.Exists(ofdDatabase.FileName))
				{
					mDatabase = ofdDatabase.FileName;
					mDatabaseType = "access";
					lblDBLocationValue.Text = ofdDatabase.FileName;
					appSettings.DatabasePath = mDatabase;
					appSettings.DatabaseType = mDatabaseType;
					appSettings.Save();
				}
			}
		}

		/// <summary>
		/// Refreshes the home tab from appSettings. Stats are queried only when mDatabase holds a
		/// real location, because parseCallData opens a connection without checking.
		/// </summary>
		private void tabPageHome_Selected()
		{
			lblDBLocValue.Text = appSettings.DatabasePath;
			lblLogLocValue.Text = appSettings.LogFilePath;

			// show warning if nothing's set up
			if (mDatabase == "n/a")
			{
				pnlWarning.Visible = true;
			}
			else
			{
				pnlWarning.Visible = false;
				this.parseCallData();
			}
		}

		private void tabPageSettings_Selected()
		{
			lblDBLocationValue.Text = appSettings.DatabasePath;
			lblLogLocationValue.Text = appSettings.LogFilePath;
		}

		/// <summary>
		/// Enables processing according to what is configured. With no database, both groups are
		/// disabled. With a database but no log folder, only single-file processing is allowed.
		/// With both set, the batch list is rebuilt each time the tab is shown.
		/// </summary>
		private void tabPageCallData_Selected()
		{
			if (appSettings.DatabasePath == "n/a")
			{
				// no database chosen, so prevent any file processing
				grpProcessBatch.Enabled = false;
				grpProcessIndividualFile.Enabled = false;
			}
			else
			{
				if (mLogPath == "n/a")
				{
					// no log file directory selected, so disable the auto log processing
					grpProcessBatch.Enabled = false;
				}
				else
				{
					// got somewhere to find log files
					grpProcessBatch.Enabled = true;
					// Cleared first because subPopulateFileList only appends, so selecting the tab
					// again would otherwise list each file twice.
					clistFilesToProcess.Items.Clear();
					subPopulateFileList();
				}

				// individual file processing always allowed
				grpProcessIndividualFile.Enabled = true;
			}
		}

		private void tabPageReporting_Selected()
		{
			if (appSettings.DatabasePath == "n/a")
			{
				grpReporting.Enabled = false;
			}
			else
			{
				grpReporting.Enabled = true;
			}
		}

		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			// show the about form
			frmAbout frmViewAbout = new frmAbout();

			frmViewAbout.ShowDialog();
		}

		private void cmdSelectFileToProcess_Click(object sender, EventArgs e)
		{
			// Reuses the database dialog and switches its filter to all files; that filter then
			// stays in place for later Open Existing clicks. FileName is emptied so that a
			// cancelled dialog leaves it empty, which disables the Process button.
			ofdDatabase.Filter = "All files|*.*";
			ofdDatabase.FileName = "";
			ofdDatabase.ShowDialog();

			if (ofdDatabase.FileName != "")
			{
				txtFileToProcess.Text = ofdDatabase.FileName;
				cmdProcessFile.Enabled = true;
			}
			else
			{
				txtFileToProcess.Text = "";
				cmdProcessFile.Enabled = false;
			}
		}

		/// <summary>
		/// Parses the file named in the text box with the parser picked by the log format buttons.
		/// If the file's name is already among the processed files, it asks first.
		/// </summary>
		private void cmdProcessFile_Click(object sender, EventArgs e)
		{
			String selectedFile = txtFileToProcess.Text;

			BCMCallLogger.Classes.UnattendedProcesses up = BCMCallLogger.Classes.UnattendedProcesses.Instance(appSettings);
			up.appSettings = appSettings;
			Hashtable processedFiles = up.GetProcessedFiles();

			bool goAhead = true;
			bool fileProcessed = false;

			if (processedFiles.ContainsKey(Path.GetFileName(selectedFile).ToUpper()))
			{
				goAhead = false;
				if (System.Windows.Forms.MessageBox.Show("This log file appears to have already been processed. To avoid duplicate log data we do not recommend the same file is processed more than once. Are you sure you wish to continue?",
					"Process single log file", 
					System.Windows.Forms.MessageBoxButtons.YesNo, 
					System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
				{
					goAhead = true;
					fileProcessed = true;
				}
			}

			if (goAhead)
			{
				// The connection is closed after the block whether or not it opened.
				IDbConnection activeConnection = ConnectionPool.Instance().getConnection(appSettings.DatabasePath, appSettings.DatabaseType);

				if (activeConnection.State == ConnectionState.Open)
				{
					// The bar only jumps from 0 to 100 and back, because the parse reports no
					// steps of its own.
					progProcessing.Value = 0;
					int count = 0;

					// the Date Format choice; Auto (null) detects the format from the file itself
					CultureInfo dateFormat = null;
					if (radDateFormatUK.Checked)
					{
						dateFormat = CultureInfo.GetCultureInfo("en-GB");
					}
					else if (radDateFormatUS.Checked)
					{
						dateFormat = CultureInfo.GetCultureInfo("en-US");
					}

					// determine format of single log file
					if (radAutoFormat.Checked)
					{

						// setup parser to process the log file
						CallParser cp = CallParser.Instance();
						cp.DateFormat = dateFormat;
						cp.ActiveConnection = activeConnection;

						if (File.Exists(selectedFile))
						{
							// count is the value ParseFile returns, shown below as lines of call
							// data analysed. A missing file leaves it at 0, which gives the
							// wrong-format message.
							count = cp.ParseFile(selectedFile);
						}
					}
					else if (radNorstarAll.Checked)
					{
						// use this: CallParserNorstarStandard
						CallParserNorstarStandard cp = CallParserNorstarStandard.Instance();
						cp.DateFormat = dateFormat;
						cp.ActiveConnection = activeConnection;

						if (File.Exists(selectedFile))
						{
							count = cp.ParseFile(selectedFile);
						}
					}
					else if (radNorstarRealTime.Checked)
					{
						// use real time parser
						CallParserNorstarRealTime cp = CallParserNorstarRealTime.Instance();
						// The last two parsers are given only the connection; the Date Format
						// choice does not reach them.
						cp.ActiveConnection = activeConnection;

						if (File.Exists(selectedFile))
						{
							count = cp.ParseFile(selectedFile);
						}
					}
                    else if (radSL1.Checked)
                    {
                        // use SL-1 parser
                        CallParserNorstarSL1 cp = CallParserNorstarSL1.Instance();
                        cp.ActiveConnection = activeConnection;

                        if (File.Exists(selectedFile))
                        {
                            count = cp.ParseFile(selectedFile);
                        }
                    }

					progProcessing.Value = 100;

					if (count > 0)
					{
						System.Windows.Forms.MessageBox.Show("Processed file: " + selectedFile + " - " + count.ToString() + " lines of call data analysed.");
					}
					else
					{
						System.Windows.Forms.MessageBox.Show("Processed file: " + selectedFile + ", but no data lines are identified. Did you choose the correct log file format?");
					}
					progProcessing.Value = 0;

				}
				activeConnection.Close();
			}
		}

		private void tabMain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// when tab selected, see if any specific actions need taking
			switch (tabMain.SelectedIndex)
			{
				// Cases follow the order the pages were added to tabMain: Home, Reporting, Process
				// Call Data, Settings. Reordering the pages means changing these indices.
				case 0:
					tabPageHome_Selected();
					break;

				case 1:
					tabPageReporting_Selected();
					break;

				case 2:
					tabPageCallData_Selected();
					break;

				case 3:
					tabPageSettings_Selected();
					break;
			}

		}

		/// <summary>
		/// Asks UnattendedProcesses for the files still to process and lists each by bare file
		/// name, already checked. cmdProcessSelected_Click rebuilds the full path by joining each
		/// name with mLogPath.
		/// </summary>
		private void subPopulateFileList()
		{
			BCMCallLogger.Classes.UnattendedProcesses up = BCMCallLogger.Classes.UnattendedProcesses.Instance(appSettings);
			up.appSettings = appSettings;
			ArrayList files = up.getFilesToProcess();

			foreach (string filename in files)
			{
				clistFilesToProcess.Items.Add(Path.GetFileName(filename), true);
			}
		}

		private void cmdProcessSelected_Click(object sender, EventArgs e)
		{
			progProcessing.Value = 0;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			// go through each file and process it
			int filesSelected = clistFilesToProcess.CheckedItems.Count;
			// Every checked file goes through the general CallParser, regardless of the format
			// buttons. Each file gets its own connection, which is closed once that file is done.
			for (int i = 0; i < filesSelected; i++)
			{
				IDbConnection activeConnection = ConnectionPool.Instance().getConnection(appSettings.DatabasePath, appSettings.DatabaseType);

				if (activeConnection.State == ConnectionState.Open)
				{
					CallParser cp = CallParser.Instance();
					if (radDateFormatUK.Checked)
					{
						cp.DateFormat = new CultureInfo("en-GB");
					}
					else if (radDateFormatUS.Checked)
					{
						cp.DateFormat = new CultureInfo("en-US");
					}
					else
					{
						cp.DateFormat = null;
					}
					cp.ActiveConnection = activeConnection;
					cp.ParseFile(Path.Combine(mLogPath, clistFilesToProcess.CheckedItems[i].ToString()));

					// Integer division: with 3 checked files the bar shows 0, 33 and 66 after each
					// file, then 100 below. With more than 100 files, 100 / count is 0 and the bar
					// stays at 0 until the end.
					progProcessing.Value = (100 / clistFilesToProcess.CheckedItems.Count) * i;
					// Lets the bar repaint between files, since the loop runs on the UI thread.
					System.Windows.Forms.Application.DoEvents();

					activeConnection.Close();
				}
			}

			progProcessing.Value = 100;
			System.Windows.Forms.MessageBox.Show("All files processed!");
			progProcessing.Value = 0;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;

			// Rebuilds the file list from UnattendedProcesses now that these files are processed.
			this.tabPageCallData_Selected();

		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			// get global data
			mLogPath = appSettings.LogFilePath;
			mDatabase = appSettings.DatabasePath;
			mDatabaseType = appSettings.DatabaseType;

			// do checkin on background thread so it doesn't hang
			this.workerCheckin.RunWorkerAsync();

			// check the settings and run the configuration wizard as appropriate
			bool configured = false;
			// CheckSettings fails when both locations are unset, when an access file is missing,
			// or when the log folder is absent.
			configured = CheckSettings();

			if (!CheckSettings())
			{
				// not configured, so run the wizard and let the user step through it
				frmWizard frmConfigure = new frmWizard();
				// The wizard writes its choices into the shared appSettings, which is why the
				// fields are read back from it after the dialog closes.
				frmConfigure.appSettings = appSettings;
				frmConfigure.NumberOfPages = 2; // no of pages in the wizard
				frmConfigure.CurrentPage = 1;
				DialogResult r = frmConfigure.ShowDialog();

				// update vars
				mLogPath = appSettings.LogFilePath;
				mDatabase = appSettings.DatabasePath;
				mDatabaseType = appSettings.DatabaseType;

				// assuming the configuration was successful then populate some data...
				if (mLogPath != "n/a" && mDatabase != "n/a")
				{
					pnlWarning.Visible = false;
					this.parseCallData();
				}
			}

			// populate license details
			txtLicenseCode.Text = appSettings.LicenseCode;
			// Both license boxes stay read-only until Change License Details is clicked.
			txtLicensee.Text = appSettings.Licensee;
			Util.CheckLicenseStatus(appSettings.Licensee, appSettings.LicenseCode);

			// a report is chosen even when the database is only set later, on the Settings tab
			cmbAdvancedReport.SelectedIndex = 0;
			// With a database set, the stats are loaded here as well, so on the wizard path
			// parseCallData can run twice.
			if (mDatabase != "n/a")
			{
				pnlWarning.Visible = false;
				this.parseCallData();
			}

			// Defaults for the Between range: one month back to the end of today.
			dtpFrom.Value = System.DateTime.Now.AddMonths(-1);
			dtpTo.Value = Util.EndOfToday();

			tabPageHome_Selected();
		}

		/// <summary>
		/// Returns false when both locations are "n/a", when an access database file does not
		/// exist, or when the log folder does not exist. For other database types the path is not
		/// checked, as it may be a connection string set through the advanced dialog.
		/// </summary>
		private bool CheckSettings()
		{
			if ((appSettings.DatabasePath == "n/a") && (appSettings.LogFilePath == "n/a"))
				return false;

			if (appSettings.DatabaseType == "access")
			{
				if (!File.Exists(appSettings.DatabasePath))
					return false;
			}
			if (!Directory.Exists(appSettings.LogFilePath))
				return false;

			// otherwise, return true

			return true;
		}

		/// <summary>
		/// Fills the Quick Stats labels. The file count is the number of rows in the files table,
		/// and calls grouped by type give the total seconds and call count per type. Types 0, 1 and
		/// 2 are incoming, outgoing and transferred-in; all three add to the call total, but only 0
		/// and 1 get a time label.
		/// </summary>
		private void parseCallData()
		{
			String numFiles = "n/a";

			// Reset first, so a type with no rows shows n/a instead of an earlier value.
			lblTotalTimeInValue.Text = "n/a";
			lblTotalTimeOutValue.Text = "n/a";

			IDbConnection activeConnection = ConnectionPool.Instance().getConnection(appSettings.DatabasePath, appSettings.DatabaseType);

			// get number of processed files
			IDbCommand command = activeConnection.CreateCommand();
			command.CommandText = "select count(*) as c from files";
			object result = command.ExecuteScalar();
			if (result != null)
				numFiles = result.ToString();
			lblNumFilesValue.Text = numFiles;

			command.CommandText = "select type, sum(call_duration) as duration, count(id) as num from calls group by type";
			IDataReader rdr = command.ExecuteReader();

			int callType = -1;
			int totalDuration = -1;
			int numCalls = -1;
			int grandTotal = 0;

			if (rdr != null)
			{
				// loop through results...
				while (rdr.Read())
				{
					callType = Util.GetInt16(rdr, 0);
					totalDuration = Util.GetInt32(rdr, 1);
					numCalls = Util.GetInt32(rdr, 2);

					switch (callType)
					{
						case 0: // incoming
							// call_duration sums are in seconds, and one second is 10,000,000
							// ticks. Example: 3725 gives "1 hour, 2 mins, 5 secs."
							TimeSpan lengthIn = new TimeSpan((long)totalDuration * 10000000);
							StringBuilder durationIn = new StringBuilder();

							// Holds whole hours, with days folded in: 90000 seconds is 1 day and 1
							// hour, shown as "25 hours".
							int totalMinsIn = (lengthIn.Days * 24) + lengthIn.Hours;

							// hours
							if (totalMinsIn == 1)
							{
								durationIn.Append(totalMinsIn.ToString() + " hour, ");
							}
							else
							{
								durationIn.Append(totalMinsIn.ToString() + " hours, ");
							}

							// minutes
							if (lengthIn.Minutes == 1)
							{
								durationIn.Append(lengthIn.Minutes.ToString() + " min, ");
							}
							else
							{
								durationIn.Append(lengthIn.Minutes.ToString() + " mins, ");
							}

							// seconds
							if (lengthIn.Seconds == 1)
							{								
								durationIn.Append(lengthIn.Seconds.ToString() + " sec.");
							}
							else
							{
								durationIn.Append(lengthIn.Seconds.ToString() + " secs.");
							}
							lblTotalTimeInValue.Text = durationIn.ToString();

							// also add to grand total
							grandTotal = grandTotal + numCalls;
							break;

						case 1: // outgoing
							// Same formatting as the incoming case, applied to the outgoing total.
							TimeSpan lengthOut = new TimeSpan((long)totalDuration * 10000000);
							StringBuilder durationOut = new StringBuilder();

							int totalMinsOut = (lengthOut.Days * 24) + lengthOut.Hours;

							// hours
							if (totalMinsOut == 1)
							{
								durationOut.Append(totalMinsOut.ToString() + " hour, ");
							}
							else
							{
								durationOut.Append(totalMinsOut.ToString() + " hours, ");
							}

							// minutes
							if (lengthOut.Minutes == 1)
							{
								durationOut.Append(lengthOut.Minutes.ToString() + " min, ");
							}
							else
							{
								durationOut.Append(lengthOut.Minutes.ToString() + " mins, ");
							}

							// seconds
							if (lengthOut.Seconds == 1)
							{
								durationOut.Append(lengthOut.Seconds.ToString() + " sec.");
							}
							else
							{
								durationOut.Append(lengthOut.Seconds.ToString() + " secs.");
							}
							lblTotalTimeOutValue.Text = durationOut.ToString();

							// also add to grand total
							grandTotal = grandTotal + numCalls;
							break;

						case 2: // incoming - transferred in
							// add to grand total
							grandTotal = grandTotal + numCalls;
							break;
					}
				}
			}
			rdr.Close();

			activeConnection.Close();

			lblNumCallsValue.Text = grandTotal.ToString();

			// handle scenario where call file is newly created and unprocessed
			if ((!pnlWarning.Visible) && (grandTotal == 0))
			{
				pnlWarning.Visible = true;
				lblWarning.Text = "There are no calls to report on. " +
                "Use the 'Process Calls' tab to start processing log files";
			}

		}

		/// <summary>
		/// Changing either date picker selects the Between option.
		/// </summary>
		private void dtpFrom_ValueChanged(object sender, EventArgs e)
		{
			this.radPeriodBetween.Select();
		}

		private void dtpTo_ValueChanged(object sender, EventArgs e)
		{
			this.radPeriodBetween.Select();
		}

		/// <summary>
		/// Opens the call list form with the chosen period and call types. Two default DateTime
		/// values mean no date limit. For All Calls, CallTypes is not set, so the form keeps its
		/// own default.
		/// </summary>
		private void cmdReport_Click(object sender, EventArgs e)
		{
			frmReport frmViewReport = new frmReport();

			//pass params
			frmViewReport.appSettings = appSettings;
			frmViewReport.Database = this.mDatabase;

			if (radPeriodAll.Checked)
			{
				frmViewReport.StartDate = new DateTime();
				frmViewReport.EndDate = new DateTime();
			}
			else if (radPeriodMonth.Checked)
			{
				// the last 30 days take in all of today
				frmViewReport.StartDate = (DateTime.Now.AddDays(-30)).Date;
				frmViewReport.EndDate = Util.EndOfToday();
			}
			else
			{
				frmViewReport.StartDate = dtpFrom.Value.Date;
				// The end date goes through Util.EndOfDay so that calls on the last chosen day are
				// included.
				frmViewReport.EndDate = Util.EndOfDay(dtpTo.Value.Date);
			}

			if (radCallFilterIncoming.Checked)
			{
				// chose to include transferred calls?
				if (chkCallFilterIncomingTransferred.Checked)
				{
					frmViewReport.CallTypes = "IT";
				}
				else
				{
					frmViewReport.CallTypes = "I";
				}
			}
			else if (radCallFilterOutgoing.Checked)
			{
				frmViewReport.CallTypes = "O";
			}

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			
			// display report
			frmViewReport.Show();
		}

		private void cmdRunWizard_Click(object sender, EventArgs e)
		{
			frmWizard frmConfigure = new frmWizard();
			frmConfigure.NumberOfPages = 2; // no of pages in the wizard
			frmConfigure.CurrentPage = 1;
			frmConfigure.Database = this.mDatabase;
			frmConfigure.DatabaseType = this.mDatabaseType;
			frmConfigure.LogPath = this.mLogPath;
			frmConfigure.ShowDialog();

			// update vars
			mLogPath = appSettings.LogFilePath;
			mDatabase = appSettings.DatabasePath;
		}

		/// <summary>
		/// A new database is a copy of the template master.md_ in the working directory; without
		/// that file the button does nothing. The copy overwrites any file at the chosen path, and
		/// the saved settings change only after a successful copy.
		/// </summary>
		private void cmdCreateDB_Click(object sender, EventArgs e)
		{
			// get default path for master database
			String pathToDefaultDB = Path.Combine(Environment.CurrentDirectory, "master.md_");

			if (File.Exists(pathToDefaultDB))
			{
				// copy to desired location
				saveDatabase.Title = "Choose location for database";
				saveDatabase.FileName = "call_database.mdb";
				saveDatabase.InitialDirectory = Environment.CurrentDirectory;
				DialogResult r = saveDatabase.ShowDialog();

				if (r == DialogResult.OK)
				{
					try
					{
						File.Copy(pathToDefaultDB, saveDatabase.FileName, true);

						// make that the database to use
						mDatabase = saveDatabase.FileName;
						mDatabaseType = "access";
						lblDBLocationValue.Text = mDatabase;

						// store data in settings
						appSettings.DatabasePath = mDatabase;
						appSettings.DatabaseType = mDatabaseType;
						appSettings.Save();
					}
					catch (Exception ex)
					{
						// failed to copy DB: say so and keep the database in use
						MessageBox.Show("Unable to create the database: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Gathers the same period and call-type choices as cmdReport_Click, then hands them to the
		/// report viewer chosen in the combo box.
		/// </summary>
		private void cmdAdvanced_Click(object sender, EventArgs e)
		{
			bool display = true;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			frmCrystalViewer frmRptView = new frmCrystalViewer();

			//pass params
			DateTime StartDate = new DateTime();
			DateTime EndDate = new DateTime();
			String CallTypes = "";

			if (radPeriodAll.Checked)
			{
				StartDate = new DateTime();
				EndDate = new DateTime();
			}
			else if (radPeriodMonth.Checked)
			{
				// the last 30 days take in all of today
				StartDate = (DateTime.Now.AddDays(-30)).Date;
				EndDate = Util.EndOfToday();
			}
			else
			{
				StartDate = dtpFrom.Value.Date;
				EndDate = Util.EndOfDay(dtpTo.Value.Date);
			}

			if (radCallFilterIncoming.Checked)
			{
				// chose to include transferred calls?
				if (chkCallFilterIncomingTransferred.Checked)
				{
					CallTypes = "IT";
				}
				else
				{
					CallTypes = "I";
				}
			}
			else if (radCallFilterOutgoing.Checked)
			{
				CallTypes = "O";
			}

			frmRptView.appSettings = appSettings;
			frmRptView.Database = mDatabase;

			// Report numbers 2 to 4 go to the viewer form. The Call Detail entry falls to the
			// default branch, which builds its own report and leaves frmRptView unshown.
			switch (cmbAdvancedReport.SelectedItem.ToString())
			{
				case "Overview Report":
					frmRptView.ReportNo = 2;
					break;
				case "Extension Summary Report":
					frmRptView.ReportNo = 3;
					break;
				case "Line Summary Report":
					frmRptView.ReportNo = 4;
					break;
				default:
					//report not yet defined, so probably need to show the basic call detail report
					display = false;
					ShowCallDetailReport(StartDate, EndDate, CallTypes, "", "", "");
					break;
			}

			if (display)
			{
				// pass in global info required
				frmRptView.StartDate = StartDate;
				frmRptView.EndDate = EndDate;
				frmRptView.CallTypes = CallTypes;

				// display report
				frmRptView.Show();
			}
		}

		/// <summary>
		/// Builds a select over calls from the given filters, loads each row into a Call, sorts the
		/// calls by station then time, and shows them in a report viewer. A null or empty station
		/// or number skips that filter.
		/// </summary>
		private void ShowCallDetailReport(DateTime mStartDate, DateTime mEndDate, String mCallTypes, String mLine, String mStation, String mLookupNumber)
		{
			String databaseType = appSettings.DatabaseType;

			ArrayList matches = new ArrayList();

			IDbConnection dbConnect = ConnectionPool.Instance().getConnection(mDatabase, appSettings.DatabaseType);
			IDbCommand dbSelect = dbConnect.CreateCommand();

			// id > -1 holds for non-negative ids and lets every later filter start with "and".
			StringBuilder whereClause = new StringBuilder("select id, CallDateTime, Line, Stn, Type, Result, CalledID, CallerID, Ring_Duration, Hold_Duration, Call_Duration from calls where id > -1 ");

			// restrict calls by date as appropriate
			if ((mStartDate != new DateTime()) && (mEndDate != new DateTime()))
			{
				// A date filter is added only when both dates differ from the default DateTime.
				// The delimiter from ConnectionPool wraps each yyyy-MM-dd HH:mm:ss literal to suit
				// the database type.
				whereClause.Append("and CallDateTime between " + ConnectionPool.Instance().getDelimiter(databaseType) + mStartDate.ToString("yyyy-MM-dd HH:mm:ss") + ConnectionPool.Instance().getDelimiter(databaseType) + " and " + ConnectionPool.Instance().getDelimiter(databaseType) + mEndDate.ToString("yyyy-MM-dd HH:mm:ss") + ConnectionPool.Instance().getDelimiter(databaseType));
			}

			// restrict calls as appropriate by type
			switch (mCallTypes)
			{
				// Type codes are 0 incoming, 2 transferred-in and 1 outgoing. An empty code adds
				// no type filter.
				case "I":
					whereClause.Append("and Type = 0");
					break;
				case "IT":
					whereClause.Append("and (Type = 0 OR Type = 2)");
					break;
				case "O":
					whereClause.Append("and Type = 1");
					break;
			}

			// restrict calls as appropriate by number
			if ((mLookupNumber != null) && (mLookupNumber != ""))
			{
				// Single quotes are doubled so that each number stays a single SQL string literal.
				whereClause.Append(" and (CalledID = '" + mLookupNumber.Replace("'", "''") + "' OR CallerID = '" + mLookupNumber.Replace("'", "''") + "')");
			}

			// restrict calls as appropriate by station
			if ((mStation != null) && (mStation != ""))
			{
				whereClause.Append(" and Stn = '" + mStation.Replace("'", "''") + "'");
			}

			whereClause.Append(" order by CallDateTime desc");

			dbSelect.CommandText = whereClause.ToString();
			IDataReader rdr = dbSelect.ExecuteReader();

			while (rdr.Read())
			{
				// Columns are read by position in select-list order. Type and result are cast from
				// their small-integer codes.
				matches.Add(new Call(rdr.GetInt32(0), rdr.GetDateTime(1), rdr.GetString(2), rdr.GetString(3), (CallTypes)Util.GetInt16(rdr, 4), (CallResults)Util.GetInt16(rdr, 5), rdr.GetString(6), rdr.GetString(7), rdr.GetInt32(8), rdr.GetInt32(9), rdr.GetInt32(10)));
			}
			rdr.Close();

			frmReportViewer frmViewer = new frmReportViewer();
			CallSummaryByStation report = new CallSummaryByStation();
			try
			{
				// Create an array of Call objects from the array list.
				Call[] calls = new Call[matches.Count];

				// Sort the array list.
				matches.Sort(new CallComparer("StationThenTime", 1));
				matches.CopyTo(calls, 0);

				// Assign the array of Call objects to the report's data source.
				report.DataSource = calls;

				Util.CheckLicenseStatus(appSettings.Licensee, appSettings.LicenseCode);

				// display report
				frmViewer.Viewer.Document = report.Document;
				frmViewer.Show();

				// Run(true) lays the report out after the viewer is shown, and the finally block
				// disposes the report even if this throws.
				report.Run(true);
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			finally
			{
				if (report != null)
					report.Dispose();
			}
		}

		/// <summary>
		/// Shown each time the button becomes checked, not when it is cleared.
		/// </summary>
		private void radNorstarRealTime_CheckedChanged(object sender, EventArgs e)
		{
			if (radNorstarRealTime.Checked)
			{
				System.Windows.Forms.MessageBox.Show("You have chosen to import a log file in Norstar Real Time format. Currently this format is only supported for incoming calls - no outgoing calls from this log file will be added to the system if you use this format.\n", "Import Log File - Norstar Real Time format", System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		private void pictureBox1_Click(object sender, EventArgs e)
		{
			Process.Start("http://www.vendor.example");
		}

		/// <summary>
		/// Unlocks both license boxes for editing; Update or Cancel locks them again.
		/// </summary>
		private void cmdChangeLicense_Click(object sender, EventArgs e)
		{
			cmdUpdateLicense.Enabled = true;
			cmdCancelLicenseUpdate.Enabled = true;
			txtLicensee.ReadOnly = false;
			txtLicenseCode.ReadOnly = false;
			cmdChangeLicense.Enabled = false;
		}

		private void cmdUpdateLicense_Click(object sender, EventArgs e)
		{
			bool licenseValid = false;

			// check if license is valid!
			if (txtLicensee.Text != "")
			{
				// Compares the entered code, upper-cased and trimmed, with a hash derived from the
				// upper-cased, trimmed licensee. Only a match saves both values and relocks the
				// fields. An empty licensee does nothing and shows no message.
				string licenseKey = Util.getMd5Hash("BCM" + txtLicensee.Text.ToUpper().Trim()).ToUpper().Trim();
				if (licenseKey == txtLicenseCode.Text.ToUpper().Trim())
				{
					licenseValid = true;

					// rewrite settings
					appSettings.Licensee = txtLicensee.Text;
					appSettings.LicenseCode = txtLicenseCode.Text;
					appSettings.Save();

					txtLicensee.ReadOnly = true;
					txtLicenseCode.ReadOnly = true;
					cmdUpdateLicense.Enabled = false;
					cmdCancelLicenseUpdate.Enabled = false;
					cmdChangeLicense.Enabled = true;
				}
				else
				{
					// failed
					System.Windows.Forms.MessageBox.Show("The license entered does not appear to be valid. Please check you have entered the correct licensee and license code from your confirmation email. If you continue to have problems please email support@vendor.example with full details", "Unable to process license details", System.Windows.Forms.MessageBoxButtons.OK);
				}
			}

		}

		/// <summary>
		/// Discards any edits by reloading the saved values.
		/// </summary>
		private void cmdCancelLicenseUpdate_Click(object sender, EventArgs e)
		{
			// re-set to default values from settings file
			txtLicenseCode.Text = appSettings.LicenseCode;
			txtLicensee.Text = appSettings.Licensee;

			txtLicensee.ReadOnly = true;
			txtLicenseCode.ReadOnly = true;
			cmdUpdateLicense.Enabled = false;
			cmdCancelLicenseUpdate.Enabled = false;
			cmdChangeLicense.Enabled = true;
		}

		private void linkGetLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("http://www.vendor.example/buy/");
		}

		private void radSL1_CheckedChanged(object sender, EventArgs e)
		{
			if (radSL1.Checked)
			{
				System.Windows.Forms.MessageBox.Show("Warning! SL-1 log format support is experimental and may not work properly. If you encounter any problems, please email support@vendor.example with the details, enclosing the relevant log file if at all possible. Click OK to proceed...", "BCM Call Logger", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Runs on the worker's background thread, so it must not touch the form's controls.
		/// </summary>
		private void workerCheckin_DoWork(object sender, DoWorkEventArgs e)
		{
			// checkin
			Program.DoCheckin();
		}

		/// <summary>
		/// After the advanced dialog, a non-empty connection string replaces the database setting,
		/// so DatabasePath may then hold a connection string rather than a file path. An empty one
		/// leaves the settings as they were.
		/// </summary>
		private void cmdAdvancedDatabase_Click(object sender, EventArgs e)
		{
			// warn user against the perils of this section...
			if (MessageBox.Show("Warning! Only change advanced database settings if you are sure you know what you are doing. You can render BCM Call Logger unusable if you are not careful.", "Change Database Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				frmWizardAdvanced f = new frmWizardAdvanced();
				f.SetConnectionString(appSettings.DatabasePath);
				f.SetConnectionType(appSettings.DatabaseType);
				f.ShowDialog();

				if(f._connectionString != "")
				{
					// store details for new connection
					lblDBLocationValue.Text = f._connectionString;
					appSettings.DatabaseType = f._dbType;
					appSettings.DatabasePath = f._connectionString;
					appSettings.Save();
					mDatabase = appSettings.DatabasePath;
					mDatabaseType = appSettings.DatabaseType;
				}
			}
		}

	}
}
