/*
 * Shows a small topmost status box with three centred text lines and a fixed caption. The caller
 * constructs it hidden and calls ShowWaitWindow to display and paint it at once. It then changes
 * lines through the update methods, each of which repaints immediately and reports whether any
 * text is left.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BCMCallLogger
{
	/// <summary>
	/// Summary description for WaitWindow.
	/// </summary>
	public class WaitWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblWaitText1;
		private System.Windows.Forms.Label lblWaitText2;
		private System.Windows.Forms.Label lblWaitText3;

	private System.Windows.Forms.Label lblWaitTitle;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public WaitWindow()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Visible = false;
			lblWaitText1.Text = "";
			lblWaitText3.Text = "";
			lblWaitText2.Text = "";
		}

		/// <summary>
		/// Each text is trimmed before display, so none of the three arguments may be null.
		/// </summary>
		public WaitWindow(string sText1, string sText2, string sText3)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Visible = false;
			lblWaitText1.Text = sText1.Trim();
			lblWaitText2.Text = sText2.Trim();
			lblWaitText3.Text = sText3.Trim();
		}

	/// <summary>
	/// Update paints the invalidated area right away instead of waiting for the message loop, so
	/// the window appears even when the caller keeps the thread busy next.
	/// </summary>
	public void ShowWaitWindow()
	{
		this.Show();
		this.Invalidate();
		this.Update();
	}

	/// <summary>
	/// Returns false only when all three lines are empty after trimming; for example,
	/// UpdateAllText(" ", "", "") clears the window and returns false.
	/// </summary>
	public bool UpdateAllText(string sText1, string sText2, string sText3)
	{

		lblWaitText1.Text = sText1.Trim();
		lblWaitText2.Text = sText2.Trim();
		lblWaitText3.Text = sText3.Trim();	
		this.Invalidate();
		this.Update();
		if (lblWaitText1.Text == "" && lblWaitText2.Text== "" && lblWaitText3.Text == "")
			return false;
		return true;
	}

	/// <summary>
	/// Repaints only this label but tests all three for the return value, so clearing one line
	/// still returns true while another line has text.
	/// </summary>
	public bool UpdateText1(string sText)
	{

		lblWaitText1.Text = sText.Trim();
		lblWaitText1.Invalidate();
		lblWaitText1.Update();
		if (lblWaitText1.Text == "" && lblWaitText2.Text== "" && lblWaitText3.Text == "")
			return false;
		return true;
	}

	public bool UpdateText2(string sText)
	{

		lblWaitText2.Text = sText.Trim();
		lblWaitText2.Invalidate();
		lblWaitText2.Update();
		if (lblWaitText1.Text == "" && lblWaitText2.Text== "" && lblWaitText3.Text == "")
			return false;
		return true;
	}

	public bool UpdateText3(string sText)
	{

		lblWaitText3.Text = sText.Trim();
		lblWaitText3.Invalidate();
		lblWaitText3.Update();
		if (lblWaitText1.Text == "" && lblWaitText2.Text== "" && lblWaitText3.Text == "")
			return false;
		return true;
	}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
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
            this.lblWaitText1 = new System.Windows.Forms.Label();
            this.lblWaitText2 = new System.Windows.Forms.Label();
            this.lblWaitText3 = new System.Windows.Forms.Label();
            this.lblWaitTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblWaitText1
            // 
            this.lblWaitText1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWaitText1.Location = new System.Drawing.Point(4, 3);
            this.lblWaitText1.Name = "lblWaitText1";
            this.lblWaitText1.Size = new System.Drawing.Size(535, 16);
            this.lblWaitText1.TabIndex = 0;
            this.lblWaitText1.Text = "Wait Text 1";
            this.lblWaitText1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblWaitText2
            // 
            this.lblWaitText2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWaitText2.Location = new System.Drawing.Point(4, 22);
            this.lblWaitText2.Name = "lblWaitText2";
            this.lblWaitText2.Size = new System.Drawing.Size(535, 15);
            this.lblWaitText2.TabIndex = 1;
            this.lblWaitText2.Text = "Wait Text 2";
            this.lblWaitText2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblWaitText3
            // 
            this.lblWaitText3.Location = new System.Drawing.Point(4, 44);
            this.lblWaitText3.Name = "lblWaitText3";
            this.lblWaitText3.Size = new System.Drawing.Size(536, 14);
            this.lblWaitText3.TabIndex = 2;
            this.lblWaitText3.Text = "Wait Text 3";
            this.lblWaitText3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblWaitTitle
            // 
            this.lblWaitTitle.Location = new System.Drawing.Point(455, 57);
            this.lblWaitTitle.Name = "lblWaitTitle";
            this.lblWaitTitle.Size = new System.Drawing.Size(72, 14);
            this.lblWaitTitle.TabIndex = 3;
            this.lblWaitTitle.Text = "Wait Window";
            this.lblWaitTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // WaitWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(526, 68);
            this.ControlBox = false;
            this.Controls.Add(this.lblWaitTitle);
            this.Controls.Add(this.lblWaitText3);
            this.Controls.Add(this.lblWaitText2);
            this.Controls.Add(this.lblWaitText1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MinimizeBox = false;
            this.Name = "WaitWindow";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);

        }
        #endregion

    }
}
