// Stand-in for an NMDC hub (a hub server program), written for this project's tests and tries.
// HubServer: listens on 127.0.0.1, keeps the connected users and speaks the hub side of NMDC as the
// public protocol documents describe it (lock/key, nick validation, passwords, user list, chat,
// private messages, search and result routing, connection requests, kick and redirect by operators).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HubStandIn
{
	/// <summary>A small NMDC hub on 127.0.0.1.</summary>
	public class HubServer
	{
		/// <summary>The protocol text encoding: Windows-1252, or Latin-1 where it is missing.</summary>
		internal static readonly Encoding Encoding = GetEncoding();

		const string HubBot = "Hub";

		readonly int requestedPort;
		readonly List<HubUser> users = new List<HubUser>();
		readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
		readonly HashSet<string> operators = new HashSet<string>();
		readonly Random random = new Random();
		string hubName = "Hub stand-in";
		TcpListener listener;
		Thread acceptThread;
		volatile bool stopping;

		/// <summary>Port 0 lets the OS pick a free port; settingsPath may be null.</summary>
		public HubServer(int port, string settingsPath)
		{
			requestedPort = port;
			if (settingsPath != null)
				ReadSettings(settingsPath);
		}

		/// <summary>The port listened on (the real one after Start).</summary>
		public int Port { get; private set; }

		static Encoding GetEncoding()
		{
			try { return Encoding.GetEncoding(1252); }
			catch (Exception) { return Encoding.GetEncoding(28591); }
		}

		/// <summary>Reads lines "name &lt;hub name&gt;", "password &lt;nick&gt; &lt;password&gt;", "operator &lt;nick&gt;".</summary>
		void ReadSettings(string path)
		{
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				int space = line.IndexOf(' ');
				if (space < 0)
					continue;
				string key = line.Substring(0, space);
				string rest = line.Substring(space + 1).Trim();
				if (key == "name")
					hubName = rest;
				else if (key == "operator")
					operators.Add(rest);
				else if (key == "password")
				{
					int at = rest.IndexOf(' ');
					if (at > 0)
						passwords[rest.Substring(0, at)] = rest.Substring(at + 1);
				}
			}
		}

		/// <summary>Starts listening and accepting on a background thread.</summary>
		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, requestedPort);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "hub stand-in accept" };
			acceptThread.Start();
		}

		/// <summary>Closes the listener and every connection and waits for the threads to end.</summary>
		public void Stop()
		{
			stopping = true;
			if (listener != null)
				listener.Stop();
			HubUser[] all;
			lock (users)
				all = users.ToArray();
			foreach (HubUser user in all)
				user.Close();
			if (acceptThread != null)
				acceptThread.Join(2000);
			foreach (HubUser user in all)
				user.Join(2000);
		}

		void AcceptLoop()
		{
			while (!stopping)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				HubUser user = new HubUser(this, client);
				lock (users)
				{
					if (stopping)
					{
						client.Close();
						return;
					}
					users.Add(user);
					user.LockText = "EXTENDEDPROTOCOL_" + RandomLetters(12);
				}
				user.Send("$Lock " + user.LockText + " Pk=HubStandIn");
				user.Send("$HubName " + hubName);
				user.Start();
			}
		}

		string RandomLetters(int count)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < count; i++)
				sb.Append((char)('a' + random.Next(26)));
			return sb.ToString();
		}

		/// <summary>Called by a user's thread when its connection ended.</summary>
		internal void Remove(HubUser user)
		{
			bool wasIn;
			lock (users)
			{
				users.Remove(user);
				wasIn = user.LoggedIn;
				user.LoggedIn = false;
			}
			if (wasIn)
				Broadcast("$Quit " + user.Nick, null);
		}

		/// <summary>Logged-in users, optionally without one.</summary>
		List<HubUser> Online(HubUser except)
		{
			lock (users)
				return users.FindAll(u => u.LoggedIn && u != except);
		}

		HubUser Find(string nick)
		{
			lock (users)
				return users.Find(u => u.LoggedIn && u.Nick == nick);
		}

		void Broadcast(string command, HubUser except)
		{
			foreach (HubUser user in Online(except))
				user.Send(command);
		}

		void SendTo(string nick, string command)
		{
			HubUser target = Find(nick);
			if (target != null)
				target.Send(command);
		}

		bool IsOperator(HubUser user)
		{
			return user.LoggedIn && operators.Contains(user.Nick);
		}

		static string Between(string text, string start, string end)
		{
			int a = text.IndexOf(start, StringComparison.Ordinal);
			if (a < 0)
				return null;
			a += start.Length;
			int b = end == null ? text.Length : text.IndexOf(end, a, StringComparison.Ordinal);
			return b < 0 ? null : text.Substring(a, b - a);
		}

		/// <summary>Handles one command (without its '|') from a user, on the user's thread.</summary>
		internal void Handle(HubUser user, string command)
		{
			if (command[0] == '<')
			{
				if (user.LoggedIn && command.StartsWith("<" + user.Nick + "> ", StringComparison.Ordinal))
					Broadcast(command, null);
				return;
			}
			int space = command.IndexOf(' ');
			string name = space < 0 ? command : command.Substring(0, space);
			string args = space < 0 ? "" : command.Substring(space + 1);
			if (name == "$ValidateNick")
				ValidateNick(user, args.Trim());
			else if (name == "$MyPass")
				CheckPassword(user, args);
			else if (!user.LoggedIn)
				return; // $Supports, $Key and $Version are accepted; anything else waits for the log-in
			else if (name == "$GetNickList")
			{
				user.Send(NickList(false));
				user.Send(NickList(true));
			}
			else if (name == "$MyINFO")
				MyInfo(user, command);
			else if (name == "$To:")
			{
				if (Between(command, " From: ", " $") == user.Nick)
					SendTo(Between(command, "$To: ", " From: "), command);
			}
			else if (name == "$Search")
				Broadcast(command, user);
			else if (name == "$SR")
				RouteResult(command);
			else if (name == "$ConnectToMe")
				SendTo(args.Split(' ')[0], command);
			else if (name == "$RevConnectToMe")
			{
				string[] parts = args.Split(' ');
				if (parts.Length == 2 && parts[0] == user.Nick)
					SendTo(parts[1], command);
			}
			else if (name == "$GetINFO")
			{
				HubUser target = Find(args.Split(' ')[0]);
				if (target != null && target.MyInfo != null)
					user.Send(target.MyInfo);
			}
			else if (name == "$Kick" && IsOperator(user))
				Kick(user, args.Trim());
			else if (name == "$OpForceMove" && IsOperator(user))
				ForceMove(user, command);
		}

		void ValidateNick(HubUser user, string nick)
		{
			lock (users)
			{
				if (user.Nick != null)
					return;
				if (nick.Length > 0 && nick.IndexOfAny(new[] { ' ', '$', '|' }) < 0 && !users.Exists(u => u.Nick == nick))
					user.Nick = nick;
			}
			if (user.Nick == null)
				user.Send("$ValidateDenide " + nick);
			else if (passwords.ContainsKey(user.Nick))
			{
				user.AwaitingPass = true;
				user.Send("$GetPass");
			}
			else
				LogIn(user);
		}

		void CheckPassword(HubUser user, string password)
		{
			if (!user.AwaitingPass)
				return;
			user.AwaitingPass = false;
			if (passwords[user.Nick] == password)
				LogIn(user);
			else
			{
				user.Send("$BadPass");
				user.Close();
			}
		}

		/// <summary>$Hello (and $LogedIn for an operator), then the $MyINFO of everyone already in.</summary>
		void LogIn(HubUser user)
		{
			List<HubUser> others = Online(user);
			lock (users)
				user.LoggedIn = true;
			user.Send("$Hello " + user.Nick);
			if (operators.Contains(user.Nick))
				user.Send("$LogedIn " + user.Nick);
			foreach (HubUser other in others)
				if (other.MyInfo != null)
					user.Send(other.MyInfo);
		}

		/// <summary>"$NickList a$$b$$" of everyone logged in, or "$OpList op$$" of the operators alone.</summary>
		string NickList(bool operatorsOnly)
		{
			StringBuilder list = new StringBuilder(operatorsOnly ? "$OpList " : "$NickList ");
			foreach (HubUser u in Online(null))
				if (!operatorsOnly || operators.Contains(u.Nick))
					list.Append(u.Nick).Append("$$");
			return list.ToString();
		}

		/// <summary>"$MyINFO $ALL nick ...": kept and broadcast; an operator's first one also sends the $OpList.</summary>
		void MyInfo(HubUser user, string command)
		{
			if (!command.StartsWith("$MyINFO $ALL " + user.Nick + " ", StringComparison.Ordinal))
				return;
			bool first = user.MyInfo == null;
			user.MyInfo = command;
			Broadcast(command, null);
			if (first && operators.Contains(user.Nick))
				Broadcast(NickList(true), null);
		}

		/// <summary>"$SR ...\x05target": the result goes to target without the trailing "\x05target"
		/// (a folder result has no size part, so one "\x05" fewer than a file's).</summary>
		void RouteResult(string command)
		{
			int last = command.LastIndexOf('\x05');
			if (last < 0 || command.Split('\x05').Length < 3)
				return;
			SendTo(command.Substring(last + 1), command.Substring(0, last));
		}

		void Kick(HubUser op, string nick)
		{
			HubUser victim = Find(nick);
			if (victim == null)
				return;
			Broadcast("<" + HubBot + "> " + nick + " was kicked by " + op.Nick + ".", null);
			victim.Close();
		}

		/// <summary>"$OpForceMove $Who:nick$Where:address$Msg:text": a private message with the reason, $ForceMove, disconnect.</summary>
		void ForceMove(HubUser op, string command)
		{
			string nick = Between(command, "$Who:", "$Where:");
			string address = Between(command, "$Where:", "$Msg:");
			string reason = Between(command, "$Msg:", null) ?? "";
			HubUser victim = nick == null || address == null ? null : Find(nick);
			if (victim == null)
				return;
			victim.Send("$To: " + nick + " From: " + op.Nick + " $<" + op.Nick + "> You are being redirected to " + address + ": " + reason);
			victim.Send("$ForceMove " + address);
			victim.Close();
		}
	}
}
