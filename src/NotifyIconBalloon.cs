/*
 * Wraps a tray icon to show info balloons, with the timeout in milliseconds.
 */
using System;
using System.Windows.Forms;

// Balloon tips on the tray icon
public class NotifyIconBalloon
{
	private NotifyIcon m_icon;

	public NotifyIconBalloon(NotifyIcon icon)
	{
		m_icon = icon;
	}

	public void ShowBalloon(string title, string text, int timeout)
	{
		m_icon.ShowBalloonTip(timeout, title, text, ToolTipIcon.Info);
	}
}
