/*
 * An export path rule: the template of the path that a translation is written to, evaluated for
 * one content id and one target language. Placeholders are names in braces:
 *   {path}   the folder of the content id; for a content in the root it is empty and takes the
 *            separator ('/' or '\') that follows it away with it
 *   {name}   the file name of the content id without its extension
 *   {ext}    the extension of the content id with its leading dot ("" when there is none)
 *   {lang}   the target language code
 *   {TOKEN}  a token of the connector (IConnector.GetExportRuleTokens, the name without braces),
 *            evaluated with the connection parameters
 * Names are matched exactly. Any other name, or a brace without its pair, is an error; a rule
 * without placeholders is the path itself. Example: "{path}/{name}_{lang}{ext}" gives
 * "docs/readme_ger.md" for "docs/readme.md" and "ger", and "readme_ger.md" for "readme.md".
 * The content id is split with the connector's IPathOperations, and the evaluated path must be
 * one that the connector accepts (IPathOperations.ValidatePath), else InvalidPathException.
 * When no target language is given for an existing file (the export path preview), {lang} stays
 * as written.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;

namespace RentaZo.CP.Common
{
	public class ExportPathRule
	{
		public class EvaluationParams
		{
			public EvaluationParams(ConnectionParam[] connectionParams, string targetLanguageRentazo, string contentId, bool fileIsExistingImport,
				IPathOperations pathOperations, IDictionary<string, Func<ConnectionParam[], string>> exportRuleTokens)
			{
				ConnectionParams = connectionParams;
				TargetLanguageRentazo = targetLanguageRentazo;
				ContentId = contentId;
				FileIsExistingImport = fileIsExistingImport;
				PathOperations = pathOperations;
				ExportRuleTokens = exportRuleTokens;
			}

			public ConnectionParam[] ConnectionParams { get; }
			public string TargetLanguageRentazo { get; }
			public string ContentId { get; }
			public bool FileIsExistingImport { get; }
			public IPathOperations PathOperations { get; }
			public IDictionary<string, Func<ConnectionParam[], string>> ExportRuleTokens { get; }
		}

		// a placeholder and the separator right after it
		private static readonly Regex placeholderRegex = new Regex(@"\{([^{}]*)\}([/\\]?)");

		private readonly string rule;

		public ExportPathRule(string rule)
		{
			if (string.IsNullOrEmpty(rule))
				throw new ArgumentException("The export path rule is empty.", "rule");
			this.rule = rule;
		}

		public void Evaluate(EvaluationParams p, out string path)
		{
			if (placeholderRegex.Replace(rule, "").IndexOfAny(new[] { '{', '}' }) >= 0)
				throw new FormatException("The export path rule \"" + rule + "\" has a brace without its pair.");

			path = placeholderRegex.Replace(rule, m =>
			{
				string value = evaluatePlaceholder(m.Groups[1].Value, p);
				if (m.Groups[1].Value == "path" && value.Length == 0)
					return "";
				return value + m.Groups[2].Value;
			});

			if (!p.PathOperations.ValidatePath(path))
				throw new InvalidPathException(path);
		}

		private string evaluatePlaceholder(string name, EvaluationParams p)
		{
			switch (name)
			{
				case "path":
					return p.PathOperations.GetDirectoryName(p.ContentId);
				case "name":
					return p.PathOperations.GetFileNameWithoutExtension(p.ContentId);
				case "ext":
					return p.PathOperations.GetExtension(p.ContentId);
				case "lang":
					if (!string.IsNullOrEmpty(p.TargetLanguageRentazo))
						return p.TargetLanguageRentazo;
					if (p.FileIsExistingImport)
						return "{lang}";
					throw new ArgumentException("No target language is given for the export path rule \"" + rule + "\".");
			}

			Func<ConnectionParam[], string> token;
			if (p.ExportRuleTokens != null && p.ExportRuleTokens.TryGetValue(name, out token))
				return token(p.ConnectionParams);

			throw new FormatException("Unknown placeholder {" + name + "} in the export path rule \"" + rule + "\".");
		}
	}
}
