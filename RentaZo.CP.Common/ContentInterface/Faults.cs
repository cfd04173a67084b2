/*
 * The fault details that the content and management services declare. Each Throw always throws a
 * FaultException carrying the detail, with a readable reason.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RentaZo.CP.Common.ContentInterface.Faults
{
	[DataContract(Namespace = Contracts.Namespace)]
	public class ConnectionNotFoundFault
	{
		[DataMember]
		public Guid ConnectionGuid { get; set; }

		/// <summary>
		/// Throw is void but never returns, so the compiler still treats the code after a call as
		/// reachable: a caller that has a result needs its own return or throw after the call. The
		/// reason text is the same as ConnectionNotFoundException's message.
		/// </summary>
		public static void Throw(Guid connectionGuid)
		{
			throw new FaultException<ConnectionNotFoundFault>(new ConnectionNotFoundFault { ConnectionGuid = connectionGuid },
				new FaultReason("Connection not found: " + connectionGuid));
		}
	}

	/// <summary>Any other failure; ConnectorError tells that it arose in the connector.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class GenericFault
	{
		/// <summary>
		/// Generic is the only code defined here, but Code is a plain string, so a fault can carry
		/// any other value.
		/// </summary>
		public static class CodeEnum
		{
			public const string Generic = "Generic";
		}

		[DataMember]
		public string Code { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public bool ConnectorError { get; set; }

		public static void Throw(string code, string message, bool connectorError)
		{
			// The reason falls back to the code when message is null: Throw("Generic", null, true)
			// gives the reason "Generic".
			throw new FaultException<GenericFault>(new GenericFault { Code = code, Message = message, ConnectorError = connectorError },
				new FaultReason(message ?? code));
		}
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class ContentNotFoundFault
	{
		[DataMember]
		public string Path { get; set; }

		/// <summary>
		/// The reason text is the same as ContentNotFoundException's message, as the
		/// ContentNotIncluded and FilterConfigNotFound reasons are for their exceptions.
		/// </summary>
		public static void Throw(string path)
		{
			throw new FaultException<ContentNotFoundFault>(new ContentNotFoundFault { Path = path }, new FaultReason("Content not found: " + path));
		}
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class ContentNotIncludedFault
	{
		[DataMember]
		public string Path { get; set; }

		public static void Throw(string path)
		{
			throw new FaultException<ContentNotIncludedFault>(new ContentNotIncludedFault { Path = path },
				new FaultReason("The content is not included in the connection: " + path));
		}
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class FilterConfigNotFoundFault
	{
		[DataMember]
		public string Path { get; set; }

		public static void Throw(string path)
		{
			throw new FaultException<FilterConfigNotFoundFault>(new FilterConfigNotFoundFault { Path = path },
				new FaultReason("Filter config not found: " + path));
		}
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class ProjectDisconnectedFault
	{
		[DataMember]
		public Guid ProjectGuid { get; set; }

		/// <summary>
		/// Only IContentService's operations declare this fault; IMgtService's do not.
		/// </summary>
		public static void Throw(Guid projectGuid)
		{
			throw new FaultException<ProjectDisconnectedFault>(new ProjectDisconnectedFault { ProjectGuid = projectGuid },
				new FaultReason("The project is disconnected: " + projectGuid));
		}
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class InvalidAuthIdFault
	{
		/// <summary>
		/// The fault has no data members, so its type alone tells the client that the authId was
		/// refused.
		/// </summary>
		public static void Throw()
		{
			throw new FaultException<InvalidAuthIdFault>(new InvalidAuthIdFault(), new FaultReason("Invalid authentication id for the connection."));
		}
	}
}
