/*
 * Stands between the server and one connector plug-in: forwards each call the server makes to the
 * connector and counts the calls per operation, which the health check reports.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RentaZo.CP.Connectors.Interfaces;

namespace RentaZo.CP.Common
{
	public class ConnectorDirector
	{
		/// <summary>
		/// The wrapped plug-in. Every public member except PathOperations calls count() before
		/// forwarding to it.
		/// </summary>
		private readonly IConnector connector;
		/// <summary>
		/// Call counts keyed "Id.operation". Every read and write locks this dictionary, so
		/// concurrent callers do not lose increments.
		/// </summary>
		private readonly Dictionary<string, long> operationCounts = new Dictionary<string, long>();

		public ConnectorDirector(IConnector connector)
		{
			this.connector = connector;
			// The Id comes from the plug-in directly, not through this class's GetConnectorInfo,
			// so reading it here is not counted.
			Id = connector.GetConnectorInfo().Id;
		}

		public string Id { get; }

		/// <summary>How many times each operation was called, keyed "connector id.operation".</summary>
		internal Dictionary<string, long> GetOperationCounts()
		{
			lock (operationCounts)
			{
				// Returns a copy, so the caller can enumerate it while other threads keep
				// counting.
				return new Dictionary<string, long>(operationCounts);
			}
		}

		/// <summary>
		/// CallerMemberName fills operation with the calling method's name. For example, GetContent
		/// on a connector with Id "fs" increments the key "fs.GetContent".
		/// </summary>
		private void count([CallerMemberName] string operation = null)
		{
			string key = Id + "." + operation;
			lock (operationCounts)
			{
				long n;
				// A missing key leaves n at 0, so the first call stores 1.
				operationCounts.TryGetValue(key, out n);
				operationCounts[key] = n + 1;
			}
		}

		public ConnectorInfo GetConnectorInfo()
		{
			// The count is taken before forwarding, so a call that throws in the plug-in is still
			// counted.
			count();
			return connector.GetConnectorInfo();
		}

		public Edition GetActivatedEdition()
		{
			count();
			return connector.GetActivatedEdition();
		}

		public ContentInfo[] GetContentInfoArray(ContentAccessInfo accessInfo)
		{
			count();
			return connector.GetContentInfoArray(accessInfo);
		}

		public IEnumerable<ContentInfo> GetContentObjectInfoList(ContentAccessInfo accessInfo)
		{
			count();
			// The call is counted when this method runs, not when the caller later enumerates the
			// returned sequence.
			return connector.GetContentObjectInfoList(accessInfo);
		}

		public bool IsContentIncluded(ContentAccessInfo accessInfo, string contentId)
		{
			count();
			return connector.IsContentIncluded(accessInfo, contentId);
		}

		public string[] GetChildContainers(string fullPath, ConnectionParam[] connectionParams)
		{
			count();
			return connector.GetChildContainers(fullPath, connectionParams);
		}

		public string[] GetChildObjects(string fullPath, ConnectionParam[] connectionParams)
		{
			count();
			return connector.GetChildObjects(fullPath, connectionParams);
		}

		public byte[] GetContent(ConnectionParam[] connectionParams, string contentId, string version, bool exactVersionOnly, out string currentVersion)
		{
			count();
			// currentVersion is filled by the plug-in and passed back unchanged.
			return connector.GetContent(connectionParams, contentId, version, exactVersionOnly, out currentVersion);
		}

		public string GetFilterConfig(ConnectionParam[] connectionParams, string configPathOrId)
		{
			count();
			return connector.GetFilterConfig(connectionParams, configPathOrId);
		}

		public void SetContent(ConnectionParam[] connectionParams, string path, byte[] data)
		{
			count();
			connector.SetContent(connectionParams, path, data);
		}

		public IPathOperations PathOperations
		{
			// Reading PathOperations is not counted.
			get { return connector.PathOperations; }
		}

		public IDictionary<string, Func<ConnectionParam[], string>> GetExportRuleTokens()
		{
			count();
			return connector.GetExportRuleTokens();
		}

		public void SubscribeConnection(Guid connectionGuid, IFileInclusionFilter filter, ConnectionParam[] connectionParams)
		{
			count();
			connector.SubscribeConnection(connectionGuid, filter, connectionParams);
		}

		public void UpdateConnectionSubscription(Guid connectionGuid, IFileInclusionFilter filter, ConnectionParam[] connectionParams)
		{
			count();
			connector.UpdateConnectionSubscription(connectionGuid, filter, connectionParams);
		}

		public void UnsubscribeConnection(Guid connectionGuid)
		{
			count();
			connector.UnsubscribeConnection(connectionGuid);
		}
	}
}
