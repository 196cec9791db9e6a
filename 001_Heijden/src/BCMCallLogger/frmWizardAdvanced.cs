using System;
using System.Windows.Forms;

namespace BCMCallLogger
{
    /// <summary>
    /// Advanced database dialog: the connection type (access, odbc or oledb) and the database
    /// file or full connection string. OK fills _connectionString and _dbType; Cancel leaves
    /// _connectionString empty.
    /// </summary>
    public class frmWizardAdvanced : Form
    {
        private Label lblType;
        private ComboBox cmbType;
        private Label lblConnectionString;
        private TextBox txtConnectionString;
        private Button cmdOK;
        private Button cmdCancel;

        public string _connectionString = "";
        public string _dbType = "";

        public frmWizardAdvanced()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblType = new Label();
            this.cmbType = new ComboBox();
            this.lblConnectionString = new Label();
            this.txtConnectionString = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            this.lblType.Location = new System.Drawing.Point(12, 15);
            this.lblType.Size = new System.Drawing.Size(110, 20);
            this.lblType.Text = "Connection type:";
            this.cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbType.Items.AddRange(new object[] { "access", "odbc", "oledb" });
            this.cmbType.Location = new System.Drawing.Point(125, 12);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(120, 21);
            this.cmbType.SelectedIndex = 0;
            this.lblConnectionString.Location = new System.Drawing.Point(12, 45);
            this.lblConnectionString.Size = new System.Drawing.Size(400, 20);
            this.lblConnectionString.Text = "Database file (access) or connection string (odbc, oledb):";
            this.txtConnectionString.Location = new System.Drawing.Point(12, 68);
            this.txtConnectionString.Name = "txtConnectionString";
            this.txtConnectionString.Size = new System.Drawing.Size(440, 20);
            this.cmdOK.Location = new System.Drawing.Point(296, 100);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Text = "&OK";
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(377, 100);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Text = "&Cancel";
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(464, 135);
            this.Controls.AddRange(new Control[] { this.lblType, this.cmbType, this.lblConnectionString, this.txtConnectionString, this.cmdOK, this.cmdCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWizardAdvanced";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Advanced Database Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void SetConnectionString(string connectionString)
        {
            txtConnectionString.Text = connectionString == "n/a" ? "" : connectionString;
        }

        public void SetConnectionType(string connectionType)
        {
            int index = cmbType.Items.IndexOf(connectionType);
            if (index >= 0)
                cmbType.SelectedIndex = index;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            _connectionString = txtConnectionString.Text.Trim();
            _dbType = cmbType.SelectedItem.ToString();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
