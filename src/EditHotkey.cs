/*
 * A dialog with two modifier lists and one key list, preset to CTRL, ALT and N. OK writes the
 * choice to the Hotkey setting as one string joined by " + ". GetKey and GetKeyModifier map the
 * parts of such a string back to Keys and HotKey modifiers.
 */
using System;
using System.Windows.Forms;

// Picks the hotkey's two modifiers and its key; OK stores them as "CTRL + ALT + N"
public class EditHotkey : System.Windows.Forms.Form
{
	private System.Windows.Forms.ComboBox cbModifier1;
	private System.Windows.Forms.ComboBox cbModifier2;
	private System.Windows.Forms.ComboBox cbKey;
	private System.Windows.Forms.Button bOK;
	private System.Windows.Forms.Button bCancel;
	private static readonly string[] m_modifiers = { "CTRL", "ALT", "SHIFT" };
	private const string m_keys = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

	public EditHotkey()
	{
		InitializeComponent();

		this.cbModifier1.Items.AddRange(m_modifiers);
		this.cbModifier2.Items.AddRange(m_modifiers);
		foreach (char c in m_keys)
			this.cbKey.Items.Add(c.ToString());

		this.cbModifier1.SelectedIndex = 0;
		this.cbModifier2.SelectedIndex = 1;
		// SelectedItem matches by string equality, so "N" selects the item the loop added.
		this.cbKey.SelectedItem = "N";
	}

	private void InitializeComponent()
	{
		this.cbModifier1 = new System.Windows.Forms.ComboBox();
		this.cbModifier2 = new System.Windows.Forms.ComboBox();
		this.cbKey = new System.Windows.Forms.ComboBox();
		this.bOK = new System.Windows.Forms.Button();
		this.bCancel = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// cbModifier1
		// 
		this.cbModifier1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cbModifier1.Location = new System.Drawing.Point(8, 16);
		this.cbModifier1.Name = "cbModifier1";
		this.cbModifier1.Size = new System.Drawing.Size(72, 21);
		this.cbModifier1.TabIndex = 0;
		// 
		// cbModifier2
		// 
		this.cbModifier2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cbModifier2.Location = new System.Drawing.Point(88, 16);
		this.cbModifier2.Name = "cbModifier2";
		this.cbModifier2.Size = new System.Drawing.Size(72, 21);
		this.cbModifier2.TabIndex = 1;
		// 
		// cbKey
		// 
		this.cbKey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cbKey.Location = new System.Drawing.Point(168, 16);
		this.cbKey.Name = "cbKey";
		this.cbKey.Size = new System.Drawing.Size(48, 21);
		this.cbKey.TabIndex = 2;
		// 
		// bOK
		// 
		this.bOK.Location = new System.Drawing.Point(64, 56);
		this.bOK.Name = "bOK";
		this.bOK.TabIndex = 3;
		this.bOK.Text = "OK";
		this.bOK.Click += new System.EventHandler(this.bOK_Click);
		// 
		// bCancel
		// 
		this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.bCancel.Location = new System.Drawing.Point(144, 56);
		this.bCancel.Name = "bCancel";
		this.bCancel.TabIndex = 4;
		this.bCancel.Text = "Cancel";
		// 
		// EditHotkey
		// 
		this.AcceptButton = this.bOK;
		this.CancelButton = this.bCancel;
		this.ClientSize = new System.Drawing.Size(226, 88);
		this.Controls.Add(this.cbModifier1);
		this.Controls.Add(this.cbModifier2);
		this.Controls.Add(this.cbKey);
		this.Controls.Add(this.bOK);
		this.Controls.Add(this.bCancel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "EditHotkey";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Edit Hotkey";
		this.ResumeLayout(false);
	}

	private void bOK_Click(object sender, System.EventArgs e)
	{
		RegistrySettings.SetString("Hotkey", cbModifier1.Text + " + " + cbModifier2.Text + " + " + cbKey.Text);
		this.DialogResult = DialogResult.OK;
	}

	// The key of a key name, Keys.None for anything else
	public static Keys GetKey(string name)
	{
		// Only a single letter or digit maps, because its character code equals the Keys value:
		// "N" is 78, which is Keys.N.
		if (name.Length == 1 && m_keys.IndexOf(name) != -1)
			return (Keys)name[0];

		return Keys.None;
	}

	public static HotKey.KeyModifiers GetKeyModifier(string name)
	{
		switch (name)
		{
			case "CTRL":
				return HotKey.KeyModifiers.Control;
			case "ALT":
				return HotKey.KeyModifiers.Alt;
			case "SHIFT":
				return HotKey.KeyModifiers.Shift;
		}

		return HotKey.KeyModifiers.None;
	}
}
