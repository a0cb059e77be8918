// Stand-in for the crash reporter program (DCReporter.exe beside HubConnect.exe) that
// DirectConnectApp.LaunchReporter starts with two quoted arguments: the program's version and the
// path of its crash report. Instead of sending the report anywhere, it appends a line
// "version<TAB>report path" to reports.log beside itself and prints the same line.
using System;
using System.IO;

namespace ReporterStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			string version = args.Length > 0 ? args[0] : "";
			string report = args.Length > 1 ? args[1] : "";
			string line = version + "\t" + report;
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports.log");
			File.AppendAllText(log, line + Environment.NewLine);
			Console.WriteLine(line);
			return 0;
		}
	}
}
