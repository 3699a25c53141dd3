/*
 * Drives each job of the main dialog through the Ui helpers. Every test runs inside Ui.Run, which
 * clears the stored settings, the saved list and the image folder first. The test then builds the
 * state it needs with RegistrySettings and Ui.SaveList before opening a dialog. Results are read
 * from the dialog's private fields, from images.dat loaded back with ObjectIO.Load, and from
 * RegistrySettings. Opening a second dialog with Ui.Open is how a test shows that a change was
 * saved for the next start. A modal dialog is answered by a Ui.Answer call made before the click
 * that opens it, because that click does not return until the dialog closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job of the main dialog, through CWallpaperDialog as Main creates it
public class JobTests
{
	[Fact]
	public void StartLoadsSettingsAndListThenHidesAndRotates()
	{
		Ui.Run(delegate
		{
			// The settings are written before the constructor runs, so the new dialog can pick
			// them up.
			RegistrySettings.SetNumber("ChangeFreq", 5);
			RegistrySettings.SetBoolean("Run at startup", true);
			RegistrySettings.SetBoolean("Show Tool Balloons", false);
			Ui.SaveList(Ui.Image("red.bmp"));

			// Built with new rather than Ui.Open, so Ui.Run neither shows nor disposes it. That is
			// why the test stops the timer itself at the end.
			CWallpaperDialog dlg = new CWallpaperDialog();

			Assert.False(dlg.Visible);
			Assert.Equal(FormWindowState.Minimized, dlg.WindowState);
			Assert.NotNull(dlg.Menu);
			Assert.NotNull(Ui.Field<NotifyIcon>(dlg, "icoTaskbar").Icon);
			Assert.Equal(5, Ui.Field<NumericUpDown>(dlg, "nChangeFreq").Value);
			Assert.True(Ui.Field<MenuItem>(dlg, "m_mi_runAtStartup").Checked);
			Assert.False(Ui.Field<MenuItem>(dlg, "m_mi_showBalloons").Checked);
			// This is the hotkey that Ui.Reset stores for every test.
			Assert.Equal("SHIFT + CTRL + Z", Ui.Field<TextBox>(dlg, "tbHotkey").Text);
			Assert.Equal(new object[] { "red.bmp" }, Ui.Field<ListBox>(dlg, "lbImages").Items.Cast<object>().ToArray());
			Assert.True(Ui.Field<System.Timers.Timer>(dlg, "timer").Enabled);
			// Stored minutes are expected as milliseconds: 5 × 60000 = 300000.
			Assert.Equal(5 * 60000.0, Ui.Field<System.Timers.Timer>(dlg, "timer").Interval);
			Ui.Field<System.Timers.Timer>(dlg, "timer").Stop();
		});
	}

	/// <summary>
	/// Copies the list box items into an array so Assert.Equal can compare them with the expected
	/// display texts.
	/// </summary>
	static object[] Listed(CWallpaperDialog dlg)
	{
		return Ui.Field<ListBox>(dlg, "lbImages").Items.Cast<object>().ToArray();
	}

	[Fact]
	public void AddFileIsListedAndThereAtTheNextStart()
	{
		Ui.Run(delegate
		{
			string red = Ui.Image("red.bmp");
			CWallpaperDialog dlg = Ui.Open();

			// The file dialog is found by its editable DropDown combo box, which takes the full
			// path in place of a typed file name.
			Ui.Answer("Open", delegate(Form f)
			{
				Ui.Find<ComboBox>(f, delegate(ComboBox c) { return c.DropDownStyle == ComboBoxStyle.DropDown; }).Text = red;
			});
			Ui.Click(dlg, "bAddFile");

			Assert.Equal(new object[] { "red.bmp" }, Listed(dlg));
			// A fresh dialog reads only what was saved, so this shows the added file was stored.
			Assert.Equal(new object[] { "red.bmp" }, Listed(Ui.Open()));
		});
	}

	[Fact]
	public void AddFolderTakesImagesWithTheirTimesAndLabel()
	{
		Ui.Run(delegate
		{
			Ui.Image("a.bmp");
			Ui.Image("b.jpg");
			Ui.Image("c.jpeg");
			// A file that is not an image, which the list is expected to skip.
			File.WriteAllText(Path.Combine(Ui.Folder, "notes.txt"), "");
			// LastDir points the folder dialog at the test folder, so pressing OK without filling
			// anything accepts it.
			RegistrySettings.SetString("LastDir", Ui.Folder);
			CWallpaperDialog dlg = Ui.Open();

			// The outer answer presses OK on the folder dialog and only then arms the inner one,
			// which answers the times dialog that opens next.
			Ui.Answer("OK", delegate(Form folder)
			{
				Ui.Answer("OK", delegate(Form times)
				{
					Ui.Named<DateTimePicker>(times, "dtStart").Value = DateTime.Parse("08:00");
					Ui.Named<DateTimePicker>(times, "dtEnd").Value = DateTime.Parse("18:30");
					// The text is appended to each file name, so a.bmp is expected to show as
					// "a.bmp (day)".
					Ui.Named<TextBox>(times, "tbText").Text = " (day)";
				});
			});
			Ui.Click(dlg, "bAddFolder");

			Assert.Equal(new object[] { "a.bmp (day)", "b.jpg (day)", "c.jpeg (day)" }, Listed(dlg));
			// Index 1 is b.jpg. Only the time of day is compared, because the pickers also carry a
			// date.
			WallpaperImage image = ((WallpaperImages)ObjectIO.Load(Ui.DataFile)).GetImageAt(1);
			Assert.Equal(Path.Combine(Ui.Folder, "b.jpg"), image.Fullpath);
			Assert.Equal(new TimeSpan(8, 0, 0), image.StartTime.TimeOfDay);
			Assert.Equal(new TimeSpan(18, 30, 0), image.EndTime.TimeOfDay);
			Assert.Equal(Ui.Folder, RegistrySettings.GetString("LastDir", ""));
		});
	}

	[Fact]
	public void EditSelectedChangesTextAndTimes()
	{
		Ui.Run(delegate
		{
			string red = Ui.Image("red.bmp");
			Ui.SaveList(red, Ui.Image("blue.jpg"));
			CWallpaperDialog dlg = Ui.Open();
			// The edit works on the selected entry, so the selection must be made before the
			// click.
			Ui.Field<ListBox>(dlg, "lbImages").SelectedIndex = 0;

			Ui.Answer("OK", delegate(Form edit)
			{
				Assert.Equal("red.bmp", Ui.Named<TextBox>(edit, "tbText").Text);
				Ui.Named<TextBox>(edit, "tbText").Text = "Red";
				Ui.Named<DateTimePicker>(edit, "dtEnd").Value = DateTime.Parse("12:00");
			});
			Ui.Click(dlg, "bEditSelected");

			// The path still points at red.bmp even though its label is now "Red".
			Assert.Equal(new object[] { "Red", "blue.jpg" }, Listed(Ui.Open()));
			WallpaperImage image = ((WallpaperImages)ObjectIO.Load(Ui.DataFile)).GetImageAt(0);
			Assert.Equal(red, image.Fullpath);
			Assert.Equal(new TimeSpan(12, 0, 0), image.EndTime.TimeOfDay);
		});
	}

	[Fact]
	public void RemoveSelectedAndClearAllAreSaved()
	{
		Ui.Run(delegate
		{
			Ui.SaveList(Ui.Image("a.bmp"), Ui.Image("b.bmp"), Ui.Image("c.bmp"));
			CWallpaperDialog dlg = Ui.Open();
			// Index 1 is b.bmp, the middle entry.
			Ui.Field<ListBox>(dlg, "lbImages").SelectedIndex = 1;

			Ui.Click(dlg, "bRemoveSelected");
			Assert.Equal(new object[] { "a.bmp", "c.bmp" }, Listed(Ui.Open()));

			// The first dialog is clicked again. It still holds a.bmp and c.bmp, and clearing them
			// is expected to save an empty list.
			Ui.Click(dlg, "bClearAll");
			Assert.Empty(Listed(Ui.Open()));
		});
	}

	[Fact]
	public void SelectingAnImageShowsItsPreview()
	{
		Ui.Run(delegate
		{
			Ui.SaveList(Ui.Image("red.bmp"), Ui.Image("blue.jpg"));
			CWallpaperDialog dlg = Ui.Open();

			// A change of selection is expected to load a preview into the picture box.
			Ui.Field<ListBox>(dlg, "lbImages").SelectedIndex = 0;
			System.Drawing.Image first = Ui.Field<PictureBox>(dlg, "pbPreview").Image;
			Assert.NotNull(first);

			Ui.Field<ListBox>(dlg, "lbImages").SelectedIndex = 1;
			Assert.NotSame(first, Ui.Field<PictureBox>(dlg, "pbPreview").Image);
			// Reading Width from a disposed GDI+ Image throws ArgumentException.
			Assert.Throws<ArgumentException>(delegate { return first.Width; }); // the previous preview is released
		});
	}

	[Fact]
	public void ChangeFrequencyIsStoredAndSetsTheTimer()
	{
		Ui.Run(delegate
		{
			CWallpaperDialog dlg = Ui.Open();
			// Started first so the timer is already running when the frequency changes. The change
			// to 3 minutes is expected to give 180000 ms.
			Ui.Click(dlg, "bStart");

			Ui.Field<NumericUpDown>(dlg, "nChangeFreq").Value = 3;

			Assert.Equal(3, RegistrySettings.GetNumber("ChangeFreq", 1));
			Assert.Equal(3 * 60000.0, Ui.Field<System.Timers.Timer>(dlg, "timer").Interval);
			Assert.True(Ui.Field<System.Timers.Timer>(dlg, "timer").Enabled);
		});
	}

	[Fact]
	public void StartChangesTheWallpaperOnTheTimerUntilStop()
	{
		Ui.Run(delegate
		{
			string red = Ui.Image("red.bmp");
			Ui.SaveList(red);
			RegistrySettings.SetBoolean("Show Tool Balloons", false);
			CWallpaperDialog dlg = Ui.Open(); // a saved list starts the rotation
			System.Timers.Timer timer = Ui.Field<System.Timers.Timer>(dlg, "timer");
			Assert.Equal("Stop", Ui.Field<Button>(dlg, "bStart").Text);
			Assert.Equal(60000.0, timer.Interval);

			// offThread starts true, so the wait cannot succeed until the handler has run at least
			// once and recorded InvokeRequired.
			bool offThread = true;
			timer.Elapsed += delegate { offThread = dlg.InvokeRequired; };
			// Shortened to 100 ms so a change happens well within WaitFor's limit.
			timer.Interval = 100;
			Assert.True(Ui.WaitFor(delegate { return Ui.Wallpaper() == red && !offThread; })); // on the dialog's thread

			// The same button toggles: a second click is expected to restore the Start label and
			// stop the timer.
			Ui.Click(dlg, "bStart");
			Assert.Equal("Start", Ui.Field<Button>(dlg, "bStart").Text);
			Assert.False(timer.Enabled);
		});
	}

	[Fact]
	public void HideTrayClickAndExit()
	{
		Ui.Run(delegate
		{
			CWallpaperDialog dlg = Ui.Open();

			Ui.Click(dlg, "bHide");
			Assert.False(dlg.Visible);

			Ui.Call(dlg, "ShowDialog"); // the tray icon's Click
			Assert.True(dlg.Visible);
			Assert.Equal(FormWindowState.Normal, dlg.WindowState);

			// Exit is expected to stop the timer and dispose the dialog, not merely hide it.
			Ui.Click(dlg, "bExit");
			Assert.False(Ui.Field<System.Timers.Timer>(dlg, "timer").Enabled);
			Assert.True(dlg.IsDisposed);
		});
	}

	[Fact]
	public void RunAtStartupWritesThenRemovesTheRunValue()
	{
		Ui.Run(delegate
		{
			CWallpaperDialog dlg = Ui.Open();
			MenuItem item = Ui.Field<MenuItem>(dlg, "m_mi_runAtStartup");
			// The per-user Run key. The menu item is expected to toggle a WallpaperRotator value
			// there together with the stored setting.
			string run = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";

			// Reset removed the setting, so this first click is expected to turn it on.
			item.PerformClick();
			Assert.NotNull(Registry.GetValue(run, "WallpaperRotator", null));
			Assert.True(RegistrySettings.GetBoolean("Run at startup", false));

			item.PerformClick();
			Assert.Null(Registry.GetValue(run, "WallpaperRotator", null));
			Assert.False(RegistrySettings.GetBoolean("Run at startup", true));
		});
	}

	/// <summary>
	/// A tip window is recognised as a visible open form titled with the image file name, which is
	/// why this list holds only tip.bmp.
	/// </summary>
	static Form[] Balloons()
	{
		return Application.OpenForms.Cast<Form>().Where(delegate(Form f) { return f.Visible && f.Text == "tip.bmp"; }).ToArray();
	}

	[Fact]
	public void ShowBalloonTipsOnEachChangeOrNone()
	{
		Ui.Run(delegate
		{
			Ui.SaveList(Ui.Image("tip.bmp"));
			CWallpaperDialog dlg = Ui.Open();
			MenuItem item = Ui.Field<MenuItem>(dlg, "m_mi_showBalloons");
			// With no stored setting, balloons are expected to be on.
			Assert.True(item.Checked);

			Ui.Click(dlg, "bTest");
			Assert.Single(Balloons());
			// Closed so the count after the second press starts from zero.
			Balloons()[0].Close();

			item.PerformClick();
			Assert.False(RegistrySettings.GetBoolean("Show Tool Balloons", true));
			Ui.Click(dlg, "bTest");
			Assert.Empty(Balloons());
		});
	}

	[Fact]
	public void AboutShowsTheVersion()
	{
		Ui.Run(delegate
		{
			CWallpaperDialog dlg = Ui.Open();
			string text = null;

			// Takes the first label found at any depth of the About form.
			Ui.Answer("OK", delegate(Form about) { text = Ui.Find<Label>(about, delegate(Label l) { return true; }).Text; });
			Ui.Field<MenuItem>(dlg, "menuItem1").PerformClick();

			Assert.Contains("Version 1.02", text);
		});
	}
}
