/*
 * Evaluates each {code} in plain text with a formula from the creator, or a new one when there is
 * no creator. A null result or a thrown exception turns the match into an empty string, whereas
 * the HTML replacer keeps the original fragment. The collected exceptions are returned beside the
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Предоставляет функции замены формул в тексте.
/// </summary>
internal class FormulaReplacerInText : FormulaReplacerBase
{
	public override (string, IReadOnlyCollection<Exception>) ReplaceWithExceptionsFixation(string text, MacroContext context, IFormulaMacroCreator formulaCreator = null)
	{
		List<Exception> exceptions = null;
		string result = FormulaRegex.Replace(text, match =>
		{
			Group formulaGroup = match.Groups["code"];
			if (formulaGroup.Success == false)
			{
				return string.Empty;
			}

			try
			{
				using FormulaMacro formula = formulaCreator?.CreateFormula(formulaGroup.Value)
					?? new FormulaMacro(formulaGroup.Value);

				return formula.Calculate(context)?.ToString() ?? string.Empty;
			}
			catch (Exception exception)
			{
				exceptions ??= new List<Exception>();
				exceptions.Add(exception);
				return string.Empty;
			}
		});

		// The exception list is created on the first failure, so an empty array is returned when
		// all formulas succeed.
		return (result, (IReadOnlyCollection<Exception>)exceptions ?? Array.Empty<Exception>());
	}
}
