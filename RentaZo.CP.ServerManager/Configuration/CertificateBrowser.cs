/*
 * Lets the user pick a certificate, either as a file through an open-file dialog or from a Windows
 * certificate store through the system selection dialog. For files, the private-key flag switches
 * the filter from cer to pfx and adds a password prompt, and the result is a path with an optional
 * password rather than a loaded certificate. For stores, the chosen certificate is copied so it
 * outlives the closed store. Cancelling any dialog yields null.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace RentaZo.CP.ServerManager.Configuration
{
	static class CertificateBrowser
	{
		public static CertificateData BrowseFile(IWin32Window ownerForm = null, bool certificatesWithPrivateKey = false)
		{
			string extension = GetCertificateFileExtension(certificatesWithPrivateKey);

			using (var dialog = new OpenFileDialog())
			{
				dialog.CheckFileExists = true;
				dialog.CheckPathExists = true;
				dialog.DefaultExt = extension;
				dialog.Filter = "X509 certificates (*." + extension + ")|*." + extension + "|All files (*.*)|*.*";
				dialog.RestoreDirectory = true;
				dialog.Title = "Browse certificate files";

				if (dialog.ShowDialog(ownerForm) == DialogResult.OK)
				{
					return CollectCertificateData(dialog.FileName, certificatesWithPrivateKey);
				}
			}

			return null;
		}

		private static CertificateData CollectCertificateData(string path, bool certificatesWithPrivateKey)
		{

			if (certificatesWithPrivateKey)
			{
				using var certPasswordForm = new CertificatePasswordForm(path);

				if(certPasswordForm.ShowDialog() == DialogResult.OK)
				{
					return new CertificateData(path, certPasswordForm.Password);
				}
			}
			else
			{
				return new CertificateData(path);
			}

			// Reached only when the password prompt is cancelled, so the selected file is
			// discarded.
			return null;
		}

		public static string BrowseStore(
					StoreLocation storeLocation = StoreLocation.LocalMachine,
					StoreName storeName = StoreName.My,
					IWin32Window ownerForm = null)
		{
			// The copy is disposed as soon as its thumbprint string has been read.
			using (var cert = GetCertificateFromStore(storeLocation, storeName, ownerForm))
			{
				return cert?.Thumbprint;
			}
		}

		/// <summary>
		/// Returns the undisposed copy, so the caller owns it and must dispose it.
		/// </summary>
		public static X509Certificate2 BrowseStoreForCertificate(
					StoreLocation storeLocation = StoreLocation.LocalMachine,
					StoreName storeName = StoreName.My,
					IWin32Window ownerForm = null)
		{
			return GetCertificateFromStore(storeLocation, storeName, ownerForm);
		}

		#region Helpers

		private static string GetCertificateFileExtension(bool certificatesWithPrivateKey)
		{
			var result = "cer";
			if (certificatesWithPrivateKey)
			{
				result = "pfx";
			}
			return result;
		}

		private static X509Certificate2 GetCertificateFromStore(
					StoreLocation storeLocation = StoreLocation.LocalMachine,
					StoreName storeName = StoreName.My,
					IWin32Window ownerForm = null)
		{
			X509Certificate2 result = null;
			using (var store = new X509Store(storeName, storeLocation))
			{
				store.Open(OpenFlags.ReadOnly);

				var certificateCollection = store.Certificates;
				// With single selection, the returned collection holds one certificate, or none if
				// the user cancels. Without an owner form, the dialog gets a zero window handle.
				var selection =
					X509Certificate2UI.SelectFromCollection(
																certificateCollection,
																"Select certificate",
																"Select a certificate from the following",
																X509SelectionFlag.SingleSelection,
																ownerForm?.Handle ?? IntPtr.Zero);

				if (selection.Count == 1)
				{
					result = new X509Certificate2(selection[0]);
				}
			}
			return result;
		}

		#endregion Helpers
	}
}
