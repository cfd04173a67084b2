/*
 * Each constructor forwards its arguments unchanged to Exception, adding no state or behaviour of
 * its own.
 */
using System;

namespace RentaZo.CP.LogDatabaseCleanup.Lib
{
    public class DatabaseOperationFailedException : Exception
    {
        public DatabaseOperationFailedException()
            : base()
        {
        }

        public DatabaseOperationFailedException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// InnerException keeps the original failure and its stack trace.
        /// </summary>
        public DatabaseOperationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
