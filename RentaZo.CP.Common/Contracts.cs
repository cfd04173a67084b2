namespace RentaZo.CP.Common
{
	/// <summary>The XML namespace of the service and data contracts.</summary>
	internal static class Contracts
	{
		public const string Namespace = "http://rentazo.com/cp/v1";
	}
}
