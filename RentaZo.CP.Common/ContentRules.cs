/*
 * The rules of a connection that select its content (include and exclude filters, "*" matching
 * any run of characters) and name where translations go (the export path rule, see
 * ExportPathRule). Stored as XML with XmlSerializationHelper and sent over WCF, so the base class
 * names its subclass for both serializers.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace RentaZo.CP.Common
{
	/// <summary>An include filter and the target languages (comma-separated, "" for the project's) of the content it matches.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class IncludeFilter
	{
		[DataMember]
		public string Filter { get; set; }

		[DataMember]
		public string TargetLangCodes { get; set; }
	}

	[DataContract(Namespace = Contracts.Namespace)]
	[KnownType(typeof(BasicContentRules))]
	[XmlInclude(typeof(BasicContentRules))]
	public class ContentRules
	{
	}

	/// <summary>A new instance is the default: it includes everything and writes each translation beside its source.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class BasicContentRules : ContentRules
	{
		private const string defaultExportRule = "{path}/{name}_{lang}{ext}";

		public BasicContentRules()
		{
			IncludeFilters = new IncludeFilter[] { includeAll() };
			ExcludeFilters = new string[0];
			ExportRule = defaultExportRule;
		}

		[DataMember]
		public IncludeFilter[] IncludeFilters { get; set; }

		[DataMember]
		public string[] ExcludeFilters { get; set; }

		[DataMember]
		public string ExportRule { get; set; }

		/// <summary>The include filters; with none given, one that includes everything.</summary>
		public IncludeFilter[] GetIncludeFilters()
		{
			return (IncludeFilters == null || IncludeFilters.Length == 0) ? new IncludeFilter[] { includeAll() } : IncludeFilters;
		}

		public bool IsDefault()
		{
			IncludeFilter[] includeFilters = GetIncludeFilters();
			return includeFilters.Length == 1 && includeFilters[0].Filter == "*" && string.IsNullOrEmpty(includeFilters[0].TargetLangCodes)
				&& (ExcludeFilters == null || !ExcludeFilters.Any())
				&& ExportRule == defaultExportRule;
		}

		private static IncludeFilter includeAll()
		{
			return new IncludeFilter { Filter = "*", TargetLangCodes = "" };
		}
	}
}
