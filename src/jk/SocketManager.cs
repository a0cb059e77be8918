using System;
using System.Collections;
using App.Hubs;

namespace jk {
	/// <summary>
	/// The UDP socket on which search results arrive in active mode, bound to the "SearchPort" of
	/// the connection settings (0: a port the system picks). Results ($SR datagrams) go to the
	/// provider; the time a user took to answer our last search is that user's ping time.
	/// </summary>
	public class SocketManager : SocketListener {
		private static SocketManager shared = null;
		private static long searchSentAt = 0; // milliseconds, when our last search went out

		private readonly IShareProvider provider;
		private readonly UdpSocket socket;
		private readonly Hashtable pingTimes = new Hashtable(); // user -> milliseconds

		public SocketManager(IShareProvider provider) {
			this.provider = provider;
			socket = new UdpSocket(this);
			socket.Bind(AppSettings.GetPreferences().GetInt("SearchPort", 0, 32000, 0), false);
			shared = this;
		}

		/// <summary>The UDP port for active-mode results, 0 when there is none.</summary>
		internal static int SearchPort {
			get { return shared == null ? 0 : Math.Max(shared.socket.port(), 0); }
		}

		/// <summary>Notes the time a search went out (HubClient.fvc).</summary>
		internal static void SearchSent() {
			searchSentAt = Environment.TickCount;
		}

		/// <summary>Notes that user answered our last search (results through the hub come here too).</summary>
		internal static void ResultFrom(string user) {
			if (shared != null) {
				shared.NotifyUserActivity(user);
			}
		}

		private void NotifyUserActivity(string user) {
			long time = Math.Max(0, Environment.TickCount - searchSentAt);
			pingTimes[user] = time;
			provider.NotifyUserActivity(user, time);
		}

		/// <summary>Delivers waiting results; called every tick.</summary>
		public void Tick() {
			socket.Poll();
		}

		/// <summary>How long user took to answer our last search, in milliseconds; -1 if unknown.</summary>
		public long getPingTime(string user) {
			object time = pingTimes[user];
			return time == null ? -1 : (long)time;
		}

		public override void Error(UdpSocket on, int code, string description) {
			Console.WriteLine("Search socket: " + description);
		}

		public override void OnDataReceived(UdpSocket on, string ip, int port, string data) {
			foreach (string command in data.Split('|')) {
				ChatMessage result = ChatMessage.FromSearchResult(command);
				if (result != null) {
					NotifyUserActivity(result.getField(0));
					provider.SearchResult(result);
				}
			}
		}
	}
}
