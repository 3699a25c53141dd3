/*
 * Keeps a list of wallpaper images and, on a repeating timer, a global hotkey or the Test button,
 * picks a random one and sets it as the desktop wallpaper. The list is saved to a data file beside
 * the executable, and the interval, startup, balloon, hotkey and last-folder settings are kept
 * through RegistrySettings. Every edit follows the same path: change m_imageList, call ListImages
 * to refill the listbox, then call SaveData. Listbox positions are assumed to equal m_imageList
 * positions. Images that are not .bmp are first converted into a temporary BMP file and then
 * applied.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Diagnostics;

public class CWallpaperDialog : System.Windows.Forms.Form
{
	private System.Windows.Forms.GroupBox groupBox2;
	private System.Windows.Forms.ListBox lbImages;
	private System.Windows.Forms.GroupBox groupBox3;
	private System.Windows.Forms.Button bStart;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.NumericUpDown nChangeFreq;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.Button bAssign;
	private System.Windows.Forms.Button bTest;
	private System.Windows.Forms.Button bRemoveSelected;
	private System.Windows.Forms.TextBox tbHotkey;
	private System.Windows.Forms.NotifyIcon icoTaskbar;
	private System.Windows.Forms.Button bExit;
	private System.Windows.Forms.Button bHide;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Button bAddFolder;
	private HotKey m_hotkey;
	private WallpaperImages m_imageList;
	private System.Timers.Timer timer;
	/// <summary>
	/// Path of the wallpaper last chosen by NextWallpaper, or empty when none; HighlightCurrent
	/// looks it up in the list. bUseCurrent_Click does not change it.
	/// </summary>
	private string m_currentImageFilename;
	/// <summary>
	/// Temporary BMP currently serving as the wallpaper; SetBackground deletes it only after a
	/// newer one has been applied.
	/// </summary>
	private string m_currentTempFile;
	private System.Windows.Forms.Button bClearAll;
	private System.Windows.Forms.Button bAddFile;
	private System.Windows.Forms.Button bEditSelected;
	private System.Windows.Forms.GroupBox groupBox1;
	private System.Windows.Forms.PictureBox pbPreview;
	private System.Windows.Forms.Button bUseCurrent;
	private System.Windows.Forms.MainMenu mainMenu1;
	private System.Windows.Forms.MenuItem menuItem1;
	private System.Windows.Forms.MenuItem menuItem2;
	private System.Windows.Forms.MenuItem m_mi_runAtStartup;
	private System.Windows.Forms.MenuItem m_mi_showBalloons;
	private NotifyIconBalloon m_balloonTip;
	private System.Windows.Forms.Button bEdit;
	/// <summary>
	/// Joined to the executable's directory by both LoadData and SaveData.
	/// </summary>
	private const string m_dataFile = "images.dat";
	private const string VERSION = "1.02";

	/// <summary>
	/// The components container owns the NotifyIcon, which was created with it, so disposing it
	/// also releases the tray icon.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
	    if (disposing)
	    {
	    	if (components != null) 
		 	{
				components.Dispose();
		    }
	      }
	      base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the layout and wires events. nChangeFreq has a minimum and default of 1 minute, and
	/// both its ValueChanged and Leave events go to nChangeFreq_ValueChanged. A listbox selection
	/// change refreshes the preview, and a click on the tray icon reopens the window.
	/// </summary>
	private void InitializeComponent()
	{
	    this.components = new System.ComponentModel.Container();
		ResourceManager res = new ResourceManager(typeof(CWallpaperDialog));
		this.bAddFolder = new System.Windows.Forms.Button();
		this.groupBox2 = new System.Windows.Forms.GroupBox();
		this.bRemoveSelected = new System.Windows.Forms.Button();
		this.lbImages = new System.Windows.Forms.ListBox();
		this.bClearAll = new System.Windows.Forms.Button();
		this.bAddFile = new System.Windows.Forms.Button();
		this.bEditSelected = new System.Windows.Forms.Button();
		this.groupBox3 = new System.Windows.Forms.GroupBox();
		this.bEdit = new System.Windows.Forms.Button();
		this.bTest = new System.Windows.Forms.Button();
		this.tbHotkey = new System.Windows.Forms.TextBox();
		this.bAssign = new System.Windows.Forms.Button();
		this.label3 = new System.Windows.Forms.Label();
		this.nChangeFreq = new System.Windows.Forms.NumericUpDown();
		this.label2 = new System.Windows.Forms.Label();
		this.bUseCurrent = new System.Windows.Forms.Button();
		this.bStart = new System.Windows.Forms.Button();
		this.icoTaskbar = new System.Windows.Forms.NotifyIcon(this.components);
		this.bExit = new System.Windows.Forms.Button();
		this.bHide = new System.Windows.Forms.Button();
		this.groupBox1 = new System.Windows.Forms.GroupBox();
		this.pbPreview = new System.Windows.Forms.PictureBox();
		this.mainMenu1 = new System.Windows.Forms.MainMenu();
		this.menuItem2 = new System.Windows.Forms.MenuItem();
		this.m_mi_runAtStartup = new System.Windows.Forms.MenuItem();
		this.m_mi_showBalloons = new System.Windows.Forms.MenuItem();
		this.menuItem1 = new System.Windows.Forms.MenuItem();
		this.groupBox2.SuspendLayout();
		this.groupBox3.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.nChangeFreq)).BeginInit();
		this.groupBox1.SuspendLayout();
		this.SuspendLayout();
		// 
		// bAddFolder
		// 
		this.bAddFolder.Location = new System.Drawing.Point(184, 56);
		this.bAddFolder.Name = "bAddFolder";
		this.bAddFolder.Size = new System.Drawing.Size(104, 23);
		this.bAddFolder.TabIndex = 2;
		this.bAddFolder.Text = "Add Folder";
		this.bAddFolder.Click += new System.EventHandler(this.bAddFolder_Click);
		// 
		// groupBox2
		// 
		this.groupBox2.Controls.Add(this.bRemoveSelected);
		this.groupBox2.Controls.Add(this.lbImages);
		this.groupBox2.Controls.Add(this.bClearAll);
		this.groupBox2.Controls.Add(this.bAddFile);
		this.groupBox2.Controls.Add(this.bAddFolder);
		this.groupBox2.Controls.Add(this.bEditSelected);
		this.groupBox2.Location = new System.Drawing.Point(0, 0);
		this.groupBox2.Name = "groupBox2";
		this.groupBox2.Size = new System.Drawing.Size(296, 232);
		this.groupBox2.TabIndex = 0;
		this.groupBox2.TabStop = false;
		this.groupBox2.Text = "Images";
		// 
		// bRemoveSelected
		// 
		this.bRemoveSelected.Location = new System.Drawing.Point(184, 160);
		this.bRemoveSelected.Name = "bRemoveSelected";
		this.bRemoveSelected.Size = new System.Drawing.Size(104, 23);
		this.bRemoveSelected.TabIndex = 1;
		this.bRemoveSelected.Text = "Remove Selected";
		this.bRemoveSelected.Click += new System.EventHandler(this.bRemoveSelected_Click);
		// 
		// lbImages
		// 
		this.lbImages.Location = new System.Drawing.Point(8, 16);
		this.lbImages.Name = "lbImages";
		this.lbImages.Size = new System.Drawing.Size(168, 199);
		this.lbImages.TabIndex = 0;
		this.lbImages.DoubleClick+=new System.EventHandler(this.OnImage_DoubleClick);
		this.lbImages.SelectedIndexChanged+=new System.EventHandler(this.OnChangeImage);
		// 
		// bClearAll
		//
		this.bClearAll.Location = new System.Drawing.Point(184, 88);
		this.bClearAll.Name = "bClearAll";
		this.bClearAll.Size = new System.Drawing.Size(104, 23);
		this.bClearAll.TabIndex = 1;
		this.bClearAll.Text = "Clear All";
		this.bClearAll.Click += new System.EventHandler(this.bClearAll_Click);
		// 
		// bAddFile
		// 
		this.bAddFile.Location = new System.Drawing.Point(184, 24);
		this.bAddFile.Name = "bAddFile";
		this.bAddFile.Size = new System.Drawing.Size(104, 23);
		this.bAddFile.TabIndex = 1;
		this.bAddFile.Text = "Add File";
		this.bAddFile.Click += new System.EventHandler(this.bAddFile_Click);
		// 
		// bEditSelected
		// 
		this.bEditSelected.Location = new System.Drawing.Point(184, 192);
		this.bEditSelected.Name = "bEditSelected";
		this.bEditSelected.Size = new System.Drawing.Size(104, 23);
		this.bEditSelected.TabIndex = 1;
		this.bEditSelected.Text = "Edit Selected";
		this.bEditSelected.Click += new System.EventHandler(this.bEditSelected_Click);
		// 
		// groupBox3
		// 
		this.groupBox3.Controls.Add(this.bEdit);
		this.groupBox3.Controls.Add(this.bTest);
		this.groupBox3.Controls.Add(this.tbHotkey);
		this.groupBox3.Controls.Add(this.bAssign);
		this.groupBox3.Controls.Add(this.label3);
		this.groupBox3.Controls.Add(this.nChangeFreq);
		this.groupBox3.Controls.Add(this.label2);
		this.groupBox3.Controls.Add(this.bUseCurrent);
		this.groupBox3.Location = new System.Drawing.Point(0, 240);
		this.groupBox3.Name = "groupBox3";
		this.groupBox3.Size = new System.Drawing.Size(584, 88);
		this.groupBox3.TabIndex = 1;
		this.groupBox3.TabStop = false;
		this.groupBox3.Text = "Rotation Settings";
		// 
		// bTest
		// 
		this.bTest.Location = new System.Drawing.Point(224, 24);
		this.bTest.Name = "bTest";
		this.bTest.Size = new System.Drawing.Size(112, 23);
		this.bTest.TabIndex = 6;
		this.bTest.Text = "Test";
		this.bTest.Click += new System.EventHandler(this.bTest_Click);
		// 
		// tbHotkey
		// 
		this.tbHotkey.Enabled = false;
		this.tbHotkey.Location = new System.Drawing.Point(64, 56);
		this.tbHotkey.Name = "tbHotkey";
		this.tbHotkey.Size = new System.Drawing.Size(96, 20);
		this.tbHotkey.TabIndex = 5;
		this.tbHotkey.Text = "CTRL + ALT + N";
		// 
		// bAssign
		// 
		this.bAssign.Enabled = false;
		this.bAssign.Location = new System.Drawing.Point(224, 56);
		this.bAssign.Name = "bAssign";
		this.bAssign.Size = new System.Drawing.Size(112, 23);
		this.bAssign.TabIndex = 4;
		this.bAssign.Text = "Assign";
		//
		// label3
		// 
		this.label3.Enabled = false;
		this.label3.Location = new System.Drawing.Point(16, 56);
		this.label3.Name = "label3";
		this.label3.TabIndex = 3;
		this.label3.Text = "Hotkey";
		// 
		// nChangeFreq
		// 
		this.nChangeFreq.Location = new System.Drawing.Point(152, 24);
		this.nChangeFreq.Minimum = new decimal(new int[] {
															 1,
															 0,
															 0,
															 0});
		this.nChangeFreq.Name = "nChangeFreq";
		this.nChangeFreq.Size = new System.Drawing.Size(56, 20);
		this.nChangeFreq.TabIndex = 2;
		this.nChangeFreq.Value = new decimal(new int[] {
														   1,
														   0,
														   0,
														   0});
		this.nChangeFreq.ValueChanged+=new System.EventHandler(this.nChangeFreq_ValueChanged);
		this.nChangeFreq.Leave+=new System.EventHandler(this.nChangeFreq_ValueChanged);
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(16, 24);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(136, 23);
		this.label2.TabIndex = 1;
		this.label2.Text = "Change Frequency (mins)";
		// 
		// bUseCurrent
		// 
		this.bUseCurrent.Location = new System.Drawing.Point(352, 24);
		this.bUseCurrent.Name = "bUseCurrent";
		this.bUseCurrent.Size = new System.Drawing.Size(104, 24);
		this.bUseCurrent.TabIndex = 6;
		this.bUseCurrent.Text = "Use Current";
		this.bUseCurrent.Click += new System.EventHandler(this.bUseCurrent_Click);
		//
		// bStart
		// 
		this.bStart.Location = new System.Drawing.Point(8, 336);
		this.bStart.Name = "bStart";
		this.bStart.TabIndex = 2;
		this.bStart.Text = "Start";
		this.bStart.Click += new System.EventHandler(this.bStart_Click);
		// 
		// icoTaskbar
		//
		this.icoTaskbar.Icon = ((System.Drawing.Icon)(res.GetObject("icoTaskbar.Icon")));
		this.icoTaskbar.Text = "Wallpaper Rotator";
		this.icoTaskbar.Visible = true;
		this.icoTaskbar.Click+=new System.EventHandler(this.ShowDialog);
		// 
		// bExit
		// 
		this.bExit.Location = new System.Drawing.Point(504, 336);
		this.bExit.Name = "bExit";
		this.bExit.TabIndex = 2;
		this.bExit.Text = "Exit";
		this.bExit.Click += new System.EventHandler(this.bExit_Click);
		// 
		// bHide
		// 
		this.bHide.Location = new System.Drawing.Point(224, 336);
		this.bHide.Name = "bHide";
		this.bHide.Size = new System.Drawing.Size(112, 23);
		this.bHide.TabIndex = 2;
		this.bHide.Text = "Hide";
		this.bHide.Click += new System.EventHandler(this.bHide_Click);
		// 
		// groupBox1
		// 
		this.groupBox1.Controls.Add(this.pbPreview);
		this.groupBox1.Location = new System.Drawing.Point(304, 0);
		this.groupBox1.Name = "groupBox1";
		this.groupBox1.Size = new System.Drawing.Size(280, 232);
		this.groupBox1.TabIndex = 3;
		this.groupBox1.TabStop = false;
		this.groupBox1.Text = "Preview";
		// 
		// pbPreview
		// 
		this.pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.pbPreview.Location = new System.Drawing.Point(8, 16);
		this.pbPreview.Name = "pbPreview";
		this.pbPreview.Size = new System.Drawing.Size(264, 208);
		this.pbPreview.TabIndex = 0;
		this.pbPreview.TabStop = false;
		// 
		// mainMenu1
		//
		this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.menuItem2, this.menuItem1});
		this.menuItem2.Index = 0;
		this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.m_mi_runAtStartup,
																				  this.m_mi_showBalloons});
		this.menuItem2.Text = "Settings";
		this.m_mi_runAtStartup.Index = 0;
		this.m_mi_runAtStartup.Text = "Run at startup";
		this.m_mi_runAtStartup.Click += new System.EventHandler(this.OnClick_RunAtStartup);
		// 
		// m_mi_showBalloons
		//
		this.m_mi_showBalloons.Index = 1;
		this.m_mi_showBalloons.Text = "Show Balloon Tips";
		this.m_mi_showBalloons.Click += new System.EventHandler(this.OnShowBalloonTips);
		//
		// menuItem1
		//
		this.menuItem1.Index = 1;
		this.menuItem1.Text = "About";
		this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
		//
		// bEdit
		// 
		this.bEdit.Location = new System.Drawing.Point(168, 56);
		this.bEdit.Name = "bEdit";
		this.bEdit.Size = new System.Drawing.Size(40, 23);
		this.bEdit.TabIndex = 7;
		this.bEdit.Text = "Edit";
		this.bEdit.Click += new System.EventHandler(this.bEdit_Click);
		// 
		// CWallpaperDialog
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(586, 363);
		this.ControlBox = false;
		this.Controls.Add(this.groupBox1);
		this.Controls.Add(this.bStart);
		this.Controls.Add(this.groupBox3);
		this.Controls.Add(this.groupBox2);
		this.Controls.Add(this.bExit);
		this.Controls.Add(this.bHide);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.Menu = this.mainMenu1;
		this.MinimizeBox = false;
		this.Name = "CWallpaperDialog";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Windows Wallpaper Rotator";
		this.groupBox2.ResumeLayout(false);
		this.groupBox3.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.nChangeFreq)).EndInit();
		this.groupBox1.ResumeLayout(false);
		this.ResumeLayout(false);

	}

	/// <summary>
	/// Windows Forms dialogs such as FolderBrowserDialog need a single-threaded apartment on the UI
	/// thread.
	/// </summary>
	[STAThread]
	static void Main() 
	{
	    Application.Run(new CWallpaperDialog());
	}

	public CWallpaperDialog()
	{
		InitializeComponent();

		bool	start = false;

		m_currentImageFilename = "";
		m_currentTempFile = "";

		// Initialize registry keys if they don't exist
		if ( RegistrySettings.IsSettingsValid() == false )
			RegistrySettings.CreateRegistryFolder();
		
		// Initialize balloon tips class
		m_balloonTip = new NotifyIconBalloon(this.icoTaskbar);

		// Load previous settings
		this.nChangeFreq.Value = RegistrySettings.GetNumber("ChangeFreq", 1);
		// The menu check marks mirror the registry values that NextWallpaper and
		// OnClick_RunAtStartup use.
		this.m_mi_runAtStartup.Checked = RegistrySettings.GetBoolean("Run at startup", false);
		this.m_mi_showBalloons.Checked = RegistrySettings.GetBoolean("Show Tool Balloons", true);

		// Load list of previous selected wallpaper images
		if (LoadData() == true )
		{
			// Show the loaded images on the listbox
			start = ListImages();
		}
		else
		{
			// Initialize the image list
			this.m_imageList = new WallpaperImages();
		}

		// Initialize rotation timer
		this.timer = new System.Timers.Timer() ;
		this.timer.Elapsed +=new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
		this.timer.SynchronizingObject = this; // raise it on the dialog's thread

		// Configure the hotkey
		String defKey = RegistrySettings.GetString("Hotkey", "");
		// An empty stored value means the default Ctrl+Alt+N hotkey.
		if ( defKey == "" )
		{
			m_hotkey = new HotKey(Keys.N,HotKey.KeyModifiers.Alt | HotKey.KeyModifiers.Control, new EventHandler(OnHotkey));
			tbHotkey.Text = "CTRL + ALT + N";
		}
		else
		{
			// Split the string
			string[] chunks = defKey.Split('+');
			// The stored text is expected as "MOD + MOD + KEY". For example, "CTRL + ALT + N"
			// splits into three parts, and after trimming, part 2 is the key while parts 0 and 1
			// are ORed as modifiers.
			if ( EditHotkey.GetKey(chunks[2].Trim()) != Keys.None )
			{
				m_hotkey = new HotKey(EditHotkey.GetKey(chunks[2].Trim()), EditHotkey.GetKeyModifier(chunks[0].Trim()) | EditHotkey.GetKeyModifier(chunks[1].Trim()), new EventHandler(OnHotkey));
				tbHotkey.Text = defKey;
			}
			else
			{
				// An unrecognised key leaves no hotkey and an empty textbox.
				m_hotkey = null;
				tbHotkey.Text = "";
			}
			
		}

		// Hide the dialog/window
		if ( start )
		{
			// start is true only when a saved list loaded and ListImages listed it. The timer was
			// created just above and is still disabled, so the bStart_Click call turns rotation
			// on.
			Hide();
			WindowState = FormWindowState.Minimized;
			
			// Starts the wallpaper rotator
			this.bStart_Click(null, null);
		}
	}

	public void StoreLastDirectory(string path)
	{
		RegistrySettings.SetString("LastDir", path);
	}

	public string GetLastDirectory()
	{
		return RegistrySettings.GetString("LastDir", "");
	}

	/// <summary>
	/// Asks for a folder and then for a time window and label suffix. Every .bmp, .jpg and .jpeg in
	/// that folder's top level is added in that extension order. Each entry gets that window and
	/// the file name plus the suffix.
	/// </summary>
	private void bAddFolder_Click(object sender, System.EventArgs e)
	{
		FolderBrowserDialog		dlg = new FolderBrowserDialog();

		if (GetLastDirectory() != "")
			dlg.SelectedPath = GetLastDirectory();

		// Display the folder browser dialog
		if (dlg.ShowDialog() == DialogResult.OK)
		{
			// Get value for start and end times
			MultipleAddTimes times = new MultipleAddTimes();
			times.ShowDialog();
		
			// Store the selected path to the registry
			StoreLastDirectory(dlg.SelectedPath);

			// Create a DirectoryInfo object from the specified path string
			DirectoryInfo		directory = new DirectoryInfo(dlg.SelectedPath);
			if (directory.Exists)
			{
				// Get all the filenames from the selected folder
				ArrayList fileList = new ArrayList();

				// Find only .bmp files
				FileInfo[] fileInfoBMP = directory.GetFiles("*.bmp"); 
				foreach (FileInfo fileBMP in fileInfoBMP)
				    fileList.Add(fileBMP.FullName);

				// Find only .jpg files
				FileInfo[] fileInfoJPG = directory.GetFiles("*.jpg"); 
				foreach (FileInfo fileJPG in fileInfoJPG)
				    fileList.Add(fileJPG.FullName);

				// Find only .jpeg files
				FileInfo[] fileInfoJPEG = directory.GetFiles("*.jpeg"); 
				foreach (FileInfo fileJPEG in fileInfoJPEG)
				    fileList.Add(fileJPEG.FullName);
				
				// Convert the arraylist into an array of strings
				string[] files = (string[])fileList.ToArray(typeof(string));
				if (files != null)
				{
					// Add to the wallpaper images list
					foreach (string f in files)
					{
						// Store to memory
						WallpaperImage	image = new WallpaperImage();
						// Display text is the file name followed by the suffix chosen in
						// MultipleAddTimes.
						image.DisplayText = new FileInfo(f).Name + times.AppendLabel;
						image.Fullpath = f;
						image.StartTime = times.Start;
						image.EndTime = times.End;

						this.m_imageList.AddImage(image);
					}

					// Update the image listbox
					ListImages();
					
					// Update the image file
					SaveData();
				}
			}
		}
	}

	/// <summary>
	/// Adds one file with an all-day window. DateTime.Parse of a time-only string yields today's
	/// date at that time.
	/// </summary>
	private void bAddFile_Click(object sender, System.EventArgs e)
	{
		OpenFileDialog		dlg = new OpenFileDialog();
		dlg.Filter = "Images (*.bmp, *.jpg)|*.bmp;*.jpg;*.jpeg";
		
		if (dlg.ShowDialog() == DialogResult.OK)
		if (dlg.FileName != null)
		{
			if (new FileInfo(dlg.FileName).Exists)
			{
				// Store to memory
				WallpaperImage		image = new WallpaperImage();
				image.DisplayText = new FileInfo(dlg.FileName).Name;
				image.Fullpath = dlg.FileName;
				image.StartTime = DateTime.Parse("00:00:00");
				image.EndTime = DateTime.Parse("23:59:59");

				this.m_imageList.AddImage(image);

				// Update the image listbox
				ListImages();
				
				// Update the image file
				SaveData();
			}
		}
	}

	private void bClearAll_Click(object sender, System.EventArgs e)
	{
		m_imageList.ClearImages();

		// Update the image listbox
		ListImages();
		
		// Update the image file
		SaveData();
	}

	/// <summary>
	/// Removes the same index from the model and the listbox so they stay aligned. It then selects
	/// the item that moved into that slot, or the new last item. For example, with 3 items,
	/// removing index 2 leaves a count of 2, so index 1 is selected. That selection also refreshes
	/// the preview.
	/// </summary>
	private void bRemoveSelected_Click(object sender, System.EventArgs e)
	{
		int		index = this.lbImages.SelectedIndex ;
		if ( index != -1 )
		{
			m_imageList.RemoveImageAt(index);
			this.lbImages.Items.RemoveAt(index);

			if ( lbImages.Items.Count > 0 ) 
			{
				// select the next
				if ( index < lbImages.Items.Count )
					lbImages.SelectedIndex = index;
				else
					lbImages.SelectedIndex = lbImages.Items.Count - 1;
			}

			// Save the new data
			SaveData();
		}
	}

	private void nChangeFreq_ValueChanged(object sender, System.EventArgs e)
	{
		// Write to registry
		RegistrySettings.SetNumber("ChangeFreq", (int)nChangeFreq.Value);

		// The constructor sets nChangeFreq.Value before the timer exists, which fires this handler
		// while timer is still null.
		if (this.timer != null)
		{
			// Changed on the fly
			bool Running = timer.Enabled;
			if (Running)
				timer.Stop();

			// Converts minutes to milliseconds; 5 becomes 300000. A running timer is stopped and
			// restarted so the new interval takes effect now.
			this.timer.Interval = (60 * 1000) * (int)nChangeFreq.Value ;

			if (Running)
				timer.Start();
		}
	}

	private void bTest_Click(object sender, System.EventArgs e)
	{
		this.NextWallpaper();
	}

	/// <summary>
	/// Toggles rotation. The interval is read from the registry, which nChangeFreq_ValueChanged
	/// keeps equal to the control. AutoReset makes the timer fire repeatedly.
	/// </summary>
	private void bStart_Click(object sender, System.EventArgs e)
	{
		if (this.timer.Enabled == false)
		{
			this.timer.Interval = (60 * 1000) * RegistrySettings.GetNumber("ChangeFreq", 1);
			this.timer.AutoReset = true;
			this.timer.Start();
			this.bStart.Text = "Stop";
		}
		else
		{
			this.timer.Stop();
			this.bStart.Text = "Start";
		}
	}

	private void bHide_Click(object sender, System.EventArgs e)
	{
		Hide();
		WindowState = FormWindowState.Minimized;
	}

	/// <summary>
	/// Restoring Normal state is required before HighlightCurrent, which acts only on a visible,
	/// normal window.
	/// </summary>
	private void ShowDialog(object sender, System.EventArgs e)
	{
		// Re-open the window
		this.Show();
		WindowState = FormWindowState.Normal;

		// Highlight the current wallpaper
		this.HighlightCurrent();
	}

	private void bExit_Click(object sender, System.EventArgs e)
	{
		// Turn off the frequency timer
		timer.Enabled = false;
		// Stopping and disposing the timer first prevents further Elapsed calls while the
		// application shuts down.
		this.timer.Dispose();

		// Terminate the application
		Application.Exit();
	}

	// Fired to update the wallpaper *** change background ***
	private void OnElapsedTime(System.Object source, System.Timers.ElapsedEventArgs e)
	{
		this.NextWallpaper();
	}

	// Simulate calling the next wallpaper
	public void OnHotkey(object sender, EventArgs e)
	{
		this.NextWallpaper();
	}

	// Updates the wallpaper
	public void NextWallpaper()
	{
		// Any exception is swallowed, so a bad image neither surfaces an error from a tick or
		// hotkey nor stops the timer. The balloon setting is reread from the registry on every
		// change, so toggling it takes effect at the next wallpaper. The balloon is also shown
		// when no image was picked.
		try
		{
			// Called on timeup or hotkey
			if (m_imageList != null)
			{
				string	nextImage = m_imageList.GetRandomImageFilename();
				if (nextImage != null)
				{
					// Set the wallpaper
					SetBackground(nextImage);

					// Store the filename
					this.m_currentImageFilename = nextImage;
				}
				else
				{
					// none
					this.m_currentImageFilename = "";
				}

				// Show Balloon TIP about the wallpaper update
				if ( RegistrySettings.GetBoolean("Show Tool Balloons", true) == true )
					this.m_balloonTip.ShowBalloon("Wallpaper Update", this.m_imageList.GetLastDisplayText(), 3000) ;

				// Highlight current
				this.HighlightCurrent();
			}
		}
		catch
		{
			// not important
		}
	}

	/// <summary>
	/// Selects the current wallpaper in the list only when the window is shown normally. The index
	/// is also checked against the listbox count in case the two have diverged.
	/// </summary>
	public void HighlightCurrent()
	{
		// check if the dialog is visible
		if ((this.Visible == true) && (WindowState == FormWindowState.Normal))
		if (m_currentImageFilename != "")
		if (m_imageList != null)
		{
			int		index = m_imageList.GetImageIndex(this.m_currentImageFilename);
			if (index != -1)
			if (index < lbImages.Items.Count)
			{
				// Select the item which was last used
				this.lbImages.SelectedIndex = index;
				// Setting SelectedIndex to its existing value raises no change event, so the
				// preview is refreshed explicitly.
				this.OnChangeImage(null, null); // simulate the change
			}
		}
	}

	/// <summary>
	/// Applies the selected image immediately without touching the timer or m_currentImageFilename.
	/// </summary>
	private void bUseCurrent_Click(object sender, System.EventArgs e)
	{
		if (lbImages.SelectedIndex != -1)
		{
			WallpaperImage		image = m_imageList.GetImageAt(lbImages.SelectedIndex);
			if (image != null)
			if (new FileInfo(image.Fullpath).Exists)
				SetBackground(image.Fullpath);
		}
	}

	/// <summary>
	/// The extension is compared in lower case, so ".BMP" files are also passed straight to
	/// SystemParametersInfo. Other formats are decoded and saved as BMP into a file from
	/// GetTempFileName.
	/// </summary>
	public void SetBackground(string file)
	{
		try
		{
			// Check if file is .bmp, feed directly to SPI
			if (new FileInfo(file).Extension.ToLower() == ".bmp")
			{
				WinAPI.SystemParametersInfo( WinAPI.SPI_SETDESKWALLPAPER, 
											 1, 
											 file,
											 2);
			}
			else
			{
				// For .jpg, create temporary file bitmap, feed to SPI
				string tempFile = System.IO.Path.GetTempFileName();
				Image img = Image.FromFile( file );
				
				// Get the bitmap image codec
				ImageCodecInfo myImageCodecInfo=GetEncoderInfo("image/bmp");

				// Save image as bitmap
				img.Save( tempFile, myImageCodecInfo, null);
				// Disposing releases the lock that Image.FromFile holds on the source file.
				img.Dispose();

				// Set screen background
				WinAPI.SystemParametersInfo( WinAPI.SPI_SETDESKWALLPAPER, 
					1, 
					tempFile, 
					2);

				// Delete the previous temp file
				if (m_currentTempFile != "")
				{
					FileInfo	fileInfo = new FileInfo(m_currentTempFile);
					if (fileInfo.Exists)
						fileInfo.Delete();
				}
				
				// Store the temp file name to cache
				this.m_currentTempFile = tempFile;
			}
		}
		catch
		{
			// Clearing the path means the next conversion has no earlier temp file to delete.
			this.m_currentTempFile = "";
		}
	}

	/// <summary>
	/// Linear search over the installed encoders; returns the first whose MIME type matches
	/// exactly, or null when none does.
	/// </summary>
	static ImageCodecInfo GetEncoderInfo(String mimeType)
    {
        int		j;
        ImageCodecInfo[] encoders;
        encoders = ImageCodecInfo.GetImageEncoders();
        for(j = 0; j < encoders.Length; ++j)
        {
            if(encoders[j].MimeType == mimeType)
                return encoders[j];
        }
        return null;
	}

	/// <summary>
	/// Reads the list from the data file in the directory of the executing assembly's first module.
	/// It returns false when the file is missing, when any exception occurs, or when ObjectIO.Load
	/// yields null; in that last case the file is also deleted. On false the constructor starts
	/// with an empty WallpaperImages.
	/// </summary>
	public bool LoadData()
	{
		try
		{
			string		path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			if (path != "")
				path += @"\" + m_dataFile;

			if (new FileInfo(path).Exists == false)
				return false;
			
			// Load the image list
			m_imageList = (WallpaperImages)ObjectIO.Load(path);
			if (m_imageList == null)
			{
				// Delete the file and return false
				new FileInfo(path).Delete();
				return false;
			}
			else
			{
				return true;
			}
		}
		catch
		{
			return false;
		}
	}
	
	/// <summary>
	/// Uses the same path as LoadData. There is no try/catch, so any exception from ObjectIO.Store
	/// reaches the calling event handler.
	/// </summary>
	public void SaveData()
	{
		string		path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		if (path != "")
			path += @"\" + m_dataFile;
		
		// Saves all images
		ObjectIO.Store(path, m_imageList);
	}

	// Lists all the images in the listbox
	public bool ListImages()
	{
		// Refills the listbox in model order so listbox index i names model image i. It returns
		// true only when both the model and its image array are non-null, even if the array is
		// empty.
		if (m_imageList != null)
		{
			// Clear the listbox
			this.lbImages.Items.Clear();

			// Get all images in the image list
			WallpaperImage[] images = m_imageList.GetAllImages();
			if (images != null)
			{
				for(int i = 0; i < images.Length; i++)
				    this.lbImages.Items.Add(images[i].DisplayText);

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Opens ImageEdit on the selected image; on OK it updates the entry found by its path before
	/// the edit. Relisting clears the selection.
	/// </summary>
	private void OnImage_DoubleClick(object sender, System.EventArgs e)
	{
		if (lbImages.SelectedIndex != -1)
		{
			WallpaperImage image = m_imageList.GetImageAt(lbImages.SelectedIndex);
			if (image != null)
			{
				ImageEdit		dlg = new ImageEdit(image);
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					m_imageList.UpdateImage(image.Fullpath, dlg.Image);
					ListImages();
					SaveData();
				}
			}
		}
	}

	private void bEditSelected_Click(object sender, System.EventArgs e)
	{
		// Same as double-clicking the selected image
		this.OnImage_DoubleClick(null, null);
	}

	/// <summary>
	/// Loads the file, shrinks it to the preview box size without keeping the aspect ratio, and
	/// shows the thumbnail. Both the full image and the previous preview are then disposed,
	/// releasing their memory and file locks.
	/// </summary>
	private void OnChangeImage(object sender, System.EventArgs e)
	{
		if (lbImages.SelectedIndex != -1)
		{
			WallpaperImage	image = m_imageList.GetImageAt(lbImages.SelectedIndex);
			if (image != null)
			{
				if (new FileInfo(image.Fullpath).Exists)
				{
					Image	img = Image.FromFile(image.Fullpath);
					Image	full = img, previous = this.pbPreview.Image;
					img = img.GetThumbnailImage(pbPreview.Width, pbPreview.Height, null, new System.IntPtr());
					this.pbPreview.Image = img;
					full.Dispose();
					if (previous != null)
						previous.Dispose();
				}
			}
		}
	}

	private void menuItem1_Click(object sender, System.EventArgs e)
	{
		AboutDlg		dlg = new AboutDlg(VERSION);
		dlg.ShowDialog();
	}

	private void OnClick_RunAtStartup(object sender, System.EventArgs e)
	{
		// Update the registry
		this.m_mi_runAtStartup.Checked = !this.m_mi_runAtStartup.Checked;
		// The check mark is flipped first, so the stored value and the Run entry both follow the
		// new state.
		RegistrySettings.SetBoolean("Run at startup", this.m_mi_runAtStartup.Checked);

		// Apply registry changes
		string	progName = Assembly.GetAssembly(typeof(CWallpaperDialog)).GetName().Name ;
		// The Run entry is named after the assembly and points to the running executable's path.
		string	progKeyValue = Process.GetCurrentProcess().MainModule.FileName ;
		if (this.m_mi_runAtStartup.Checked == true)
			RegistrySettings.AddToRunFolder(progName, progKeyValue);
		else
			RegistrySettings.RemoveFromRunFolder(progName) ;
	}

	private void OnShowBalloonTips(object sender, System.EventArgs e)
	{
		this.m_mi_showBalloons.Checked = ! this.m_mi_showBalloons.Checked;
		RegistrySettings.SetBoolean("Show Tool Balloons", this.m_mi_showBalloons.Checked);
	}

	/// <summary>
	/// After the dialog closes, the stored hotkey is reread whatever the dialog result and parsed
	/// as in the constructor. Unlike there, an unrecognised key leaves the textbox text unchanged.
	/// </summary>
	private void bEdit_Click(object sender, System.EventArgs e)
	{
		EditHotkey		dlg = new EditHotkey();
		dlg.ShowDialog();

		// Hotkey value.
		String defKey = RegistrySettings.GetString("Hotkey", "");
		if ( defKey == "" )
		{
			m_hotkey = new HotKey(Keys.N,HotKey.KeyModifiers.Alt | HotKey.KeyModifiers.Control, new EventHandler(OnHotkey));
			tbHotkey.Text = "CTRL + ALT + N";
		}
		else
		{
			// Split the string
			string[] chunks = defKey.Split('+');
			if ( EditHotkey.GetKey(chunks[2].Trim()) != Keys.None )
			{
				m_hotkey = new HotKey(EditHotkey.GetKey(chunks[2].Trim()), EditHotkey.GetKeyModifier(chunks[0].Trim()) | EditHotkey.GetKeyModifier(chunks[1].Trim()), new EventHandler(OnHotkey));
				tbHotkey.Text = defKey;
			}
			else
			{
				m_hotkey = null;
				return ;
			}
			
		}

	}
}
