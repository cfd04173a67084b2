/*
 * Each test passes a rule through evaluate, which pairs it with a new GitConnector's path
 * operations and export-rule tokens, a branch parameter of "main" and a language. The test then
 * checks the resulting path or the exception that evaluation throws. Between them the tests cover
 * the {path}, {name}, {ext} and {lang} placeholders, the connector's branch token, malformed
 * rules, paths the connector refuses, and a missing language with and without an existing import.
 */
using System;
using RentaZo.CP.Common;
using RentaZo.CP.Connectors.Git;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using Xunit;

namespace RentaZo.CP.Tests
{
	/// <summary>Export path rules evaluated with the Git connector's path operations and tokens, as MgtService and ContentManager do.</summary>
	public class CommonContractTests
	{
		private static string evaluate(string rule, string contentId, string lang = "ger", bool existingImport = false)
		{
			GitConnector connector = new GitConnector();
			ConnectionParam[] connectionParams = { new ConnectionParam(GitConnector.BranchParam, "main") };
			string path;
			// Evaluate reports the path through its out parameter; the branch value "main" is what
			// the token test expects to find in the result.
			new ExportPathRule(rule).Evaluate(new ExportPathRule.EvaluationParams(connectionParams, lang, contentId, existingImport,
				connector.PathOperations, connector.GetExportRuleTokens()), out path);
			return path;
		}

		[Fact]
		public void PlaceholdersAreEvaluatedFromTheContentIdAndLanguage()
		{
			// "docs/guide/intro.md" gives path "docs/guide", name "intro" and ext ".md"; the dot
			// belongs to {ext}, so the rule writes {name}{ext} with nothing between them.
			Assert.Equal("docs/guide/intro_ger.md", evaluate("{path}/{name}_{lang}{ext}", "docs/guide/intro.md"));
			// a content in the root: the empty folder takes its separator with it
			Assert.Equal("ger/README", evaluate("{lang}/{path}/{name}{ext}", "README"));
		}

		[Fact]
		public void ConnectorTokenIsEvaluatedWithTheConnectionParams()
		{
			Assert.Equal("out/main/a_fre.txt", evaluate("out/{" + GitConnector.BranchToken + "}/{name}_{lang}{ext}", "a.txt", "fre"));
		}

		[Fact]
		public void UnknownPlaceholderOrUnpairedBraceIsAnError()
		{
			// {folder} is no known placeholder, and "{name{ext}" leaves a brace unpaired.
			Assert.Throws<FormatException>(() => evaluate("{path}/{folder}/{name}{ext}", "a/b.txt"));
			Assert.Throws<FormatException>(() => evaluate("{path}/{name{ext}", "a/b.txt"));
		}

		[Fact]
		public void PathTheConnectorRejectsIsAnError()
		{
			// The rule itself evaluates, and the connector's path operations then refuse the
			// leading "..", so the exception's Path holds the evaluated path.
			InvalidPathException e = Assert.Throws<InvalidPathException>(() => evaluate("../{name}_{lang}{ext}", "a/b.txt"));
			Assert.Equal("../b_ger.txt", e.Path);
		}

		[Fact]
		public void MissingLanguageStaysInPreviewButFailsOnExport()
		{
			// With no language and existingImport true, {lang} stays in the path as written; with
			// false the same rule throws.
			Assert.Equal("a/b_{lang}.txt", evaluate("{path}/{name}_{lang}{ext}", "a/b.txt", null, true));
			Assert.Throws<ArgumentException>(() => evaluate("{path}/{name}_{lang}{ext}", "a/b.txt", null, false));
		}
	}
}
