namespace jk
{
	/// <summary>
	/// The program's version and its window message for waking the UI thread.
	/// </summary>
	public static class AppInfo
	{
		private const string VersionText = "1.0";

		/// <summary>
		/// The version written into crash reports and passed to the reporter.
		/// </summary>
		public static string Version()
		{
			return VersionText;
		}

		/// <summary>
		/// Registers a window message by which the core wakes the given window. No core thread
		/// posts window messages here (the transfer timer drives the same work), so no message is
		/// registered and 0 ("no message") is returned.
		/// </summary>
		public static int RegisterIpcMessage(int windowHandle)
		{
			return 0;
		}
	}
}
