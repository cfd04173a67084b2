/*
 * Exposes the content operations as a WCF service that wraps ContentManager. Each operation writes
 * a verbose trace, checks the caller's authId against the one stored for the connection, and then
 * delegates. Any exception is caught and passed to handleException, together with an OpContext
 * describing the operation. That method reports the exception, writes a log entry naming the
 * connection and project, and maps known exception types to the matching faults for the client.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Bridarix.Utils;
using Bridarix.Utils.Application;
using RentaZo.CP.Common;
using RentaZo.CP.Common.ContentInterface;
using RentaZo.CP.Common.ContentInterface.Faults;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using RentaZo.CP.Server.Data;

namespace RentaZo.CP.Server
{
	/// <summary>
	/// With UseSynchronizationContext off, WCF does not marshal calls onto the synchronization
	/// context of the thread that opened the host.
	/// </summary>
	[ServiceBehavior(UseSynchronizationContext = false)]
	public class ContentService : IContentService
	{
		/// <summary>
		/// Looks up the authId stored for the connection. An empty stored value accepts any
		/// supplied authId, including null. A stored value must match exactly (ordinal,
		/// case-sensitive), or InvalidAuthIdException is thrown, which handleException maps to
		/// InvalidAuthIdFault.
		/// </summary>
		private static void validateAuthId(Guid connectionGuid, string authId)
		{
			string taskAuthId = DAL.GetAuthIdOfConnection(connectionGuid);
			if (string.IsNullOrEmpty(taskAuthId))
				return; // no authId set -> old clients are allowed to connect.

			if (taskAuthId != authId)
				throw new InvalidAuthIdException();
		}

		/// <summary>
		/// Hands the exception, wrapped with the context text, to the service exception handler,
		/// then tests its type in a fixed order. The first matching branch copies the identifiers
		/// the exception carries (connection, connector, content path or project) into opContext
		/// before logging, so the log entry names them, and then raises the matching fault. The
		/// order decides which branch runs for an exception that passes more than one test.
		/// </summary>
		private static void handleException(Exception e, OpContext opContext)
		{
			// This is checked first because every branch below writes to or logs opContext.
			if (opContext == null)
				throw new ArgumentNullException("opContext");

			string context = opContext.ToString();
			ServiceExceptionHandler.Instance.HandleException(new Exception("ContentService exception, context: " + context, e), true);

			// ConnectionNotFound
			ConnectionNotFoundException cnfe = e as ConnectionNotFoundException;
			if (cnfe != null)
			{
				opContext.ConnectionGuid = cnfe.ConnectionGuid;
				logEvent(CPLogSeverity.Error, e, opContext);
				ConnectionNotFoundFault.Throw(cnfe.ConnectionGuid);
				return;
			}

			// ConnectorNotFound
			ConnectorNotFoundException cnrfe = e as ConnectorNotFoundException;
			if (cnrfe != null)
			{
				opContext.ConnectorId = cnrfe.ConnectorId;
				logEvent(CPLogSeverity.Error, e, opContext);
				GenericFault.Throw(GenericFault.CodeEnum.Generic, e.Message, false);
				return;
			}

			// ConnectorException
			ConnectorException ce = e as ConnectorException;
			// Unlike the connector-not-found and fallback branches, this one also records the
			// connector's error code and passes true as the last GenericFault argument.
			if (ce != null)
			{
				opContext.ConnectorId = ce.ConnectorId;
				opContext.ConnectorErrorCode = ce.ErrorCode;
				logEvent(CPLogSeverity.Error, e, opContext);
				GenericFault.Throw(GenericFault.CodeEnum.Generic, e.Message, true);
				return;
			}

			// ContentNotFound
			ContentNotFoundException cef = e as ContentNotFoundException;
			if (cef != null)
			{
				opContext.ContentId = cef.Path;
				logEvent(CPLogSeverity.Error, e, opContext);
				ContentNotFoundFault.Throw(cef.Path);
				return;
			}

			// ContentIsNotIncludedException
			ContentIsNotIncludedException cinie = e as ContentIsNotIncludedException;
			if (cinie != null)
			{
				opContext.ContentId = cinie.Path;
				logEvent(CPLogSeverity.Error, e, opContext);
				ContentNotIncludedFault.Throw(cinie.Path);
				return;
			}

            // FilterConfigNotFoundException
            FilterConfigNotFoundException fnfe = e as FilterConfigNotFoundException;
            if (fnfe != null)
	        {
                opContext.ContentId = fnfe.Path;
                logEvent(CPLogSeverity.Error, e, opContext);
                FilterConfigNotFoundFault.Throw(fnfe.Path);
                return;
            }

			// ProjectDisconnectedException
			ProjectDisconnectedException pde = e as ProjectDisconnectedException;
			if (pde != null)
			{
				opContext.ProjectGuid = pde.ProjectGuid;
				logEvent(CPLogSeverity.Error, e, opContext);
				ProjectDisconnectedFault.Throw(pde.ProjectGuid);
				return;
			}

			// InvalidAuthIdException
			if (e is InvalidAuthIdException)
			{
				logEvent(CPLogSeverity.Error, e, opContext);
				InvalidAuthIdFault.Throw();
				return;
			}

			// FaultException - may have been thrown from the ConnectorService
			if (e is FaultException)
			{
				logEvent(CPLogSeverity.Error, e, opContext);
				throw e;
			}

			// ohterwise:
			logEvent(CPLogSeverity.Error, e, opContext);
			GenericFault.Throw(GenericFault.CodeEnum.Generic, e.Message, false);
		}

		/// <summary>
		/// The event text joins opContext.OperationDesc and the exception message with a space, and
		/// the full context string goes in as info.
		/// </summary>
		private static void logEvent(CPLogSeverity severity, Exception e, OpContext opContext)
		{
			string context = opContext.ToString();
			logEvent(severity, opContext, opContext.OperationDesc + " " + e.Message, context);
		}

		private static void logEvent(CPLogSeverity severity, OpContext opContext, string event_, string info = null, string detail = null)
		{
			string connectionName = null, projectName = null;
			// Names are looked up only when at least one guid is known; a missing one is passed as
			// Guid.Empty.
			if (opContext.ConnectionGuid != null || opContext.ProjectGuid != null)
				ContentManager.GetConnectionAndProjectName(opContext.ConnectionGuid == null ? Guid.Empty : (Guid)opContext.ConnectionGuid,
						opContext.ProjectGuid == null ? Guid.Empty : (Guid)opContext.ProjectGuid, out connectionName, out projectName);
			// Falls back to the project name the client sent when the lookup gave none.
			if (projectName == null && opContext.ProjectName != null)
				projectName = opContext.ProjectName;

			// A failure to write the entry goes to NonLocalizingServerExceptionHandler and is
			// swallowed, so it does not replace the fault being raised.
			try
			{
				CPLog.Write(severity, connectionName, projectName, event_, info, detail);
			}
			catch (Exception logexc)
			{
				NonLocalizingServerExceptionHandler.Instance.ProcessException(logexc, "ContentService", true);
			}
		}

		#region IContentService

		public string GetApiVersion()
		{
			// This is a fixed string, not read from configuration or the assembly.
			return "1.0.0";
		}

		#region Connection Management

		/// <summary>
		/// Unlike the per-connection operations, this does not call validateAuthId; the authId goes
		/// to ContentManager.ListConnections instead.
		/// </summary>
		public ConnectionInfo[] ListConnections(bool isServerProject, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.ListConnections called.");
				return ContentManager.ListConnections(isServerProject, authId);
			}
			catch (Exception e)
			{
				handleException(e, new OpContext("ListConnections", "Failed to return the list of connections."));
				throw;  // never reached
			}
		}

		public ConnectionInfo GetConnection(Guid connectionGuid, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.GetConnection called.");
				validateAuthId(connectionGuid, authId);
				return ContentManager.GetConnection(connectionGuid);
			}
			catch (Exception e)
			{
				handleException(e, new OpContext("GetConnection", "Failed to return the properties of the connection.", connectionGuid));
				throw;  // never reached
			}
		}

        public ConnectionContentInfo GetConnectionContentInfo(GetConnectionContentInfoRequest request, bool isServerProject, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.GetConnectionContentInfo called.");
				validateAuthId(request.ConnectionGuid, authId);
				Guid projectGuid = request.ProjectGuid;
				string projectName = request.ProjectName;
                string callbackUrl = request.CallbackUrl;
                return ContentManager.GetConnectionContentInfo(request.ConnectionGuid, isServerProject, projectGuid, projectName, callbackUrl);
			}
			catch (Exception e)
			{
				// ProjectGuid and ProjectName are set so logEvent can resolve the project name, or
				// fall back to the one the client sent.
				handleException(e, new OpContext("GetConnectionContentInfo",
					"Failed to return content information about the connection.", request.ConnectionGuid)
						{ ProjectGuid = request.ProjectGuid, ProjectName = request.ProjectName });
				throw;  // never reached
			}
		}

		#endregion

		#region Content Management

		/// <summary>
		/// Returns a file guid rather than the content bytes, and bundles the outputs of
		/// ContentManager.ExportContent into ExportResultInfo. ImportContent likewise takes a file
		/// guid, while GetContent and SetContent move the bytes inline.
		/// </summary>
		public ExportResultInfo ExportContent(
			Guid connectionGuid, Guid projectGuid, string contentId, string version, bool isServerProject, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.ExportContent called.");
				validateAuthId(connectionGuid, authId);

				string password;
				string originalFileFormat;
				bool canConnect, canUpdateTM;
				Guid fileGuid = ContentManager.ExportContent(connectionGuid, projectGuid, contentId, version, isServerProject, out password, out originalFileFormat, out canConnect, out canUpdateTM);
				return new ExportResultInfo(fileGuid, password, originalFileFormat, canConnect, canUpdateTM);
			}
			catch (Exception e)
			{
				handleException(e,
						new OpContext("ExportContent", "Failed to export content data during content update.", connectionGuid, contentId, version, null,
								projectGuid));
				throw; // never reached
			}
		}

		public GetContentResultInfo GetContent( Guid connectionGuid, Guid projectGuid, string contentId, string version, bool isServerProject, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.GetContentResultInfo called.");
				validateAuthId(connectionGuid, authId);

                string password;
                string originalFileFormat;
                bool canConnect;
                bool canUpdateTM;
			    byte[] data = ContentManager.GetContent(connectionGuid, projectGuid, contentId, version, isServerProject, out password, out originalFileFormat, out canConnect, out canUpdateTM);
				return new GetContentResultInfo(data, password, originalFileFormat, canConnect, canUpdateTM);
			}
			catch (Exception e)
			{
				handleException(e,
						new OpContext("GetContent", "Failed to return content data during content update.", connectionGuid, contentId, version, null,
								projectGuid));
				throw; // never reached
			}
		}

        /// <summary>
        /// Takes the translation as a file guid rather than as bytes, unlike SetContent.
        /// </summary>
        public void ImportContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, string targetLangCode, Guid fileGuid, bool isServerProject, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.ImportContent called.");
				validateAuthId(connectionGuid, authId);
				ContentManager.ImportContent(connectionGuid, projectGuid, contentId, version, targetLangCode, fileGuid, isServerProject);
			}
			catch (Exception e)
			{
				handleException(e,
						new OpContext("ImportContent", "Failed to import uploaded translation.", connectionGuid, contentId, version, targetLangCode,
								projectGuid));
				throw; // never reached
			}
		}

		public void SetContent(Guid connectionGuid, Guid projectGuid, string contentId, string version, string targetLangCode, byte[] data, bool isServerProject, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.SetContent called.");
				validateAuthId(connectionGuid, authId);
				ContentManager.SetContent(connectionGuid, projectGuid, contentId, version, targetLangCode, data, isServerProject);
			}
			catch (Exception e)
			{
				handleException(e,
						new OpContext("SetContent", "Failed to store translation.", connectionGuid, contentId, version, targetLangCode, projectGuid));
				throw; // never reached
			}
		}

		#endregion

		#region Project Management

		public void ReConnectProject(Guid connectionGuid, Guid projectGuid, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.ConnectProject called.");
				validateAuthId(connectionGuid, authId);
				ContentManager.ReConnectProject(connectionGuid, projectGuid);
			}
			catch (Exception e)
			{
				// The project guid is set on the context so that a failed reconnect is logged
				// under the project's name.
				OpContext opContext = new OpContext("ReConnectProject", "Project reconnection failed.", connectionGuid) { ProjectGuid = projectGuid };
				handleException(e, opContext);
				throw;  // never reached
			}
		}

		public void DisconnectProject(Guid connectionGuid, Guid projectGuid, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.DisconnectProject called.");
				validateAuthId(connectionGuid, authId);
				ContentManager.DisconnectProject(connectionGuid, projectGuid);
			}
			catch (Exception e)
			{
				OpContext opContext = new OpContext("DisconnectProject", "Project disconnection failed.", connectionGuid) { ProjectGuid = projectGuid };
				handleException(e, opContext);
				throw;  // never reached
			}
		}
    
		public void StoreReport(Guid connectionGuid, Guid projectGuid, byte[] data, string authId)
		{
			try
			{
				Log.WriteVerbose("ContentService.StoreReport called.");
				validateAuthId(connectionGuid, authId);
				ContentManager.StoreReport(connectionGuid, projectGuid, data);
			}
			catch (Exception e)
			{
				// The named argument skips the content, version and language slots, leaving them
				// at their defaults.
				handleException(e, new OpContext("StoreReport", "Failed to store report.", connectionGuid, projectGuid: projectGuid));
				throw;  // never reached
			}
		}

		#endregion

		#region Status Tracing

		/// <summary>
		/// Takes no authId and does not call validateAuthId; the client's event goes straight to
		/// ContentManager.LogEvent.
		/// </summary>
		public void LogEvent(Guid connectionGuid, Guid projectGuid, LogSeverity severity, string message, string info, string details)
		{
			try
			{
				Log.WriteVerbose("ContentService.Write called.");
				ContentManager.LogEvent(connectionGuid, projectGuid, severity, message, info, details);
			}
			catch(Exception e)
			{
				// If storing the client's event fails, handleException writes a server log entry
				// about that failure.
				handleException(e, new OpContext("LogEvent", "Failed to log event.", connectionGuid, projectGuid: projectGuid));
				throw; // never reached
			}
		}

		#endregion

		#endregion
	}
}
