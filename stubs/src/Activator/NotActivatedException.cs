/*
 * Stand-in for Bridarix.Utils.Activator.NotActivatedException (the maker's utility library):
 * raised when a job needs a licence that is not activated.
 */
using System;

namespace Bridarix.Utils.Activator
{
	public class NotActivatedException : Exception
	{
		public NotActivatedException()
			: base("The connector is not activated: no licence.")
		{
		}
	}
}
