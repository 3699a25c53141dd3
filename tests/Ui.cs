/*
 * Gives the tests a fresh program state and a way into the dialogs. Run starts an STA thread that
 * calls Reset and then the test. At the end it stops the timer of, and disposes, each dialog that
 * Open tracked. It rethrows any failure on the caller's thread. The other helpers create image
 * files and saved lists, read fields and call handlers by reflection, answer modal dialogs from a
 * timer, and pump messages while waiting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

// Runs each test on a UI thread of its own, from the program's first state, and reaches the dialogs' parts
public static class Ui
{
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), "WallpaperRotator.Tests");
	/// <summary>
	/// Lies beside the assembly that holds CWallpaperDialog, which is where the tests expect the
	/// dialog to keep its list.
	/// </summary>
	public static readonly string DataFile = Path.GetDirectoryName(typeof(CWallpaperDialog).Assembly.Location) + @"\images.dat";
	static readonly string Recorded = Path.Combine(Folder, "wallpaper.txt");
	/// <summary>
	/// Static and shared. This is sound only because the assembly turns off parallel test runs, so
	/// Run clears it before the next test.
	/// </summary>
	static ArrayList opened = new ArrayList();

	public static void Run(Action test)
	{
		Exception error = null;
		Thread thread = new Thread(delegate()
		{
			try
			{
				Reset();
				test();
			}
			catch (Exception e) { error = e; }
			finally
			{
				foreach (CWallpaperDialog dlg in opened)
				{
					// The timer is stopped before disposal so no further Elapsed event is raised
					// for a dialog being torn down.
					Field<System.Timers.Timer>(dlg, "timer").Stop();
					dlg.Dispose();
				}
				opened.Clear();
			}
		});
		// WinForms common dialogs and the clipboard need a single-threaded apartment.
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		thread.Join();
		if (error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}

	// No settings, no list, no wallpaper; a hotkey that only the hotkey tests press
	static void Reset()
	{
		// The false argument lets the delete pass when the key does not exist yet.
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\WallpaperRotator", false);
		RegistrySettings.SetString("Hotkey", "SHIFT + CTRL + Z");
		File.Delete(DataFile);
		if (Directory.Exists(Folder))
			Directory.Delete(Folder, true);
		Directory.CreateDirectory(Folder);
		// Ui.Wallpaper reads the path written to this file, or returns null while nothing has been
		// written.
		Environment.SetEnvironmentVariable("WALLPAPER_FILE", Recorded);
	}

	// Creates the dialog as Main does and shows it as Application.Run does
	public static CWallpaperDialog Open()
	{
		CWallpaperDialog dlg = new CWallpaperDialog();
		opened.Add(dlg);
		dlg.Show();
		// Lets the messages queued by Show, such as Load, run before the test touches the dialog.
		Application.DoEvents();
		return dlg;
	}

	public static string Image(string name)
	{
		string path = Path.Combine(Folder, name);
		using (Bitmap bmp = new Bitmap(8, 8))
			bmp.Save(path, name.EndsWith(".bmp") ? ImageFormat.Bmp : ImageFormat.Jpeg);
		return path;
	}

	// Saves a list of the given files, each shown all day
	public static void SaveList(params string[] files)
	{
		WallpaperImages list = new WallpaperImages();
		foreach (string f in files)
			list.AddImage(Entry(f, "00:00:00", "23:59:59"));
		ObjectIO.Store(DataFile, list);
	}

	public static WallpaperImage Entry(string path, string start, string end)
	{
		WallpaperImage image = new WallpaperImage();
		image.Fullpath = path;
		image.DisplayText = Path.GetFileName(path);
		image.StartTime = DateTime.Parse(start);
		image.EndTime = DateTime.Parse(end);
		return image;
	}

	public static string Wallpaper()
	{
		return File.Exists(Recorded) ? File.ReadAllText(Recorded).Trim() : null;
	}

	public static T Field<T>(object obj, string name)
	{
		return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
	}

	public static void Click(Form form, string button)
	{
		Field<Button>(form, button).PerformClick();
	}

	public static void Call(object obj, string handler)
	{
		// The handler must take (object, EventArgs). It is called with a null sender.
		obj.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null,
			new Type[] { typeof(object), typeof(EventArgs) }, null).Invoke(obj, new object[] { null, EventArgs.Empty });
	}

	// Answers the next modal dialog: fills it, then presses the button with that text
	public static void Answer(string button, Action<Form> fill)
	{
		// A WinForms timer ticks on this thread's message loop, which the modal dialog keeps
		// running, so the fill happens while the click that opened the dialog is still waiting.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			foreach (Form form in Application.OpenForms)
			{
				// Skips the non-modal main dialog and hidden forms.
				if (!form.Modal || !form.Visible)
					continue;
				// Stopped before filling so each Answer handles exactly one dialog. A nested
				// Answer inside fill arms the next one.
				timer.Stop();
				fill(form);
				Find<Button>(form, delegate(Button b) { return b.Text == button; }).PerformClick();
				return;
			}
		};
		timer.Start();
	}

	public static T Find<T>(Control parent, Predicate<T> match) where T : Control
	{
		foreach (Control c in parent.Controls)
		{
			if (c is T && match((T)c))
				return (T)c;
			// Depth-first search that returns the first match in control order, or null if nothing
			// matches.
			T found = Find<T>(c, match);
			if (found != null)
				return found;
		}
		return null;
	}

	public static T Named<T>(Control parent, string name) where T : Control
	{
		// Searches all descendants. Indexing [0] throws when no control has that name.
		return (T)parent.Controls.Find(name, true)[0];
	}

	public static void Key(string keys)
	{
		Process.Start("xdotool", "key " + keys).WaitForExit();
	}

	// Handles the UI thread's messages until the condition holds, five seconds at most
	public static bool WaitFor(Func<bool> condition)
	{
		// 250 rounds of 20 ms give the five seconds. The condition is checked once more after the
		// loop.
		for (int i = 0; i < 250 && !condition(); i++)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		return condition();
	}
}
