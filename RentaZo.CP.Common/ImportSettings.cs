/*
 * How the content of a connection is imported into rentaZo: the first assignment whose source
 * file pattern matches a content id gives the filter config (a path in the connection) and the
 * embedded object/image options. Stored as XML with XmlSerializationHelper and sent over WCF, so
 * the base class names its subclass for both serializers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace RentaZo.CP.Common
{
	[DataContract(Namespace = Contracts.Namespace)]
	[KnownType(typeof(SourcePatternBasedImportSettings))]
	[XmlInclude(typeof(SourcePatternBasedImportSettings))]
	public class ImportSettings
	{
	}

	/// <summary>A new instance, with no assignments, is the default.</summary>
	[DataContract(Namespace = Contracts.Namespace)]
	public class SourcePatternBasedImportSettings : ImportSettings
	{
		public SourcePatternBasedImportSettings()
		{
			Assignments = new List<ImportConfigPatternAssignment>();
		}

		[DataMember]
		public List<ImportConfigPatternAssignment> Assignments { get; set; }

		public bool IsDefault()
		{
			return Assignments == null || Assignments.Count == 0;
		}
	}

	[DataContract(Namespace = Contracts.Namespace)]
	public class ImportConfigPatternAssignment
	{
		[DataMember]
		public string SourceFilePattern { get; set; }

		[DataMember]
		public bool ImportEmbeddedObjects { get; set; }

		[DataMember]
		public bool ImportEmbeddedImages { get; set; }

		[DataMember]
		public string ConfigPath { get; set; }
	}
}
