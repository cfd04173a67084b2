/*
 * Decides whether a content file is translated by matching its name against wildcard patterns that
 * are turned into anchored regular expressions. A file is included when any include pattern
 * matches it, and excluded when an exclude pattern also matches it. A file that no include pattern
 * matches is NotIncluded, whatever the exclude patterns say. RunFilter also collects the target
 * language codes of every matching include pattern.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bridarix.Utils;
using RentaZo.CP.Connectors.Interfaces;

namespace RentaZo.CP.Server
{
    class FileInclusionFilter : IFileInclusionFilter
    {
        /// <summary>
        /// Each include regex is paired with its comma-separated target language codes.
        /// </summary>
        private readonly List<KeyValuePair<Regex, string>> includeFilters;
        private readonly List<Regex> excludeFilters;

        public FileInclusionFilter(RentaZo.CP.Common.IncludeFilter[] includeFilters, string[] excludeFilters)
        {
            // A null array yields an empty list, so with no include filters every file is
            // NotIncluded.
            this.includeFilters = includeFilters == null
                ? new List<KeyValuePair<Regex, string>>()
                : new List<KeyValuePair<Regex, string>>(
                    includeFilters.Select(l => new KeyValuePair<Regex, string>(CreateRegexFromFilter(l.Filter), l.TargetLangCodes)));

            this.excludeFilters = excludeFilters == null 
                ? new List<Regex>()
                : new List<Regex>(excludeFilters.Select(l => CreateRegexFromFilter(l)));
        }

        /// <summary>
        /// Builds a fresh regex on each call rather than using the instance's lists.
        /// </summary>
        public static bool MatchPattern(string pattern, string contentId)
        {
            var regex = CreateRegexFromFilter(pattern);
            return checkFileAgainstFilter(contentId, regex);
        }

        public InclusionStatus GetInclusionInfo(string fileName)
        {
            if (isIncluded(fileName))
            {
                if (isExcluded(fileName))
                {
                    return InclusionStatus.Excluded;
                }

                return InclusionStatus.Included;
            }

            return InclusionStatus.NotIncluded;
        }

        public FilterResult RunFilter(string fileName)
        {
            var status = InclusionStatus.NotIncluded;
            string targetLangCodes;
            // The language codes are returned even when the file ends up Excluded.
            if (isIncluded(fileName, out targetLangCodes))
            {
                if (isExcluded(fileName))
                {
                    status = InclusionStatus.Excluded;
                }
                else
                {
                    status = InclusionStatus.Included;
                }
            }

            return new FilterResult(status, targetLangCodes);
        }

        private bool isIncluded(string fileName)
        {
            foreach (var includemask in includeFilters)
            {
                if (checkFileAgainstFilter(fileName, includemask.Key))
                    return true;
            }

            return false;
        }

        private bool isIncluded(string fileName, out string targetLangCodes)
        {
            // Unlike the overload above, this does not stop at the first match, so codes from all
            // matching patterns are merged. For example, with "*.xml" targeting de,fr and "a*"
            // targeting fr,it, the file a.xml collects de, fr and it once each, in sorted order.
            bool includeFile = false;
            var langCodes = new HashSet<string>();
            foreach (var l in includeFilters)
            {
                if (checkFileAgainstFilter(fileName, l.Key))
                {
                    includeFile = true;
                    foreach (var langCode in Language.GetLangCodesFromCommaSeparatedString(l.Value))
                    {
                        if (!string.IsNullOrEmpty(langCode)) langCodes.Add(langCode);
                    }
                }   
            }

            // When no codes are found, the result is an empty string rather than null.
            if (langCodes.Count == 0)
            {
                targetLangCodes = string.Empty;
            }
            else
            {
                targetLangCodes = Language.GetCommaSeparatedStringFromLangCodes(langCodes.OrderBy(l => l).ToArray());
            }

            return includeFile;
        }

        private bool isExcluded(string fileName)
        {
            foreach (var excludemask in excludeFilters)
            {
                if (checkFileAgainstFilter(fileName, excludemask))
                    return true;
            }
            return false;
        }

        private static bool checkFileAgainstFilter(string file, Regex filter)
        {
            return filter.IsMatch(file);
        }

        /// <summary>
        /// Escapes the pattern, turns each escaped asterisk back into .* and anchors both ends, so
        /// "*.xml" becomes ^.*\.xml$, which matches a.xml but not a.xml.bak. Every other character,
        /// including ?, is literal. No options are passed, so matching is case-sensitive.
        /// </summary>
        private static Regex CreateRegexFromFilter(string inclusionFilter)
        {
            string filter = Regex.Escape(inclusionFilter).Replace(@"\*", ".*");
            return new Regex("^" + filter + "$");
        }
    }
}
