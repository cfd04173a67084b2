/*
 * Connects client project requests to the connector plugins that read and write content, using DAL
 * for stored connection, project and settings data. Each request looks up the connection, resolves
 * its ConnectorDirector through ConnectorManager, checks the connector's activated edition and the
 * project's connected state, and only then calls the connector. Content goes out either as bytes
 * or as a file named by a fresh Guid through FileManagerService, and comes back the same way
 * before being written to a path built from the connection's export rule. Push connections are
 * subscribed with their connector, and a content change notifies each linked project through a WCF
 * callback client. Progress reports are stored in per-connection and per-project folders whose
 * names are fixed on first use and saved in DAL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bridarix.Utils;
using Bridarix.Utils.Application;
using RentaZo.CP.Common;
using RentaZo.CP.Common.ContentInterface;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using RentaZo.CP.Server.RentaZoCpCallbackService;
using RentaZo.CP.Server.Data;
using RentaZo.CP.Common.SvcAdapter;
using System.ServiceModel.Channels;
using System.ServiceModel;
using Bridarix.Utils.Activator;

namespace RentaZo.CP.Server
{
	internal static class ContentManager
	{
		#region Static methods -- processing connection requests

		public static ConnectorDirector GetConnectorOfConnection(Guid connectionGuid)
		{
			// The connection's stored connector id is resolved with the throwing lookup, so a
			// connection whose connector is not loaded fails here rather than returning null.
			string id = DAL.GetConnectorIdOfConnection(connectionGuid);
			return ConnectorManager.Instance.GetConnectorThrow(id);
		}

		public static ConnectionInfo[] ListConnections(bool isOnlineProject, string authId)
		{
			ConnectionInfo[] ci = DAL.ListConnectionHeaders(authId);
			List<ConnectionInfo> connectionsWhereConnectorIsMissing = new List<ConnectionInfo>();

			// Prefixes are set on the same objects that are returned, and rejected entries are
			// only collected here, so the array is not changed while it is being looped over.
			foreach (ConnectionInfo c in ci)
			{
				ConnectorDirector connector = ConnectorManager.Instance.GetConnector(c.ConnectorId);
				if (connector == null)
				{
					//this can only mean a missing/broken/corrupt connector: the connection is left out
					connectionsWhereConnectorIsMissing.Add(c);
					continue;
				}

				Edition activatedEdition = connector.GetActivatedEdition();
				// An online project cannot use a Desktop-only connector, and a connector that is
				// not activated is hidden for every project type; any other edition is listed.
				if (activatedEdition == Edition.NotActivated ||
					(isOnlineProject && activatedEdition == Edition.Desktop))
				{
					//the connection doesn't support the locally specified project type and so is hidden
					connectionsWhereConnectorIsMissing.Add(c);
					continue;
				}
				c.ConnectorPrefix = connector.GetConnectorInfo().Prefix;
			}

			if (connectionsWhereConnectorIsMissing.Any())
			{
				// Except removes exactly the collected entries and keeps the order of the
				// remaining headers; when nothing was rejected, the original array is returned
				// without a copy.
				ci = ci.Except(connectionsWhereConnectorIsMissing).ToArray();
			}

			return ci;
		}

		public static ConnectionInfo GetConnection(Guid connectionGuid)
		{
			ConnectionInfo ci = DAL.GetConnectionHeader(connectionGuid);
			ci.ConnectorPrefix = ConnectorManager.Instance.GetConnectorThrow(ci.ConnectorId).GetConnectorInfo().Prefix;
			return ci;
		}

		public static ConnectionContentInfo GetConnectionContentInfo(Guid connectionGuid, bool isServerProject, Guid projectGuid, string projectName, string callbackUrl)
		{
			RentaZo.CP.Common.MgtInterface.ConnectionInfo connection = DAL.GetConnection(connectionGuid);
			ConnectorDirector connector = ConnectorManager.Instance.GetConnectorThrow(connection.ConnectorId);
			// Activation is checked before prepareSyncInit, so an unactivated connector neither
			// logs a sync start nor creates or updates the project record.
			checkActivation(connector, isServerProject);

			// This runs before the connector lists any content, so the project record is created
			// or its callback URL updated even if the listing below later fails; a disconnected
			// project throws from here.
			prepareSyncInit(connectionGuid, projectGuid, projectName, callbackUrl);

			ConnectionContentInfo ci = new ConnectionContentInfo();
			ci.Name = connection.Name;
			ci.Description = connection.Description;
			ci.TargetLangsInProject = connection.TargetLangCodes;

			BasicContentRules filters = DAL.GetAsBasicContentRules(connection.ContentRules, connectionGuid);
			ContentAccessInfo cai = new ContentAccessInfo(Out.ConvertConnectionArray(connection.ConnectionParams), new FileInclusionFilter(filters.GetIncludeFilters(), filters.ExcludeFilters));

			Connectors.Interfaces.ContentInfo[] connectorContentInfoArray = connector.GetContentInfoArray(cai);

			ci.Content = connectorContentInfoArray.Select(c =>
			{
				// An item with no language codes of its own gets the connection's target
				// languages; otherwise its comma-separated codes are parsed, so an item listing
				// two codes ends up with just those two.
				var targLangCodes = (string.IsNullOrEmpty(c.TargetLangCodes)) ? ci.TargetLangsInProject : Language.GetLangCodesFromCommaSeparatedString(c.TargetLangCodes).ToArray();

				return new ContentLangInfo(c.ContentId, c.Version, c.Name, c.Size, targLangCodes);
			}).ToArray();

			return ci;
		}

		private static void prepareSyncInit(Guid connectionGuid, Guid projectGuid, string projectName, string callbackUrl)
		{
			string connectionName = DAL.GetConnectionName(connectionGuid);

			//log "sync init begins" event with connection name
			CPLog.Write(CPLogSeverity.Info, connectionName, projectName, "Content download has been initiated from rentaZo", "Callback url: " + callbackUrl, null);
			// The project state is checked after the log entry is written, so a disconnected
			// project still shows a sync-start entry before ProjectDisconnectedException is
			// thrown.
			DAL.ProjectState projectState = validateProjectConnectedState(projectGuid);
			if (projectState == DAL.ProjectState.DoesNotExist)
			{
				DAL.CreateProject(connectionGuid, projectGuid, projectName, callbackUrl);
			}
			else if (!string.IsNullOrEmpty(callbackUrl))
			{
				DAL.UpdateProject(projectGuid, callbackUrl);
			}
		}

		/// <summary>
		/// Shared precondition for the sync, export and import paths: only a disconnected project
		/// is rejected, and every other state, including DoesNotExist, is returned to the caller.
		/// </summary>
		private static DAL.ProjectState validateProjectConnectedState(Guid projectGuid)
		{
			DAL.ProjectState projectState = DAL.GetProjectStatus(projectGuid);
			if (projectState == DAL.ProjectState.Disconnected)
			{
				throw new ProjectDisconnectedException(projectGuid);
			}
			return projectState;
		}

		public static Guid ExportContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, bool isServerProject,
			out string currentVersion, out string filterConfig, out bool importEmbeddedObjects, out bool importEmbeddedImages)
		{
			byte[] contentBytes = GetContent(connectionGuid, projectGuid, contentId, version,
				isServerProject, out currentVersion, out filterConfig, out importEmbeddedObjects, out importEmbeddedImages);

			// The content is handed over as a file named by a new transfer Guid; the caller
			// returns this id, and the client fetches the bytes through the file service using it.
			Guid transfId = Guid.NewGuid();
			string fn = FileManagerService.CreateFilePath(transfId);
			File.WriteAllBytes(fn, contentBytes);
			return transfId;
		}

		public static byte[] GetContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, bool isServerProject, out string currentVersion, out string filterConfig, out bool importEmbeddedObjects, out bool importEmbeddedImages)
		{
			string configSettingsXml;
			ConnectionAccessInfo cai = DAL.GetConnectionAccessInfoWithImportSettings(connectionGuid, out configSettingsXml);
			//This can be null. If there are no assignments for the connection yet, the connector returns the default filter config
			//that could be supplied in Marvin Chapter 2. If there are assignments, but there is no match, we return no filter config at all.
			ImportSettings importSettings = (configSettingsXml == null) ? new SourcePatternBasedImportSettings() : XmlSerializationHelper.DeserializeObject<ImportSettings>(configSettingsXml);

			ConnectorDirector connector = ConnectorManager.Instance.GetConnectorThrow(cai.ConnectorId);
			ContentAccessInfo ai = new ContentAccessInfo(cai.ConnectionParams, new FileInclusionFilter(cai.IncludeFilters, cai.ExcludeFilters));

			// Activation, the project's state and the inclusion filters are all checked before the
			// connector is asked for the content bytes, so a rejected request never reads the
			// content.
			checkActivation(connector, isServerProject);
			validateProjectConnectedState(projectGuid);
			if (!connector.IsContentIncluded(ai, contentId))
			{
				throw new ContentIsNotIncludedException(contentId);
			}

			// filterConfig and the embedded-object flags are fixed before the content is fetched,
			// so a missing config referenced by a matching assignment fails the call before any
			// bytes are read.
			filterConfig = GetFilterConfig(ai.ConnectionParams, connector, contentId, importSettings, out importEmbeddedObjects, out importEmbeddedImages);

			return connector.GetContent(cai.ConnectionParams, contentId, version, false, out currentVersion);
		}

		public static string GetFilterConfig(ConnectionParam[] connectonParams, ConnectorDirector connector, string contentId, ImportSettings importSettings, out bool importEmbeddedObjects, out bool importEmbeddedImages)
		{
			//We try to find a matching filter config rule here. If we don't find one, we return null, but we don't throw. When null is
			//returned, the client side should fall back to the default. This way if the user deletes all filter config assignments,
			//our system will not get stuck.
			//
			//We also check the connector, trying to get the path supplied in the assignment (ImportConfigPatternAssignment.ConfigPath).
			//If there is no config supplied in the connection with that path for some reason, connector.GetFilterConfig will throw
			//FilterConfigNotFoundException, which is what we want: the rentaZo client needsd to know that its config ref does not exist
			//anymore in the connection.
			//
			//Note the filter setting of the connector root node! (See Marvin Chapter 2 implementation:
			// rentaZo/ConnectorManager.Client/settings/connectors/connector/files/file,
			//attribute @rentazo-filter, e.g. filter-configs/11.mqres). According to the specs, it's okay if
			//connector.GetFilterConfig finds no such config: then the plugin should supply its default config if there is one (as in Marvin Chapter 2).

			importEmbeddedObjects = importEmbeddedImages = false;

			// Both flags have already been reset to false, so every early exit, including a null
			// return, reports no embedded imports.
			if (importSettings == null)
			{
				//We actually never get here, as user is not allowed to create connection without choosing the filters.
				//But leave this check here, since an exception would be wrong at this point, and that is probably a product requirement.
				return null;
			}

			SourcePatternBasedImportSettings sourcePatternBasedImportSettings = importSettings as SourcePatternBasedImportSettings;

			if (sourcePatternBasedImportSettings == null)
			{
				// Only pattern-based settings can be evaluated, so any other ImportSettings
				// subtype fails here instead of being treated as having no assignments.
				throw new NotSupportedException();
			}

			var assignments = sourcePatternBasedImportSettings.Assignments;
			// Assignments are checked in their stored order and the first pattern that matches
			// wins, so a broad pattern placed before a narrow one hides the narrow one.
			foreach (ImportConfigPatternAssignment assignment in assignments)
			{
				if (FileInclusionFilter.MatchPattern(assignment.SourceFilePattern, contentId))
				{
					importEmbeddedObjects = assignment.ImportEmbeddedObjects;
					importEmbeddedImages = assignment.ImportEmbeddedImages;
					return connector.GetFilterConfig(connectonParams, assignment.ConfigPath);
				}
			}

			return null;
		}

		public static string GetFilterConfigType(string filterConfigId, string connectorId, RentaZo.CP.Connectors.Interfaces.ConnectionParam[] connectionParams)
		{
			ConnectorDirector connector = ConnectorManager.Instance.GetConnectorThrow(connectorId);
			// The config text is fetched by its id through the connector, and its type is read
			// from that text by FilterConfigParser rather than taken from stored data.
			string filterConfig = connector.GetFilterConfig(connectionParams, filterConfigId);
			return FilterConfigParser.GetFilterConfigType(filterConfig);
		}

		public static void ImportContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, string targetLangCode, Guid fileGuid, bool isServerProject)
		{
			// This is the reverse of ExportContent: the client uploads the file first, and its
			// Guid leads to the bytes that SetContent writes.
			string fn = FileManagerService.GetFilePath(fileGuid, false);
			byte[] fileContents = File.ReadAllBytes(fn);
			SetContent(connectionGuid, projectGuid, contentId, version, targetLangCode, fileContents, isServerProject);
		}

		public static void SetContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, string targetLangCode, byte[] data, bool isServerProject)
		{
			string exportPathRuleString;
			ConnectionAccessInfo cai = DAL.GetConnectionAccessInfoWithExportRule(connectionGuid, out exportPathRuleString);

			// The rule string is checked before the connector is looked up, so a connection
			// without an export rule fails even if its connector is missing.
			if (string.IsNullOrEmpty(exportPathRuleString)) throw new Exception("The export path rule string can not be empty.");

			ConnectorDirector connector = ConnectorManager.Instance.GetConnectorThrow(cai.ConnectorId);
			checkActivation(connector, isServerProject);
			validateProjectConnectedState(projectGuid);

			ExportPathRule rule = new ExportPathRule(exportPathRuleString);
			ExportPathRule.EvaluationParams eval = new ExportPathRule.EvaluationParams(cai.ConnectionParams, targetLangCode,
				contentId, false, connector.PathOperations, connector.GetExportRuleTokens());
			string exportContentPath;
			// The output path is built from the connection parameters, target language, content id
			// and the connector's own tokens and path operations, then checked by the same
			// connector before any write.
			rule.Evaluate(eval, out exportContentPath);
			if (!connector.PathOperations.ValidatePath(exportContentPath))
			{
				throw new InvalidPathException(exportContentPath);
			}

			connector.SetContent(cai.ConnectionParams, exportContentPath, data);
		}

		public static void ReConnectProject(Guid connectionGuid, Guid projectGuid)
		{
			DAL.ReConnectProject(connectionGuid, projectGuid);
		}


		public static void DisconnectProject(Guid connectionGuid, Guid projectGuid)
		{
			DAL.DisconnectProject(connectionGuid, projectGuid);
		}

		internal static void SubscribePushConnections()
		{
			RentaZo.CP.Common.MgtInterface.ConnectionInfo[] connectionInfoArray = DAL.ListConnections();

			foreach (RentaZo.CP.Common.MgtInterface.ConnectionInfo ci in connectionInfoArray)
			{
				// Only connections set to Push are subscribed; connections using other update
				// methods get no subscription.
				if (ci.UpdateMethod == RentaZo.CP.Common.MgtInterface.UpdateMethod.Push)
				{
					SubscribeConnection(ci);
				}
			}
		}

		internal static void SubscribeConnection(RentaZo.CP.Common.MgtInterface.ConnectionInfo connectionInfo)
		{
			BasicContentRules filters = DAL.GetAsBasicContentRules(connectionInfo.ContentRules, connectionInfo.ConnectionGuid);
			ConnectorDirector connector = ConnectorManager.Instance.GetConnector(connectionInfo.ConnectorId);
			try
			{
				// A missing/broken connector leaves the connection unsubscribed, as the listing leaves it out.
				connector?.SubscribeConnection(connectionInfo.ConnectionGuid,
					new FileInclusionFilter(filters.GetIncludeFilters(), null), Out.ConvertConnectionArray(connectionInfo.ConnectionParams));
			}
			catch (Connectors.Interfaces.ContentNotFoundException cnfe)
			{
				//Do nothing in this case: the content and the plugin are good, but the user supplied invalid connection parameters/folders. No big deal.
				CPLog.Write(CPLogSeverity.Warning, connectionInfo.Name, "", "Content not found.", cnfe.Message, cnfe.ToString());
				// The failure goes both to the connection's CP log and to the server log. Only
				// ContentNotFoundException is caught, so other connector exceptions reach the
				// caller.
				Log.WriteWarning(string.Format("Content not found. Connection: {0}, Exception: {1}", connectionInfo.Name, cnfe.ToString()));
			}
		}

		internal static void UpdateConnectionSubscription(RentaZo.CP.Common.MgtInterface.ConnectionInfo connectionInfo)
		{
			BasicContentRules filters = DAL.GetAsBasicContentRules(connectionInfo.ContentRules, connectionInfo.ConnectionGuid);
			ConnectorDirector connector = ConnectorManager.Instance.GetConnector(connectionInfo.ConnectorId);
			// Unlike SubscribeConnection, this catches nothing, so a ContentNotFoundException from
			// the connector reaches the caller.
			connector?.UpdateConnectionSubscription(connectionInfo.ConnectionGuid,
				new FileInclusionFilter(filters.GetIncludeFilters(), null), Out.ConvertConnectionArray(connectionInfo.ConnectionParams));
		}

		internal static void UnsubscribeConnection(RentaZo.CP.Common.MgtInterface.ConnectionInfo connectionInfo)
		{
			ConnectorDirector connector = ConnectorManager.Instance.GetConnector(connectionInfo.ConnectorId);
			connector?.UnsubscribeConnection(connectionInfo.ConnectionGuid);
		}

		internal static void GetConnectionAndProjectName(Guid connectionGuid, Guid projectGuid, out string connectionName, out string projectName)
		{
			// Both names are preset to null before the lookup, so when the handler lets execution
			// continue, callers such as LogEvent still get defined values to log with.
			connectionName = null;
			projectName = null;
			try
			{
				DAL.GetConnectionAndProjectName(connectionGuid, projectGuid, out connectionName, out projectName);
			}
			catch (Exception ex)
			{
				NonLocalizingServerExceptionHandler.Instance.ProcessException(ex, "ContentManager", true);
			}
		}

		public static void StoreReport(Guid connectionGuid, Guid projectGuid, byte[] data)
		{
			string connectionReportDir;
			string projectReportDir;
			// The folder names saved on earlier reports are read first; null means no report has
			// been stored yet for that connection or project.
			DAL.GetConnectionAndProjectReportDir(connectionGuid, projectGuid, out connectionReportDir, out projectReportDir);

			string connectionName, projectName;
			DAL.GetConnectionAndProjectName(connectionGuid, projectGuid, out connectionName, out projectName);

			string reportLogBasePath = AppConfig.Instance.ContentLogBasePath;

			if (connectionReportDir == null)
			{
				if (connectionName == null)
				{
					// A connection that has no folder yet and whose name cannot be found cannot
					// get a folder name, so this throws before any directory is created.
					throw new ConnectionNotFoundException(connectionGuid);
				}

				connectionReportDir = getValidAndUniqueReportDir(reportLogBasePath, connectionName);
				reportLogBasePath = Path.Combine(reportLogBasePath, connectionReportDir);
				try
				{
					Directory.CreateDirectory(reportLogBasePath);
				}
				catch (Exception ex)
				{
					NonLocalizingServerExceptionHandler.Instance.ProcessException(new Exception(String.Format("Failed to create directory {0}", reportLogBasePath), ex), "ContentManager", true);
				}

				// The folder name is saved whether or not creating the directory succeeded; on a
				// later call the else branch finds it missing and tries to create it again.
				DAL.SetConnectionReportDirName(connectionGuid, connectionReportDir);
			}
			else
			{
				// A saved folder name is reused as it stands, so renaming the connection later
				// does not move its reports.
				reportLogBasePath = Path.Combine(reportLogBasePath, connectionReportDir);

				if (!Directory.Exists(reportLogBasePath))
				{
					try
					{
						Directory.CreateDirectory(reportLogBasePath);
					}
					catch (Exception ex)
					{
						NonLocalizingServerExceptionHandler.Instance.ProcessException(new Exception(String.Format("Failed to create directory {0}", reportLogBasePath), ex), "ContentManager", true);
					}
				}
			}

			// Project folders sit under the connection folder, giving the layout
			// base/connection/project, and are named and saved the same way as connection folders.
			if (projectReportDir == null)
			{
				if (projectName == null)
				{
					throw new ArgumentException(String.Format("Project not found (ProjectGuid: {0}).", projectGuid), "projectGuid");
				}
				projectReportDir = getValidAndUniqueReportDir(reportLogBasePath, projectName);
				reportLogBasePath = Path.Combine(reportLogBasePath, projectReportDir);
				try
				{
					Directory.CreateDirectory(reportLogBasePath);
				}
				catch (Exception ex)
				{
					NonLocalizingServerExceptionHandler.Instance.ProcessException(new Exception(String.Format("Failed to create directory {0}", reportLogBasePath), ex), "ContentManager", true);
				}

				DAL.SetProjectReportDirName(projectGuid, projectReportDir);
			}
			else
			{
				reportLogBasePath = Path.Combine(reportLogBasePath, projectReportDir);

				if (!Directory.Exists(reportLogBasePath))
				{
					try
					{
						Directory.CreateDirectory(reportLogBasePath);
					}
					catch (Exception ex)
					{
						NonLocalizingServerExceptionHandler.Instance.ProcessException(new Exception(String.Format("Failed to create directory {0}", reportLogBasePath), ex), "ContentManager", true);
					}
				}
			}

			// Each report is a separate CSV named from the local time to the second, so repeated
			// reports for one project build up as a history.
			string storageFilePath = Path.Combine(reportLogBasePath, "Update-" + DateTime.Now.ToString("yyyy-MM-dd!HH-mm-ss") + ".csv");
			try
			{
				File.WriteAllBytes(storageFilePath, data);
			}
			catch (Exception ex)
			{
				NonLocalizingServerExceptionHandler.Instance.ProcessException(new Exception(String.Format("Failed to save progress report {0}", reportLogBasePath), ex), "ContentManager", true);
			}
		}

		private static string getValidAndUniqueReportDir(string baseDirectory, string originalReportDir)
		{
			// Every character not allowed in a file name becomes an underscore, so a name with a
			// slash gives a single folder instead of a nested path.
			foreach (char ch in Path.GetInvalidFileNameChars())
			{
				originalReportDir = originalReportDir.Replace(ch, '_');
			}

			int suffix = 2;
			string result = originalReportDir;
			// The bare name is tried first and then two-digit suffixes starting at 02: if "Proj"
			// and "Proj02" exist, the result is "Proj03". Past 99 the suffix simply has more
			// digits.
			while (Directory.Exists(Path.Combine(baseDirectory, result)))
			{
				// only if an already existing directory is found

				result = String.Format("{0}{1:D2}", originalReportDir, suffix);
				suffix++;
			}

			return result;
		}

		public static void LogEvent(Guid connectionGuid, Guid projectGuid, LogSeverity severity, string message, string info, string details)
		{
			// The severity is converted by its numeric value, so this depends on LogSeverity and
			// CPLogSeverity having matching members in the same order.
			CPLogSeverity cpSeverity = (CPLogSeverity)severity;
			string connectionName, projectName;
			GetConnectionAndProjectName(connectionGuid, projectGuid, out connectionName, out projectName);
			CPLog.Write(cpSeverity, connectionName, projectName, message, info, details);
		}

		public static void SignalContentChangedForRentaZo(Guid connectionGuid)
		{
			Guid[] projectGuidArray = DAL.GetProjectGuidsForPush(connectionGuid);
			foreach (Guid projectGuid in projectGuidArray)
			{
				// Each project is notified inside its own try block, so one bad project is logged
				// and the loop goes on to the others.
				try
				{
					Log.WriteInfo(string.Format("SignalContentChangedForRentaZo (ConnectionGuid: {0}, ProjectGuid: {1}).", connectionGuid, projectGuid));
					string callbackUrl = DAL.GetCallbackUrlOfProject(projectGuid);
					if (callbackUrl == null)
						throw new Exception("Project push change notification error: the project was not found.");

					if (callbackUrl == string.Empty)
					{
						Log.WriteInfo("Project push change notification error: the callback URL is not provided for the project.");
						continue;
					}
					using (var proxy = CreateProxy(callbackUrl))
					{
						// A true result from the client means it has removed the project, so the
						// connection is disconnected on this side and the project gets no more
						// push notifications.
						if (proxy.ContentChanged(connectionGuid, projectGuid))
						{
							Log.WriteVerbose(string.Format("Disconnect removed project (ConnectionGuid: {0}, ProjectGuid: {1}).", connectionGuid, projectGuid));
							DAL.DisconnectProject(connectionGuid, projectGuid);
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteError(string.Format("SignalContentChangedForRentaZo error (ConnectionGuid: {0}, ProjectGuid: {1}).\r\n{2}", connectionGuid, projectGuid, ex.ToString()));
					string connectionName = null;
					string projectName = null;
					GetConnectionAndProjectName(connectionGuid, projectGuid, out connectionName, out projectName);
					CPLog.Write(CPLogSeverity.Error, connectionName, projectName, "Could not notify project of content change (push).", ex.Message, ex.ToString());
				}
			}
		}

		public static CpCallbackServiceClient CreateProxy(string serverUrl)
		{
			// The trailing slash is added so that the relative service path is appended as a child
			// segment instead of running into the last segment of the base URL.
			if (!serverUrl.EndsWith("/"))
				serverUrl += "/";

			var be = new BasicHttpBinding();
			// Transport security is switched on only for https URLs; any other scheme, or a string
			// that is not an absolute URI, keeps the binding's default mode.
			if (isHttps(serverUrl))
			{
				be.Security.Mode = BasicHttpSecurityMode.Transport;
			}

			string proxyUrl = serverUrl + serviceRelativeUrl;
			var ea = new EndpointAddress(proxyUrl);
			return new CpCallbackServiceClient(be, ea);

		}

		private static bool isHttps(string serverUrl)
		{
			Uri uri;
			return Uri.TryCreate(serverUrl, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps;
		}

		private static void checkActivation(ConnectorDirector connector, bool isServerProject)
		{
			Edition activatedEdition = connector.GetActivatedEdition();
			// Server projects need the Server edition, while other projects accept any activated
			// edition; NotActivated is rejected in both cases.
			if (activatedEdition == Edition.NotActivated || isServerProject && activatedEdition != Edition.Server)
			{
				throw new NotActivatedException();
			}
		}

		/// <summary>
		/// Path of the callback service relative to the project's base URL; CreateProxy adds it
		/// after the base URL's trailing slash.
		/// </summary>
		private static string serviceRelativeUrl = "memoqcpcallbackservices/content/cpcallback";

		#endregion
	}
}
