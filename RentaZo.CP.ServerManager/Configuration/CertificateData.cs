/*
 * Holds a certificate file path and, for private-key files, the entered password. Both are set
 * once at construction.
 */
namespace RentaZo.CP.ServerManager.Configuration
{
	class CertificateData
	{
		private string path;
		private string password;

		public string Path
		{
			get
			{
				return path;
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
		}

		public CertificateData(string path, string password = null)
		{
			this.path = path;
			this.password = password;
		}
	}
}
