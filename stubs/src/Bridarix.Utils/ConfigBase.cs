/*
 * Stand-in for Bridarix.Utils.Application.ConfigBase<T> (the maker's utility library): settings
 * kept as the XML that XmlSerializer writes for T, in the file that T names. Instance loads the
 * file on first use; a missing file gets T's defaults and is written with them.
 */
using System.IO;
using System.Xml.Serialization;

namespace Bridarix.Utils.Application
{
	public abstract class ConfigBase<T> where T : ConfigBase<T>, new()
	{
		private static readonly object sync = new object();
		private static T instance;

		public static T Instance
		{
			get
			{
				lock (sync)
				{
					if (instance == null)
						instance = load();
					return instance;
				}
			}
		}

		/// <summary>
		/// The settings file's full path.
		/// </summary>
		protected abstract string ConfigFilePath { get; }

		public void SaveConfig()
		{
			lock (sync)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
				using (var stream = File.Create(ConfigFilePath))
				{
					new XmlSerializer(typeof(T)).Serialize(stream, this);
				}
			}
		}

		private static T load()
		{
			var defaults = new T();
			if (!File.Exists(defaults.ConfigFilePath))
			{
				defaults.SaveConfig();
				return defaults;
			}
			using (var stream = File.OpenRead(defaults.ConfigFilePath))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}
	}
}
