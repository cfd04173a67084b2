using System.Collections.Generic;

namespace RentaZo.CP.ServerManager.Configuration
{
	/// <summary>
	/// API key settings of a web service: whether callers must give a key, and the keys accepted.
	/// </summary>
	public class WSAPIKeyConfig
	{
		public bool ApiKeyEnabled { get; set; }
		public List<string> ApiKeys { get; set; } = new List<string>();
	}
}
