/*
 * Stand-in for Bridarix.Utils.IOHelper (the maker's utility library): deletes a folder, retrying
 * while files in it are still held by a process that is ending.
 */
using System.IO;
using System.Threading;

namespace Bridarix.Utils
{
	public static class IOHelper
	{
		public static void DeleteDirectoryRetry(string path, bool recursive)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					Directory.Delete(path, recursive);
					return;
				}
				catch (IOException) when (attempt < 5)
				{
					Thread.Sleep(500);
				}
			}
		}
	}
}
