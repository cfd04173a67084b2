using RentaZo.CP.Connectors.Interfaces;

namespace RentaZo.CP.Common
{
	/// <summary>What the server needs to reach a connection's content: its connector, parameters and filters.</summary>
	public class ConnectionAccessInfo
	{
		public string ConnectorId { get; set; }

		public ConnectionParam[] ConnectionParams { get; set; }

		public IncludeFilter[] IncludeFilters { get; set; }

		public string[] ExcludeFilters { get; set; }
	}
}
