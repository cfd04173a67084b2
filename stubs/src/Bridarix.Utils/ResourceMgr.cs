/*
 * Stand-in for Bridarix.Utils.Application.ResourceMgr (the maker's utility library): the
 * application's string resources. Instance stays null until an application sets one, and
 * callers then use their English texts.
 */
using System.Resources;

namespace Bridarix.Utils.Application
{
	public class ResourceMgr
	{
		private readonly ResourceManager defaultSource;

		public ResourceMgr(ResourceManager defaultSource)
		{
			this.defaultSource = defaultSource;
		}

		public static ResourceMgr Instance { get; set; }

		public string GetStringFromDefaultSource(string key)
		{
			return defaultSource.GetString(key);
		}
	}
}
