/*
 * Describes one installed server instance and the product versions involved, and decides whether
 * this deployment tool may manage an instance. InstanceProperties holds either a full snapshot or
 * a minimal corrupt one, and can ask WMI for the account its service runs under. RentaZoVersion
 * compares major.minor.build triples. It caches the tool's own version, read from the executing
 * assembly's file version, so that IsCompatibleRentaZoServerVersion can check an instance against
 * it. SerializableRentaZoVersion and MigrationStatus are mutable, field-only forms used for XML
 * and serialized state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace RentaZo.CP.ServerManager.Configuration
{
	public class InstanceProperties
	{
		public readonly string InstanceName;
		public readonly bool IsDefault;
		public readonly string BinaryDir;
		public readonly string AppDataDir;
		public readonly string StorageDataDir;
		public readonly RentaZoVersion Version;
		public readonly string ServiceName;
		public readonly bool ServiceRunning;
		public readonly string SqlConnectionString;
		public readonly string ConnectionPort;
		public readonly string HostName;
		public readonly string ClientConnectName;
		public readonly string ClientConnectAddress;
		public readonly long? StorageLimit;
		public readonly MigrationStatus MigrationStatus;
		public readonly bool Corrupt;
		public readonly string CorruptDetails;

		public InstanceProperties(string instanceName,
			bool isDefault, string binaryDir,
			string appDataDir, string storageDataDir, RentaZoVersion version,
			string serviceName, bool serviceRunning, string sqlConnectionString, string connectionPort,
			string hostName, string clientConnectName,
			string clientConnectAddress, long? storageLimit, MigrationStatus migrationStatus)
		{
			// The default instance is the only one without a name, so a null name must come with
			// isDefault true and a non-null name with false; any other pairing throws.
			if ((instanceName == null) != isDefault)
				throw new ArgumentException("isDefault/instanceName");

			InstanceName = instanceName;
			IsDefault = isDefault;
			BinaryDir = binaryDir;
			AppDataDir = appDataDir;
			StorageDataDir = storageDataDir;
			Version = version;
			ServiceRunning = serviceRunning;
			ServiceName = serviceName;
			SqlConnectionString = sqlConnectionString;
			ConnectionPort = connectionPort;
			HostName = hostName;
			ClientConnectName = clientConnectName.TrimEnd('/');
			ClientConnectAddress = clientConnectAddress;
			StorageLimit = storageLimit;
			MigrationStatus = migrationStatus;
			Corrupt = false;
		}

		/// <summary>
		/// Create a corrupt instance with some minimal information.
		/// This will create an InstanceProperties object that references
		/// the corrupt state.
		/// </summary>
		public InstanceProperties(string instanceName,
			bool isDefault, string corruptDetails,
			string binaryDir, string appDataDir, string storageDataDir)
		{
			// No name/default check is made here. Version, ServiceName, MigrationStatus and the
			// connection fields stay null, and ServiceRunning stays false, so callers must test
			// Corrupt before using them.
			InstanceName = instanceName;
			IsDefault = isDefault;
			Corrupt = true;
			CorruptDetails = corruptDetails;
			BinaryDir = binaryDir;
			AppDataDir = appDataDir;
			StorageDataDir = storageDataDir;
		}

		public string GetServiceUserName()
		{
			// Backslashes and single quotes are escaped for the WQL string literal, and a null
			// ServiceName is queried as an empty name.
			string escapedServiceName = (ServiceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
			string sQuery = string.Format("select name, startname from Win32_Service where name = '{0}'", escapedServiceName);

			System.Management.SelectQuery query = new System.Management.SelectQuery(sQuery);
			using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
			{
				// Only the first matching service is used; if WMI returns none, the method falls
				// through to the empty string.
				foreach (System.Management.ManagementBaseObject service in searcher.Get())
				{
					string userName = (string)service["startname"];
					return ServiceHelper.CanonicalizeUserName(userName);
				}
			}
			return "";
		}

		public override string ToString()
		{
			if (Corrupt)
				return InstanceName ?? "rentaZo server !corrupt";
			// The placeholders are out of order so the service name ({7}) prints before its state
			// ({6}), giving for example "inst (6.7.1); svc running; bin: ...".
			return string.Format("{0}{1} ({2}); {7} {6}; bin: {3}; appdata: {4}; storage: {5}; db: {8}",
				InstanceName ?? "rentaZo server", IsDefault ? " (default)" : "",
				Version, BinaryDir, AppDataDir, StorageDataDir, ServiceRunning ? "running" : "stopped", ServiceName, SqlConnectionString);
		}
	}

	public class RentaZoVersion : IComparable<RentaZoVersion>
	{
		public readonly int Major;
		public readonly int Minor;
		public readonly int Build;

		/// <summary>
		/// Filled lazily by GetDeploymentToolVersion and kept for the life of the process.
		/// </summary>
		private static RentaZoVersion __toolVersion;

		public RentaZoVersion(int major, int minor, int build)
		{
			Major = major;
			Minor = minor;
			Build = build;
		}

		public RentaZoVersion(string str)
		{
			// When the string has only two parts, such as "6.5", Version.Build is -1, and that
			// value is stored as Build.
			Version version = new Version(str);

			Major = version.Major;
			Minor = version.Minor;
			Build = version.Build;
		}

		public RentaZoVersion(Version version)
		{
			Major = version.Major;
			Minor = version.Minor;
			Build = version.Build;
		}

		public RentaZoVersion(SerializableRentaZoVersion rentaZoVersion)
		{
			Major = rentaZoVersion.Major;
			Minor = rentaZoVersion.Minor;
			Build = rentaZoVersion.Build;
		}

		public override int GetHashCode()
		{
			// Packs the parts into one number, for example 6.7.1 gives 60701.
			return Major * 10000 + Minor * 100 + Build;
		}

		public static bool operator ==(RentaZoVersion x, RentaZoVersion y)
		{
			// The casts to object stop these checks from calling this operator again and
			// recursing.
			if (((object)x) == null && ((object)y) == null) return true;
			if (((object)x) == null) return false;
			if (((object)y) == null) return false;

			return x.Build == y.Build && x.Major == y.Major && x.Minor == y.Minor;
		}

		public static bool operator !=(RentaZoVersion x, RentaZoVersion y)
		{
			if (((object)x) == null && ((object)y) == null) return false;
			if (((object)x) == null) return true;
			if (((object)y) == null) return true;

			return x.Build != y.Build || x.Major != y.Major || x.Minor != y.Minor;
		}

		public static bool operator >(RentaZoVersion x, RentaZoVersion y)
		{
			return x.Major > y.Major ||
				(x.Major == y.Major && x.Minor > y.Minor) ||
				(x.Major == y.Major && x.Minor == y.Minor && x.Build > y.Build);
		}

		public static bool operator <(RentaZoVersion x, RentaZoVersion y)
		{
			return x.Major < y.Major ||
				(x.Major == y.Major && x.Minor < y.Minor) ||
				(x.Major == y.Major && x.Minor == y.Minor && x.Build < y.Build);
		}

		public static bool operator >=(RentaZoVersion x, RentaZoVersion y)
		{
			// Uses the null-aware == first, then the ordering test on Major, then Minor, then
			// Build.
			return x == y || x > y;
		}

		public static bool operator <=(RentaZoVersion x, RentaZoVersion y)
		{
			return x == y || x < y;
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", Major, Minor, Build);
		}

		public override bool Equals(Object obj)
		{
			// "==" here means reference equality
			if (!(obj is RentaZoVersion))
				return false;
			if (this == obj)
				return true;

			RentaZoVersion other = (RentaZoVersion)obj;

			return other.Build == Build && other.Major == Major && other.Minor == Minor;
		}

		public int CompareTo(RentaZoVersion other)
		{
			// Here other has static type RentaZoVersion, so this uses the overloaded value
			// equality, not reference equality.
			if (this == other) return 0;
			if (this < other) return -1;
			return 1;
		}

		public bool IsMinimum(RentaZoVersion expected)
		{
			// Gives the same result as this >= expected, written out field by field.
			return Major > expected.Major ||
				(Major == expected.Major && Minor > expected.Minor) ||
				(Major == expected.Major && Minor == expected.Minor && Build >= expected.Build);
		}

		public bool IsMinimum(int major, int minor, int build)
		{
			return Major > major ||
				(Major == major && Minor > minor) ||
				(Major == major && Minor == minor && Build >= build);
		}

		public bool IsMaximumWithoutBuild(RentaZoVersion expected)
		{
			// Build is ignored, so 6.7.999 passes against 6.7.0 while 6.8.0 does not.
			return Major < expected.Major ||
				(Major == expected.Major && Minor <= expected.Minor);
		}

		public bool IsSameMajorMinor(RentaZoVersion other)
		{
			return Major == other.Major && Minor == other.Minor;
		}

		internal static RentaZoVersion GetDeploymentToolVersion()
		{
			if (__toolVersion == null)
			{
				// The tool's version comes from the file that holds the currently executing
				// assembly.
				string toolPath = Assembly.GetExecutingAssembly().Location;
				__toolVersion = GetVersion(toolPath);
			}

			return __toolVersion;
		}

		/// <summary>
		/// Checks if the rentaZo version of the instance (that's rentaZo *server* version!)
		/// is compatible with the version of the deployment tool.
		///
		/// Only major.minor version numbers are used here: the build number is not significant for us here.
		///
		/// E.g. if rentaZo server is 6.6.9, and the deployment tool is 6.7.1, then the 
		/// deployment tool can handle it
		/// (and it cannot if rentaZo server is 6.8.0)
		/// </summary>
		internal static bool IsCompatibleRentaZoServerVersion(InstanceProperties instance)
		{
			// Enterprise must be 6.5.0 or higher
			if (!instance.Version.IsMinimum(new RentaZoVersion(6, 5, 0))) return false;

			// rentaZo server can't be higher than the deployment tool
			if (!instance.Version.IsMaximumWithoutBuild(GetDeploymentToolVersion())) return false;

			// For example, server 6.7.200 with tool 6.7.1 passes both checks, because the upper
			// bound ignores the build number.
			return true;
		}

		internal static RentaZoVersion GetVersion(string dllPath)
		{
			// A missing file yields version 0.0.0.
			Version version = new Version("0.0.0");
			if (File.Exists(dllPath) &&
				!Version.TryParse(FileVersionInfo.GetVersionInfo(dllPath).FileVersion, out version)
			   )
			{
				// ProductVersion is used only when FileVersion cannot be parsed, and the Version
				// constructor throws if ProductVersion cannot be parsed either.
				version = new Version(FileVersionInfo.GetVersionInfo(dllPath).ProductVersion);
			}

			return new RentaZoVersion(version);
		}
	}

	/// <summary>
	/// The XML root element keeps the RentaZoVersion name, so serialized data reads like the
	/// immutable type.
	/// </summary>
	[XmlRoot(ElementName = "RentaZoVersion")]
	public class SerializableRentaZoVersion
	{
		public int Major;
		public int Minor;
		public int Build;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor.
		/// </summary>
		public SerializableRentaZoVersion() { }

		public SerializableRentaZoVersion(RentaZoVersion rentaZoVersion)
		{
			Major = rentaZoVersion.Major;
			Minor = rentaZoVersion.Minor;
			Build = rentaZoVersion.Build;
		}

		public override string ToString()
		{
			return $"{Major}.{Minor}.{Build}";
		}
	}

	[Serializable]
	public class MigrationStatus
	{
		/// <summary>
		/// All three state fields start at NotStarted until migration code sets them.
		/// </summary>
		public enum Statuses { NotStarted, StartedNotCompleted, Completed };

		public string MigrateToVersion;
		public string MigrateFromVersion;
		public string BackupPath;
		public string DBBackupPath;
		public Statuses MigrationState = Statuses.NotStarted;
		public Statuses BackupState = Statuses.NotStarted;
		public Statuses RestoreState = Statuses.NotStarted;
	}
}
