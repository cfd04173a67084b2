/*
 * Stand-in for the exception handlers of Bridarix.Utils (the maker's utility library): each one
 * writes the exception it is given to the log (Bridarix.Utils.Log) and lets the caller go on.
 */
using System;

namespace Bridarix.Utils
{
	public class NonLocalizingServerExceptionHandler
	{
		public static NonLocalizingServerExceptionHandler Instance { get; } = new NonLocalizingServerExceptionHandler();

		public void ProcessException(Exception e, string source, bool log)
		{
			if (log)
				Log.WriteError(source + ": " + e.Message, e);
		}
	}

	public class ServiceExceptionHandler
	{
		public static ServiceExceptionHandler Instance { get; } = new ServiceExceptionHandler();

		public void HandleException(Exception e, bool reportResourceBundleException = false)
		{
			Log.WriteError(e.Message, e);
		}
	}
}
