using System;
using System.ServiceProcess;
using System.Threading;

namespace RentaZo.CP.WinServiceHost
{
	static class Program
	{
		/// <summary>
		/// Started by the Windows service manager, runs as that service; otherwise (from a console,
		/// and always under Mono) runs the server in this process until Ctrl+C or the end of the process.
		/// </summary>
		static void Main()
		{
			bool isMono = Type.GetType("Mono.Runtime") != null;
			if (!isMono && !Environment.UserInteractive)
			{
				ServiceBase.Run(new RentaZoCPService());
				return;
			}

			var service = new RentaZoCPService();
			var stopped = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
			service.StartServer();
			Console.WriteLine("rentaZo content connector server is running. Press Ctrl+C to stop.");
			stopped.WaitOne();
			service.StopServer();
		}
	}
}
