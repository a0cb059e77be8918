using System;

namespace jk {
	/// <summary>
	/// A user's identity on a hub, as a $MyINFO line carries it: nick, description with its
	/// trailing &lt;tag&gt;, connection type with the status byte, e-mail and share size, plus the
	/// operator flag that the hub's $OpList gives. The local user's record is filled from the
	/// preferences and written back to a $MyINFO line for every hub.
	/// </summary>
	public class UserInfo {
		// status byte of the connection field: 1 always, 2 away, 4 file server, 8 fast uploader
		private const int StatusNormal = 1;
		private const int StatusAway = 2;
		private const int StatusServer = 4;
		private const int StatusFireball = 8;

		private string name;
		private string description = "";
		private string tag = "";
		private string connection = "";
		private string email = "";
		private string speed = "";
		private long shareSize = 0;
		private bool isOperator = false;
		private bool away = false;
		private bool passive = false;
		private bool active = false;
		private bool firewalled = false;
		private bool fileServer = false;
		private bool fastUploader = false;

		public UserInfo(string name) {
			this.name = name;
		}

		/// <summary>
		/// Parses "$MyINFO $ALL &lt;nick&gt; &lt;description&gt;&lt;tag&gt;$ $&lt;connection&gt;&lt;status&gt;$&lt;e-mail&gt;$&lt;share&gt;$"
		/// (with or without the leading "$MyINFO $ALL "). Returns null when no nick can be read.
		/// </summary>
		public static UserInfo FromMyInfo(string line) {
			const string head = "$MyINFO $ALL ";
			if (line.StartsWith(head)) {
				line = line.Substring(head.Length);
			}
			int end = line.IndexOf(' ');
			int dollar = line.IndexOf('$');
			if (end == -1 || (dollar != -1 && dollar < end)) {
				end = dollar;
			}
			if (end <= 0) {
				return null;
			}
			UserInfo user = new UserInfo(line.Substring(0, end));
			string rest = line[end] == ' ' ? line.Substring(end + 1) : line.Substring(end);
			string[] parts = rest.Split('$');
			user.SetFullDescription(parts[0]);
			if (parts.Length > 2) {
				string conn = parts[2];
				if (conn.Length > 0 && conn[conn.Length - 1] < ' ') {
					user.SetStatus(conn[conn.Length - 1]);
					conn = conn.Substring(0, conn.Length - 1);
				}
				user.connection = conn;
			}
			if (parts.Length > 3) {
				user.email = parts[3];
			}
			if (parts.Length > 4) {
				long size;
				user.shareSize = long.TryParse(parts[4].Trim(), out size) ? size : 0;
			}
			return user;
		}

		/// <summary>
		/// The $MyINFO line (without the trailing "|") that announces this user.
		/// </summary>
		public string ToMyInfo() {
			return "$MyINFO $ALL " + name + " " + Clean(csc()) + "$ $" + Clean(connection) + (char)Status()
				+ "$" + Clean(email) + "$" + shareSize + "$";
		}

		/// <summary>
		/// Copies the announced fields of another record of the same user (the operator flag, which
		/// comes from the $OpList, stays).
		/// </summary>
		internal void CopyFrom(UserInfo other) {
			description = other.description;
			tag = other.tag;
			connection = other.connection;
			email = other.email;
			shareSize = other.shareSize;
			away = other.away;
			passive = other.passive;
			active = other.active;
			fileServer = other.fileServer;
			fastUploader = other.fastUploader;
		}

		// the protocol separators may not appear inside a field
		private static string Clean(string text) {
			return text.Replace("$", "&#36;").Replace("|", "&#124;");
		}

		private int Status() {
			int status = StatusNormal;
			if (away) status |= StatusAway;
			if (fileServer) status |= StatusServer;
			if (fastUploader) status |= StatusFireball;
			return status;
		}

		private void SetStatus(int status) {
			away = (status & StatusAway) != 0;
			fileServer = (status & StatusServer) != 0;
			fastUploader = (status & StatusFireball) != 0;
		}

		// splits "text<tag>" into description and tag; the tag gives the mode (M:A or M:P)
		private void SetFullDescription(string text) {
			int open = text.LastIndexOf('<');
			if (open != -1 && text.EndsWith(">")) {
				description = text.Substring(0, open);
				SetTag(text.Substring(open + 1, text.Length - open - 2));
			} else {
				description = text;
				tag = "";
			}
		}

		/// <summary>
		/// Sets the client tag (the text between "&lt;" and "&gt;"); its M: entry sets the active and
		/// passive flags.
		/// </summary>
		internal void SetTag(string text) {
			tag = text;
			active = passive = false;
			foreach (string entry in text.Split(',', ' ')) {
				if (entry.Equals("M:A")) {
					active = true;
				} else if (entry.Equals("M:P")) {
					passive = true;
				}
			}
		}

		/// <summary>Sets the shared bytes; the transfer engine calls it with the size of its share.</summary>
		internal void SetShareSize(long size) {
			shareSize = size;
		}

		internal void SetOperator(bool op) {
			isOperator = op;
		}

		/// <summary>The upload speed hint given from the transfer folders.</summary>
		internal string GetSpeed() {
			return speed;
		}

		public string getName() {
			return name;
		}

		/// <summary>Connection type ("Cable", "DSL", ...).</summary>
		public string asc() {
			return connection;
		}

		/// <summary>Shared bytes.</summary>
		public long bsc() {
			return shareSize;
		}

		/// <summary>Description including the trailing &lt;client tag&gt;.</summary>
		public string csc() {
			return tag.Length > 0 ? description + "<" + tag + ">" : description;
		}

		/// <summary>E-mail.</summary>
		public string dsc() {
			return email;
		}

		/// <summary>Is operator.</summary>
		public bool esc() {
			return isOperator;
		}

		/// <summary>File-server flag.</summary>
		public bool ksc() {
			return fileServer;
		}

		/// <summary>Fast-uploader ('fireball') flag.</summary>
		public bool lsc() {
			return fastUploader;
		}

		/// <summary>Away flag.</summary>
		public bool msc() {
			return away;
		}

		/// <summary>Passive-mode flag.</summary>
		public bool nsc() {
			return passive;
		}

		/// <summary>Active-mode flag.</summary>
		public bool osc() {
			return active;
		}

		public void SetName(string name) {
			this.name = name;
		}

		public void SetConnectionType(string connection) {
			this.connection = connection;
		}

		public void SetEmail(string email) {
			this.email = email;
		}

		/// <summary>Sets the description without a tag; the tag is kept.</summary>
		public void SetDescription(string description) {
			this.description = description;
		}

		public void SetSpeed(string speed) {
			this.speed = speed;
		}

		public bool IsPassive() {
			return passive;
		}

		public void SetPassive(bool passive) {
			this.passive = passive;
			this.active = !passive;
		}

		public bool IsFirewalled() {
			return firewalled;
		}

		public void SetFirewalled(bool firewalled) {
			this.firewalled = firewalled;
		}

		public bool IsAway() {
			return away;
		}

		public void SetAway(bool away) {
			this.away = away;
		}
	}
}
