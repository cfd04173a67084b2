/*
 * Moves the server's connection-parameter encryption key between servers: Export writes it to a
 * plain file, Import replaces the server's key from such a file. The key's place and the file's
 * format belong to the server's DataProtection; its exceptions reach the caller unchanged.
 */
using RentaZo.CP.Server.Security;

namespace RentaZo.CP.KeyMigrationTool.Lib
{
	public class KeyMigration
	{
		public void Export(string filePath)
		{
			DataProtection.ExportKey(filePath);
		}

		public void Import(string filePath)
		{
			DataProtection.ImportKey(filePath);
		}
	}
}
