/*
 * Signals that a project is disconnected, keeping its GUID in a field and in the message.
 */
using System;

namespace RentaZo.CP.Server
{
	// see also: GenericFault (WCF faults)
	public class ProjectDisconnectedException : Exception
	{
		public readonly Guid ProjectGuid;

		public ProjectDisconnectedException(Guid projectGuid) : base(string.Format("The project is disconnected, content exchange is not possible (ProjectGuid: {0}).", projectGuid))
		{
			ProjectGuid = projectGuid;
		}
	}
}
