/*
 * Writes log entries to the log store through LogDAL and, from a timer started by the static
 * constructor, deletes entries older than a configured number of days. The purge age and the
 * disable flag live in AppConfig.Instance, and each property setter saves the configuration at
 * once.
 */
using System;
using System.Threading;
using Bridarix.Utils;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Server.Data;

namespace RentaZo.CP.Server
{
	internal static class CPLog
	{
		public static int PurgeLogAfterThisManyDays
		{
			get => AppConfig.Instance.DeleteLogsAfterThisManyDays;

			// A value of zero or less is stored as 1, so this setter never writes a non-positive
			// age.
			set
			{
				if (value <= 0)
					AppConfig.Instance.DeleteLogsAfterThisManyDays = 1;
				else
					AppConfig.Instance.DeleteLogsAfterThisManyDays = value;
				AppConfig.Instance.SaveConfig();
			}
		}

		public static bool DisablePurge
		{
			get => AppConfig.Instance.DisablePurge;

			set
			{
				AppConfig.Instance.DisablePurge = value;
				AppConfig.Instance.SaveConfig();
			}
		}

		public static bool ServerIsConfigured
		{
			get { return DisablePurge || PurgeLogAfterThisManyDays > 0; }
		}

		static CPLog()
		{
            // The first cleanup runs two minutes after the class is first used, then every 12
            // hours.
            timerLogCleanup = new Timer(CleanLogs, null, TimeSpan.FromMinutes(2), TimeSpan.FromHours(12));
		}

		public static void Init()
		{
			//just to call the static constructor
		}

		static void CleanLogs(object state)
        {
            if (IsPurgeDisabled())
                return;

		    try
		    {
                // Let's assume a 3 minute timeout for the DB cleanup action
		        using (var tokenSource = new CancellationTokenSource((int)TimeSpan.FromMinutes(3).TotalMilliseconds))
                {
                    LogDAL.DeleteOldLogs(PurgeLogAfterThisManyDays, cancel: tokenSource.Token);
                }
            }
		    catch (Exception exc)
            {
                // Exceptions from the deletion are logged and swallowed here, so none leaves the
                // timer callback.
                Log.WriteError("Log cleanup failed.", exc);
            }
		}

		/// <summary>
		/// The static field keeps the timer reachable, so it is not collected.
		/// </summary>
		static Timer timerLogCleanup;
		#region Log api

		#region Old

		public static void Write(CPLogSeverity severity, string connection, string project, string event_, string info = null, string details = null)
		{
			Common.MgtInterface.CPLogEntry entry = new Common.MgtInterface.CPLogEntry(0, DateTime.UtcNow, connection, project, severity, event_, info, details);
			LogDAL.WriteLog(entry);
		}
		#endregion

		#endregion

		public static bool IsPurgeDisabled()
		{
			return DisablePurge || PurgeLogAfterThisManyDays <= 0;
		}
	}
}
