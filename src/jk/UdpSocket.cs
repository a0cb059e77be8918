using System;
using System.Net;
using System.Net.Sockets;

namespace jk {
	/// <summary>
	/// A UDP socket that is polled instead of blocking: Poll hands every waiting datagram to the
	/// listener. Text goes on the wire in the hubs' single-byte encoding.
	/// </summary>
	public class UdpSocket {
		private readonly SocketListener listener;
		private Socket socket;
		private readonly byte[] buffer = new byte[65536];

		public UdpSocket(SocketListener listener) {
			this.listener = listener;
		}

		/// <summary>
		/// Binds to port (0: one the system picks), on the loopback address only when loopback is
		/// set, else on every address. A failure goes to the listener's Error.
		/// </summary>
		public void Bind(int port, bool loopback) {
			Close();
			try {
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.Blocking = false;
				socket.Bind(new IPEndPoint(loopback ? IPAddress.Loopback : IPAddress.Any, port));
			} catch (SocketException e) {
				Close();
				listener.Error(this, e.ErrorCode, e.Message);
			}
		}

		/// <summary>The bound port, -1 when not bound.</summary>
		public int port() {
			return socket == null ? -1 : ((IPEndPoint)socket.LocalEndPoint).Port;
		}

		/// <summary>Delivers the datagrams waiting on the socket; returns how many.</summary>
		public int Poll() {
			int count = 0;
			while (socket != null) {
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int length;
				try {
					if (socket.Available == 0) {
						break;
					}
					length = socket.ReceiveFrom(buffer, ref from);
				} catch (SocketException e) {
					if (e.SocketErrorCode == SocketError.WouldBlock) {
						break;
					}
					// an earlier send that could not be delivered; the socket itself is fine
					if (e.SocketErrorCode == SocketError.ConnectionReset) {
						continue;
					}
					listener.Error(this, e.ErrorCode, e.Message);
					break;
				}
				IPEndPoint sender = (IPEndPoint)from;
				count++;
				listener.OnDataReceived(this, sender.Address.ToString(), sender.Port, HubClient.Wire.GetString(buffer, 0, length));
			}
			return count;
		}

		/// <summary>Sends data as one datagram to host:port.</summary>
		public void Send(string host, ushort port, string data) {
			try {
				if (socket == null) {
					Bind(0, false);
				}
				IPAddress address;
				if (!IPAddress.TryParse(host, out address)) {
					address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
				}
				if (socket == null || address == null) {
					return;
				}
				byte[] bytes = HubClient.Wire.GetBytes(data);
				socket.SendTo(bytes, new IPEndPoint(address, port));
			} catch (SocketException e) {
				listener.Error(this, e.ErrorCode, e.Message);
			}
		}

		private void Close() {
			if (socket != null) {
				socket.Close();
				socket = null;
			}
		}
	}
}
