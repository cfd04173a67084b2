/*
 * Stand-in for Bridarix.Utils.Net.IPHelper (the maker's utility library): checks the four parts
 * of an IPv4 address typed in separate boxes.
 */
using System.Linq;

namespace Bridarix.Utils.Net
{
	public static class IPHelper
	{
		/// <summary>
		/// True for exactly four parts, each a number 0-255 or, when allowWildcard, "*".
		/// </summary>
		public static bool ValidateIPParts(string[] parts, bool allowWildcard)
		{
			if (parts == null || parts.Length != 4)
				return false;
			foreach (var part in parts)
			{
				if (allowWildcard && part == "*")
					continue;
				if (string.IsNullOrEmpty(part) || part.Length > 3 || !part.All(char.IsDigit) || int.Parse(part) > 255)
					return false;
			}
			return true;
		}
	}
}
