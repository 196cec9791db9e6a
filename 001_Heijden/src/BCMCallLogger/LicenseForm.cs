using System;
using System.Windows.Forms;

namespace BCMCallLogger
{
    /// <summary>
    /// Shown when the demo has ended: enter the licensee and licence code. A code that passes
    /// Util.CheckLicenseStatus is saved to appSettings; the program exits either way.
    /// </summary>
    public class LicenseForm : Form
    {
        private Label lblMessage;
        private Label lblLicensee;
        private TextBox txtLicensee;
        private Label lblLicenseCode;
        private TextBox txtLicenseCode;
        private Button cmdOK;
        private Button cmdCancel;

        public BCMCallLogger.Classes.Settings appSettings;

        public LicenseForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.lblLicensee = new Label();
            this.txtLicensee = new TextBox();
            this.lblLicenseCode = new Label();
            this.txtLicenseCode = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Size = new System.Drawing.Size(360, 45);
            this.lblMessage.Text = "Your demo period has ended. Enter the licensee and licence code from your confirmation email, or visit http://www.product-vendor.example to purchase.";
            this.lblLicensee.Location = new System.Drawing.Point(12, 62);
            this.lblLicensee.Size = new System.Drawing.Size(90, 20);
            this.lblLicensee.Text = "Licensed to:";
            this.txtLicensee.Location = new System.Drawing.Point(105, 59);
            this.txtLicensee.Name = "txtLicensee";
            this.txtLicensee.Size = new System.Drawing.Size(267, 20);
            this.lblLicenseCode.Location = new System.Drawing.Point(12, 90);
            this.lblLicenseCode.Size = new System.Drawing.Size(90, 20);
            this.lblLicenseCode.Text = "Licence code:";
            this.txtLicenseCode.Location = new System.Drawing.Point(105, 87);
            this.txtLicenseCode.Name = "txtLicenseCode";
            this.txtLicenseCode.Size = new System.Drawing.Size(267, 20);
            this.cmdOK.Location = new System.Drawing.Point(216, 120);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Text = "&OK";
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(297, 120);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Text = "&Cancel";
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(384, 155);
            this.Controls.AddRange(new Control[] { this.lblMessage, this.lblLicensee, this.txtLicensee, this.lblLicenseCode, this.txtLicenseCode, this.cmdOK, this.cmdCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Demo license expired";
            this.Load += new EventHandler(this.LicenseForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void LicenseForm_Load(object sender, EventArgs e)
        {
            txtLicensee.Text = appSettings.Licensee;
            txtLicenseCode.Text = appSettings.LicenseCode;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (Util.CheckLicenseStatus(txtLicensee.Text, txtLicenseCode.Text))
            {
                appSettings.Licensee = txtLicensee.Text;
                appSettings.LicenseCode = txtLicenseCode.Text;
                appSettings.Save();
                MessageBox.Show("Thank you for registering. Please start BCM Call Logger again.", "BCM Call Logger");
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show("The license entered does not appear to be valid. Please check you have entered the correct licensee and license code from your confirmation email.", "Unable to process license details", MessageBoxButtons.OK);
            }
        }
    }
}
