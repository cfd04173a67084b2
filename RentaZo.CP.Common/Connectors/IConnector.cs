/*
 * The connector plug-in contract. The server finds each public class that implements IConnector in
 * the RentaZo.CP.Connectors.*.dll assemblies beside it, creates it with its parameterless
 * constructor, hands it the server's IServerApp through Initialize, and calls the rest through its
 * ConnectorDirector.
 */
using System;
using System.Collections.Generic;

namespace RentaZo.CP.Connectors.Interfaces
{
	public interface IConnector
	{
		void Initialize(IServerApp serverApp);

		ConnectorInfo GetConnectorInfo();

		/// <summary>The edition that the licence activates; a refused licence is NotActivated.</summary>
		Edition GetActivatedEdition();

		ContentInfo[] GetContentInfoArray(ContentAccessInfo accessInfo);

		IEnumerable<ContentInfo> GetContentObjectInfoList(ContentAccessInfo accessInfo);

		bool IsContentIncluded(ContentAccessInfo accessInfo, string contentId);

		string[] GetChildContainers(string fullPath, ConnectionParam[] connectionParams);

		string[] GetChildObjects(string fullPath, ConnectionParam[] connectionParams);

		/// <summary>Returns the content's bytes; with exactVersionOnly a version other than the current one raises ContentNotFoundException.</summary>
		byte[] GetContent(ConnectionParam[] connectionParams, string contentId, string version, bool exactVersionOnly, out string currentVersion);

		/// <summary>Raises FilterConfigNotFoundException when there is no filter config at configPathOrId.</summary>
		string GetFilterConfig(ConnectionParam[] connectionParams, string configPathOrId);

		void SetContent(ConnectionParam[] connectionParams, string path, byte[] data);

		IPathOperations PathOperations { get; }

		/// <summary>The connector's own export path rule tokens (name without braces), each evaluated from the connection parameters.</summary>
		IDictionary<string, Func<ConnectionParam[], string>> GetExportRuleTokens();

		void SubscribeConnection(Guid connectionGuid, IFileInclusionFilter filter, ConnectionParam[] connectionParams);

		void UpdateConnectionSubscription(Guid connectionGuid, IFileInclusionFilter filter, ConnectionParam[] connectionParams);

		void UnsubscribeConnection(Guid connectionGuid);
	}

	/// <summary>Path rules of a connector's content ids.</summary>
	public interface IPathOperations
	{
		bool ValidatePath(string path);

		/// <summary>The folder part of a path, "" for a path in the root.</summary>
		string GetDirectoryName(string path);

		string GetFileNameWithoutExtension(string path);

		/// <summary>The extension with its leading dot, "" when there is none.</summary>
		string GetExtension(string path);

		string Combine(string folder, string name);
	}

	/// <summary>The services the server offers to a connector.</summary>
	public interface IServerApp
	{
		void WriteLog(CPLogSeverity severity, string connection, string project, string event_, string info, string details);

		void ContentChanged(Guid connectionGuid);

		string GetTemporaryFolder();

		Edition GetEdition(int funcNum);
	}

	public class ConnectorInfo
	{
		public ConnectorInfo(string id, string name, string prefix)
		{
			Id = id;
			Name = name;
			Prefix = prefix;
		}

		public string Id { get; }
		public string Name { get; }
		public string Prefix { get; }
	}
}
