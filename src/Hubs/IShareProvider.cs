using System;

namespace App.Hubs {
	/// <summary>
	/// Receives what the network layer (jk.SocketManager) hears outside the hub connections:
	/// search results sent straight to us over UDP, and the response times of the users who sent
	/// them.
	/// </summary>
	public abstract class IShareProvider {
		/// <summary>A search result arrived.</summary>
		public abstract void SearchResult(ChatMessage result);

		/// <summary>user answered our last search after time milliseconds.</summary>
		public abstract void NotifyUserActivity(string user, long time);
	}
}
