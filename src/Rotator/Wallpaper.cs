using System;
using System.Linq;

using System.IO;

using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using System.Resources;
using System.Collections;

using System.Windows.Forms;

public class WinAPI
{
    public const int SPI_SETDESKWALLPAPER = 20;

    //for setting wallpaper
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);
}

[Serializable]
public class WallpaperImage
{
    public String DisplayText;
    public String Fullpath;
    public DateTime StartTime;
    public DateTime EndTime;
}

[Serializable]
public class WallpaperImages
{
    private ArrayList m_images;
    [NonSerialized] // System.Random is not serializable on every runtime
    private Random rand;
    /// <summary>
    /// -1 means no image has been picked yet.
    /// </summary>
    private int lastImage;

    public WallpaperImages()
    {
        m_images = new ArrayList();
        rand = new Random(DateTime.Now.Millisecond);
        lastImage = -1;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // rand is not serialized, so it is recreated here; otherwise Next would fail after
        // loading.
        rand = new Random(DateTime.Now.Millisecond);
    }

    public void ClearImages()
    {
        m_images.Clear();
    }

    public Boolean AddImage(WallpaperImage image)
    {
        Boolean match = false;

        for (int i = 0; i < m_images.Count; i++)
        {
            // Paths are compared with ordinal, case-sensitive string equality, so differently
            // cased paths count as distinct images.
            if (((WallpaperImage)m_images[i]).Fullpath == image.Fullpath)
                match = true;
        }

        if (!match)
        {
            m_images.Add(image);
            return true;
        }

        return false;
    }

    public Boolean UpdateImage(String fullpath, WallpaperImage image)
    {
        int index = -1;

        for (int i = 0; i < m_images.Count; i++)
        {
            if (((WallpaperImage)m_images[i]).Fullpath == fullpath)
                index = i;
        }

        if (index != -1)
        {
            m_images[index] = image; // update the index with the given image
            return true;
        }

        return false;

    }

    public void RemoveImage(WallpaperImage image)
    {
        for (int i = 0; i < m_images.Count; i++)
        {
            if (((WallpaperImage)m_images[i]).Fullpath == image.Fullpath)
                m_images.RemoveAt(i);
        }
    }

    public int GetImageIndex(String fullname)
    {
        for (int i = 0; i < m_images.Count; i++)
        {
            if (((WallpaperImage)m_images[i]).Fullpath == fullname)
                return i;
        }

        return -1;
    }

    public void RemoveImageAt(int index)
    {
        if (index < m_images.Count)
            m_images.RemoveAt(index);
    }

    public WallpaperImage GetImageAt(int index)
    {
        if (index < m_images.Count)
            return (WallpaperImage)m_images[index];
        return null;
    }

    public WallpaperImage[] GetAllImages()
    {
        return (WallpaperImage[])m_images.ToArray(typeof(WallpaperImage));
    }

    public WallpaperImage[] GetAllInTimeRange()
    {
        TimeSpan now = DateTime.Now.TimeOfDay;
        ArrayList imageList = new ArrayList();

        foreach (WallpaperImage image in m_images) // for each image
        {
            // Only the time of day is compared; dates are ignored. With start 22:00 and end 06:00,
            // a current time of 23:00 gives c1 <= 0 and is kept, 12:00 fails both tests and is
            // dropped. Equal start and end matches only that exact instant.
            int c1 = TimeSpan.Compare(image.StartTime.TimeOfDay, now);
            int c2 = TimeSpan.Compare(image.EndTime.TimeOfDay, now);

            // a range whose end comes before its start runs past midnight
            if (TimeSpan.Compare(image.StartTime.TimeOfDay, image.EndTime.TimeOfDay) <= 0 ? (c1 <= 0 && c2 >= 0) : (c1 <= 0 || c2 >= 0))
                imageList.Add(image);
        }

        return (WallpaperImage[])imageList.ToArray(typeof(WallpaperImage));
    }

    public String GetRandomImageFilename()
    {
        // Any exception ends as null, the same result as having no image to show.
        try
        {

            WallpaperImage[] images = GetAllInTimeRange();

            // if there are images to be selected
            if (images != null && images.Length > 0)
            {
                int iimg = -1;

                // find a random file to change the wallpaper and going on
                Boolean found = false; // set once an image whose file exists has been found
                int counter = 0; // a cheap way to handle this infinite (or really hard to get out of) loop condition

                do // repeat until we found an image to show as wallpaper
                {
                    if (images.Length > 1) // if there are more than one image, then randomly search for one
                    {
                        do
                        {
                            // The upper bound is exclusive, and the loop rejects the previous
                            // pick, so with two or more images the same one never shows twice in a
                            // row.
                            iimg = rand.Next(0, images.Length);
                        }
                        while (iimg == lastImage);

                        // lastImage is a position in the in-range array, not in m_images.
                        lastImage = iimg;
                    }
                    else // there is only one image, so we only have one to choose
                        lastImage = 0;

                    if (images[lastImage] != null)// if the selection is not null
                    {
                        FileInfo f = new FileInfo(images[lastImage].Fullpath);
                        if (f.Exists) // check if the file exists and stop searching
                            found = true;
                    }

                    counter++; // increment to counter

                    // Past 5000 picks with no existing file, the method returns null instead of
                    // looping forever.
                    if (counter > 5000) // if the counter is greater than 5000, give up
                    {
                        lastImage = -1; // let's reset the last image that was returned
                        break;
                    }
                }
                while (!found);

                // always return the random selection if we didn't reset the lastImage to -1 value
                if (lastImage != -1 && images[lastImage] != null)
                    return images[lastImage].Fullpath;

            }
            else
                return null;

            return null;
        }
        catch { return null; }

    }

    public String GetLastDisplayText()
    {
        WallpaperImage[] images = GetAllInTimeRange();

        // The in-range list is rebuilt here, so the bounds check covers it having shrunk since the
        // pick.
        if (images != null && lastImage != -1 && lastImage < images.Length && images[lastImage] != null)
            return images[lastImage].DisplayText;
        else
            return "";
    }
}
