/*
 * The server's settings: MemoQCPServerConfig.xml in the server's data folder, the file that the
 * server manager reads (CCServerManager.GetServerProperties) and rewrites
 * (InstallHelper.WriteConfigurationFile), so the element names are the ones those methods use.
 * A missing file is written with the defaults below: the services on 127.0.0.1 without address
 * filtering, and the working folders under the data folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Bridarix.Utils.Application;

namespace RentaZo.CP.Server
{
    public class AppConfig : ConfigBase<AppConfig>
    {
        /// <summary>
        /// The folder of the settings file, the database and the encryption key.
        /// </summary>
        public static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "rentaZo content connector server");

        public WsIfConfig WsIfConfig_Content = new WsIfConfig { BaseAddress = "http://127.0.0.1:8180/RentaZoCPServices/" };
        public WsIfConfig WsIfConfig_Mgt = new WsIfConfig { BaseAddress = "http://127.0.0.1:8181/RentaZoCPServices/" };
        public bool UseHttps;
        public string CertificateThumbprint;

        /// <summary>
        /// 0 means not configured yet, and the log is not purged.
        /// </summary>
        public int DeleteLogsAfterThisManyDays;
        public bool DisablePurge;
        public string TempDir = Path.Combine(DataDir, "Temp");
        public string ContentLogBasePath = Path.Combine(DataDir, "Reports");
        public string FileManagerDir = Path.Combine(DataDir, "FileManager");

        /// <summary>
        /// The manager's elements that the server does not read (its API key settings), written
        /// back unchanged by SaveConfig.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] OtherSettings;

        protected override string ConfigFilePath => Path.Combine(DataDir, "MemoQCPServerConfig.xml");
    }

    public class WsIfConfig
    {
        public IpFilterConfig IpFilterConfig = new IpFilterConfig();
        public string BaseAddress;
    }
}
