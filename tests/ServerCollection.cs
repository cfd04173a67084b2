using System;
using System.IO;
using System.Linq;
using RentaZo.CP.Server;
using RentaZo.CP.Server.Data;
using Xunit;

namespace RentaZo.CP.Tests
{
	/// <summary>
	/// The tests that use the server's data folder. Its database, settings file and key are put back
	/// as they were (or removed, where there were none) after the last of them.
	/// </summary>
	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerCollection.DataFolder>
	{
		public class DataFolder : IDisposable
		{
			private readonly Tuple<string, byte[]>[] files = new[] { "MemoQCPServer.sdf", "MemoQCPServerConfig.xml", "ConnectionParams.key" }
				.Select(name => Path.Combine(AppConfig.DataDir, name))
				.Select(path => Tuple.Create(path, File.Exists(path) ? File.ReadAllBytes(path) : null)).ToArray();

			public void Dispose()
			{
				SqlCeConnectionPool.Close();
				foreach (var file in files)
				{
					if (file.Item2 != null)
						File.WriteAllBytes(file.Item1, file.Item2);
					else
						File.Delete(file.Item1);
				}
			}
		}
	}
}
