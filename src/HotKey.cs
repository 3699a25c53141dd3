/*
 * Registers a key combination on a window of this instance's own, under an id unique in the
 * process. When that window receives WM_HOTKEY carrying that id, the handler runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// A global hotkey: registered on a window of its own, which receives WM_HOTKEY
public class HotKey : NativeWindow
{
	[Flags]
	public enum KeyModifiers
	{
		None = 0,
		Alt = 1,
		Control = 2,
		Shift = 4,
		Windows = 8
	}

	[DllImport("user32.dll")]
	private static extern int RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);

	private const int WM_HOTKEY = 0x0312;
	private static int m_lastId = 0;
	private int m_id;
	private EventHandler m_handler;

	public HotKey(Keys key, KeyModifiers modifiers, EventHandler handler)
	{
		m_handler = handler;
		// A static counter supplies the id, so the first instance gets 1 and the second gets 2.
		m_id = ++m_lastId;

		CreateParams	cp = new CreateParams();
		cp.Caption = "HotKey";
		CreateHandle(cp);

		RegisterHotKey(Handle, m_id, modifiers, key);
	}

	protected override void WndProc(ref Message m)
	{
		if (m.Msg == WM_HOTKEY && (int)m.WParam == m_id)
			m_handler(this, EventArgs.Empty);

		base.WndProc(ref m);
	}
}
