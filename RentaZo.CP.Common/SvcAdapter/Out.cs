using System.Linq;

namespace RentaZo.CP.Common.SvcAdapter
{
	/// <summary>Turns the service contracts' types into the ones the connectors take.</summary>
	public static class Out
	{
		/// <summary>No parameters (null) give an empty array.</summary>
		public static RentaZo.CP.Connectors.Interfaces.ConnectionParam[] ConvertConnectionArray(MgtInterface.ConnectionParam[] connectionParams)
		{
			if (connectionParams == null)
				return new RentaZo.CP.Connectors.Interfaces.ConnectionParam[0];
			return connectionParams.Select(cp => new RentaZo.CP.Connectors.Interfaces.ConnectionParam(cp.Name, cp.Value)).ToArray();
		}
	}
}
