/*
 * What a service operation was doing when it failed: the operation, its description and the
 * connection, project, connector and content it worked on. ToString gives the set values for the
 * log.
 */
using System;
using System.Collections.Generic;

namespace RentaZo.CP.Server
{
	public class OpContext
	{
		/// <summary>
		/// The constructor sets only the operation, its description, ConnectionGuid, ContentId,
		/// Version, TargetLangCode and ProjectGuid. ProjectName, ConnectorId and ConnectorErrorCode
		/// start null and are filled in later through their setters.
		/// </summary>
		public OpContext(string operation, string operationDesc, Guid? connectionGuid = null, string contentId = null, string version = null,
			string targetLangCode = null, Guid? projectGuid = null)
		{
			Operation = operation;
			OperationDesc = operationDesc;
			ConnectionGuid = connectionGuid;
			ContentId = contentId;
			Version = version;
			TargetLangCode = targetLangCode;
			ProjectGuid = projectGuid;
		}

		public string Operation { get; }
		public string OperationDesc { get; }
		/// <summary>
		/// ConnectionGuid, ProjectGuid and ContentId have setters, unlike Version and
		/// TargetLangCode, so they can be set after construction once the operation learns them.
		/// </summary>
		public Guid? ConnectionGuid { get; set; }
		public Guid? ProjectGuid { get; set; }
		public string ProjectName { get; set; }
		public string ConnectorId { get; set; }
		public string ConnectorErrorCode { get; set; }
		public string ContentId { get; set; }
		public string Version { get; }
		public string TargetLangCode { get; }

		/// <summary>
		/// Operation always comes first, as "Operation: " even when it is null. Every other
		/// property is added only when it is non-null, in this fixed order, and the parts are
		/// joined by "; ". Example: Operation "Export" with only ContentId "42" set gives
		/// "Operation: Export; ContentId: 42".
		/// </summary>
		public override string ToString()
		{
			var parts = new List<string> { "Operation: " + Operation };
			if (ConnectionGuid != null) parts.Add("ConnectionGuid: " + ConnectionGuid);
			if (ProjectGuid != null) parts.Add("ProjectGuid: " + ProjectGuid);
			if (ProjectName != null) parts.Add("ProjectName: " + ProjectName);
			if (ConnectorId != null) parts.Add("ConnectorId: " + ConnectorId);
			if (ConnectorErrorCode != null) parts.Add("ConnectorErrorCode: " + ConnectorErrorCode);
			if (ContentId != null) parts.Add("ContentId: " + ContentId);
			if (Version != null) parts.Add("Version: " + Version);
			if (TargetLangCode != null) parts.Add("TargetLangCode: " + TargetLangCode);
			return string.Join("; ", parts);
		}
	}
}
