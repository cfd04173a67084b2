/*
 * Stand-in for Bridarix.Utils.Security.DPAPIHelper (the maker's utility library): DPAPI through
 * ProtectedData, text in and base64 out.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Bridarix.Utils.Security
{
	/// <summary>
	/// Text is encoded as UTF-8, protected through ProtectedData with no extra entropy, and carried
	/// as base64.
	/// </summary>
	public static class DPAPIHelper
	{
		public enum Store
		{
			LocalMachine,
			CurrentUser
		}

		public static string Encrypt(string plainText, Store store)
		{
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, Scope(store)));
		}

		public static string Decrypt(string cipherText, Store store)
		{
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, Scope(store)));
		}

		private static DataProtectionScope Scope(Store store)
		{
			return store == Store.LocalMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
		}
	}
}
