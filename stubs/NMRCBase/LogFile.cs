// Stand-in for NMRCBase.LogFile, the log of the monitoring server's report components. Each line goes to standard
// error, or is appended to the file that the environment variable NMRC_LOGFILE names when it is set.
using System;
using System.Globalization;
using System.IO;

namespace NMRCBase
{
	public class LogFile
	{
		private static readonly object sync = new object();

		public LogFile()
		{
		}

		public void infoLog(string msg, string cat, string method, long level = 0)
		{
			Write("INFO", msg, cat, method, level);
		}

		public void errorLog(string msg, string cat, string method, long level = 0)
		{
			Write("ERROR", msg, cat, method, level);
		}

		private static void Write(string kind, string msg, string cat, string method, long level)
		{
			string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3} ({4}): {5}",
				DateTime.UtcNow, kind, cat, method, level, msg);
			string path = Environment.GetEnvironmentVariable("NMRC_LOGFILE");
			lock (sync)
			{
				if (string.IsNullOrEmpty(path))
				{
					Console.Error.WriteLine(line);
				}
				else
				{
					File.AppendAllText(path, line + Environment.NewLine);
				}
			}
		}
	}
}
