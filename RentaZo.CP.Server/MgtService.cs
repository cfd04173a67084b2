/*
 * Exposes the management web service. Connection records are created, read, updated and deleted
 * through DAL, and ContentManager keeps push subscriptions in step with them. Content queries
 * (object lists, child containers and objects, filter config types) go to connectors obtained from
 * ConnectorManager or to ContentManager. It also reads and writes the management endpoint settings
 * in AppConfig, reads log history through LogDAL and adjusts log-purge settings on CPLog. Most
 * operations log a verbose marker, do the work, and on failure pass the exception with an
 * OpContext to handleException, which reports it, writes a CP log entry and raises a fault chosen
 * by exception type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;

using Bridarix.Utils;
using Bridarix.Utils.Application;

using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using RentaZo.CP.Common;
using RentaZo.CP.Common.ContentInterface;
using RentaZo.CP.Common.ContentInterface.Faults;
using RentaZo.CP.Common.MgtInterface;
using RentaZo.CP.Server.Data;
using System.ServiceModel.Channels;
using RentaZo.CP.Server.RentaZoCpCallbackService;
using ConnectionInfo = RentaZo.CP.Common.MgtInterface.ConnectionInfo;
using ConnectionParam = RentaZo.CP.Common.MgtInterface.ConnectionParam;
using SvcAdapter = RentaZo.CP.Common.SvcAdapter;

namespace RentaZo.CP.Server
{
	/// <summary>
	/// Operations run on WCF's own threads instead of being posted to the host's synchronization
	/// context.
	/// </summary>
	[ServiceBehavior(UseSynchronizationContext = false)]
	public class MgtService : IMgtService
	{
		public string GetApiVersion()
		{
			return "0.9.1";
		}

	public Guid CreateConnection(ConnectionInfo connectionInfo)
	{
		try
		{
			Log.WriteVerbose("MgtService.CreateConnection called.");

			// Default-valued rules and settings are turned into null before DAL stores the record.
			preProcessConnectionInfoBeforeSave(connectionInfo);

			var connectionGuid = DAL.CreateConnection(connectionInfo);

			// Only push connections get a subscription at creation; other update methods are
			// stored without one.
			if (connectionInfo.UpdateMethod == UpdateMethod.Push)
			{
				ContentManager.SubscribeConnection(connectionInfo);
			}

			return connectionGuid;
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("CreateConnection", "Failed to create new connection."));
			// Rethrows the original only when handleException returns normally; each of its
			// branches ends in a call that raises a fault instead.
			throw;
		}
	}

	/// <summary>
	/// Drops ContentRules or ImportSettings only when they are the basic or source-pattern types
	/// and IsDefault() is true; other types and non-default values are kept. The caller's
	/// ConnectionInfo is changed in place.
	/// </summary>
	private void preProcessConnectionInfoBeforeSave(ConnectionInfo connectionInfo)
	{
		var br = connectionInfo.ContentRules as BasicContentRules;
		if (br != null && br.IsDefault())
		{
			connectionInfo.ContentRules = null;
		}

		var ssb = connectionInfo.ImportSettings as SourcePatternBasedImportSettings;
		if (ssb != null && ssb.IsDefault())
		{
			connectionInfo.ImportSettings = null;
		}
	}

	public void UpdateConnection(ConnectionInfo connectionInfo)
	{
		try
		{
			Log.WriteVerbose("MgtService.UpdateConnection called.");

			preProcessConnectionInfoBeforeSave(connectionInfo);

			// The stored record is read before saving so the subscription step can compare the old
			// and new update methods.
			var oldConnectionInfo = DAL.GetConnection(connectionInfo.ConnectionGuid);

			// A change to DoNothing unsubscribes, and a change to any other method subscribes,
			// e.g. DoNothing to Push. An unchanged Push refreshes the existing subscription, and
			// any other unchanged method leaves subscriptions alone.
			if (oldConnectionInfo.UpdateMethod != connectionInfo.UpdateMethod)
			{
				if (connectionInfo.UpdateMethod == UpdateMethod.DoNothing)
				{
					ContentManager.UnsubscribeConnection(connectionInfo);
				}
				else
				{
					ContentManager.SubscribeConnection(connectionInfo);
				}
			}
			else if (connectionInfo.UpdateMethod == UpdateMethod.Push)
			{
				ContentManager.UpdateConnectionSubscription(connectionInfo);
			}

			// Saved only after the subscription step succeeds, so a subscription failure leaves
			// the stored record as it was.
			DAL.UpdateConnection(connectionInfo);
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("UpdateConnection", "Failed to update connection", connectionInfo.ConnectionGuid));
			throw;
		}
	}

	public void DeleteConnection(Guid connectionGuid)
	{
		try
		{
			Log.WriteVerbose("MgtService.DeleteConnection called.");

			// Goes through the public GetConnection, so a lookup failure is first handled there;
			// if that becomes a FaultException, this method's handler logs it and passes it on
			// unchanged.
			var oldConnectionInfo = GetConnection(connectionGuid);

			if (oldConnectionInfo.UpdateMethod == UpdateMethod.Push)
			{
				ContentManager.UnsubscribeConnection(oldConnectionInfo);
			}

			// The subscription is removed before the record, so an unsubscribe failure keeps the
			// connection stored.
			DAL.DeleteConnection(connectionGuid);
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("DeleteConnection", "Failed to delete connection", connectionGuid));
			throw;
		}
	}

	public ConnectionInfo[] ListConnections()
	{
		try
		{
			Log.WriteVerbose("MgtService.ListConnections called.");

			return DAL.ListConnections();
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("ListConnections", "Failed to return the list of connections."));
			throw;
		}
	}

	public ConnectionInfo GetConnection(Guid connectionGuid)
	{
		try
		{
			Log.WriteVerbose("MgtService.GetConnection called.");

			return DAL.GetConnection(connectionGuid);
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetConnection", "Failed to return the properties of the connection.", connectionGuid));
			throw;
		}
	}

	public WsIfConfigInfo GetWsIfConfig()
	{
		try
		{
			Log.WriteVerbose("MgtService.GetWsIfConfig called.");

			// Reads the process-wide AppConfig singleton; the address list is copied into a new
			// array for the reply.
			var wc = AppConfig.Instance.WsIfConfig_Mgt;

			return new WsIfConfigInfo
			{
				BaseAddress = wc.BaseAddress,
				IpFilteringEnabled = wc.IpFilterConfig.IpFilteringEnabled,
				IpAddresses = wc.IpFilterConfig.IpAddressesIncluded.ToArray()
			};
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetWsIfConfig", "Failed to return the WSIF Config."));
			throw;
		}
	}

	public void SetWsIfConfig(WsIfConfigInfo configInfo)
	{
		try
		{
			Log.WriteVerbose("MgtService.SetWsIfConfig called.");

			var wc = AppConfig.Instance.WsIfConfig_Mgt;

			// Changes go to the shared in-memory config first and are persisted only by
			// SaveConfig; a null address list is stored as an empty list.
			wc.BaseAddress = configInfo.BaseAddress;
			wc.IpFilterConfig.IpFilteringEnabled = configInfo.IpFilteringEnabled;
			wc.IpFilterConfig.IpAddressesIncluded = (configInfo.IpAddresses != null)
				? configInfo.IpAddresses.ToList()
				: new List<string>();

			AppConfig.Instance.SaveConfig();
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("SetWsIfConfig", "Failed to set WSIF config."));
			throw;
		}
	}

	public CPLogEntry[] GetLogHistory(CPLogEntryFilter filter, bool fillDetails)
	{
		try
		{
			Log.WriteVerbose("MgtService.GetLogHistory called.");

			return LogDAL.GetLogHistory(filter, fillDetails: false); // details are queried later, if needed, with GetLogEntryDetails()
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetLogHistory", "Failed to get content connector Log history."));
			throw;
		}
	}

	public string GetLogEntryDetails(int entryId)
	{
		try
		{
			Log.WriteVerbose("MgtService.GetLogEntryDetails called.");

			return LogDAL.GetLogEntryDetails(entryId);
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetLogEntryDetails", "Failed to get content connector Log history entry details."));
			throw;
		}
	}

	public ContentObjectInfoEx[] GetContentObjectInfoList(ContentObjectInfoRequest request)
	{
		try
		{
			var result = new List<ContentObjectInfoEx>();

			var connector = ConnectorManager.Instance.GetConnector(request.ConnectorId);

			// request.ContentRules is expected to be a BasicContentRules: its include and exclude
			// filters limit what the connector lists, and its export rule computes each target
			// path.
			var contentRules = (request.ContentRules as BasicContentRules);

			var contentAccessInfo = new ContentAccessInfo(SvcAdapter.Out.ConvertConnectionArray(request.ConnectionParameters),
				   new FileInclusionFilter(contentRules.GetIncludeFilters(), contentRules.ExcludeFilters));

			ExportPathRule exportPathRule = new ExportPathRule(contentRules.ExportRule);

			var contentObjects = connector.GetContentObjectInfoList(contentAccessInfo);

			foreach (var o in contentObjects)
			{
				var eco = new ContentObjectInfoEx(o);

				// Only the first target language is used, and an empty TargetLanguage passes null.
				// Each object is evaluated as an existing import, with the connector's own path
				// operations and export-rule tokens.
				var epaParams = new ExportPathRule.EvaluationParams(contentAccessInfo.ConnectionParams,
					targetLanguageRentazo: (request.TargetLanguage.Count() == 0) ? null : request.TargetLanguage.First(),
					contentId: o.ContentId,
					fileIsExistingImport: true,
					pathOperations: connector.PathOperations,
					exportRuleTokens: connector.GetExportRuleTokens());

				string exportPath;
				exportPathRule.Evaluate(epaParams, out exportPath);

				// The evaluated path becomes the object's ExportTarget; the result keeps the
				// connector's order.
				eco.ExportTarget = exportPath;

				result.Add(eco);
			}

			return result.ToArray();
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetContentObjectInfoList", request.ConnectorId + ": Failed to get content info list."));
			throw;
		}
	}

	public string[] GetChildContainers(string fullPath, string connectorId, ConnectionParam[] connectionParams)
	{
		try
		{
			var connector = ConnectorManager.Instance.GetConnector(connectorId);

			// Connection parameters are converted from the contract form to the connector form
			// before the call.
			return connector.GetChildContainers(fullPath, SvcAdapter.Out.ConvertConnectionArray(connectionParams));
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetChildContainers", connectorId + ": Failed to get content containers from path: " + fullPath));
			throw;
		}
	}

	public string[] GetChildObjects(string fullPath, string connectorId, ConnectionParam[] connectionParams)
	{
		try
		{
			var connector = ConnectorManager.Instance.GetConnector(connectorId);

			return connector.GetChildObjects(fullPath, SvcAdapter.Out.ConvertConnectionArray(connectionParams));
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetChildObjects", connectorId + ": Failed to get content objects from path: " + fullPath));
			throw;
		}
	}

	public string GetFilterConfigType(String filterConfigId, string connectorId, ConnectionParam[] connectionParams)
	{
		try
		{
			// The lookup goes through ContentManager, not through a connector fetched here.
			return ContentManager.GetFilterConfigType(filterConfigId, connectorId, SvcAdapter.Out.ConvertConnectionArray(connectionParams));
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("GetFilterConfigType", connectorId + ": Failed to get filter config type for " + filterConfigId));
			throw;
		}
	}

	public string[] ListActivatedConnectorIds()
	{
		try
		{
			return ConnectorManager.Instance.GetActivatedConnectorIds();
		}
		catch (Exception e)
		{
			handleException(e, new OpContext("ListActivatedConnectorIds", "Failed to get list of activated connectors."));
			throw;
		}
	}

	/// <summary>
	/// Each exception is first reported to ServiceExceptionHandler, wrapped with the context text.
	/// The first branch matching its type then fills the matching OpContext field (connection GUID,
	/// connector id and error code, or content path), logs it and raises the fault for that type.
	/// ConnectorNotFoundException is tested before ConnectorException, so it is mapped separately.
	/// Anything matching no listed type becomes a GenericFault carrying its message.
	/// </summary>
	private void handleException(Exception e, OpContext opContext)
	{
		if (opContext == null)
		{
			throw new ArgumentNullException("opContext");
		}

		var opContextStr = opContext.ToString();

		ServiceExceptionHandler.Instance.HandleException(new Exception($"{nameof(MgtService)} exception, context: {opContextStr}", e), reportResourceBundleException: true);

		if (e is ConnectionNotFoundException)
		{
			var ce = (ConnectionNotFoundException)e;
			// The GUID from the exception replaces any the caller set, so the log entry names the
			// connection that was missing.
			opContext.ConnectionGuid = ce.ConnectionGuid;
			logEvent(CPLogSeverity.Error, e, opContext);
			ConnectionNotFoundFault.Throw(ce.ConnectionGuid);
		}
		else if (e is ConnectorNotFoundException)
		{
			var ce = (ConnectorNotFoundException)e;
			opContext.ConnectorId = ce.ConnectorId;
			logEvent(CPLogSeverity.Error, e, opContext);
			// ConnectorNotFound is not expected, we can take it in FaultContract as GenericFault.
			GenericFault.Throw(GenericFault.CodeEnum.Generic, e.Message, false);
		}
		else if (e is ConnectorException)
		{
			var ce = (ConnectorException)e;

			opContext.ConnectorId = ce.ConnectorId;
			opContext.ConnectorErrorCode = ce.ErrorCode;
			logEvent(CPLogSeverity.Error, e, opContext);
			// Connector errors pass true as the last argument, while ConnectorNotFound and the
			// fallback pass false.
			GenericFault.Throw(GenericFault.CodeEnum.Generic, e.Message, true);
		}
		else if (e is ContentNotFoundException)
		{
			var ce = (ContentNotFoundException)e;
			opContext.ContentId = ce.Path;
			logEvent(CPLogSeverity.Error, e, opContext);
			ContentNotFoundFault.Throw(ce.Path);
		}
		else if (e is ContentIsNotIncludedException)
		{
			var ce = (ContentIsNotIncludedException)e;
			opContext.ContentId = ce.Path;
			logEvent(CPLogSeverity.Error, e, opContext);
			ContentNotIncludedFault.Throw(ce.Path);
		}
		else if (e is FilterConfigNotFoundException)
		{
			var ce = (FilterConfigNotFoundException)e;
			opContext.ContentId = ce.Path;
			logEvent(CPLogSeverity.Error, e, opContext);
			FilterConfigNotFoundFault.Throw(ce.Path);
		}
		else if (e is InvalidAuthIdException)
		{
			logEvent(CPLogSeverity.Error, e, opContext);
			InvalidAuthIdFault.Throw();
		}
		else if (e is RentaZo.CP.Connectors.Interfaces.Exceptions.UnauthorizedAccessException)
		{
			logEvent(CPLogSeverity.Error, e, opContext);
			GenericFault.Throw(GenericFault.CodeEnum.Generic, "Unauthorized access", true);
		}
		else if (e is FaultException)
		{
			// Exceptions already in WCF fault form are logged and passed on, so the client gets
			// the fault as it was raised.
			logEvent(CPLogSeverity.Error, e, opContext);
			throw e;
		}
		else
		{
			logEvent(CPLogSeverity.Error, e, opContext);
			GenericFault.Throw(GenericFault.CodeEnum.Generic, e.Message, false);
		}
	}

	#region Log
	private void logEvent(CPLogSeverity severity, Exception e, OpContext opContext)
	{
		string connectionName = null, projectName = null;
		// Names are looked up only when the context carries a connection or project GUID; if only
		// one of the pair is set, the other is passed as Guid.Empty.
		if (opContext.ConnectionGuid != null || opContext.ProjectGuid != null)
			ContentManager.GetConnectionAndProjectName(opContext.ConnectionGuid ?? Guid.Empty, opContext.ProjectGuid ?? Guid.Empty, out connectionName, out projectName);

		try
		{
			// A project name found by the lookup wins over the one stored in the context; the
			// message is the operation description followed by the exception message.
			CPLog.Write(severity, connectionName, projectName ?? opContext.ProjectName, opContext.OperationDesc + " " + e.Message, opContext.ToString());
		}
		catch (Exception logexc)
		{
			// A failure to write the log entry is reported but not rethrown, so it never replaces
			// the fault that handleException raises next.
			NonLocalizingServerExceptionHandler.Instance.ProcessException(logexc, "MgtService", true);
		}
	} 
	#endregion

	/// <summary>
	/// Sends one content-changed notification for a fixed project to that project's callback
	/// endpoint; a null URL means the project was not found, and an empty one means no callback is
	/// set.
	/// </summary>
	public void Test()
	{
		var PROJECT_GUID = new Guid("FC16B295-53B5-4D63-847E-C11A24810A45");

		var callbackPath = "memoqcpcallbackservices/content/cpcallback";

		var callbackUrl = DAL.GetCallbackUrlOfProject(PROJECT_GUID);
		if (callbackUrl == null)
		{
			throw new Exception("Project push change notification error: the project was not found.");
		}
		else if (callbackUrl == "")
		{
			throw new Exception("Project push change notification error: the callback URL is not provided for the project.");
		}

		// Keeps exactly one slash between base URL and path, e.g. a base ending in /svc becomes
		// /svc/ before the path is appended.
		if (!callbackUrl.EndsWith("/"))
		{
			callbackUrl += "/";
		}

		using CpCallbackServiceClient client = new CpCallbackServiceClient(new BasicHttpBinding(), new EndpointAddress(callbackUrl + callbackPath));

		// The client is disposed when the method exits, whether this call returns or throws.
		client.ContentChanged(new Guid("BD43833A-193A-48CE-889A-52CB06791B68"), PROJECT_GUID);
	}

	#region Diagnostic management operations

	/// <summary>
	/// These diagnostic operations call DAL and CPLog directly, without the logging and fault
	/// mapping used above, so their exceptions reach WCF unconverted.
	/// </summary>
	public string[] ListCallbackUrls()
	{
		return DAL.ListCallbackUrls();
	}

	public void UpdateCallbackUrl(string oldUrl, string newUrl)
	{
		DAL.UpdateCallbackUrl(oldUrl, newUrl);
	}

	public void ConfigureServerDeleteAfterDays(int deleteAfterThisManyDays)
	{
		// Sets the retention in days on CPLog's shared setting; no range check is made here.
		CPLog.PurgeLogAfterThisManyDays = deleteAfterThisManyDays;
	}


	public int GetPreviousDeleteAfterThisManyDaysValue()
	{
		return CPLog.PurgeLogAfterThisManyDays;
	}


	public bool IsServerConfigured()
	{
		return CPLog.ServerIsConfigured;
	}

	public void DisablePurge(bool disable)
	{
		CPLog.DisablePurge = disable;
	}

	public bool IsPurgeDisabled()
	{
		return CPLog.IsPurgeDisabled();
	}

	/// <summary>
	/// Calls ContentChanged with empty GUIDs. CommunicationException, whose subclasses include
	/// FaultException, gives false, so a fault returned by the endpoint also counts as failure;
	/// other exceptions propagate.
	/// </summary>
	public bool TestCallbackUrl(string callbackUrl)
	{
		try
		{
			ContentManager.CreateProxy(callbackUrl).ContentChanged(Guid.Empty, Guid.Empty);
		}
		catch (CommunicationException)
		{
			return false;
		}
		
		return true;
	}
	#endregion
}
}
