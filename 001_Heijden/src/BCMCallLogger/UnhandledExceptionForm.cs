using System;
using System.Windows.Forms;

namespace BCMCallLogger
{
    /// <summary>
    /// Shows an exception that nothing caught; the program closes after it.
    /// </summary>
    public class UnhandledExceptionForm : Form
    {
        private Label lblMessage;
        private TextBox txtDetails;
        private Button cmdClose;

        public Exception mErrorException;

        public UnhandledExceptionForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.txtDetails = new TextBox();
            this.cmdClose = new Button();
            this.SuspendLayout();
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Size = new System.Drawing.Size(460, 35);
            this.lblMessage.Text = "BCM Call Logger has encountered a problem and needs to close. Please email the details below to support@product-vendor.example.";
            this.txtDetails.Location = new System.Drawing.Point(12, 47);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = ScrollBars.Both;
            this.txtDetails.Size = new System.Drawing.Size(460, 200);
            this.cmdClose.DialogResult = DialogResult.OK;
            this.cmdClose.Location = new System.Drawing.Point(397, 255);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Text = "&Close";
            this.AcceptButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(484, 290);
            this.Controls.AddRange(new Control[] { this.lblMessage, this.txtDetails, this.cmdClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "UnhandledExceptionForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BCM Call Logger - Error";
            this.Load += new EventHandler(this.UnhandledExceptionForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void UnhandledExceptionForm_Load(object sender, EventArgs e)
        {
            Util.StampLog("Unhandled exception: " + mErrorException, "Critical");
            txtDetails.Text = mErrorException.ToString().Replace("\n", Environment.NewLine).Replace("\r\r", "\r");
        }
    }
}
