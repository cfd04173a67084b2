using System;



namespace RentaZo.CP.Server
{
    /// <summary>
    /// Thrown when a supplied auth id cannot be paired with the current user
    /// </summary>
    public class InvalidAuthIdException : Exception
    {
        public InvalidAuthIdException() : base("The auth id is invalid.")
        {
        }
    }

    /// <summary> Thrown when the filter configuration file cannot be parsed (reported already to the user in case it's an imported file).</summary>
    /// <remarks>Do not use at the client function calls! The calls are caused by background processes, noone interested in it's error... Bugfix 4286</remarks>
    public class InvalidFilterConfigFormatException : Exception
    {
        public InvalidFilterConfigFormatException()
            : base("The format of the filter configuration file is invalid.")
        {
        }
    }
}
