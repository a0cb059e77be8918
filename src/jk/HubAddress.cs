using System.Globalization;

namespace jk
{
	/// <summary>
	/// A hub address read from "host[:port]" or "dchub://host[:port]"; without a port the given
	/// default applies.
	/// </summary>
	public class HubAddress
	{
		private string host;
		private int portNumber;

		public HubAddress(string address, ushort defaultPort)
		{
			HubUrl link = HubUrl.parseURL(address);
			string text = link != null && link.address() != null ? link.address() : address.Trim();
			int colon = text.LastIndexOf(':');
			ushort port;
			if (colon >= 0 && ushort.TryParse(text.Substring(colon + 1), NumberStyles.None,
				CultureInfo.InvariantCulture, out port))
			{
				host = text.Substring(0, colon);
				portNumber = port;
			}
			else
			{
				host = text;
				portNumber = defaultPort;
			}
		}

		/// <summary>
		/// "host:port".
		/// </summary>
		public string toString()
		{
			return host + ":" + portNumber;
		}

		public int port()
		{
			return portNumber;
		}

		/// <summary>
		/// The host name or IP address, without the port.
		/// </summary>
		public string address()
		{
			return host;
		}
	}
}
