using System.Collections;

namespace eb
{
	/// <summary>
	/// Reads a key/value config file into a table (AssertHelper.ReadConfigHandler).
	/// </summary>
	public delegate Hashtable ReadConfigDelegate(string path);

	/// <summary>
	/// Writes a table to a key/value config file (AssertHelper.WriteConfigHandler).
	/// </summary>
	public delegate void WriteConfigDelegate(string path, Hashtable values);
}
