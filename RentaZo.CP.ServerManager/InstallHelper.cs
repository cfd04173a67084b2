/*
 * Runs install-time chores for a Windows service host: it starts the service executable or sc.exe
 * to register and remove services, calls netsh.exe to add and remove HTTP URL reservations and SSL
 * certificate bindings, splits SQL Server connection strings into parts, and rewrites an XML
 * configuration file. The members share no state; each builds its own command line or document and
 * blocks until that work ends. The netsh helpers get their port from a base address through
 * GetPortFromAddress. Methods ending in Safe swallow failures unless throwOnError is set.
 */
namespace RentaZo.CP.ServerManager
{
    using RentaZo.CP.ServerManager.Configuration;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using System.Data.SqlClient;
    using System.Management;
    using System.ServiceProcess;
    using System.Collections;
    using Bridarix.Utils;
    using System.Linq;
    using Bridarix.Utils.Security;
    using RentaZo.CP;
    using RentaZo.CP.Common;

    using System.DirectoryServices;

    internal static class InstallHelper
    {
        /// <summary>
        /// Passed, wrapped in braces, as the appid of the SSL certificate binding that
        /// NetshAddUrlacl creates.
        /// </summary>
        public const string WebServiceHttpsUrlAclAppId = "84144B94-3049-4C21-AA37-C4F5FA894352";

        /// <summary>
        /// Removes every double quote so a value can be wrapped in quotes on a command line without
        /// ending the quoted argument early; null stays null.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }

        /// <summary>
        /// A null or missing path does nothing, and any delete failure is swallowed unless
        /// throwOnError is true, in which case the original exception is rethrown.
        /// </summary>
        public static void DeleteFolderSafe(string path, bool throwOnError = false)
        {
            try
            {
                if (path != null && Directory.Exists(path))
                {
                    IOHelper.DeleteDirectoryRetry(path, true);
                }
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the executable with the given arguments from its own folder and treats exit code 0
        /// as success.
        /// </summary>
        public static void InstallService(string serviceExe, string exeInstallParams)
        {
            using Process proc = Process.Start(new ProcessStartInfo(serviceExe, exeInstallParams)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(serviceExe)
            });
            // Waits at most 60 seconds; on timeout it throws and does not read the exit code.
            if (!proc.WaitForExit(60000))
            {
                throw new ApplicationException("Service install timeout.");
            }
            if (proc.ExitCode != 0)
            {
                throw new ApplicationException("Service install failed.");
            }
        }

        /// <summary>
        /// Registers the service with sc.exe as create "name" binPath="exe"; quotes are stripped
        /// from both values first so the added quotes stay balanced.
        /// </summary>
        public static void InstallServiceUsingSc(string serviceExe, string serviceName)
        {
            using Process proc = Process.Start(new ProcessStartInfo("sc", "create \"" + StripQuotes(serviceName) + "\" binPath=\"" + StripQuotes(serviceExe) + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(serviceExe)
            });
            if (!proc.WaitForExit(60000))
            {
                throw new ApplicationException("Service install timeout.");
            }
            if (proc.ExitCode != 0)
            {
                throw new ApplicationException("Service install failed.");
            }
        }

        /// <summary>
        /// An empty path or a file that does not exist is skipped silently; a timeout or a nonzero
        /// exit code throws only when throwOnError is true.
        /// </summary>
        public static void UninstallServiceSafe(string serviceExe, string exeUninstallParams, bool throwOnError = false)
        {
            if (string.IsNullOrEmpty(serviceExe))
            {
                return;
            }
            if (File.Exists(serviceExe))
            {
                using Process proc = Process.Start(new ProcessStartInfo(serviceExe, exeUninstallParams)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(serviceExe)
                });
                if (!proc.WaitForExit(60000))
                {
                    if (throwOnError)
                    {
                        throw new ApplicationException("Service uninstall timeout.");
                    }
                }
                else if (proc.ExitCode != 0)
                {
                    if (throwOnError)
                    {
                        throw new ApplicationException("Service uninstall failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Removes the service by name with sc delete, with the same 60 second limit and
        /// throwOnError rule as UninstallServiceSafe.
        /// </summary>
        internal static void UninstallServiceUsingScSafe(string serviceName, bool throwOnError)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return;
            }

            using Process proc = Process.Start(new ProcessStartInfo("sc", $"delete \"{StripQuotes(serviceName)}\"") { UseShellExecute = false });
            if (!proc.WaitForExit(60000))
            {
                if (throwOnError)
                {
                    throw new ApplicationException("Service uninstall timeout.");
                }
            }
            else if (proc.ExitCode != 0)
            {
                if (throwOnError)
                {
                    throw new ApplicationException("Service uninstall failed.");
                }
            }
        }

        /// <summary>
        /// Returns the digits after the last colon in the address, an empty string when that colon
        /// is not followed by digits, or null when no colon follows a word character.
        /// </summary>
        public static string GetPortFromAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            Match match = Regex.Match(address, @"(?<protocol>https?://)?\w.+:(?<port>\d*).*");
            if (match.Success)
            {
                Group group = match.Groups["port"];
                if (group.Success)
                {
                    return group.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs netsh hidden from the system folder and waits with no time limit; the exit code is
        /// ignored, so deleting a reservation that does not exist is not an error.
        /// </summary>
        private static void DeleteNamespaceReservation(string arguments)
        {
            using Process proc = Process.Start(new ProcessStartInfo("netsh.exe", arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System),
                CreateNoWindow = true
            });
            proc.WaitForExit();
        }

        private static void DeleteSslCert(string port)
        {
            // Removes the binding on all IPv4 addresses for the port, matching the ipport used by
            // NetshAddUrlacl.
            DeleteNamespaceReservation($"http delete sslcert ipport=0.0.0.0:{port}");
        }

        private static void DeleteUrlAcl(string address)
        {
            DeleteNamespaceReservation($"http delete urlacl url={address}");
        }

        /// <summary>
        /// For each ending it deletes both the http and https reservation on the port, because
        /// either may have been added. With no endings nothing is deleted, not even the SSL
        /// binding.
        /// </summary>
        public static void NetshRemoveUrlacl(string baseAddress, params string[] urlEndings)
        {
            if (!ServiceHelper.OSSupportsNetshUrlacl)
            {
                return;
            }

            if (string.IsNullOrEmpty(baseAddress))
            {
                return;
            }
            var port = GetPortFromAddress(baseAddress);
            // An address with no port, or with nothing after its last colon, leaves the
            // reservations untouched.
            if (string.IsNullOrEmpty(port))
            {
                return;
            }

            foreach (var urlEnding in urlEndings)
            {
                string address = $"http://+:{port}/{urlEnding}";
                DeleteUrlAcl(address); //https and http are both in the urlacl so wee need to remove both 

                address = $"https://+:{port}/{urlEnding}";
                DeleteUrlAcl(address);

                // Runs once per ending, so with several endings the same port binding is deleted
                // again; later attempts simply fail inside netsh.
                DeleteSslCert(port);
            }
        }

        /// <summary>
        /// Reserves one URL for the service account and, when a thumbprint is given, binds that
        /// certificate to the port. Returns false when the OS has no netsh urlacl support, when no
        /// port is found, or when either netsh call fails.
        /// </summary>
        public static bool NetshAddUrlacl(string baseAddress, string serviceAccountUsername, string sslCertificateThumbprint, string urlEnding)
        {
            if (!ServiceHelper.OSSupportsNetshUrlacl)
            {
                return false;
            }

            if (urlEnding == null)
            {
                throw new ArgumentNullException("urlEnding");
            }

            if (string.IsNullOrEmpty(baseAddress))
            {
                // With no base address the port falls back to 8080.
                baseAddress = @"http://localhost:8080";
            }

            // The scheme comes from whether a thumbprint is given, not from the scheme of
            // baseAddress.
            bool useHttps = !string.IsNullOrEmpty(sslCertificateThumbprint);
            string protocol = useHttps ? "https://" : "http://";

            var port = GetPortFromAddress(baseAddress);

            if (string.IsNullOrEmpty(port))
            {
                return false;
            }

            string address = $"{protocol}+:{port}/{urlEnding}";

            string args = $"http add urlacl url={address} user=\"{StripQuotes(serviceAccountUsername)}\"";
            using Process proc = Process.Start(new ProcessStartInfo("netsh.exe", args)
            {
                UseShellExecute = false,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System),
                CreateNoWindow = true
            });
            proc.WaitForExit();
            if (proc.ExitCode != 0)
            {
                // When this step succeeds but the SSL binding step below fails, the reservation
                // added here is left in place and false is returned.
                return false;
            }

            if (!string.IsNullOrEmpty(sslCertificateThumbprint))
            {
                // The triple braces in the interpolated string produce one literal pair of braces
                // around the appid GUID.
                args = $"http add sslcert ipport=0.0.0.0:{port} certhash={StripQuotes(sslCertificateThumbprint)} appid={{{WebServiceHttpsUrlAclAppId}}}";
                using Process sslCertProc = Process.Start(new ProcessStartInfo("netsh.exe", args)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System),
                    CreateNoWindow = true
                });
                sslCertProc.WaitForExit();
                if (sslCertProc.ExitCode != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits DataSource into host, named instance and port; the database comes from
        /// InitialCatalog. An empty string throws ArgumentNullException, and a port that is not a
        /// number makes int.Parse throw.
        /// </summary>
        public static void GetSqlServerDataFromConnectionString(string connectionString, out string sqlServerHostName, out int? sqlServerPort, out string sqlInstanceName, out string sqlDatabaseName)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            sqlServerPort = null;
            sqlDatabaseName = builder.InitialCatalog;

            // The text after the last backslash is the instance. For example,
            // "db01\SQLEXPRESS,1433" gives host "db01" and instance "SQLEXPRESS,1433" before the
            // port is split off below.
            if (builder.DataSource.Contains(@"\"))
            {
                sqlServerHostName = builder.DataSource.Substring(0, builder.DataSource.LastIndexOf(@"\"));
                sqlInstanceName = builder.DataSource.Substring(builder.DataSource.LastIndexOf(@"\") + 1);
            }
            else
            {
                sqlServerHostName = builder.DataSource;
                sqlInstanceName = null;
            }
            // A port after a comma is taken from the host when there is no instance. For example,
            // "db01,1433" gives host "db01" and port 1433; the cut index comes from DataSource,
            // which is the same string as the host in that case.
            if (sqlServerHostName.Contains(","))
            {
                sqlServerPort = int.Parse(sqlServerHostName.Substring(sqlServerHostName.LastIndexOf(",") + 1));
                sqlServerHostName = sqlServerHostName.Substring(0, builder.DataSource.LastIndexOf(","));
            }
            else if (sqlInstanceName != null && sqlInstanceName.Contains(","))
            {
                sqlServerPort = int.Parse(sqlInstanceName.Substring(sqlInstanceName.LastIndexOf(",") + 1));
                sqlInstanceName = sqlInstanceName.Substring(0, sqlInstanceName.LastIndexOf(","));
            }
        }


        /// <summary>
        /// Loads the file, removes the listed elements and appends fresh ones at the end of the
        /// root, then saves over the same path. ContentApiKeyConfig is removed but not written
        /// back. managementApiKeyConfig must not be null.
        /// </summary>
        public static void WriteConfigurationFile(string configFilePath, string contentServiceAddress,
            string managementServiceAddress, bool isContentServiceAddressFilteringEnabled, bool isManagementServiceAddressFilteringEnabled,
            IEnumerable<string> enabledAddressesForContentService,
            IEnumerable<string> enabledAddressesForManagementService,
            bool useHttps, string certificateThumbprint, WSAPIKeyConfig managementApiKeyConfig,
            Dictionary<string, string> apiKeys)
        {
            XDocument document = XDocument.Load(configFilePath);
            XmlHelpers.RemoveXmlElements(document, "WsIfConfig_Content",
                "WsIfConfig_Mgt", "UseHttps", "CertificateThumbprint", "ContentApiKeyConfig", "ManagementApiKeyConfig", "CallbackApiKeys");
            XElement contentServiceConfig = new XElement("WsIfConfig_Content");
            XElement item = new XElement("IpFilterConfig");
            item.Add(new XElement("IpFilteringEnabled", isContentServiceAddressFilteringEnabled));
            XElement element = new XElement("IpAddressesIncluded");
            // A null address list still writes an empty IpAddressesIncluded element.
            if (enabledAddressesForContentService != null)
            {
                foreach (string str in enabledAddressesForContentService)
                {
                    element.Add(new XElement("string", str));
                }
            }
            item.Add(element);
            contentServiceConfig.Add(item);
            contentServiceConfig.Add(new XElement("BaseAddress", contentServiceAddress));
            document.Root.Add(contentServiceConfig);
            XElement mgmtServiceConfig = new XElement("WsIfConfig_Mgt");
            item = new XElement("IpFilterConfig");
            item.Add(new XElement("IpFilteringEnabled", isManagementServiceAddressFilteringEnabled));
            element = new XElement("IpAddressesIncluded");
            if (enabledAddressesForManagementService != null)
            {
                foreach (string str in enabledAddressesForManagementService)
                {
                    element.Add(new XElement("string", str));
                }
            }
            item.Add(element);
            mgmtServiceConfig.Add(item);
            mgmtServiceConfig.Add(new XElement("BaseAddress", managementServiceAddress));
            document.Root.Add(mgmtServiceConfig);
            XElement useHttpsEl = new XElement("UseHttps", useHttps);
            document.Root.Add(useHttpsEl);
            XElement certificateThumbprintEl = new XElement("CertificateThumbprint", certificateThumbprint);
            document.Root.Add(certificateThumbprintEl);

            XElement managementApiKeyConfigEl = new XElement("ManagementApiKeyConfig");
            managementApiKeyConfigEl.Add(new XElement("ApiKeyEnabled", managementApiKeyConfig.ApiKeyEnabled));
            XElement managementApiKeyEl = new XElement("EncryptedApiKeys");
            if (managementApiKeyConfig.ApiKeys != null)
            {
                foreach (var key in managementApiKeyConfig.ApiKeys)
                {
                    // Each management key is encrypted with DPAPI in the LocalMachine store, so
                    // only this machine can decrypt it.
                    managementApiKeyEl.Add(new XElement("string", DPAPIHelper.Encrypt(key, DPAPIHelper.Store.LocalMachine)));
                }
            }
            managementApiKeyConfigEl.Add(managementApiKeyEl);
            document.Root.Add(managementApiKeyConfigEl);

            XElement apiKeysEl = new XElement("CallbackApiKeys");
            if (apiKeys != null)
            {
                // Callback keys are written as given, keyed by server address, with no encryption.
                foreach (var kvp in apiKeys)
                {
                    XElement apiKeyEl = new XElement("CallbackApiKey");
                    var serverAddressEl = new XElement("ServerAddress", kvp.Key);
                    apiKeyEl.Add(serverAddressEl);
                    var apiKeyValueEl = new XElement("ApiKey", kvp.Value);
                    apiKeyEl.Add(apiKeyValueEl);
                    apiKeysEl.Add(apiKeyEl);
                }
            }
            document.Root.Add(apiKeysEl);

            // Nothing reaches disk until this save, so an exception earlier leaves the file
            // unchanged.
            document.Save(configFilePath);
        }
    }
}
