/*
 * Declares the WCF contract that the rentaZo translation tool calls to work through a connection.
 * It can list or get connections, read a connection's content with its target languages, take a
 * content out and send its translation back, and connect or disconnect a project. Content leaves
 * either as a file guid (ExportContent) or as inline bytes (GetContent), and a translation returns
 * either by file guid (ImportContent) or as inline bytes (SetContent). Every operation but
 * GetApiVersion declares the same seven faults, so a client can catch each typed FaultException
 * from any of them. Every one but GetApiVersion and LogEvent takes an authId.
 */
using System;
using System.ServiceModel;
using RentaZo.CP.Common.ContentInterface.Faults;

namespace RentaZo.CP.Common.ContentInterface
{
	/// <summary>The content service: the rentaZo translation tool lists connections, fetches content and returns translations.</summary>
	[ServiceContract(Namespace = Contracts.Namespace)]
	public interface IContentService
	{
		/// <summary>
		/// Declares no faults and takes no authId, so a client can call it before it has a
		/// connection or an id.
		/// </summary>
		[OperationContract]
		string GetApiVersion();

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ConnectionInfo[] ListConnections(bool isServerProject, string authId);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ConnectionInfo GetConnection(Guid connectionGuid, string authId);

		/// <summary>
		/// The request holds the connection and project guids with the project name and callback
		/// URL. The result lists each content with its own target languages and also gives the
		/// project's target languages.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ConnectionContentInfo GetConnectionContentInfo(GetConnectionContentInfoRequest request, bool isServerProject, string authId);

		/// <summary>
		/// The result names a file rather than carrying bytes, so a client fetches the content
		/// through the file manager service's chunked download with the returned FileGuid.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ExportResultInfo ExportContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, bool isServerProject, string authId);

		/// <summary>
		/// Takes the same inputs as ExportContent, but the bytes come back inline in the reply.
		/// This avoids separate download sessions, at the cost of one message the size of the whole
		/// content.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		GetContentResultInfo GetContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, bool isServerProject, string authId);

		/// <summary>
		/// targetLangCode is a single code, so a content translated into three languages takes
		/// three calls. The translation arrives by fileGuid, not inline.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void ImportContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, string targetLangCode, Guid fileGuid, bool isServerProject, string authId);

		/// <summary>
		/// The inline counterpart of ImportContent: the translation's bytes travel in the request
		/// itself.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void SetContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, string targetLangCode, byte[] data, bool isServerProject, string authId);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void ReConnectProject(Guid connectionGuid, Guid projectGuid, string authId);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void DisconnectProject(Guid connectionGuid, Guid projectGuid, string authId);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void StoreReport(Guid connectionGuid, Guid projectGuid, byte[] data, string authId);

		/// <summary>
		/// The severity uses the same numbers as CPLogSeverity, where a lower value is more severe:
		/// Error 0, Warning 1, Info 2.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(ProjectDisconnectedFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void LogEvent(Guid connectionGuid, Guid projectGuid, LogSeverity severity, string message, string info, string details);
	}
}
