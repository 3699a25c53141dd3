/*
 * A fixed About dialog showing the program name and the given version; its OK button closes it.
 */
using System;
using System.Windows.Forms;

// The program's name and version
public class AboutDlg : System.Windows.Forms.Form
{
	private System.Windows.Forms.Label lAbout;
	private System.Windows.Forms.Button bOK;

	public AboutDlg(string version)
	{
		InitializeComponent();

		// The \n splits the centered label into two lines.
		this.lAbout.Text = "Windows Wallpaper Rotator\nVersion " + version;
	}

	private void InitializeComponent()
	{
		this.lAbout = new System.Windows.Forms.Label();
		this.bOK = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// lAbout
		// 
		this.lAbout.Location = new System.Drawing.Point(8, 16);
		this.lAbout.Name = "lAbout";
		this.lAbout.Size = new System.Drawing.Size(224, 40);
		this.lAbout.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// bOK
		// 
		this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.bOK.Location = new System.Drawing.Point(82, 64);
		this.bOK.Name = "bOK";
		this.bOK.TabIndex = 0;
		this.bOK.Text = "OK";
		// 
		// AboutDlg
		// 
		this.AcceptButton = this.bOK;
		this.ClientSize = new System.Drawing.Size(240, 96);
		this.Controls.Add(this.lAbout);
		this.Controls.Add(this.bOK);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AboutDlg";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "About";
		this.ResumeLayout(false);
	}
}
