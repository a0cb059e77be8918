using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;

namespace jk
{
	/// <summary>
	/// A link of the form dchub://[user@]host[:port][/path][?Var=value&amp;...] (the scheme in any
	/// case, as in "dcHub://"). Each part is optional; %-escapes are decoded.
	/// </summary>
	public class HubUrl
	{
		private const string Scheme = "dchub://";

		private string hubAddress;
		private string userName;
		private string filePath;
		private NameValueCollection variables = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

		private HubUrl()
		{
		}

		/// <summary>
		/// Parses a link; null when it is not a dchub link or its address or port is malformed.
		/// </summary>
		public static HubUrl parseURL(string url)
		{
			if (url == null)
				return null;
			string text = url.Trim();
			if (!text.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
				return null;
			text = text.Substring(Scheme.Length);

			HubUrl result = new HubUrl();
			int question = text.IndexOf('?');
			if (question >= 0)
			{
				foreach (string pair in text.Substring(question + 1).Split('&'))
				{
					if (pair.Length == 0)
						continue;
					int eq = pair.IndexOf('=');
					string name = eq < 0 ? pair : pair.Substring(0, eq);
					result.variables[Decode(name)] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
				}
				text = text.Substring(0, question);
			}

			int slash = text.IndexOf('/');
			string authority = slash < 0 ? text : text.Substring(0, slash);
			string path = slash < 0 ? "" : Decode(text.Substring(slash));
			if (path.Length > 1)
				result.filePath = path;

			int at = authority.LastIndexOf('@');
			if (at >= 0)
			{
				result.userName = Decode(authority.Substring(0, at));
				authority = authority.Substring(at + 1);
			}
			if (authority.Length > 0)
			{
				if (!IsHostPort(authority))
					return null;
				result.hubAddress = authority;
			}
			return result;
		}

		private static bool IsHostPort(string text)
		{
			int colon = text.IndexOf(':');
			string host = colon < 0 ? text : text.Substring(0, colon);
			ushort port;
			if (colon >= 0 && !ushort.TryParse(text.Substring(colon + 1), NumberStyles.None,
				CultureInfo.InvariantCulture, out port))
				return false;
			if (host.Length == 0)
				return false;
			foreach (char c in host)
			{
				if (!char.IsLetterOrDigit(c) && c != '.' && c != '-' && c != '_')
					return false;
			}
			return true;
		}

		private static string Decode(string text)
		{
			return Uri.UnescapeDataString(text);
		}

		/// <summary>
		/// The hub as "host[:port]", or null when the link names none.
		/// </summary>
		public string address()
		{
			return hubAddress;
		}

		/// <summary>
		/// The user before '@', or null.
		/// </summary>
		public string user()
		{
			return userName;
		}

		/// <summary>
		/// The path after the address with its leading '/', e.g. "/music/a.mp3"; null when empty.
		/// </summary>
		public string file()
		{
			return filePath;
		}

		/// <summary>
		/// The value of a query variable ("" when it has no value), or null when it is absent.
		/// </summary>
		public string vars(string name)
		{
			return variables[name];
		}

		/// <summary>
		/// The link as text, escaped so that parseURL reads it back the same.
		/// </summary>
		public string URL()
		{
			StringBuilder text = new StringBuilder(Scheme);
			if (userName != null)
				text.Append(Uri.EscapeDataString(userName)).Append('@');
			text.Append(hubAddress);
			if (filePath == null)
				text.Append('/');
			else
			{
				foreach (string segment in filePath.Substring(1).Split('/'))
					text.Append('/').Append(Uri.EscapeDataString(segment));
			}
			for (int i = 0; i < variables.Count; i++)
			{
				text.Append(i == 0 ? '?' : '&').Append(Uri.EscapeDataString(variables.GetKey(i)))
					.Append('=').Append(Uri.EscapeDataString(variables[i]));
			}
			return text.ToString();
		}
	}
}
