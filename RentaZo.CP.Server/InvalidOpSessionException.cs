using System;

namespace RentaZo.CP.Server
{
    /// <summary> Exception in case of user provided an invalid task Id to a function </summary>
    class InvalidOpSessionException : Exception
    {
        public InvalidOpSessionException() : 
            base("The session was not found, probably has expired.")
        {
        }

        public InvalidOpSessionException(string message) : 
            base(message)
        {
        }
    }
}
