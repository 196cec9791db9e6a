using System.Windows.Forms;

namespace BCMCallLogger.Forms
{
    /// <summary>
    /// Shows an ActiveReports document: set Viewer.Document.
    /// </summary>
    public class frmReportViewer : Form
    {
        public DataDynamics.ActiveReports.Viewer.Viewer Viewer;

        public frmReportViewer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Viewer = new DataDynamics.ActiveReports.Viewer.Viewer();
            this.SuspendLayout();
            this.Viewer.Dock = DockStyle.Fill;
            this.Viewer.Name = "Viewer";
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.Viewer);
            this.Name = "frmReportViewer";
            this.Text = "Call Detail Report";
            this.ResumeLayout(false);
        }
    }
}
