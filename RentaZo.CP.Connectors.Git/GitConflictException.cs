/*
 * Two exception classes whose constructors only forward to Exception and add no fields, so callers
 * can tell a merge conflict from other repository failures by catch type alone.
 */
using System;
using System.Runtime.Serialization;

namespace RentaZo.CP.Connectors.Git
{
    [Serializable]
    public class GitConflictException : Exception
    {
        public GitConflictException() { }
        public GitConflictException(string message) : base(message) { }
        public GitConflictException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Lets the runtime deserialize the exception; because no fields are added, the base
        /// restores the message and inner exception.
        /// </summary>
        public GitConflictException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GitOperationException : Exception
    {
        public GitOperationException() { }
        public GitOperationException(string message) : base(message) { }
        public GitOperationException(string message, Exception innerException) : base(message, innerException) { }
        public GitOperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
