/*
 * The server as a Windows service: on start it loads the settings, opens (or creates) and upgrades
 * the database, starts the log, loads the connectors, subscribes the push connections and opens the
 * services; on stop it closes them.
 *   ContentService      <WsIfConfig_Content.BaseAddress>
 *   FileManagerService  <WsIfConfig_Content.BaseAddress>FileManager
 *   MgtService          <WsIfConfig_Mgt.BaseAddress>
 *   HealthCheckService  <WsIfConfig_Mgt.BaseAddress>_health (JSON, HTTP GET)
 * With UseHttps set, each is served on the https form of its address, with transport security.
 * The IP filter (IpFilterBehavior) guards the three SOAP services; the health check stays open, as
 * Mono gives web requests no caller address.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Xml;
using Bridarix.Utils;
using RentaZo.CP.Common;
using RentaZo.CP.Common.ContentInterface;
using RentaZo.CP.Common.FileManagerInterface;
using RentaZo.CP.Common.MgtInterface;
using RentaZo.CP.Server;
using RentaZo.CP.Server.Data;

namespace RentaZo.CP.WinServiceHost
{
	public class RentaZoCPService : ServiceBase
	{
		public const string FileManagerRelativeAddress = "FileManager";

		private readonly List<ServiceHost> hosts = new List<ServiceHost>();

		public RentaZoCPService()
		{
			ServiceName = "RentaZoCPServer";
		}

		protected override void OnStart(string[] args)
		{
			StartServer();
		}

		protected override void OnStop()
		{
			StopServer();
		}

		public void StartServer()
		{
			AppConfig config = AppConfig.Instance;
			SqlCeConnectionPool.Connection.ToString();
			DbUpgrade.UpgradeIfNeeded();
			CPLog.Init();
			ConnectorManager.Instance.ToString();
			ContentManager.SubscribePushConnections();

			string contentBase = withSlash(withScheme(config.WsIfConfig_Content.BaseAddress, config.UseHttps));
			string mgtBase = withSlash(withScheme(config.WsIfConfig_Mgt.BaseAddress, config.UseHttps));
			open(new ServiceHost(typeof(ContentService), new Uri(contentBase)), typeof(IContentService), soapBinding(contentBase), config.WsIfConfig_Content);
			open(new ServiceHost(typeof(FileManagerService), new Uri(contentBase + FileManagerRelativeAddress)), typeof(IFileManagerService), soapBinding(contentBase), config.WsIfConfig_Content);
			open(new ServiceHost(typeof(MgtService), new Uri(mgtBase)), typeof(IMgtService), soapBinding(mgtBase), config.WsIfConfig_Mgt);

			// The health check answers at <mgt base>_health (its UriTemplate) while MgtService holds the base itself.
			var health = new WebServiceHost(typeof(HealthCheckService), new Uri(mgtBase));
			// Mono's WebHttpBinding picks its transport in the constructor, so the mode is given there.
			var binding = new WebHttpBinding(isHttps(mgtBase) ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None);
			health.AddServiceEndpoint(typeof(IHealthCheckService), binding, "").ListenUri = new Uri(mgtBase + "_health");
			health.Open();
			hosts.Add(health);
			Log.WriteInfo("Services opened: content " + contentBase + ", management " + mgtBase);
		}

		public void StopServer()
		{
			foreach (ServiceHost host in hosts)
			{
				try
				{
					host.Close();
				}
				catch (Exception)
				{
					host.Abort();
				}
			}
			hosts.Clear();
			SqlCeConnectionPool.Close();
		}

		private void open(ServiceHost host, Type contract, Binding binding, WsIfConfig wsIfConfig)
		{
			host.AddServiceEndpoint(contract, binding, "");
			host.Description.Behaviors.Add(new IpFilterBehavior(wsIfConfig.IpFilterConfig));
			host.Open();
			hosts.Add(host);
		}

		/// <summary>Large enough for whole files and for the file service's 64 KB chunks in base64.</summary>
		private static Binding soapBinding(string baseAddress)
		{
			var binding = new BasicHttpBinding
			{
				MaxReceivedMessageSize = int.MaxValue,
				MaxBufferSize = int.MaxValue,
				ReaderQuotas = XmlDictionaryReaderQuotas.Max
			};
			if (isHttps(baseAddress))
				binding.Security.Mode = BasicHttpSecurityMode.Transport;
			return binding;
		}

		private static bool isHttps(string address)
		{
			return new Uri(address).Scheme == Uri.UriSchemeHttps;
		}

		/// <summary>
		/// With UseHttps the services are served on the https form of their addresses (same host, port
		/// and path), with the certificate bound to the port: on Windows the manager's netsh sslcert.
		/// </summary>
		private static string withScheme(string address, bool useHttps)
		{
			return useHttps ? new UriBuilder(address) { Scheme = Uri.UriSchemeHttps }.Uri.AbsoluteUri : address;
		}

		private static string withSlash(string address)
		{
			return address.EndsWith("/") ? address : address + "/";
		}
	}
}
