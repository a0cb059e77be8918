// Stand-in for the crash reporter program (DCReporter.exe beside HubConnect.exe) that
// DirectConnectApp.LaunchReporter starts with two quoted arguments: the program's version and the
// path of its crash report. Instead of sending the report anywhere, it appends a line
// "version<TAB>report path" and the report itself to reports.log beside itself, prints the line and
// deletes the report, as a sent report is gone from the next start.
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
			string path = report.Replace('\\', Path.DirectorySeparatorChar);
			File.AppendAllText(log, line + Environment.NewLine + (File.Exists(path) ? File.ReadAllText(path) : ""));
			if (File.Exists(path))
				File.Delete(path);
			Console.WriteLine(line);
			return 0;
		}
	}
}
