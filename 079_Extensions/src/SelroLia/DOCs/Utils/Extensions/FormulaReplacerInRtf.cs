/*
 * Loads the RTF into a document server and finds every formula range up front. It evaluates each
 * range and writes the text back into the document, then returns the document exported again as
 * RTF. Evaluation failures and replacement failures are both collected, so one range can add two
 * exceptions.
 */
using System;
using System.Collections.Generic;

using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Предоставляет функции замены формул в Rtf-тексте.
/// </summary>
internal class FormulaReplacerInRtf : FormulaReplacerBase
{
	public override (string, IReadOnlyCollection<Exception>) ReplaceWithExceptionsFixation(string text, MacroContext context, IFormulaMacroCreator formulaCreator = null)
	{
		using RichEditDocumentServer richDocumentServer = new() { RtfText = text };
		Document document = richDocumentServer.Document;

		DocumentRange[] letterCodeDocRanges = document.FindAll(FormulaRegex);
		List<Exception> exceptions = null;

		foreach (DocumentRange letterCodeDocRange in letterCodeDocRanges)
		{
			// The pattern allows no braces inside the code, so trimming removes only the outer
			// pair.
			string formulaCode = document.GetText(letterCodeDocRange)
				.TrimStart('{')
				.TrimEnd('}');

			FormulaMacro formula = formulaCreator?.CreateFormula(formulaCode) ?? new FormulaMacro(formulaCode);
			// Stays empty when the result is null or evaluation throws, so such a formula is
			// erased rather than kept.
			string replacementText = string.Empty;
			using (formula)
			{
				try
				{
					object result = formula.Calculate(context);
					if (result is not null)
					{
						replacementText = result.ToString();
					}
				}
				catch (Exception exception)
				{
					exceptions ??= new List<Exception>();
					exceptions.Add(exception);
				}
			}

			try
			{
				document.Replace(letterCodeDocRange, replacementText);
			}
			catch (Exception exception)
			{
				exceptions ??= new List<Exception>();
				exceptions.Add(exception);
			}
		}

		// The output is the server's own RTF export, not the input text with edits applied.
		string resultText = richDocumentServer.RtfText;
		return (resultText, (IReadOnlyCollection<Exception>)exceptions ?? Array.Empty<Exception>());
	}
}
