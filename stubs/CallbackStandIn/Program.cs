/*
 * Stand-in for the rentaZo server's callback service (ICpCallbackService), which the content
 * connector server calls when a push connection's content changes. It hosts the contract at
 * <base URL>memoqcpcallbackservices/content/cpcallback, prints each ContentChanged call and answers
 * true (the project was removed, so the server disconnects it) only for the project GUIDs given on
 * the command line.
 *   mono CallbackStandIn.exe http://127.0.0.1:8190/ [removed project GUID ...]
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using RentaZo.CP.Server.RentaZoCpCallbackService;

namespace RentaZo.CallbackStandIn
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	class CallbackService : ICpCallbackService
	{
		private readonly HashSet<Guid> removedProjects;

		public CallbackService(IEnumerable<Guid> removedProjects)
		{
			this.removedProjects = new HashSet<Guid>(removedProjects);
		}

		public bool ContentChanged(Guid connectionGuid, Guid projectGuid)
		{
			bool removed = removedProjects.Contains(projectGuid);
			Console.WriteLine("ContentChanged(connectionGuid: {0}, projectGuid: {1}) -> {2}", connectionGuid, projectGuid, removed);
			return removed;
		}
	}

	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("Usage: CallbackStandIn.exe <callback base URL, e.g. http://127.0.0.1:8190/> [removed project GUID ...]");
				return 1;
			}

			string baseUrl = args[0].EndsWith("/") ? args[0] : args[0] + "/";
			var service = new CallbackService(args.Skip(1).Select(Guid.Parse));
			var host = new ServiceHost(service, new Uri(baseUrl + "memoqcpcallbackservices/content/cpcallback"));
			host.AddServiceEndpoint(typeof(ICpCallbackService), new BasicHttpBinding(), "");
			host.Open();
			Console.WriteLine("Callback service listening at {0}. Press Ctrl+C to stop.", host.BaseAddresses[0]);

			var stopped = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
			stopped.WaitOne();
			host.Close();
			return 0;
		}
	}
}
