/*
 * Replaces {…} formulas inside HTML. Each matched fragment is first reduced to plain text through
 * a rich-edit document server, so markup inside the braces does not reach the formula. A fragment
 * is evaluated only when that plain text contains a known macro name, so other brace pairs, such
 * as CSS blocks, are left alone. A result that reads as plain text is HTML-encoded, and a result
 * carrying markup is inserted as is. A failed fragment keeps its original text and its exception
 * is collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using DevExpress.XtraRichEdit;

using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Предоставляет функции замены формул в Html-тексте.
/// </summary>
internal class FormulaReplacerInHtml : FormulaReplacerBase
{
	/// <summary>
	/// Built once for the type from concrete, non-generic classes in the macro object-model
	/// namespace that are not private nested, delegates or event args, plus MacroProvider's public
	/// instance properties and methods other than special-name ones such as property accessors.
	/// </summary>
	private static readonly HashSet<string> _macroConstructs = new(AssemblyLoader.GetLoadableTypes(new AssemblyLoader(AdditionalAssemblies.Model).LoadAssembly())
		.Where(t => t.IsClass
			&& t.Namespace == "SelroLia.DOCs.Model.Macros.ObjectModel"
			&& t.IsAbstract == false
			&& t.IsGenericType == false
			&& t.IsNestedPrivate == false
			&& t.IsSubclassOf(typeof(Delegate)) == false
			&& t.IsSubclassOf(typeof(EventArgs)) == false)
		.Select(m => m.Name)
		.Concat(typeof(MacroProvider).GetMethods(BindingFlags.Instance | BindingFlags.Public)
			.Where(m => m.Attributes.HasFlag(MethodAttributes.SpecialName) == false)
			.Select(m => m.Name))
		.Concat(typeof(MacroProvider).GetProperties(BindingFlags.Instance | BindingFlags.Public)
			.Select(p => p.Name))
		.Distinct());

	public override (string, IReadOnlyCollection<Exception>) ReplaceWithExceptionsFixation(string text, MacroContext context, IFormulaMacroCreator formulaCreator = null)
	{
		using RichEditDocumentServer richDocumentServer = new();

		List<Exception> exceptions = null;
		// These whitespace characters are dropped from the result before it is compared with its
		// HTML-parsed form.
		var removalChars = new List<char>(4) { ' ', '\n', '\r', '\t' };

		string textNoTags = FormulaRegex.Replace(text, OnFormulaMatch);

		return (textNoTags, (IReadOnlyCollection<Exception>)exceptions ?? Array.Empty<Exception>());

		string OnFormulaMatch(Match match)
		{
			Group group = match.Groups["code"];
			if (group.Success == false)
			{
				return string.Empty;
			}

			string formulaCode = group.Value;
			string formulaText = GetPlainTextFromHtml(formulaCode);
			try
			{
				// This is a plain substring test, so a name that appears inside a longer word also
				// marks the fragment as a formula.
				bool containsMacroConstruct = _macroConstructs.Any(mc => formulaText.IndexOf(mc, StringComparison.InvariantCulture) >= 0);
				if (containsMacroConstruct == false)
				{
					// Returns the original fragment with its markup, not the plain text derived
					// from it.
					return "{" + formulaCode + "}";
				}

				using var formula = formulaCreator?.CreateFormula(formulaText) ?? new FormulaMacro(formulaText);

				string replacementText = formula.Calculate(context)?.ToString();
				if (replacementText is null)
				{
					return string.Empty;
				}

				var strippedResult = new StringBuilder();
				foreach (char symbol in replacementText)
				{
					if (!removalChars.Contains(symbol))
					{
						strippedResult.Append(symbol);
					}
				}
				// Plain-text check: "5 rub" strips to "5rub", and its parsed text with spaces
				// removed is also "5rub", so the result is encoded. "<b>5</b>" parses to "5", so
				// it is inserted as markup.
				return strippedResult.ToString() == GetPlainTextFromHtml(replacementText).Replace(" ", string.Empty)
					? WebUtility.HtmlEncode(replacementText)
					: replacementText;
			}
			catch (Exception exception)
			{
				exceptions ??= new List<Exception>();
				exceptions.Add(exception);
				return "{" + formulaCode + "}";
			}
		}

		// Every call overwrites the single server's document, so it works only for one call at a
		// time.
		string GetPlainTextFromHtml(string htmlText)
		{
			richDocumentServer.Document.HtmlText = htmlText;
			return richDocumentServer.Document.Text;
		}
	}
}
