/*
 * Stand-in for RentaZo.Activator.Common (the maker's licence check). No licence can be had here,
 * so the check always refuses: GetAuthCode answers NoLicense for every function, and nothing
 * (no key, setting, date or switch) changes that.
 */
namespace RentaZo.Activator.Common
{
	public enum CPX_AuthCode
	{
		/// <summary>No licence for the function: the refusal.</summary>
		NoLicense,
		OpenSourceCode,
		License,
		Developer
	}

	public static class ActivationHandler
	{
		public static CPX_AuthCode GetAuthCode(int funcNum)
		{
			return CPX_AuthCode.NoLicense;
		}
	}
}
