/*
 * Compares two parameter texts that may contain HTML by first reducing each side to its visible
 * text and then building a semantically cleaned diff rendered as HTML. Only GetDiff is overridden,
 * so the base class still decides equality on the raw values; the text extraction changes only
 * what the displayed diff shows.
 */
namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	using System;
	using System.Text;

	using HtmlAgilityPack;

	using DiffMatchPatch;
	using SelroLia.DOCs.Common;

	public class HtmlParameterRule : ParameterRule
	{
		protected override string GetDiff(string left, string right)
		{
			var patch = new diff_match_patch();
			var plainTextFromHtmlLeft = this.ExtractPlainTextFromHtml(left);
			var plainTextFromHtmlRight = this.ExtractPlainTextFromHtml(right);
			var diffs = patch.diff_main(plainTextFromHtmlLeft, plainTextFromHtmlRight);
			patch.diff_cleanupSemantic(diffs);

			return patch.diff_prettyHtml(diffs);
		}

		private string ExtractPlainTextFromHtml(string htmlText)
		{
			// Input with no "html" substring anywhere, in any letter case, is treated as plain
			// text and passed through unchanged.
			if (!htmlText.Contains("html", StringComparison.OrdinalIgnoreCase))
			{
				return htmlText;
			}

			var htmlDocument = new HtmlDocument();
			htmlDocument.LoadHtml(htmlText);
			var plainHtml = new StringBuilder();
			// Paragraph text is preferred, one line per paragraph; when no <p> exists, <span>
			// texts are joined with no separator.
			var htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes("//p");

			if (htmlNodeCollection == null)
			{
				htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes("//span");
				if (htmlNodeCollection != null)
				{
					foreach (var htmlNode in htmlNodeCollection)
					{
						plainHtml.Append(htmlNode.InnerText);
					}
				}
				
				return plainHtml.ToString();
			}

			if (htmlNodeCollection.Count > 0)
			{
				foreach (var htmlNode in htmlNodeCollection)
				{
					plainHtml.AppendLine(htmlNode.InnerText);
				}
			}
			else
			{
				// This path covers a non-null but empty paragraph result and falls back to spans
				// in the same way.
				htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes("//span");
				if (htmlNodeCollection != null)
				{
					foreach (var htmlNode in htmlNodeCollection)
					{
						plainHtml.Append(htmlNode.InnerText);
					}
				}
			}
			
			// conversion from HTML codes
			return plainHtml.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
		}
	}
}
