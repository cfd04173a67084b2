/*
 * Finds the connector plug-ins (the RentaZo.CP.Connectors.*.dll assemblies beside the server),
 * creates each public class that implements IConnector, hands it a ServerApp and keeps it,
 * wrapped in a ConnectorDirector, under its connector id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bridarix.Utils;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using RentaZo.CP.Server;

namespace RentaZo.CP.Common
{
	public class ConnectorManager
	{
		private static readonly Lazy<ConnectorManager> instance = new Lazy<ConnectorManager>(() => new ConnectorManager());

		public static ConnectorManager Instance => instance.Value;

		private readonly Dictionary<string, ConnectorDirector> connectors = new Dictionary<string, ConnectorDirector>();

		private ConnectorManager()
		{
			// CodeBase, not Location: a shadow-copied server still finds the plug-ins of its own folder.
			string dir = Path.GetDirectoryName(new Uri(typeof(ConnectorManager).Assembly.CodeBase).LocalPath);
			foreach (string file in Directory.GetFiles(dir, "RentaZo.CP.Connectors.*.dll"))
			{
				try
				{
					foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes()
						.Where(t => t.IsClass && !t.IsAbstract && typeof(IConnector).IsAssignableFrom(t)))
					{
						IConnector connector = (IConnector)System.Activator.CreateInstance(type);
						connector.Initialize(new ServerApp());
						ConnectorDirector director = new ConnectorDirector(connector);
						connectors[director.Id] = director;
						Log.WriteInfo("Connector loaded: " + director.Id + " (" + type.FullName + ")");
					}
				}
				catch (Exception e)
				{
					Log.WriteError("Failed to load the connectors of " + file, e);
				}
			}
		}

		public ConnectorDirector GetConnector(string connectorId)
		{
			ConnectorDirector connector;
			return connectorId != null && connectors.TryGetValue(connectorId, out connector) ? connector : null;
		}

		public ConnectorDirector GetConnectorThrow(string connectorId)
		{
			ConnectorDirector connector = GetConnector(connectorId);
			if (connector == null)
				throw new ConnectorNotFoundException(connectorId);
			return connector;
		}

		public string[] GetActivatedConnectorIds()
		{
			return connectors.Values.Where(c => c.GetActivatedEdition() != Edition.NotActivated).Select(c => c.Id).ToArray();
		}

		/// <summary>The number of calls made to the connectors so far, per connector and operation.</summary>
		public Dictionary<string, long> FetchConnectorOperationData()
		{
			return connectors.Values.SelectMany(c => c.GetOperationCounts()).ToDictionary(kv => kv.Key, kv => kv.Value);
		}
	}
}
