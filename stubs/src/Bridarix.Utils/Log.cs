/*
 * Stand-in for Bridarix.Utils.Log (the maker's utility library): writes time-stamped lines to a log
 * file and to the console. Lines below TraceLevel are left out. Without Initialize, the file is
 * "<process name>.log" in the temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Bridarix.Utils
{
	public static class Log
	{
		private static readonly object sync = new object();
		private static string filePath;

		public static TraceLevel TraceLevel { get; set; } = TraceLevel.Info;

		/// <summary>
		/// Empty arguments keep the defaults: the temporary folder and the process name.
		/// </summary>
		public static void Initialize(string folder, string name)
		{
			if (string.IsNullOrEmpty(folder))
				folder = Path.GetTempPath();
			if (string.IsNullOrEmpty(name))
				name = Process.GetCurrentProcess().ProcessName;
			lock (sync)
			{
				Directory.CreateDirectory(folder);
				filePath = Path.Combine(folder, name + ".log");
			}
		}

		public static void Write(string message) => write(TraceLevel.Info, message);

		public static void WriteVerbose(string message) => write(TraceLevel.Verbose, message);

		public static void WriteInfo(string message) => write(TraceLevel.Info, message);

		public static void WriteInfo(string message, string source, object data) => write(TraceLevel.Info, source + ": " + message + (data == null ? "" : " " + data));

		public static void WriteWarning(string message) => write(TraceLevel.Warning, message);

		public static void WriteError(string message) => write(TraceLevel.Error, message);

		public static void WriteError(string message, Exception exception) => write(TraceLevel.Error, message + Environment.NewLine + exception);

		private static void write(TraceLevel level, string message)
		{
			if (level > TraceLevel)
				return;
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
			lock (sync)
			{
				if (filePath == null)
					Initialize(null, null);
				Console.WriteLine(line);
				try
				{
					File.AppendAllText(filePath, line + Environment.NewLine);
				}
				catch (IOException)
				{
					// The console still has the line when the file can't be written.
				}
			}
		}
	}
}
