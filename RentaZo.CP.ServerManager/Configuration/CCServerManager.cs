/*
 * Finds the installed content connector server and reads its settings into a read-only properties
 * object. GetInstalledDefaultCCServer first scans Windows services through WMI for a fixed service
 * name. On a match, GetServerProperties combines the service executable's folder and started flag
 * with the settings XML in the common application data folder, and decrypts the stored API keys
 * with machine-scope DPAPI. If no service matches, a registry install path that holds the server
 * DLL produces a properties object marked corrupt. Start, stop and running checks go to
 * ServiceHelper by service name, and CCServerPropertiesGui turns one properties object into status
 * and version text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml.Linq;
using Bridarix.Utils;
using Bridarix.Utils.Security;
using Microsoft.Win32;

namespace RentaZo.CP.ServerManager.Configuration
{
	public sealed class CCServerManager
	{
		/// <summary>
		/// Returns the first matching service's properties, a corrupt-marked object from the
		/// registry fallback, or null when neither source finds an install. Any exception raised
		/// while probing the registry also ends in null.
		/// </summary>
		internal static CCServerProperties GetInstalledDefaultCCServer()
		{
			CCServerProperties serverProperties = null;

			using var managementClass = new ManagementClass("Win32_Service");
			using var instances = managementClass.GetInstances();
			foreach (var managementObject in instances)
			{
				var serviceName = managementObject.GetPropertyValue("Name").ToString();
				// The name comparison ignores case, and the loop stops at the first match, so a
				// second service with the same name is never read.
				if (serviceName.Equals("rentaZo content connector service", StringComparison.InvariantCultureIgnoreCase))
				{
					serverProperties = GetServerProperties(managementObject);
					break;
				}
			}

			if (serverProperties == null)
			{
				try
				{
					RegistryKey rentaZoKey = RegistryHelper.OpenSoftwareBridarix("rentaZo content connector server", false);
					if (rentaZoKey != null)
					{
						// The install path counts as usable when the server DLL sits either
						// directly inside it or in its Server subfolder.
						var targetDir = (string)rentaZoKey.GetValue("InstallPath");
						rentaZoKey.Close();
						if (Directory.Exists(targetDir))
						{
							if (
								File.Exists(Path.Combine(targetDir, "RentaZo.CP.Server.dll")) ||
								File.Exists(Path.Combine(Path.Combine(targetDir, "Server"), "RentaZo.CP.Server.dll")))
							{
								var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "rentaZo content connector server");

								// No service was found, so the result is marked corrupt but still
								// carries the install and data folders. The data folder is derived
								// the same way GetServerProperties derives it.
								return new CCServerProperties("Server service not found.", targetDir, dataDir);
							}
						}
					}
				}
				catch { }
			}

			return serverProperties;
		}

		internal static bool IsServiceRunning(CCServerProperties instance)
		{
			return ServiceHelper.IsServiceRunning(instance.ServiceName);
		}

		internal static void StartInstance(CCServerProperties instance)
		{
			if (instance == null) throw new ArgumentNullException("instance");
			ServiceHelper.StartService(instance.ServiceName);
		}

		internal static void StopInstance(CCServerProperties instance)
		{
			if (instance == null) throw new ArgumentNullException("instance");
			ServiceHelper.StopService(instance.ServiceName);
		}

		/// <summary>
		/// Every value below starts at a default and is overwritten only by elements found in the
		/// settings file. When the file is absent, the result has empty addresses, filtering and
		/// HTTPS off, null address lists, a null thumbprint, empty API key configs and no callback
		/// keys.
		/// </summary>
		private static CCServerProperties GetServerProperties(ManagementBaseObject moService)
		{
			// PathName is the service's executable path, which may be quoted. The quotes are
			// trimmed so that Path.GetDirectoryName further down gets a plain path: "C:\X\svc.exe"
			// in quotes becomes C:\X\svc.exe, and its folder is C:\X.
			var installPath = moService.GetPropertyValue("PathName").ToString().Trim('"');
			var serviceStarted = (bool)moService.GetPropertyValue("Started");
			var appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "rentaZo content connector server");
			var settingsPath = Path.Combine(appDataDir, "MemoQCPServerConfig.xml");
			var contentServiceAddress = string.Empty;
			var managementServiceAddress = string.Empty;
			var isContentServiceAddressFilteringEnabled = false;
			var isManagementServiceAddressFilteringEnabled = false;
			IEnumerable<string> addressesForContentService = null;
			IEnumerable<string> addressesForManagementService = null;
			var useHttps = false;
			string certificateThumbprint = null;

			var contentServiceApiKeyConfig = new WSAPIKeyConfig();
			var mgmtServiceApiKeyConfig = new WSAPIKeyConfig();

			var callbackApiKeys = new Dictionary<String, String>();

			if (File.Exists(settingsPath))
			{
				var configDescriptor = XDocument.Load(settingsPath);

				// SingleOrDefault returns null when an element is missing and throws
				// InvalidOperationException when the element name occurs more than once in the
				// document.
				var contentEndpointConfig = configDescriptor.Descendants("WsIfConfig_Content").SingleOrDefault();
				var serviceAddressElement = contentEndpointConfig.Descendants("BaseAddress").SingleOrDefault();
				if (serviceAddressElement != null)
				{
					contentServiceAddress = serviceAddressElement.Value;
				}

				var serviceFilteringEnabledElement = contentEndpointConfig.Descendants("IpFilteringEnabled").SingleOrDefault();
				// Filtering is switched on by any present value other than the exact lowercase
				// text "false". For example, "False" or "0" both enable it, while a missing
				// element leaves it off.
				if (serviceFilteringEnabledElement != null && serviceFilteringEnabledElement.Value != "false")
				{
					isContentServiceAddressFilteringEnabled = true;
				}

				var addressesIncludedElement = contentEndpointConfig.Descendants("IpAddressesIncluded").SingleOrDefault();
				if (addressesIncludedElement != null)
				{
					// Each nested string element becomes one address. ToList fixes the values now,
					// so the returned object does not keep querying the XML.
					addressesForContentService =
						(from d in addressesIncludedElement.Descendants("string")
						 select d.Value).ToList();
				}

				// The management endpoint is read with the same three steps as the content
				// endpoint above.
				var mgmtEndpointConfig = configDescriptor.Descendants("WsIfConfig_Mgt").SingleOrDefault();
				serviceAddressElement = mgmtEndpointConfig.Descendants("BaseAddress").SingleOrDefault();
				if (serviceAddressElement != null)
				{
					managementServiceAddress = serviceAddressElement.Value;
				}

				serviceFilteringEnabledElement = mgmtEndpointConfig.Descendants("IpFilteringEnabled").SingleOrDefault();
				if (serviceFilteringEnabledElement != null && serviceFilteringEnabledElement.Value != "false")
				{
					isManagementServiceAddressFilteringEnabled = true;
				}

				addressesIncludedElement = mgmtEndpointConfig.Descendants("IpAddressesIncluded").SingleOrDefault();
				if (addressesIncludedElement != null)
				{
					addressesForManagementService =
						(from d in addressesIncludedElement.Descendants("string")
						 select d.Value).ToList();
				}

				var useHttpsElement = configDescriptor.Descendants("UseHttps").SingleOrDefault();
				if (useHttpsElement != null)
				{
					// TryParse accepts "true" or "false" in any letter case. For any other text it
					// sets useHttps to false.
					bool.TryParse(useHttpsElement.Value, out useHttps);
				}

				var certificateThumbprintElement = configDescriptor.Descendants("CertificateThumbprint").SingleOrDefault();
				if (certificateThumbprintElement != null)
				{
					certificateThumbprint = certificateThumbprintElement.Value;
				}

				var contentApiCfg = configDescriptor.Descendants("ContentApiKeyConfig").SingleOrDefault();
				if (contentApiCfg != null)
				{
					// Unlike IP filtering, the API key flag is on only when the node text equals
					// "true" ignoring case. A missing node is treated as "false".
					contentServiceApiKeyConfig.ApiKeyEnabled = (XmlHelpers.ReadNodeContent(contentApiCfg, "ApiKeyEnabled") ?? "false").Equals("true", StringComparison.InvariantCultureIgnoreCase);
					var apiKeys = contentApiCfg.Descendants("EncryptedApiKeys").SingleOrDefault();
					if (apiKeys != null)
					{
						// Every element nested at any depth under EncryptedApiKeys is decrypted
						// with machine-scope DPAPI. Such data can only be decrypted on the machine
						// that encrypted it.
						contentServiceApiKeyConfig.ApiKeys =
							new List<string>(from x in apiKeys.Descendants()
											 select DPAPIHelper.Decrypt(x.Value, DPAPIHelper.Store.LocalMachine));
					}
				}

				var mgmtApiCfg = configDescriptor.Descendants("ManagementApiKeyConfig").SingleOrDefault();
				if (mgmtApiCfg != null)
				{
					mgmtServiceApiKeyConfig.ApiKeyEnabled = (XmlHelpers.ReadNodeContent(mgmtApiCfg, "ApiKeyEnabled") ?? "false").Equals("true", StringComparison.InvariantCultureIgnoreCase);
					var apiKeys = mgmtApiCfg.Descendants("EncryptedApiKeys").SingleOrDefault();
					if (apiKeys != null)
					{
						mgmtServiceApiKeyConfig.ApiKeys =
							new List<string>(from x in apiKeys.Descendants()
											 select DPAPIHelper.Decrypt(x.Value, DPAPIHelper.Store.LocalMachine));
					}
				}

				var callbackApiKeysElement = configDescriptor.Descendants("CallbackApiKeys").SingleOrDefault();
				if (callbackApiKeysElement != null)
				{
					// Entries are keyed by server address, and the first entry for an address
					// wins. For example, two CallbackApiKey elements for the same address keep the
					// first one's ApiKey, and the second is ignored.
					foreach (XElement callbackApiKeyElement in callbackApiKeysElement.Descendants("CallbackApiKey"))
					{
						string callbackServerAddress = callbackApiKeyElement.Descendants("ServerAddress").SingleOrDefault().Value;
						string callbackServerApiKey = callbackApiKeyElement.Descendants("ApiKey").SingleOrDefault().Value;
						if (!callbackApiKeys.ContainsKey(callbackServerAddress))
						{
							callbackApiKeys.Add(
								callbackServerAddress,
								callbackServerApiKey);
						}
					}
				}
			}

			// The server DLL is expected beside the service executable, in the folder taken from
			// the trimmed PathName.
			var targetDir = Path.GetDirectoryName(installPath);
			var serviceBinaryPath = Path.Combine(targetDir, "RentaZo.CP.Server.dll");
			var serviceVersion = RentaZoVersion.GetVersion(serviceBinaryPath);

			if (File.Exists(serviceBinaryPath))
			{
				// A version read as 1.0.0 is reported as 2.0.11.
				if (serviceVersion.Major == 1 && serviceVersion.Minor == 0 && serviceVersion.Build == 0)
				{
					serviceVersion = new RentaZoVersion(2, 0, 11);
				}

				return new CCServerProperties(
					targetDir,
					appDataDir,
					serviceVersion,
					moService.GetPropertyValue("Name").ToString(),
					serviceStarted,
					contentServiceAddress,
					managementServiceAddress,
					isContentServiceAddressFilteringEnabled,
					isManagementServiceAddressFilteringEnabled,
					addressesForContentService,
					addressesForManagementService,
					useHttps,
					certificateThumbprint,
					contentServiceApiKeyConfig,
					mgmtServiceApiKeyConfig,
					callbackApiKeys);
			}

			// The DLL is missing beside the executable, so a corrupt object is returned. The
			// service name and the settings parsed above are not carried into it.
			return new CCServerProperties("Service components missing.", targetDir, appDataDir);
		}
	}

	/// <summary>
	/// Takes one of two shapes. A complete object comes from the long constructor. A corrupt object
	/// sets only the two folders and CorruptDetails, so its other fields keep their defaults of
	/// null or false.
	/// </summary>
	public class CCServerProperties
	{
		public readonly string AppDataDir;
		public readonly string BinaryDir;
		public readonly string ContentServiceAddress;
		public readonly IEnumerable<string> EnabledAddressesForContentService;
		public readonly IEnumerable<string> EnabledAddressesForManagementService;
		public readonly bool IsContentServiceAddressFilteringEnabled;
		public readonly bool IsManagementServiceAddressFilteringEnabled;
		public readonly string ManagementServiceAddress;
		public readonly RentaZoVersion Version;
		public readonly string ServiceName;
		public readonly bool ServiceRunning;
		public readonly string CertificateThumbprint;
		public readonly bool UseHttps;
		public readonly WSAPIKeyConfig ContentApiKeyConfig;
		public readonly WSAPIKeyConfig ManagementApiKeyConfig;
		public readonly Dictionary<String, String> CallbackApiKeys;
		public readonly bool Corrupt;
		public readonly string CorruptDetails;

		public CCServerProperties(
							string binaryDir,
							string appDataDir,
							RentaZoVersion version,
							string serviceName,
							bool serviceRunning,
							string contentServiceAddress,
							string managementServiceAddress,
							bool isContentServiceAddressFilteringEnabled,
							bool isManagementServiceAddressFilteringEnabled,
							IEnumerable<string> enabledAddressesForContentService,
							IEnumerable<string> enabledAddressesForManagementService,
							bool useHttps,
							string certificateThumbprint,
							WSAPIKeyConfig contentApiKeyConfig,
							WSAPIKeyConfig managementApiKeyConfig,
							Dictionary<String, String> callbackApiKeys)
		{
			AppDataDir = appDataDir;
			BinaryDir = binaryDir;
			ContentServiceAddress = contentServiceAddress;
			Corrupt = false;
			EnabledAddressesForContentService = enabledAddressesForContentService;
			EnabledAddressesForManagementService = enabledAddressesForManagementService;
			IsContentServiceAddressFilteringEnabled = isContentServiceAddressFilteringEnabled;
			IsManagementServiceAddressFilteringEnabled = isManagementServiceAddressFilteringEnabled;
			ManagementServiceAddress = managementServiceAddress;
			ServiceName = serviceName;
			ServiceRunning = serviceRunning;
			Version = version;
			UseHttps = useHttps;
			CertificateThumbprint = certificateThumbprint;
			ContentApiKeyConfig = contentApiKeyConfig;
			ManagementApiKeyConfig = managementApiKeyConfig;
			CallbackApiKeys = callbackApiKeys;
		}

		public CCServerProperties(string corruptDetails, string binaryDir, string appDataDir)
		{
			AppDataDir = appDataDir;
			BinaryDir = binaryDir;
			Corrupt = true;
			CorruptDetails = corruptDetails;
		}
	}

	/// <summary>
	/// Adapts one properties object into display strings. The constructor rejects null, so the
	/// getters can read Instance without checks.
	/// </summary>
	internal class CCServerPropertiesGui
	{
		public readonly CCServerProperties Instance;

		public CCServerPropertiesGui(CCServerProperties prop)
		{
			if (prop == null) throw new ArgumentNullException("prop");
			Instance = prop;
		}

		public string Status
		{
			get
			{
				// Corrupt is checked first because corrupt objects also have ServiceRunning false
				// and would otherwise show as "stopped".
				if (Instance.Corrupt)
					return "corrupt";
				else if (!Instance.ServiceRunning)
					return "stopped";
				else
					return "running";
			}
		}

		public string Version
		{
			get
			{
				// Version is null on corrupt objects, so "N/A" is returned instead of calling
				// ToString on it.
				if (!Instance.Corrupt)
					return Instance.Version.ToString();
				else
					return "N/A";
			}
		}
	}
}
