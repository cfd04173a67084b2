/*
 * Stand-in for Bridarix.Utils.RegistryHelper (the maker's utility library): opens the maker's key
 * under HKEY_LOCAL_MACHINE\SOFTWARE (under Mono the registry is kept in files).
 */
using Microsoft.Win32;

namespace Bridarix.Utils
{
	public static class RegistryHelper
	{
		/// <summary>
		/// HKLM\SOFTWARE\Bridarix\subKey, or null when it does not exist.
		/// </summary>
		public static RegistryKey OpenSoftwareBridarix(string subKey, bool writable)
		{
			return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Bridarix\" + subKey, writable);
		}
	}
}
