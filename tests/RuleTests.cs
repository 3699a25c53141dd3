using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The rules the jobs rest on: time ranges, the random pick, the hotkey string, an unreadable list
public class RuleTests
{
	[Fact]
	public void OnlyImagesWhoseRangeHoldsNowAreInTimeRange()
	{
		// Times are compared to the second and by time of day only.
		string now = DateTime.Now.ToString("HH:mm:ss");
		WallpaperImages list = new WallpaperImages();
		list.AddImage(Ui.Entry("day", "00:00:00", "23:59:59"));
		list.AddImage(Ui.Entry("from now", now, "23:59:59"));
		list.AddImage(Ui.Entry("until soon", "00:00:00", DateTime.Now.AddSeconds(2).ToString("HH:mm:ss")));
		list.AddImage(Ui.Entry("past", "00:00:00", DateTime.Now.AddSeconds(-2).ToString("HH:mm:ss")));
		list.AddImage(Ui.Entry("later", DateTime.Now.AddSeconds(2).ToString("HH:mm:ss"), "23:59:59"));
		// Start after end wraps past midnight; now is before the end (now+1m), so it counts.
		list.AddImage(Ui.Entry("overnight", DateTime.Now.AddMinutes(2).ToString("HH:mm:ss"), DateTime.Now.AddMinutes(1).ToString("HH:mm:ss")));
		// Here now lies in the gap between end (now−2s) and start (now+2s), so it does not count.
		list.AddImage(Ui.Entry("overnight, not now", DateTime.Now.AddSeconds(2).ToString("HH:mm:ss"), DateTime.Now.AddSeconds(-2).ToString("HH:mm:ss")));

		string[] texts = Array.ConvertAll(list.GetAllInTimeRange(), delegate(WallpaperImage i) { return i.Fullpath; });

		// Matches keep their insertion order; Fullpath holds the label here.
		Assert.Equal(new string[] { "day", "from now", "until soon", "overnight" }, texts);
	}

	[Fact]
	public void RandomPickNeverRepeatsAndSkipsMissingFiles()
	{
		Ui.Run(delegate
		{
			WallpaperImages list = new WallpaperImages();
			Assert.Null(list.GetRandomImageFilename());
			list.AddImage(Ui.Entry(Path.Combine(Ui.Folder, "gone.bmp"), "00:00:00", "23:59:59"));
			// A missing file is skipped, so a list of only missing files gives null.
			Assert.Null(list.GetRandomImageFilename());

			list.ClearImages();
			list.AddImage(Ui.Entry(Ui.Image("a.bmp"), "00:00:00", "23:59:59"));
			list.AddImage(Ui.Entry(Ui.Image("b.bmp"), "00:00:00", "23:59:59"));
			string last = list.GetRandomImageFilename();
			for (int i = 0; i < 10; i++)
			{
				string next = list.GetRandomImageFilename();
				// With two images, never repeating forces a strict alternation.
				Assert.NotEqual(last, next);
				Assert.Equal(Path.GetFileName(next), list.GetLastDisplayText());
				last = next;
			}
		});
	}

	[Fact]
	public void AnUnknownHotkeyKeyRegistersNone()
	{
		Ui.Run(delegate
		{
			RegistrySettings.SetString("Hotkey", "CTRL + ALT + ?");
			CWallpaperDialog dlg = Ui.Open();
			// "?" is not a known key, so no hotkey is made and the box stays empty.
			Assert.Null(Ui.Field<HotKey>(dlg, "m_hotkey"));
			Assert.Equal("", Ui.Field<TextBox>(dlg, "tbHotkey").Text);
		});
	}

	[Fact]
	public void AnUnreadableListIsDeletedAndTheStartIsEmpty()
	{
		Ui.Run(delegate
		{
			// Text that does not deserialize as a list.
			File.WriteAllText(Ui.DataFile, "not a list");

			CWallpaperDialog dlg = Ui.Open();

			Assert.Empty(Ui.Field<ListBox>(dlg, "lbImages").Items);
			Assert.False(File.Exists(Ui.DataFile));
			Assert.Equal("Start", Ui.Field<Button>(dlg, "bStart").Text);
		});
	}
}
