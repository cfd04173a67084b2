/*
 * Converts language lists between comma-separated text and arrays, and decrypts stored connection
 * parameters unless they are already plain XML.
 */
using Bridarix.Utils;
using System;
using System.Linq;
using RentaZo.CP.Server.Security;

namespace RentaZo.CP.Server.Data.Extension
{
    static class StringExtension
    {
        public static string[] GetLangs(this string langs)
        {
            return Language.GetLangCodesFromCommaSeparatedString(langs).ToArray();
        }

        public static string GetLangs(this string[] langs)
        {
            return Language.GetCommaSeparatedStringFromLangCodes(langs);
        }

        /// <summary>
        /// Any text that does not start with the plain parameter XML root counts as encrypted, and
        /// null text throws.
        /// </summary>
        public static bool CheckEncrypted(this string text)
        {
            return !text.StartsWith("<ArrayOfConnectionParam>");
        }

        public static string Decrypt(this string text)
        {
            return CheckEncrypted(text) ? DataProtection.Decrypt(text) : text;
        }
    }
}
