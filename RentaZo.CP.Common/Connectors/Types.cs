using System;

namespace RentaZo.CP.Connectors.Interfaces
{
	/// <summary>Ordered from the most to the least severe: the log keeps entries whose severity is at most the filter's.</summary>
	public enum CPLogSeverity : byte
	{
		Error = 0,
		Warning = 1,
		Info = 2
	}

	public enum Edition
	{
		NotActivated,
		Desktop,
		Server,
		ReferenceCode,
		Professional,
		Developer
	}

	public enum InclusionStatus
	{
		Included,
		Excluded,
		NotIncluded
	}

	public class FilterResult
	{
		public FilterResult(InclusionStatus status, string targetLangCodes)
		{
			Status = status;
			TargetLangCodes = targetLangCodes;
		}

		public InclusionStatus Status { get; }

		/// <summary>Comma-separated target language codes of the include filters that matched; "" for the project's languages.</summary>
		public string TargetLangCodes { get; }
	}

	public interface IFileInclusionFilter
	{
		InclusionStatus GetInclusionInfo(string fileName);

		FilterResult RunFilter(string fileName);
	}

	/// <summary>A connection parameter as the connector sees it.</summary>
	public class ConnectionParam
	{
		public ConnectionParam(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public string Value { get; }
	}

	public class ContentAccessInfo
	{
		public ContentAccessInfo(ConnectionParam[] connectionParams, IFileInclusionFilter filter)
		{
			ConnectionParams = connectionParams;
			Filter = filter;
		}

		public ConnectionParam[] ConnectionParams { get; }
		public IFileInclusionFilter Filter { get; }
	}

	public class ContentInfo
	{
		public ContentInfo(string contentId, string name, string version, long size, string targetLangCodes)
		{
			ContentId = contentId;
			Name = name;
			Version = version;
			Size = size;
			TargetLangCodes = targetLangCodes;
		}

		public string ContentId { get; }
		public string Name { get; }
		public string Version { get; }
		public long Size { get; }
		public string TargetLangCodes { get; }
	}

	/// <summary>The content at Path does not exist in the source system.</summary>
	public class ContentNotFoundException : Exception
	{
		public ContentNotFoundException(string path)
			: base("Content not found: " + path)
		{
			Path = path;
		}

		public string Path { get; }
	}
}
