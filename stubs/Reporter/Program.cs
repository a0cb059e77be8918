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
			// Started as "...\DCReporter.exe" under Mono, the backslash is part of the file name,
			// so the folder is taken from the path with its backslashes made separators.
			string exe = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
			string log = Path.Combine(Path.GetDirectoryName(exe), "reports.log");
			File.AppendAllText(log, line + Environment.NewLine);
			Console.WriteLine(line);
			return 0;
		}
	}
}
