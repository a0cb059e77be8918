namespace jk
{
	/// <summary>
	/// Receives the transfer engine's events, always on the UI thread (from ConnectionOptions.Tick
	/// or from the engine's own methods called there).
	/// </summary>
	public abstract class IStatusListener
	{
		/// <summary>
		/// The user's state changed (paused, resumed, connected, disconnected).
		/// </summary>
		public abstract void RefreshUserStatus(string user);

		/// <summary>
		/// A file was queued (file.cad() true; at the front of the user's queue when atFront) or a
		/// transfer finished (file.cad() false; it goes to the history).
		/// </summary>
		public abstract void OnTransferAdded(TransferFile file, bool atFront);

		/// <summary>
		/// A queued file left the queue (finished, removed or cancelled).
		/// </summary>
		public abstract void OnTransferRemoved(TransferFile file);
	}
}
