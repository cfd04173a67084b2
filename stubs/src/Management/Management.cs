/*
 * Stand-in for System.Management (WMI), which throws NotImplementedException under Mono. Only the
 * class Win32_Service is served, with the members the server manager calls. Behind it stands a
 * stand-in for the Windows service control manager: a folder of service entries, one file
 * "<service name>.service" per service, each line "Key=Value": Name, PathName (the exe) and
 * StartName (the account); ProcessId and ProcessStartTime are added while the service runs. The
 * folder is named by the environment variable SERVICE_MANAGER_DIR, by default
 * <CommonApplicationData>/service-manager (under Mono /usr/share/service-manager).
 * Started comes from the recorded process being alive; the WMI methods StartService and
 * StopService run the exe under Mono in the background (output to "<service name>.log" in the
 * folder) and end that process.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementException : SystemException
	{
		public ManagementException(string message) : base(message) { }
	}

	public class ManagementBaseObject
	{
		internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName] => GetPropertyValue(propertyName);

		public object GetPropertyValue(string propertyName)
		{
			if (!Properties.TryGetValue(propertyName, out var value))
				throw new ManagementException("Not found: " + propertyName);
			return value;
		}
	}

	public class ManagementObject : ManagementBaseObject, IDisposable
	{
		internal string EntryFile;

		/// <summary>
		/// Win32_Service methods StartService and StopService; the answer is the WMI return value
		/// (0 done, 10 already running, 5 not running).
		/// </summary>
		public object InvokeMethod(string methodName, object[] args)
		{
			var entry = ServiceEntries.Read(EntryFile);
			bool started = ServiceEntries.IsAlive(entry);
			if (methodName == "StartService")
			{
				if (started) return 10u;
				var exe = entry["PathName"].Trim('"');
				var log = Path.ChangeExtension(EntryFile, ".log");
				var psi = new ProcessStartInfo("/bin/sh", "-c 'exec mono \"$0\" >>\"$1\" 2>&1 </dev/null' \"" + exe + "\" \"" + log + "\"")
				{
					UseShellExecute = false,
					WorkingDirectory = Path.GetDirectoryName(exe)
				};
				psi.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (var process = Process.Start(psi))
				{
					entry["ProcessId"] = process.Id.ToString();
					entry["ProcessStartTime"] = process.StartTime.Ticks.ToString();
				}
				ServiceEntries.Write(EntryFile, entry);
				return 0u;
			}
			if (methodName == "StopService")
			{
				if (!started) return 5u;
				using (var process = Process.GetProcessById(int.Parse(entry["ProcessId"])))
				{
					process.Kill();
					process.WaitForExit(10000);
				}
				entry.Remove("ProcessId");
				entry.Remove("ProcessStartTime");
				ServiceEntries.Write(EntryFile, entry);
				return 0u;
			}
			throw new ManagementException("Method not supported: " + methodName);
		}

		public void Dispose() { }
	}

	public class ManagementClass : ManagementObject
	{
		private readonly string className;

		public ManagementClass(string path)
		{
			className = path;
		}

		public ManagementObjectCollection GetInstances()
		{
			return ServiceEntries.Query(className, null);
		}
	}

	public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
	{
		private readonly List<ManagementObject> items;

		internal ManagementObjectCollection(List<ManagementObject> items)
		{
			this.items = items;
		}

		public IEnumerator<ManagementObject> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

		public void Dispose() { }
	}

	public class ObjectQuery
	{
		public ObjectQuery(string queryString)
		{
			QueryString = queryString;
		}

		public string QueryString { get; }
	}

	public class SelectQuery : ObjectQuery
	{
		public SelectQuery(string queryString) : base(queryString) { }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private readonly ObjectQuery query;

		public ManagementObjectSearcher(ObjectQuery query)
		{
			this.query = query;
		}

		/// <summary>
		/// Understands "select ... from CLASS [where name = 'VALUE']" (VALUE escaped with \).
		/// </summary>
		public ManagementObjectCollection Get()
		{
			var match = Regex.Match(query.QueryString, @"\bfrom\s+(\w+)(?:\s+where\s+name\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$", RegexOptions.IgnoreCase);
			if (!match.Success)
				throw new ManagementException("Invalid query: " + query.QueryString);
			string name = match.Groups[2].Success ? Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1") : null;
			return ServiceEntries.Query(match.Groups[1].Value, name);
		}

		public void Dispose() { }
	}

	/// <summary>
	/// The service entry folder (the service control manager stand-in).
	/// </summary>
	internal static class ServiceEntries
	{
		public static string Folder
		{
			get
			{
				return Environment.GetEnvironmentVariable("SERVICE_MANAGER_DIR") ??
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "service-manager");
			}
		}

		public static ManagementObjectCollection Query(string className, string name)
		{
			if (!string.Equals(className, "Win32_Service", StringComparison.OrdinalIgnoreCase))
				throw new ManagementException("Invalid class: " + className);
			var result = new List<ManagementObject>();
			if (Directory.Exists(Folder))
			{
				foreach (var file in Directory.GetFiles(Folder, "*.service").OrderBy(f => f))
				{
					var entry = Read(file);
					if (name != null && !string.Equals(entry["Name"], name, StringComparison.OrdinalIgnoreCase))
						continue;
					bool started = IsAlive(entry);
					var service = new ManagementObject { EntryFile = file };
					service.Properties["Name"] = entry["Name"];
					service.Properties["PathName"] = entry["PathName"];
					service.Properties["StartName"] = entry.TryGetValue("StartName", out var account) ? account : "LocalSystem";
					service.Properties["Started"] = started;
					result.Add(service);
				}
			}
			return new ManagementObjectCollection(result);
		}

		public static Dictionary<string, string> Read(string file)
		{
			var entry = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var line in File.ReadAllLines(file))
			{
				int i = line.IndexOf('=');
				if (i > 0)
					entry[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
			}
			return entry;
		}

		public static void Write(string file, Dictionary<string, string> entry)
		{
			File.WriteAllLines(file, entry.Select(e => e.Key + "=" + e.Value));
		}

		/// <summary>
		/// The recorded process is alive when a process with its id runs that started at the
		/// recorded time (so a reused process id does not count).
		/// </summary>
		public static bool IsAlive(Dictionary<string, string> entry)
		{
			if (!entry.TryGetValue("ProcessId", out var pid) || !entry.TryGetValue("ProcessStartTime", out var startTime))
				return false;
			try
			{
				using (var process = Process.GetProcessById(int.Parse(pid)))
				{
					return !process.HasExited && process.StartTime.Ticks.ToString() == startTime;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
	}
}
