/*
 * Picks a format-specific replacer for each call and hands it the whole substitution, so both
 * methods share the same format routing. A new replacer is created on every call, so nothing is
 * shared between calls. Html and Rtf get dedicated replacers, and every other FormatType value
 * falls back to plain-text replacement.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.MessageTemplates.Extensions;
using SelroLia.DOCs.References.MessageTemplates;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Предоставляет функции замены формул в тексте.
/// </summary>
public class FormulaReplacer : IFormulaReplacer
{
	/// <inheritdoc/>
	public string Replace(string text, MacroContext context, FormatType formatType, IFormulaMacroCreator formulaMacroCreator = null)
	{
		FormulaReplacerBase replacerByFormat = GetFormulaReplacerByFormat(formatType);
		return replacerByFormat.Replace(text, context, formulaMacroCreator);
	}

	/// <inheritdoc/>
	public (string, IReadOnlyCollection<Exception>) ReplaceWithExceptionsFixation(string text, MacroContext context, FormatType formatType, IFormulaMacroCreator formulaMacroCreator = null)
	{
		FormulaReplacerBase replacerByFormat = GetFormulaReplacerByFormat(formatType);
		return replacerByFormat.ReplaceWithExceptionsFixation(text, context, formulaMacroCreator);
	}

	private static FormulaReplacerBase GetFormulaReplacerByFormat(FormatType formatType)
	{
		// Any value other than Html or Rtf, including an undefined enum value, takes the
		// plain-text path, where a failed formula becomes an empty string.
		FormulaReplacerBase result = formatType switch
		{
			FormatType.Html => new FormulaReplacerInHtml(),
			FormatType.Rtf => new FormulaReplacerInRtf(),
			_ => new FormulaReplacerInText(),
		};
		return result;
	}
}
