using System;

namespace App.Hubs {
	/// <summary>
	/// A message received from a hub, read by field index:
	/// a chat line has 0 = the "&lt;nick&gt; text" line, 1 = nick, 2 = text;
	/// a private message has 0 = recipient, 1 = sender, 2 = the "&lt;sender&gt; text" line, 3 = text;
	/// a search result has 0 = user, 1 = path, 2 = size ("" for a folder), 3 = "free/total" slots,
	/// 4 = "hub name (hub address)" (or "TTH:hash (hub address)").
	/// </summary>
	public class ChatMessage {
		private readonly string[] fields;

		public ChatMessage(params string[] fields) {
			this.fields = fields;
		}

		/// <summary>The field at index, "" when the message has no such field.</summary>
		public string getField(int index) {
			if (index < 0 || index >= fields.Length || fields[index] == null) {
				return "";
			}
			return fields[index];
		}

		/// <summary>A public chat line "&lt;nick&gt; text" (any other line gets an empty nick).</summary>
		public static ChatMessage FromChat(string line) {
			string nick = "";
			string text = line;
			int close = line.IndexOf("> ");
			if (line.StartsWith("<") && close != -1) {
				nick = line.Substring(1, close - 1);
				text = line.Substring(close + 2);
			}
			return new ChatMessage(line, nick, text);
		}

		/// <summary>
		/// A private message "$To: &lt;recipient&gt; From: &lt;sender&gt; $&lt;&lt;sender&gt;&gt; text". Returns null
		/// when the command is not of that form.
		/// </summary>
		public static ChatMessage FromPrivate(string command) {
			const string to = "$To: ";
			const string from = " From: ";
			int fromAt = command.IndexOf(from);
			if (!command.StartsWith(to) || fromAt == -1) {
				return null;
			}
			string recipient = command.Substring(to.Length, fromAt - to.Length);
			string rest = command.Substring(fromAt + from.Length);
			int dollar = rest.IndexOf(" $");
			if (dollar == -1) {
				return null;
			}
			string sender = rest.Substring(0, dollar);
			string line = rest.Substring(dollar + 2);
			string text = FromChat(line).getField(2);
			return new ChatMessage(recipient, sender, line, text);
		}

		/// <summary>
		/// A search result "$SR &lt;nick&gt; &lt;path&gt;\x05&lt;size&gt; &lt;free&gt;/&lt;total&gt;\x05&lt;hub&gt; (&lt;address&gt;)",
		/// for a folder "$SR &lt;nick&gt; &lt;path&gt; &lt;free&gt;/&lt;total&gt;\x05&lt;hub&gt; (&lt;address&gt;)"; a trailing
		/// "\x05&lt;target nick&gt;" (passive results on their way through the hub) is dropped. Returns
		/// null when the command is not a result.
		/// </summary>
		public static ChatMessage FromSearchResult(string command) {
			const string head = "$SR ";
			if (!command.StartsWith(head)) {
				return null;
			}
			string[] parts = command.Substring(head.Length).Split('\x05');
			if (parts.Length < 2) {
				return null;
			}
			int space = parts[0].IndexOf(' ');
			if (space == -1) {
				return null;
			}
			string user = parts[0].Substring(0, space);
			string path = parts[0].Substring(space + 1);
			string size = "";
			string slots;
			string hub;
			if (parts.Length >= 3 && parts[2].IndexOf(" (") != -1) {
				// file: the second part is "<size> <free>/<total>"
				slots = parts[1];
				int sp = slots.IndexOf(' ');
				if (sp != -1) {
					size = slots.Substring(0, sp);
					slots = slots.Substring(sp + 1);
				}
				hub = parts[2];
			} else {
				// folder: the slots end the first part
				int sp = path.LastIndexOf(' ');
				slots = sp == -1 ? "" : path.Substring(sp + 1);
				path = sp == -1 ? path : path.Substring(0, sp);
				hub = parts[1];
			}
			return new ChatMessage(user, path, size, slots, hub);
		}
	}
}
