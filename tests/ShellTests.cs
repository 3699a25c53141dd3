/*
 * Checks the jobs that set the wallpaper and reads the result with Ui.Wallpaper, which returns the
 * path recorded in the file named by WALLPAPER_FILE. Each test saves a list with ObjectIO or
 * Ui.SaveList, opens the dialog, then presses a button or a hotkey.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The jobs that reach the Windows shell, here through the user32 stand-in
public class ShellTests
{
	[Fact]
	public void TestSetsABitmapOrATemporaryBitmapOfAJpeg()
	{
		Ui.Run(delegate
		{
			string jpg = Ui.Image("blue.jpg");
			WallpaperImages list = new WallpaperImages();
			list.AddImage(Ui.Entry(jpg, "00:00:00", "23:59:59"));
			list.AddImage(Ui.Entry(Path.Combine(Ui.Folder, "gone.bmp"), "00:00:00", "23:59:59"));
			// This entry's window ended an hour ago, and gone.bmp does not exist, so only the jpeg
			// should be usable.
			list.AddImage(Ui.Entry(Ui.Image("night.bmp"), DateTime.Now.AddHours(-2).ToString("HH:mm:ss"), DateTime.Now.AddHours(-1).ToString("HH:mm:ss")));
			ObjectIO.Store(Ui.DataFile, list);
			CWallpaperDialog dlg = Ui.Open();

			Ui.Click(dlg, "bTest");
			string first = Ui.Wallpaper();
			// A jpeg is expected to be set through a bitmap written elsewhere, not by its own
			// path.
			Assert.NotEqual(jpg, first);
			using (Image img = Image.FromFile(first))
				Assert.Equal(System.Drawing.Imaging.ImageFormat.Bmp, img.RawFormat);

			// A second press is expected to write a new bitmap and delete the previous one.
			Ui.Click(dlg, "bTest");
			Assert.NotEqual(first, Ui.Wallpaper());
			Assert.True(File.Exists(Ui.Wallpaper()));
			Assert.False(File.Exists(first));

			// A list holding a plain bitmap is expected to set that file by its own path.
			Ui.SaveList(Ui.Image("red.bmp"));
			dlg = Ui.Open();
			Ui.Click(dlg, "bTest");
			Assert.Equal(Path.Combine(Ui.Folder, "red.bmp"), Ui.Wallpaper());
		});
	}

	[Fact]
	public void UseCurrentSetsTheSelectedImage()
	{
		Ui.Run(delegate
		{
			string b = Ui.Image("b.bmp");
			Ui.SaveList(Ui.Image("a.bmp"), b);
			CWallpaperDialog dlg = Ui.Open();
			Ui.Field<ListBox>(dlg, "lbImages").SelectedIndex = 1;

			Ui.Click(dlg, "bUseCurrent");

			Assert.Equal(b, Ui.Wallpaper());
		});
	}

	[Fact]
	public void HotkeysChangeTheWallpaper()
	{
		Ui.Run(delegate
		{
			string red = Ui.Image("red.bmp");
			Ui.SaveList(red);
			// An empty Hotkey setting is expected to fall back to CTRL + ALT + N.
			RegistrySettings.SetString("Hotkey", "");
			CWallpaperDialog dlg = Ui.Open();
			Assert.Equal("CTRL + ALT + N", Ui.Field<TextBox>(dlg, "tbHotkey").Text);

			Ui.Key("ctrl+alt+n");
			Assert.True(Ui.WaitFor(delegate { return Ui.Wallpaper() == red; }));

			Ui.Answer("OK", delegate(Form edit)
			{
				// Only the first modifier changes, so ALT is kept from the old hotkey.
				Ui.Named<ComboBox>(edit, "cbModifier1").SelectedItem = "SHIFT";
				Ui.Named<ComboBox>(edit, "cbKey").SelectedItem = "7";
			});
			Ui.Click(dlg, "bEdit");
			Assert.Equal("SHIFT + ALT + 7", RegistrySettings.GetString("Hotkey", ""));
			Assert.Equal("SHIFT + ALT + 7", Ui.Field<TextBox>(dlg, "tbHotkey").Text);

			// Deleting the record means the next wait can only pass if the new key sets the
			// wallpaper again.
			File.Delete(Path.Combine(Ui.Folder, "wallpaper.txt"));
			Ui.Key("shift+alt+7");
			Assert.True(Ui.WaitFor(delegate { return Ui.Wallpaper() == red; }));
		});
	}
}
