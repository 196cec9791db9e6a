using System;
using System.Windows.Forms;

namespace BCMCallLogger
{
    /// <summary>
    /// Help > About: the product, its version and whether it is registered.
    /// </summary>
    public class frmAbout : Form
    {
        private PictureBox picLogo;
        private Label lblAbout;
        private Button cmdOK;

        public frmAbout()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.picLogo = new PictureBox();
            this.lblAbout = new Label();
            this.cmdOK = new Button();
            this.SuspendLayout();
            this.picLogo.Image = global::BCMCallLogger.Properties.Resources.zallarex_logo;
            this.picLogo.Location = new System.Drawing.Point(12, 12);
            this.picLogo.Size = new System.Drawing.Size(147, 34);
            this.picLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            this.lblAbout.Location = new System.Drawing.Point(12, 55);
            this.lblAbout.Name = "lblAbout";
            this.lblAbout.Size = new System.Drawing.Size(300, 60);
            this.lblAbout.Text = Application.ProductName + "\nVersion " + Application.ProductVersion +
                "\n" + (Program.REGISTERED ? "Registered" : "Unregistered demo");
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Location = new System.Drawing.Point(237, 120);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Text = "&OK";
            this.AcceptButton = this.cmdOK;
            this.ClientSize = new System.Drawing.Size(324, 155);
            this.Controls.AddRange(new Control[] { this.picLogo, this.lblAbout, this.cmdOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAbout";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About BCM Call Logger";
            this.ResumeLayout(false);
        }
    }
}
