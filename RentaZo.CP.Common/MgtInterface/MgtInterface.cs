/*
 * The data contracts of the management service, which administration tools call.
 */
using System;
using System.Runtime.Serialization;
using RentaZo.CP.Connectors.Interfaces;

namespace RentaZo.CP.Common.MgtInterface
{
	/// <summary>A connection with all its settings, as stored by the server.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class ConnectionInfo
	{
		[DataMember]
		public Guid ConnectionGuid { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string ConnectorId { get; set; }

		[DataMember]
		public UpdateMethod UpdateMethod { get; set; }

		/// <summary>The id content service callers must give for the connection; null or "" lets any caller in.</summary>
		[DataMember]
		public string AuthId { get; set; }

		[DataMember]
		public string SourceLangCode { get; set; }

		[DataMember]
		public string[] TargetLangCodes { get; set; }

		[DataMember]
		public ConnectionParam[] ConnectionParams { get; set; }

		[DataMember]
		public ContentRules ContentRules { get; set; }

		[DataMember]
		public ImportSettings ImportSettings { get; set; }
	}

	/// <summary>A connection parameter; arrays of them are stored as XML starting with "&lt;ArrayOfConnectionParam&gt;".</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class ConnectionParam
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Value { get; set; }
	}

	/// <summary>How a connection learns of changed content: not at all, or by the connector's push notices.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public enum UpdateMethod
	{
		[EnumMember]
		DoNothing = 0,
		[EnumMember]
		Push = 1
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class CPLogEntry
	{
		public CPLogEntry(int id, DateTime timeStamp, string connection, string project, CPLogSeverity severity, string event_, string info, string details)
		{
			Id = id;
			TimeStamp = timeStamp;
			Connection = connection;
			Project = project;
			Severity = severity;
			Event = event_;
			Info = info;
			Details = details;
		}

		[DataMember]
		public int Id { get; private set; }

		[DataMember]
		public DateTime TimeStamp { get; private set; }

		[DataMember]
		public string Connection { get; private set; }

		[DataMember]
		public string Project { get; private set; }

		[DataMember]
		public CPLogSeverity Severity { get; private set; }

		[DataMember]
		public string Event { get; private set; }

		[DataMember]
		public string Info { get; private set; }

		[DataMember]
		public string Details { get; private set; }
	}

	/// <summary>Selects log entries: Severity (required) keeps it and the more severe ones; the texts match as substrings.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class CPLogEntryFilter
	{
		[DataMember]
		public int? MaxRows { get; set; }

		[DataMember]
		public DateTime? StartTime { get; set; }

		[DataMember]
		public DateTime? EndTime { get; set; }

		[DataMember]
		public CPLogSeverity? Severity { get; set; }

		[DataMember]
		public string Connection { get; set; }

		[DataMember]
		public string Project { get; set; }

		[DataMember]
		public string Event { get; set; }

		[DataMember]
		public string Info { get; set; }
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class WsIfConfigInfo
	{
		[DataMember]
		public string BaseAddress { get; set; }

		[DataMember]
		public bool IpFilteringEnabled { get; set; }

		[DataMember]
		public string[] IpAddresses { get; set; }
	}

	/// <summary>Asks for the content a connector would offer with these parameters and rules, and the export path of each for TargetLanguage's first language.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class ContentObjectInfoRequest
	{
		[DataMember]
		public string ConnectorId { get; set; }

		[DataMember]
		public ContentRules ContentRules { get; set; }

		[DataMember]
		public ConnectionParam[] ConnectionParameters { get; set; }

		[DataMember]
		public string[] TargetLanguage { get; set; }
	}

	/// <summary>A content the connector offers, with the path its translation would be exported to.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class ContentObjectInfoEx
	{
		public ContentObjectInfoEx(ContentInfo o)
		{
			ContentId = o.ContentId;
			Name = o.Name;
			Version = o.Version;
			Size = o.Size;
			TargetLangCodes = o.TargetLangCodes;
		}

		[DataMember]
		public string ContentId { get; private set; }

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public string Version { get; private set; }

		[DataMember]
		public long Size { get; private set; }

		[DataMember]
		public string TargetLangCodes { get; private set; }

		[DataMember]
		public string ExportTarget { get; set; }
	}
}
