/*
 * Reads and writes values of the settings key under the current user, and adds or removes values
 * in the current user's Run key. Reads open the key read-only and fall back to the default when
 * the key or the value is missing. Writes create the key first when it is absent. Booleans are
 * stored as the numbers 1 and 0.
 */
using System;
using Microsoft.Win32;

// The program's settings under HKEY_CURRENT_USER\Software\WallpaperRotator
public class RegistrySettings
{
	private const string m_settingsKey = @"Software\WallpaperRotator";
	private const string m_runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

	public static bool IsSettingsValid()
	{
		RegistryKey		key = Registry.CurrentUser.OpenSubKey(m_settingsKey);
		if (key == null)
			return false;

		key.Close();
		return true;
	}

	public static void CreateRegistryFolder()
	{
		Registry.CurrentUser.CreateSubKey(m_settingsKey).Close();
	}

	public static int GetNumber(string name, int defValue)
	{
		// Convert also accepts a value stored as a string, so "5" becomes 5.
		return Convert.ToInt32(GetValue(name, defValue));
	}

	public static void SetNumber(string name, int value)
	{
		SetValue(m_settingsKey, name, value);
	}

	public static bool GetBoolean(string name, bool defValue)
	{
		return GetNumber(name, defValue ? 1 : 0) != 0;
	}

	public static void SetBoolean(string name, bool value)
	{
		SetNumber(name, value ? 1 : 0);
	}

	public static string GetString(string name, string defValue)
	{
		return GetValue(name, defValue).ToString();
	}

	public static void SetString(string name, string value)
	{
		SetValue(m_settingsKey, name, value);
	}

	public static void AddToRunFolder(string name, string value)
	{
		SetValue(m_runKey, name, value);
	}

	public static void RemoveFromRunFolder(string name)
	{
		RegistryKey		key = Registry.CurrentUser.OpenSubKey(m_runKey, true);
		if (key != null)
		{
			// Passing false means a missing value raises no error.
			key.DeleteValue(name, false);
			key.Close();
		}
	}

	private static object GetValue(string name, object defValue)
	{
		RegistryKey		key = Registry.CurrentUser.OpenSubKey(m_settingsKey);
		if (key == null)
			return defValue;

		object		value = key.GetValue(name, defValue);
		key.Close();
		return value;
	}

	private static void SetValue(string keyName, string name, object value)
	{
		// CreateSubKey opens the key writable, creating it when it is absent.
		RegistryKey		key = Registry.CurrentUser.CreateSubKey(keyName);
		key.SetValue(name, value);
		key.Close();
	}
}
