using System;
using System.Collections;
using App.Hubs;
using jk;

namespace eb.gbb {
	/// <summary>
	/// The callbacks of one hub connection (jk.HubClient). All of them are called on the UI
	/// thread, from inside HubClient.wsc().
	/// </summary>
	public abstract class IHubEvents {
		/// <summary>The connection to the hub is made (the log-in follows).</summary>
		public abstract void OnConnected();

		/// <summary>The connection ended (closed by either side, or never made).</summary>
		public abstract void OnDisconnected();

		/// <summary>The hub sent us to another hub ($ForceMove); address is "host[:port]".</summary>
		public abstract void OnRedirected(string address);

		/// <summary>A notice of the connection itself, for the chat window.</summary>
		public abstract void ShowSystemMessage(string text);

		/// <summary>The hub told its name ($HubName).</summary>
		public abstract void OnNameChanged(string name);

		public abstract void OnUserJoined(UserInfo user);

		public abstract void OnUserLeft(UserInfo user);

		/// <summary>The whole user list ($NickList): name -> UserInfo.</summary>
		public abstract void SyncUsers(Hashtable current);

		/// <summary>A user's $MyINFO or operator flag changed.</summary>
		public abstract void OnUserUpdated(UserInfo user);

		/// <summary>A search result came through the hub.</summary>
		public abstract void OnSearchResponse(ChatMessage response);

		/// <summary>A public chat line.</summary>
		public abstract void OnChatMessage(ChatMessage message);

		/// <summary>A private message to us.</summary>
		public abstract void OnPrivateMessage(ChatMessage message);

		/// <summary>The hub asks for our password ($GetPass); answer with HubClient.muc.</summary>
		public abstract void OnPasswordRequired(string hubTitle, string defaultPassword);

		public abstract void OnOperatorGranted();

		public abstract void OnOperatorRevoked();

		/// <summary>
		/// The number of hubs we are in, by kind (flags: 1 as a normal user, 2 registered, 4 as
		/// operator), for the H: entry of our client tag.
		/// </summary>
		public abstract int CountUsersByFlags(int options);
	}
}
