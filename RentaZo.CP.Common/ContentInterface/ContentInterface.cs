/*
 * The data contracts of the content service, which the rentaZo translation tool calls.
 */
using System;
using System.Runtime.Serialization;

namespace RentaZo.CP.Common.ContentInterface
{
	/// <summary>A connection as the content service shows it.</summary>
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
		public string ConnectorPrefix { get; set; }

		[DataMember]
		public string SourceLangCode { get; set; }

		[DataMember]
		public string[] TargetLangCodes { get; set; }
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class ConnectionContentInfo
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string[] TargetLangsInProject { get; set; }

		[DataMember]
		public ContentLangInfo[] Content { get; set; }
	}

	/// <summary>A content of the connection and the target languages it is translated to.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class ContentLangInfo
	{
		public ContentLangInfo(string contentId, string version, string name, long size, string[] targetLangCodes)
		{
			ContentId = contentId;
			Version = version;
			Name = name;
			Size = size;
			TargetLangCodes = targetLangCodes;
		}

		[DataMember]
		public string ContentId { get; private set; }

		[DataMember]
		public string Version { get; private set; }

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public long Size { get; private set; }

		[DataMember]
		public string[] TargetLangCodes { get; private set; }
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class GetConnectionContentInfoRequest
	{
		[DataMember]
		public Guid ConnectionGuid { get; set; }

		[DataMember]
		public Guid ProjectGuid { get; set; }

		[DataMember]
		public string ProjectName { get; set; }

		/// <summary>The base URL of the project's callback service for push notices; null or "" for none.</summary>
		[DataMember]
		public string CallbackUrl { get; set; }
	}

	/// <summary>
	/// The result of ExportContent: the content is in the file service under FileGuid. The server
	/// fills Password with the content's current version, OriginalFileFormat with the filter
	/// config, CanConnect and CanUpdateTM with the import of embedded objects and images.
	/// </summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class ExportResultInfo
	{
		public ExportResultInfo(Guid fileGuid, string password, string originalFileFormat, bool canConnect, bool canUpdateTM)
		{
			FileGuid = fileGuid;
			Password = password;
			OriginalFileFormat = originalFileFormat;
			CanConnect = canConnect;
			CanUpdateTM = canUpdateTM;
		}

		[DataMember]
		public Guid FileGuid { get; private set; }

		[DataMember]
		public string Password { get; private set; }

		[DataMember]
		public string OriginalFileFormat { get; private set; }

		[DataMember]
		public bool CanConnect { get; private set; }

		[DataMember]
		public bool CanUpdateTM { get; private set; }
	}

	/// <summary>The result of GetContent: the content's bytes, the other fields as in ExportResultInfo.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class GetContentResultInfo
	{
		public GetContentResultInfo(byte[] data, string password, string originalFileFormat, bool canConnect, bool canUpdateTM)
		{
			Data = data;
			Password = password;
			OriginalFileFormat = originalFileFormat;
			CanConnect = canConnect;
			CanUpdateTM = canUpdateTM;
		}

		[DataMember]
		public byte[] Data { get; private set; }

		[DataMember]
		public string Password { get; private set; }

		[DataMember]
		public string OriginalFileFormat { get; private set; }

		[DataMember]
		public bool CanConnect { get; private set; }

		[DataMember]
		public bool CanUpdateTM { get; private set; }
	}

	/// <summary>The severity of a logged event; the same values as CPLogSeverity.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public enum LogSeverity
	{
		[EnumMember]
		Error = 0,
		[EnumMember]
		Warning = 1,
		[EnumMember]
		Info = 2
	}
}
