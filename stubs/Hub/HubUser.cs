// Stand-in for an NMDC hub (a hub server program), written for this project's tests and tries.
// HubUser: one connection to the hub. It reads '|'-terminated commands on its own thread and hands
// them to its HubServer; sends are serialised by a lock.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace HubStandIn
{
	/// <summary>One client connected to the stand-in hub.</summary>
	class HubUser
	{
		readonly HubServer server;
		readonly TcpClient client;
		readonly NetworkStream stream;
		readonly object sendLock = new object();
		Thread thread;

		/// <summary>The lock text sent on connect.</summary>
		public string LockText;
		/// <summary>The validated nick; null until $ValidateNick is accepted.</summary>
		public string Nick;
		/// <summary>True once $Hello was sent (the user is in the nick list).</summary>
		public bool LoggedIn;
		/// <summary>True between $GetPass and $MyPass.</summary>
		public bool AwaitingPass;
		/// <summary>The user's last $MyINFO command (without '|'), or null.</summary>
		public string MyInfo;

		public HubUser(HubServer server, TcpClient client)
		{
			this.server = server;
			this.client = client;
			client.NoDelay = true;
			client.SendTimeout = 5000;
			stream = client.GetStream();
		}

		/// <summary>Starts the reading thread.</summary>
		public void Start()
		{
			thread = new Thread(ReadLoop) { IsBackground = true, Name = "hub stand-in user" };
			thread.Start();
		}

		void ReadLoop()
		{
			byte[] buffer = new byte[8192];
			MemoryStream pending = new MemoryStream();
			try
			{
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					for (int i = 0; i < n; i++)
					{
						if (buffer[i] != (byte)'|')
						{
							pending.WriteByte(buffer[i]);
							continue;
						}
						string command = HubServer.Encoding.GetString(pending.GetBuffer(), 0, (int)pending.Length);
						pending.SetLength(0);
						if (command.Length > 0)
							server.Handle(this, command);
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (SocketException) { }
			finally
			{
				Close();
				server.Remove(this);
			}
		}

		/// <summary>Sends one command; the '|' is appended here. A failed send closes the connection.</summary>
		public void Send(string command)
		{
			byte[] data = HubServer.Encoding.GetBytes(command + "|");
			lock (sendLock)
			{
				try
				{
					stream.Write(data, 0, data.Length);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
				{
					Close();
				}
			}
		}

		/// <summary>Closes the connection; the reading thread then ends and removes the user.</summary>
		public void Close()
		{
			try { client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			client.Close();
		}

		/// <summary>Waits (bounded) for the reading thread to end.</summary>
		public void Join(int milliseconds)
		{
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join(milliseconds);
		}
	}
}
