/*
 * The client proxy of the rentaZo callback service, through which the server tells a connected
 * project that its connection's content changed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace RentaZo.CP.Server.RentaZoCpCallbackService
{
	public class CpCallbackServiceClient : ClientBase<ICpCallbackService>, ICpCallbackService
	{
		public CpCallbackServiceClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public bool ContentChanged(Guid connectionGuid, Guid projectGuid)
		{
			return Channel.ContentChanged(connectionGuid, projectGuid);
		}
	}
}
