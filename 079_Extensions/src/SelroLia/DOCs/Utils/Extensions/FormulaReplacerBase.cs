using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Предоставляет функции замены формул в тексте для различных форматов.
/// </summary>
internal abstract class FormulaReplacerBase
{
	/// <summary>
	/// Matches one innermost brace pair with at least one character between, so "{a{b}c}" yields
	/// only "b" and "{}" never matches.
	/// </summary>
	protected static readonly Regex FormulaRegex = new(@"{(?<code>[^{}]+)}", RegexOptions.Compiled | RegexOptions.Multiline);

	/// <summary>
	/// Заменяет формулы в тексте на их вычисленные значения.
	/// </summary>
	/// <param name="text">Текст, в котором выполняется замена формул.</param>
	/// <param name="context">Контекст Макросов, необходимый для вычисления формул.</param>
	/// <param name="formulaCreator">Создатель формул, кэширующий скомпилированные формулы. API REST не поддерживает кэширование. В API Rest значение этого аргумента должно быть равно <see langword="null"/>.</param>
	/// <returns>Текст с замененными формулами.</returns>
	public string Replace(string text, MacroContext context, IFormulaMacroCreator formulaCreator = null)
	{
		// Collected exceptions are discarded here; callers that need them must use
		// ReplaceWithExceptionsFixation.
		return ReplaceWithExceptionsFixation(text, context, formulaCreator).Item1;
	}

	/// <summary>
	/// Заменяет формулы в тексте на их вычисленные значения с отловом возникающих при вычислении формул исключений.
	/// </summary>
	/// <param name="text">Текст, в котором выполняется замена формул.</param>
	/// <param name="context">Контекст Макросов, необходимый для вычисления формул.</param>
	/// <param name="formulaCreator">Создатель формул, кэширующий скомпилированные формулы. API REST не поддерживает кэширование. В API Rest значение этого аргумента должно быть равно <see langword="null"/>.</param>
	/// <returns>Текст с замененными формулами и выбрасываемые исключения.</returns>
	public abstract (string, IReadOnlyCollection<Exception>) ReplaceWithExceptionsFixation(string text, MacroContext context, IFormulaMacroCreator formulaCreator = null);
}
