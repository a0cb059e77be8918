using System;
using System.Runtime.InteropServices;

namespace eb
{
	/// <summary>
	/// Calls into user32.dll (mapped to the native stand-in of stubs/Win32 off Windows).
	/// </summary>
	public class Win32
	{
		[DllImport("user32.dll")]
		public static extern bool LockWindowUpdate(IntPtr hWnd);
	}
}
