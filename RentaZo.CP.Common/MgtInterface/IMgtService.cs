/*
 * Declares the WCF contract for administering the server: create, change, delete and list
 * connections, read and set the WsIf config, read the log, browse a connector's containers and
 * objects, and manage callback URLs, the delete-after-days setting and the purge. Fourteen
 * operations, from CreateConnection to ListActivatedConnectorIds, declare six faults: the same as
 * IContentService's, minus ProjectDisconnectedFault. GetApiVersion and the nine operations from
 * Test on declare none. No operation here takes an authId.
 */
using System;
using System.ServiceModel;
using RentaZo.CP.Common.ContentInterface.Faults;

namespace RentaZo.CP.Common.MgtInterface
{
	/// <summary>The management service: connections, the service's settings, the log and browsing a connector's content.</summary>
	[ServiceContract(Namespace = Contracts.Namespace)]
	public interface IMgtService
	{
		[OperationContract]
		string GetApiVersion();

		/// <summary>
		/// The returned guid is the key that GetConnection and DeleteConnection take.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		Guid CreateConnection(ConnectionInfo connectionInfo);

		/// <summary>
		/// The call takes only the connection description and no guid, so the connection to change
		/// must be identified from within connectionInfo.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void UpdateConnection(ConnectionInfo connectionInfo);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void DeleteConnection(Guid connectionGuid);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ConnectionInfo[] ListConnections();

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ConnectionInfo GetConnection(Guid connectionGuid);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		WsIfConfigInfo GetWsIfConfig();

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		void SetWsIfConfig(WsIfConfigInfo configInfo);

		/// <summary>
		/// The fillDetails flag and the separate GetLogEntryDetails(int) let a client list entries
		/// and then ask for one entry's details on its own.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		CPLogEntry[] GetLogHistory(CPLogEntryFilter filter, bool fillDetails);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		string GetLogEntryDetails(int entryId);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		ContentObjectInfoEx[] GetContentObjectInfoList(ContentObjectInfoRequest request);

		/// <summary>
		/// GetChildContainers, GetChildObjects and GetFilterConfigType take a connector id and raw
		/// parameters instead of a connection guid, so they can be called for a connection that is
		/// not yet saved. Their shape matches IConnector's methods of the same kind, with
		/// connectorId selecting the connector.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		string[] GetChildContainers(string fullPath, string connectorId, ConnectionParam[] connectionParams);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		string[] GetChildObjects(string fullPath, string connectorId, ConnectionParam[] connectionParams);

		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		string GetFilterConfigType(string filterConfigId, string connectorId, ConnectionParam[] connectionParams);

		/// <summary>
		/// The returned ids are values of the kind that the browsing operations take as
		/// connectorId.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ConnectionNotFoundFault))]
		[FaultContract(typeof(GenericFault))]
		[FaultContract(typeof(ContentNotFoundFault))]
		[FaultContract(typeof(ContentNotIncludedFault))]
		[FaultContract(typeof(FilterConfigNotFoundFault))]
		[FaultContract(typeof(InvalidAuthIdFault))]
		string[] ListActivatedConnectorIds();

		/// <summary>
		/// Test takes and returns nothing, so the only outcome a client can observe is whether the
		/// call succeeds.
		/// </summary>
		[OperationContract]
		void Test();

		[OperationContract]
		string[] ListCallbackUrls();

		[OperationContract]
		void UpdateCallbackUrl(string oldUrl, string newUrl);

		/// <summary>
		/// Takes the day count as an int. The contract sets no range, so zero or negative values
		/// reach the server as sent.
		/// </summary>
		[OperationContract]
		void ConfigureServerDeleteAfterDays(int deleteAfterThisManyDays);

		[OperationContract]
		int GetPreviousDeleteAfterThisManyDaysValue();

		[OperationContract]
		bool IsServerConfigured();

		[OperationContract]
		void DisablePurge(bool disable);

		[OperationContract]
		bool IsPurgeDisabled();

		/// <summary>
		/// Reports the outcome as a bool. No fault contracts are declared, so any other failure
		/// reaches the client only as an untyped fault.
		/// </summary>
		[OperationContract]
		bool TestCallbackUrl(string callbackUrl);
	}
}
