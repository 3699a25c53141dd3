using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

// Stores objects to files and loads them back with the BinaryFormatter
public class ObjectIO
{
	public static void Store(string path, object obj)
	{
		using (FileStream stream = new FileStream(path, FileMode.Create))
			new BinaryFormatter().Serialize(stream, obj);
	}

	// Returns null when the file can't be read back
	public static object Load(string path)
	{
		try
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				return new BinaryFormatter().Deserialize(stream);
		}
		catch
		{
			return null;
		}
	}
}
