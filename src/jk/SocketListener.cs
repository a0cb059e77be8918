using System;

namespace jk {
	/// <summary>Receives what a UdpSocket hears.</summary>
	public abstract class SocketListener {
		/// <summary>A socket operation failed (code: the socket error code).</summary>
		public abstract void Error(UdpSocket on, int code, string description);

		/// <summary>A datagram arrived from ip:port.</summary>
		public abstract void OnDataReceived(UdpSocket on, string ip, int port, string data);
	}
}
