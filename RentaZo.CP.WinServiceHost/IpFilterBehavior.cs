/*
 * Refuses a call whose caller address matches no entry of the service's IpFilterConfig while its
 * filtering is on. An entry is an IPv4 address whose parts may be "*". The config is read on each
 * call, so a change made through the management service applies at once.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using RentaZo.CP.Server;

namespace RentaZo.CP.WinServiceHost
{
	public class IpFilterBehavior : IServiceBehavior, IDispatchMessageInspector
	{
		private readonly IpFilterConfig config;

		public IpFilterBehavior(IpFilterConfig config)
		{
			this.config = config;
		}

		private static bool isIncluded(string address, System.Collections.Generic.IEnumerable<string> entries)
		{
			string[] parts = address.Split('.');
			return entries.Any(entry =>
			{
				string[] entryParts = entry.Split('.');
				return entryParts.Length == parts.Length && entryParts.Select((p, i) => p.Trim() == "*" || p.Trim() == parts[i]).All(m => m);
			});
		}

		public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
		{
			if (config.IpFilteringEnabled)
			{
				object property;
				request.Properties.TryGetValue(RemoteEndpointMessageProperty.Name, out property);
				string address = (property as RemoteEndpointMessageProperty)?.Address ?? "";
				if (!isIncluded(address, config.IpAddressesIncluded))
					throw new FaultException("Access denied: the caller's address (" + address + ") is not allowed.");
			}
			return null;
		}

		public void BeforeSendReply(ref Message reply, object correlationState)
		{
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
				foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints)
					endpoint.DispatchRuntime.MessageInspectors.Add(this);
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}
}
