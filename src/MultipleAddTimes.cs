/*
 * Asks for a start time, an end time and a label, with the pickers preset to the whole day.
 * Subclasses use the protected controls directly.
 */
using System;
using System.Windows.Forms;

// Start and end times of day, and a label appended to each name, for the files of a folder
public class MultipleAddTimes : System.Windows.Forms.Form
{
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label2;
	protected System.Windows.Forms.Label label3;
	protected System.Windows.Forms.DateTimePicker dtStart;
	protected System.Windows.Forms.DateTimePicker dtEnd;
	protected System.Windows.Forms.TextBox tbText;
	private System.Windows.Forms.Button bOK;
	private System.Windows.Forms.Button bCancel;
	/// <summary>
	/// DateTime.Parse of a time alone gives that time on the current date.
	/// </summary>
	private DateTime m_start = DateTime.Parse("00:00:00");
	private DateTime m_end = DateTime.Parse("23:59:59");
	private string m_appendLabel = "";

	public MultipleAddTimes()
	{
		InitializeComponent();

		this.dtStart.Value = m_start;
		this.dtEnd.Value = m_end;
	}

	public DateTime Start
	{
		get { return m_start; }
	}

	public DateTime End
	{
		get { return m_end; }
	}

	public string AppendLabel
	{
		get { return m_appendLabel; }
	}

	private void InitializeComponent()
	{
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.label3 = new System.Windows.Forms.Label();
		this.dtStart = new System.Windows.Forms.DateTimePicker();
		this.dtEnd = new System.Windows.Forms.DateTimePicker();
		this.tbText = new System.Windows.Forms.TextBox();
		this.bOK = new System.Windows.Forms.Button();
		this.bCancel = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(8, 16);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(80, 20);
		this.label1.Text = "Start time";
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(8, 48);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(80, 20);
		this.label2.Text = "End time";
		// 
		// label3
		// 
		this.label3.Location = new System.Drawing.Point(8, 80);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(80, 20);
		this.label3.Text = "Append label";
		// 
		// dtStart
		// 
		this.dtStart.Format = System.Windows.Forms.DateTimePickerFormat.Time;
		this.dtStart.Location = new System.Drawing.Point(96, 16);
		this.dtStart.Name = "dtStart";
		this.dtStart.ShowUpDown = true;
		this.dtStart.Size = new System.Drawing.Size(136, 20);
		this.dtStart.TabIndex = 0;
		// 
		// dtEnd
		// 
		this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Time;
		this.dtEnd.Location = new System.Drawing.Point(96, 48);
		this.dtEnd.Name = "dtEnd";
		this.dtEnd.ShowUpDown = true;
		this.dtEnd.Size = new System.Drawing.Size(136, 20);
		this.dtEnd.TabIndex = 1;
		// 
		// tbText
		// 
		this.tbText.Location = new System.Drawing.Point(96, 80);
		this.tbText.Name = "tbText";
		this.tbText.Size = new System.Drawing.Size(136, 20);
		this.tbText.TabIndex = 2;
		// 
		// bOK
		// 
		this.bOK.Location = new System.Drawing.Point(40, 120);
		this.bOK.Name = "bOK";
		this.bOK.TabIndex = 3;
		this.bOK.Text = "OK";
		this.bOK.Click += new System.EventHandler(this.bOK_Click);
		// 
		// bCancel
		// 
		this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.bCancel.Location = new System.Drawing.Point(128, 120);
		this.bCancel.Name = "bCancel";
		this.bCancel.TabIndex = 4;
		this.bCancel.Text = "Cancel";
		// 
		// MultipleAddTimes
		// 
		this.AcceptButton = this.bOK;
		this.CancelButton = this.bCancel;
		this.ClientSize = new System.Drawing.Size(242, 152);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.dtStart);
		this.Controls.Add(this.dtEnd);
		this.Controls.Add(this.tbText);
		this.Controls.Add(this.bOK);
		this.Controls.Add(this.bCancel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "MultipleAddTimes";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Image Times";
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Only OK copies the controls into the fields. After Cancel, Start, End and AppendLabel still
	/// give the whole-day defaults and an empty label.
	/// </summary>
	private void bOK_Click(object sender, System.EventArgs e)
	{
		m_start = dtStart.Value;
		m_end = dtEnd.Value;
		m_appendLabel = tbText.Text;
		this.DialogResult = DialogResult.OK;
	}
}
