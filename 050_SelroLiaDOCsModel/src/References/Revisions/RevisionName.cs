/*
 * Parses a revision string against a naming rule's template. Spaces inside each <...> placeholder
 * are dropped, the rest of the template is regex-escaped, and each placeholder is replaced by a
 * named group built from its level's regex pattern. The anchored pattern is matched once, in the
 * constructor. A match fills LevelValues with one captured string per level and sets IsValid; no
 * match leaves the dictionary empty.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.References.Revisions
{
	class RevisionName
	{
        public RevisionName(string value, RevisionNamingRuleObject rule)
		{
			this.StringValue = value;
			this.NamingRule = rule;
            // Parsing reads NamingRule, so the rule must be assigned first; IsValid is set as a
            // side effect of this call.
            this.LevelValues = ParseRevisionName(this.StringValue);
		}

        public RevisionNamingRuleObject NamingRule { get; }

		public string StringValue { get; }

		public Dictionary<RevisionLevelObject, string> LevelValues { get; }

        public bool IsValid { get; private set; }

        private Dictionary<RevisionLevelObject, string> ParseRevisionName(string revisionName)
		{
			string ruleTemplate = GetRuleTemplate();
			// Anchoring forces the whole string to match; Regex.Escape leaves '<' and '>' intact,
			// so the placeholders survive for the replacement below, while literal spaces become
			// escaped.
			string regexString = @"^" + Regex.Escape(ruleTemplate) + @"$";
			foreach (RevisionLevelObject levelObject in this.NamingRule.SortedRevisionLevels)
			{
				string closingBracket = "<" + levelObject.Name.Value.RemoveSymbols(ch => ch != ' ') + ">";
				string regexTemplate = string.Format(@"(?<id_{0}>{1})", levelObject.Id, levelObject.RegexTemplate);
				regexString = regexString.Replace(closingBracket, regexTemplate);
			}

			var result = new Dictionary<RevisionLevelObject, string>();
			// A null name gives no match, so IsValid is false and an empty dictionary is returned.
			Match match = revisionName == null ? null : Regex.Match(revisionName, regexString);
            IsValid = match != null && match.Success;
			if (IsValid)
			{
				foreach (RevisionLevelObject levelObject in this.NamingRule.SortedRevisionLevels)
				{
					result.Add(levelObject, match.Groups[string.Format("id_{0}", levelObject.SystemFields.Id)].Value);
				}
			}

			return result;
		}

		public override string ToString()
		{
			return this.StringValue;
		}

		/// <summary>
		/// возвращает шаблон с вырезанными пробелами
		/// если пробел стоит до или после символа '<' - он не вырезается т.к. является значащим
		/// </summary>
		private string GetRuleTemplate()
		{
			List<(int startIndex, int endIndex)> borderIndexCollection = GetBorderIndexCollection(this.NamingRule.Template.Value);
			string template = this.NamingRule.Template.Value;
			var builder = new StringBuilder(template.Length);
			for (int i = 0; i < template.Length; i++)
			{
				if (!CanRemove(template[i], i, borderIndexCollection))
					builder.Append(template[i]);
			}
			return builder.ToString();
		}

		private bool CanRemove(char ch, int index, List<(int startIndex, int endIndex)> borderIndexCollection)
		{
			if (ch != ' ')
				return false;

			foreach ((int startIndex, int endIndex) in borderIndexCollection)
			{
				// Strict bounds mean only spaces inside a placeholder are removed; for "A <x y> -
				// <z>" with pairs (2,6) and (10,12), only the space at index 4 goes, giving "A
				// <xy> - <z>".
				if (startIndex < index && index < endIndex)
					return true;
			}
			return false;
		}

		private static List<(int startIndex, int endIndex)> GetBorderIndexCollection(string template)
		{
			var result = new List<(int startIndex, int endIndex)>();
			int templateStart = template.IndexOf('<');
			int templateEnd = template.IndexOf('>');
			int startOffset = 0;

			while (templateStart >= 0 && templateEnd >= 0)
			{
				result.Add((templateStart + startOffset, templateEnd + startOffset));
				// Each pair is cut out so the next IndexOf finds the following placeholder, and
				// startOffset adds back the removed length to map indices to the original string,
				// e.g. 5+5 and 7+5 give (10,12); a '>' before its '<' makes the count negative and
				// Remove throws.
				template = template.Remove(templateStart, templateEnd - templateStart + 1);
				startOffset += templateEnd - templateStart + 1;

				templateStart = template.IndexOf('<');
				templateEnd = template.IndexOf('>');
			}

			return result;
		}
	}
}
