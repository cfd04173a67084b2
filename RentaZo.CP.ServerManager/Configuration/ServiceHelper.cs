using System;
using System.Management;

namespace RentaZo.CP.ServerManager.Configuration
{
	/// <summary>
	/// Controls a service through WMI's Win32_Service class.
	/// </summary>
	public static class ServiceHelper
	{
		/// <summary>
		/// URL reservations (netsh http add urlacl) exist on Windows from Vista on.
		/// </summary>
		public static bool OSSupportsNetshUrlacl
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
		}

		public static bool IsServiceRunning(string serviceName)
		{
			return (bool)GetService(serviceName).GetPropertyValue("Started");
		}

		public static void StartService(string serviceName)
		{
			InvokeServiceMethod(serviceName, "StartService");
		}

		public static void StopService(string serviceName)
		{
			InvokeServiceMethod(serviceName, "StopService");
		}

		/// <summary>
		/// Gives a service account as DOMAIN\user: LocalSystem becomes NT AUTHORITY\SYSTEM and
		/// ".\user" names the user on this machine.
		/// </summary>
		public static string CanonicalizeUserName(string userName)
		{
			if (string.IsNullOrEmpty(userName) || userName.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
				return @"NT AUTHORITY\SYSTEM";
			if (userName.StartsWith(@".\"))
				return Environment.MachineName + userName.Substring(1);
			return userName;
		}

		private static ManagementObject GetService(string serviceName)
		{
			var query = new SelectQuery(string.Format("select * from Win32_Service where name = '{0}'", serviceName.Replace("\\", "\\\\").Replace("'", "\\'")));
			using (var searcher = new ManagementObjectSearcher(query))
			{
				foreach (ManagementObject service in searcher.Get())
				{
					return service;
				}
			}
			throw new InvalidOperationException(string.Format("Service '{0}' was not found.", serviceName));
		}

		private static void InvokeServiceMethod(string serviceName, string methodName)
		{
			var returnValue = Convert.ToUInt32(GetService(serviceName).InvokeMethod(methodName, null));
			if (returnValue != 0)
				throw new InvalidOperationException(string.Format("{0} of service '{1}' failed (WMI return value {2}).", methodName, serviceName, returnValue));
		}
	}
}
