/*
 * Exception types that each carry the identifier of what failed (a connection guid, a connector id
 * or a path) beside a message built from it, so a handler can read the identifier without parsing
 * the text. ConnectorException also keeps the connector's own error code and an optional inner
 * exception.
 */
using System;

namespace RentaZo.CP.Connectors.Interfaces.Exceptions
{
	public class ConnectionNotFoundException : Exception
	{
		public ConnectionNotFoundException(Guid connectionGuid)
			: base("Connection not found: " + connectionGuid)
		{
			ConnectionGuid = connectionGuid;
		}

		public Guid ConnectionGuid { get; }
	}

	public class ConnectorNotFoundException : Exception
	{
		public ConnectorNotFoundException(string connectorId)
			: base("Connector not found: " + connectorId)
		{
			ConnectorId = connectorId;
		}

		public string ConnectorId { get; }
	}

	/// <summary>A connector's own failure, with the connector's error code.</summary>
	public class ConnectorException : Exception
	{
		public ConnectorException(string connectorId, string errorCode, string message, Exception innerException = null)
			: base(message, innerException)
		{
			ConnectorId = connectorId;
			ErrorCode = errorCode;
		}

		public string ConnectorId { get; }
		public string ErrorCode { get; }
	}

	public class ContentIsNotIncludedException : Exception
	{
		public ContentIsNotIncludedException(string contentId)
			: base("The content is not included in the connection: " + contentId)
		{
			// The content id is kept in Path, and the message is built from the same id.
			Path = contentId;
		}

		public string Path { get; }
	}

	public class FilterConfigNotFoundException : Exception
	{
		public FilterConfigNotFoundException(string path)
			: base("Filter config not found: " + path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	public class InvalidPathException : Exception
	{
		public InvalidPathException(string path)
			: base("Invalid path: " + path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	/// <summary>The source system refused the connection's credentials.</summary>
	public class UnauthorizedAccessException : Exception
	{
		/// <summary>
		/// The class shares its name with System.UnauthorizedAccessException, so a file that
		/// imports both System and this namespace must give the full name, or the bare name does
		/// not compile.
		/// </summary>
		public UnauthorizedAccessException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
