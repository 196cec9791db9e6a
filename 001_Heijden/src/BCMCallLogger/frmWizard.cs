/*
 * A two-step setup form: step 1 picks or creates an Access database file, or takes a connection
 * string from the Advanced dialog; step 2 picks the directory holding the call logs. Each step is
 * a panel named "pnlContent" plus its page number, found by that name, shown, brought to front and
 * tracked in mCurrentPanel. Next and Back both run validatePage on the page being left. On the
 * last page, Next copies the log path, database and type into appSettings, saves it and closes.
 * CurrentPage, NumberOfPages and appSettings must be set before the form loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BCMCallLogger.Classes;

namespace BCMCallLogger
{
    public class frmWizard : Form
    {
        private PictureBox picWizard;
        private Panel pnlHeader;
        private Label lblStepTitle;
        private Label lblTitle;
        private Panel pnlControls;
        private Button cmdBack;
        private Button cmdNext;
        private Panel pnlContent1;
        private Label lblChooseDb;
        private TextBox txtCurrentlySelectedDatabase;
        private Label lblCurrentlySelected;
        private Button cmdCreateNew;
        private Button cmdSelectExisting;
        private Panel pnlContent2;
        private TextBox txtCurrentlySelectedLogPath;
        private Label lblSelectedDir;
        private Button cmdChooseLogDir;
        private Label lblFindLogPath;
        private OpenFileDialog ofdDB;
        private FolderBrowserDialog fldLogLocation;
        private Panel pnlBottomLine;
        private Panel pnlTopLine;
        private SaveFileDialog saveDatabase;
        private Button cmdCancel;
        private PictureBox pictureBox1;
        private Button cmdDBAdvanced;

        public frmWizard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.picWizard = new System.Windows.Forms.PictureBox();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblStepTitle = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlControls = new System.Windows.Forms.Panel();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.pnlBottomLine = new System.Windows.Forms.Panel();
            this.cmdBack = new System.Windows.Forms.Button();
            this.cmdNext = new System.Windows.Forms.Button();
            this.pnlContent1 = new System.Windows.Forms.Panel();
            this.cmdDBAdvanced = new System.Windows.Forms.Button();
            this.pnlTopLine = new System.Windows.Forms.Panel();
            this.txtCurrentlySelectedDatabase = new System.Windows.Forms.TextBox();
            this.lblCurrentlySelected = new System.Windows.Forms.Label();
            this.cmdCreateNew = new System.Windows.Forms.Button();
            this.cmdSelectExisting = new System.Windows.Forms.Button();
            this.lblChooseDb = new System.Windows.Forms.Label();
            this.pnlContent2 = new System.Windows.Forms.Panel();
            this.txtCurrentlySelectedLogPath = new System.Windows.Forms.TextBox();
            this.lblSelectedDir = new System.Windows.Forms.Label();
            this.cmdChooseLogDir = new System.Windows.Forms.Button();
            this.lblFindLogPath = new System.Windows.Forms.Label();
            this.ofdDB = new System.Windows.Forms.OpenFileDialog();
            this.fldLogLocation = new System.Windows.Forms.FolderBrowserDialog();
            this.saveDatabase = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.picWizard)).BeginInit();
            this.pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlControls.SuspendLayout();
            this.pnlContent1.SuspendLayout();
            this.pnlContent2.SuspendLayout();
            this.SuspendLayout();
            this.picWizard.Dock = System.Windows.Forms.DockStyle.Left;
            this.picWizard.Image = global::BCMCallLogger.Properties.Resources.directdial;
            this.picWizard.Location = new System.Drawing.Point(0, 0);
            this.picWizard.Name = "picWizard";
            this.picWizard.Size = new System.Drawing.Size(156, 255);
            this.picWizard.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picWizard.TabIndex = 0;
            this.picWizard.TabStop = false;
            this.pnlHeader.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pnlHeader.Controls.Add(this.pictureBox1);
            this.pnlHeader.Controls.Add(this.lblStepTitle);
            this.pnlHeader.Controls.Add(this.lblTitle);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.Location = new System.Drawing.Point(156, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(334, 58);
            this.pnlHeader.TabIndex = 1;
            this.pictureBox1.Image = global::BCMCallLogger.Properties.Resources.zallarex_logo;
            this.pictureBox1.Location = new System.Drawing.Point(201, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(121, 31);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.lblStepTitle.AutoSize = true;
            this.lblStepTitle.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            this.lblStepTitle.Location = new System.Drawing.Point(8, 35);
            this.lblStepTitle.Name = "lblStepTitle";
            this.lblStepTitle.Size = new System.Drawing.Size(179, 16);
            this.lblStepTitle.TabIndex = 1;
            this.lblStepTitle.Text = "1. Choose / Create Database";
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblTitle.Location = new System.Drawing.Point(7, 7);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(178, 24);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "BCM Call Logger";
            this.pnlControls.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pnlControls.Controls.Add(this.cmdCancel);
            this.pnlControls.Controls.Add(this.pnlBottomLine);
            this.pnlControls.Controls.Add(this.cmdBack);
            this.pnlControls.Controls.Add(this.cmdNext);
            this.pnlControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlControls.Location = new System.Drawing.Point(156, 220);
            this.pnlControls.Name = "pnlControls";
            this.pnlControls.Size = new System.Drawing.Size(334, 35);
            this.pnlControls.TabIndex = 2;
            this.cmdCancel.Location = new System.Drawing.Point(239, 7);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(83, 22);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            this.pnlBottomLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlBottomLine.Location = new System.Drawing.Point(1, 0);
            this.pnlBottomLine.Name = "pnlBottomLine";
            this.pnlBottomLine.Size = new System.Drawing.Size(332, 1);
            this.pnlBottomLine.TabIndex = 4;
            this.cmdBack.Location = new System.Drawing.Point(30, 7);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.Size = new System.Drawing.Size(83, 22);
            this.cmdBack.TabIndex = 3;
            this.cmdBack.Text = "&Back";
            this.cmdBack.UseVisualStyleBackColor = true;
            this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
            this.cmdNext.Location = new System.Drawing.Point(119, 7);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.Size = new System.Drawing.Size(83, 22);
            this.cmdNext.TabIndex = 0;
            this.cmdNext.Text = "&Next";
            this.cmdNext.UseVisualStyleBackColor = true;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            this.pnlContent1.Controls.Add(this.cmdDBAdvanced);
            this.pnlContent1.Controls.Add(this.pnlTopLine);
            this.pnlContent1.Controls.Add(this.txtCurrentlySelectedDatabase);
            this.pnlContent1.Controls.Add(this.lblCurrentlySelected);
            this.pnlContent1.Controls.Add(this.cmdCreateNew);
            this.pnlContent1.Controls.Add(this.cmdSelectExisting);
            this.pnlContent1.Controls.Add(this.lblChooseDb);
            this.pnlContent1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlContent1.Location = new System.Drawing.Point(156, 58);
            this.pnlContent1.Name = "pnlContent1";
            this.pnlContent1.Size = new System.Drawing.Size(334, 162);
            this.pnlContent1.TabIndex = 3;
            this.pnlContent1.Visible = false;
            this.cmdDBAdvanced.Location = new System.Drawing.Point(225, 52);
            this.cmdDBAdvanced.Name = "cmdDBAdvanced";
            this.cmdDBAdvanced.Size = new System.Drawing.Size(97, 23);
            this.cmdDBAdvanced.TabIndex = 6;
            this.cmdDBAdvanced.Text = "&Advanced";
            this.cmdDBAdvanced.UseVisualStyleBackColor = true;
            this.cmdDBAdvanced.Click += new System.EventHandler(this.cmdDBAdvanced_Click);
            this.pnlTopLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTopLine.Location = new System.Drawing.Point(1, 1);
            this.pnlTopLine.Name = "pnlTopLine";
            this.pnlTopLine.Size = new System.Drawing.Size(332, 1);
            this.pnlTopLine.TabIndex = 5;
            this.txtCurrentlySelectedDatabase.Location = new System.Drawing.Point(16, 117);
            this.txtCurrentlySelectedDatabase.Name = "txtCurrentlySelectedDatabase";
            this.txtCurrentlySelectedDatabase.ReadOnly = true;
            this.txtCurrentlySelectedDatabase.Size = new System.Drawing.Size(306, 20);
            this.txtCurrentlySelectedDatabase.TabIndex = 4;
            this.lblCurrentlySelected.AutoSize = true;
            this.lblCurrentlySelected.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblCurrentlySelected.Location = new System.Drawing.Point(13, 90);
            this.lblCurrentlySelected.Name = "lblCurrentlySelected";
            this.lblCurrentlySelected.Size = new System.Drawing.Size(166, 14);
            this.lblCurrentlySelected.TabIndex = 3;
            this.lblCurrentlySelected.Text = "Currently Selected Database:";
            this.cmdCreateNew.Location = new System.Drawing.Point(122, 52);
            this.cmdCreateNew.Name = "cmdCreateNew";
            this.cmdCreateNew.Size = new System.Drawing.Size(97, 23);
            this.cmdCreateNew.TabIndex = 2;
            this.cmdCreateNew.Text = "&Create New";
            this.cmdCreateNew.UseVisualStyleBackColor = true;
            this.cmdCreateNew.Click += new System.EventHandler(this.cmdCreateNew_Click);
            this.cmdSelectExisting.Location = new System.Drawing.Point(16, 52);
            this.cmdSelectExisting.Name = "cmdSelectExisting";
            this.cmdSelectExisting.Size = new System.Drawing.Size(100, 23);
            this.cmdSelectExisting.TabIndex = 1;
            this.cmdSelectExisting.Text = "&Select Existing";
            this.cmdSelectExisting.UseVisualStyleBackColor = true;
            this.cmdSelectExisting.Click += new System.EventHandler(this.cmdSelectExisting_Click);
            this.lblChooseDb.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblChooseDb.Location = new System.Drawing.Point(13, 9);
            this.lblChooseDb.Name = "lblChooseDb";
            this.lblChooseDb.Size = new System.Drawing.Size(309, 31);
            this.lblChooseDb.TabIndex = 0;
            this.lblChooseDb.Text = "Either choose an existing database, or click Create New to create a new, blank, database";
            this.pnlContent2.Controls.Add(this.txtCurrentlySelectedLogPath);
            this.pnlContent2.Controls.Add(this.lblSelectedDir);
            this.pnlContent2.Controls.Add(this.cmdChooseLogDir);
            this.pnlContent2.Controls.Add(this.lblFindLogPath);
            this.pnlContent2.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlContent2.Location = new System.Drawing.Point(-176, 58);
            this.pnlContent2.Name = "pnlContent2";
            this.pnlContent2.Size = new System.Drawing.Size(332, 162);
            this.pnlContent2.TabIndex = 4;
            this.pnlContent2.Visible = false;
            this.txtCurrentlySelectedLogPath.Location = new System.Drawing.Point(20, 117);
            this.txtCurrentlySelectedLogPath.Name = "txtCurrentlySelectedLogPath";
            this.txtCurrentlySelectedLogPath.ReadOnly = true;
            this.txtCurrentlySelectedLogPath.Size = new System.Drawing.Size(306, 20);
            this.txtCurrentlySelectedLogPath.TabIndex = 9;
            this.lblSelectedDir.AutoSize = true;
            this.lblSelectedDir.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblSelectedDir.Location = new System.Drawing.Point(17, 90);
            this.lblSelectedDir.Name = "lblSelectedDir";
            this.lblSelectedDir.Size = new System.Drawing.Size(140, 14);
            this.lblSelectedDir.TabIndex = 8;
            this.lblSelectedDir.Text = "Currently Selected Path:";
            this.cmdChooseLogDir.Location = new System.Drawing.Point(76, 52);
            this.cmdChooseLogDir.Name = "cmdChooseLogDir";
            this.cmdChooseLogDir.Size = new System.Drawing.Size(173, 23);
            this.cmdChooseLogDir.TabIndex = 6;
            this.cmdChooseLogDir.Text = "&Choose Log Directory";
            this.cmdChooseLogDir.UseVisualStyleBackColor = true;
            this.cmdChooseLogDir.Click += new System.EventHandler(this.cmdChooseLogDir_Click);
            this.lblFindLogPath.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFindLogPath.Location = new System.Drawing.Point(17, 9);
            this.lblFindLogPath.Name = "lblFindLogPath";
            this.lblFindLogPath.Size = new System.Drawing.Size(309, 31);
            this.lblFindLogPath.TabIndex = 5;
            this.lblFindLogPath.Text = "Click the Choose Log Directory button below to choose the directory where the Call Logs can be found";
            this.ofdDB.FileName = "call_log.mdb";
            this.ofdDB.Filter = "Database Files|*.mdb|All files|*.*";
            this.saveDatabase.DefaultExt = "mdb";
            this.saveDatabase.Filter = "Database files|*.mdb|All files|*.*";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(490, 255);
            this.ControlBox = false;
            this.Controls.Add(this.pnlContent2);
            this.Controls.Add(this.pnlContent1);
            this.Controls.Add(this.pnlControls);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.picWizard);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWizard";
            this.Text = "BCM Call Logger";
            this.Load += new System.EventHandler(this.frmWizard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picWizard)).EndInit();
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlControls.ResumeLayout(false);
            this.pnlContent1.ResumeLayout(false);
            this.pnlContent1.PerformLayout();
            this.pnlContent2.ResumeLayout(false);
            this.pnlContent2.PerformLayout();
            this.ResumeLayout(false);

        }
        private IContainer components;
        #endregion

        /// <summary>
        /// Page number at which Next reads "&amp;Finish" and finishes instead of advancing; panels
        /// exist only for pages 1 and 2.
        /// </summary>
        protected int mNumberOfPages;
        protected int mCurrentPage;
        /// <summary>
        /// Stays null until frmWizard_Load runs; changePage hides it first, so page changes rely on
        /// Load having set it.
        /// </summary>
        protected Panel mCurrentPanel = null;
        /// <summary>
        /// Empty means nothing chosen yet; validatePage checks the text boxes, not these fields.
        /// </summary>
        protected string mDatabase = "";
        protected string mLogPath = "";
        /// <summary>
        /// "access" for a chosen or created database file, else the type the Advanced dialog supplied.
        /// </summary>
        protected string mDatabaseType = "access";

        public Settings appSettings=null;

        public int NumberOfPages
        {
            get { return mNumberOfPages; }
            set { mNumberOfPages = value; }
        }

        public int CurrentPage
        {
            get { return mCurrentPage; }
            set { mCurrentPage = value; }
        }
        
        /// <summary>
        /// The setter also fills the text box, so a value set from outside passes page 1
        /// validation.
        /// </summary>
        public string Database
        {
            get { return mDatabase; }
            set { mDatabase = value; txtCurrentlySelectedDatabase.Text = mDatabase; }
        }
        
        public string DatabaseType
        {
            get { return mDatabaseType; }
            set { mDatabaseType = value; }
        }

        public string LogPath
        {
            get { return mLogPath; }
            set { mLogPath = value; txtCurrentlySelectedLogPath.Text = mLogPath; }
        }

        /// <summary>
        /// Only page 1 disables Back and shows the step 1 title; every other page gets the step 2
        /// title. Example: NumberOfPages 2, CurrentPage 2 gives Back enabled, Next "&amp;Finish",
        /// and pnlContent2 shown.
        /// </summary>
        protected void changePage()
        {
            if (mCurrentPage == 1)
            {
                cmdBack.Enabled = false;
                lblStepTitle.Text = "1. Choose / Create Database";
            }
            else
            {
                cmdBack.Enabled = true;
                lblStepTitle.Text = "2. Locate BCM Log File Directory";
            }
            //Check if we're on the last page, if so, show 'Finish' instead of 'Next'
            if (mCurrentPage == mNumberOfPages) { cmdNext.Text = "&Finish"; } else { cmdNext.Text = "&Next"; }
            //Construct the panel's name, and retrieve it
            string panelName = "pnlContent" + mCurrentPage.ToString();
            // The old panel is hidden before the lookup, so if no panel matches, the swallowed
            // exception leaves no panel visible and mCurrentPanel unchanged.
            mCurrentPanel.Visible = false;
            try
            {
                // Find searches child controls too; indexing the empty result for an unknown name
                // throws, which the catch below absorbs.
                Panel pnl = (Panel) (Controls.Find(panelName, true)[0]);
                pnl.Visible = true;
                pnl.BringToFront();
                mCurrentPanel = pnl;
            }
            catch (System.Exception) {}
           
        }

        /// <summary>
        /// Validation runs on the page being left, so going back from step 2 also needs a log path.
        /// </summary>
        private void cmdBack_Click(object sender, System.EventArgs e)
        {
            //Check the page is valid
            if (validatePage()){
                mCurrentPage--;
                changePage();
            }
        }

        private void cmdNext_Click(object sender, System.EventArgs e)
        {
            if (validatePage()){
                // On the last page Next saves and closes instead of advancing.
                if (mCurrentPage == mNumberOfPages){
                    closeWizard();
                }
                else{
                    mCurrentPage++;
                    changePage();
                }
            }
        }

        /// <summary>
        /// Reads the text boxes; page 1 passes whenever its box is non-empty, including an Advanced
        /// connection string. Any page other than 1 or 2 returns false with no message.
        /// </summary>
        protected Boolean validatePage()
        {
            var r = false;
            switch(mCurrentPage){
                case 1:
                    if (txtCurrentlySelectedDatabase.Text != ""){
                        if (File.Exists(txtCurrentlySelectedDatabase.Text)){
                            r = true;
                        } else {
                            r = true;
                        }
                    } else {
                        MessageBox.Show("You must either choose an existing database or create a new one", "BCM Call Logger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;

                case 2:
                    if (txtCurrentlySelectedLogPath.Text != ""){
                        r=true;
                    } else {
                        MessageBox.Show("You must select the path to the BCM log files", "BCM Call Logger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;
            }
            return r;
        }

        /// <summary>
        /// Unlike changePage there is no catch: a CurrentPage with no matching panel throws here.
        /// Back, Next and the step title keep their designer values until the first page change.
        /// </summary>
        private void frmWizard_Load(object sender, System.EventArgs e)
        {
            //Get the current panel
            string panelName = "pnlContent" + mCurrentPage.ToString();
            Panel pnl = (Panel)(Controls.Find(panelName, true)[0]);
            mCurrentPanel = pnl;
            pnl.Visible = true;
            pnl.BringToFront();
        }

        private void cmdSelectExisting_Click(object sender, System.EventArgs e)
        {
            // A cancelled dialog chooses nothing, although FileName starts as "call_log.mdb".
            if (ofdDB.ShowDialog() == DialogResult.OK && ofdDB.FileName != ""){
                // A file that does not exist leaves the previous selection as it was, with no
                // message.
                if (File.Exists(ofdDB.FileName)){
                   mDatabase = ofdDB.FileName;
                   // Resets the type, replacing one set earlier through the Advanced dialog.
                   mDatabaseType = "access";
                   txtCurrentlySelectedDatabase.Text = ofdDB.FileName;
                }
            }
        }

        private void cmdChooseLogDir_Click(object sender, System.EventArgs e)
        {
            // Whatever non-empty SelectedPath the dialog leaves becomes the log path, whichever
            // button closed it.
            fldLogLocation.ShowDialog();
            if (fldLogLocation.SelectedPath != ""){
                mLogPath = fldLogLocation.SelectedPath;
                txtCurrentlySelectedLogPath.Text = fldLogLocation.SelectedPath;
            }
        }

        /// <summary>
        /// Saves the fields, not the text boxes; they agree because every handler sets both
        /// together.
        /// </summary>
        private void closeWizard(){
            //The user has completed entering data on all screens. Now save the settings.
            appSettings.LogFilePath = mLogPath;
            appSettings.DatabasePath = mDatabase;
            appSettings.DatabaseType = mDatabaseType;
            appSettings.Save();
            Close();
        }

        private void cmdCreateNew_Click(object sender, System.EventArgs e)
        {
            // The new database is a copy of the template "master.md_" in the current working
            // directory; without that file the button does nothing.
            string masterLocation = Path.Combine(Environment.CurrentDirectory, "master.md_");
            if (File.Exists(masterLocation)){
                saveDatabase.Title = "Choose location for database";
                saveDatabase.FileName = "call_database.mdb";
                saveDatabase.InitialDirectory = Environment.CurrentDirectory;
                DialogResult res=saveDatabase.ShowDialog();
                if (res == DialogResult.OK) {
                    try{

                        // Overwrites any existing file at the chosen path. If the copy fails, the
                        // user is told and the previous selection is kept.
                        File.Copy(masterLocation, saveDatabase.FileName, true);
                        mDatabase = saveDatabase.FileName;
                        mDatabaseType = "access";
                        txtCurrentlySelectedDatabase.Text = saveDatabase.FileName;
                    } catch (System.Exception ex){
                        MessageBox.Show("Unable to create the database: " + ex.Message);
                    }
                }
            }
        }

        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult res=MessageBox.Show("Are you sure you wish to close the wizard before it has completed? BCM Call Logger will close, and the wizard will run again the next time BCM Call Logger is opened.", "Close Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res == DialogResult.Yes){
                // Ends the process at once with exit code -1, so closeWizard never runs and
                // nothing is saved.
                System.Environment.Exit(-1);
            }
        }

        private void cmdDBAdvanced_Click(object sender, System.EventArgs e)
        {
            // Shown modally; an empty _connectionString afterwards leaves the database and type
            // unchanged, otherwise both are replaced along with the text box.
            var f=new frmWizardAdvanced();
            f.ShowDialog();
            if (f._connectionString!=""){
                txtCurrentlySelectedDatabase.Text=f._connectionString;
                mDatabase=f._connectionString;
                mDatabaseType=f._dbType;
            }
        }

    }
}
