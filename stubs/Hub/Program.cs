// Stand-in for an NMDC hub (a hub server program), written for this project's tests and tries.
// Usage: mono Hub.exe [port] [settings-file]; listens on 127.0.0.1 (port 411 by default) until killed.
// Settings file, one entry a line: "name <hub name>", "password <nick> <password>", "operator <nick>".
using System;
using System.Threading;

namespace HubStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 411;
			HubServer server = new HubServer(port, args.Length > 1 ? args[1] : null);
			server.Start();
			Console.WriteLine("listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
