/*
 * Stand-in for Bridarix.Utils.Language (the maker's utility library): language codes kept as one
 * comma-separated text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bridarix.Utils
{
	public static class Language
	{
		/// <summary>
		/// "eng, ger,,fre" gives eng, ger and fre; null gives none.
		/// </summary>
		public static IEnumerable<string> GetLangCodesFromCommaSeparatedString(string langCodes)
		{
			return (langCodes ?? string.Empty).Split(',').Select(code => code.Trim()).Where(code => code.Length > 0);
		}

		public static string GetCommaSeparatedStringFromLangCodes(string[] langCodes)
		{
			return langCodes == null ? null : string.Join(",", langCodes);
		}
	}
}
