/*
 * Reuses the times dialog to edit one image, prefilling its times and text. Image builds a new
 * WallpaperImage from the values OK stored, keeping the original path.
 */
using System;
using System.Windows.Forms;

// Edits the display text and the times of day of one image
public class ImageEdit : MultipleAddTimes
{
	private string m_fullpath;

	public ImageEdit(WallpaperImage image)
	{
		m_fullpath = image.Fullpath;

		this.label3.Text = "Display text";
		this.Text = "Edit Image";
		this.dtStart.Value = image.StartTime;
		this.dtEnd.Value = image.EndTime;
		this.tbText.Text = image.DisplayText;
	}

	public WallpaperImage Image
	{
		get
		{
			WallpaperImage		image = new WallpaperImage();
			image.DisplayText = AppendLabel;
			image.Fullpath = m_fullpath;
			image.StartTime = Start;
			image.EndTime = End;
			return image;
		}
	}
}
