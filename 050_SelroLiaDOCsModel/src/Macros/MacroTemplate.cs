using System;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Представляет обработчик шаблонов макросов.
	/// </summary>
	/// <remarks>
	/// Этот статический класс обрабатывает шаблоны в макросах. <br/>
	/// Любая иструкция в фигурных скобках будет интерпретирована как макрос и выполнена.
	/// </remarks>
	public static class MacroTemplate
	{
		/// <summary>
		/// The pattern matches only innermost brace pairs with at least one character inside, so
		/// "{}" stays as is and in "{a{b}c}" only "{b}" is replaced.
		/// </summary>
		private static readonly Regex _formulaRegex = new Regex(@"{(?<code>[^{}]+)}", RegexOptions.Multiline | RegexOptions.Compiled);

		/// <summary>
		/// Обрабатывает шаблоны в макросах.
		/// </summary>
		/// <param name="text">Текст, содержащий шаблон.</param>
		/// <param name="context">Контекст выполнения формулы.</param>
		/// <param name="formulaCreator">Реализация формул.</param>
		/// <remarks>
		/// Любая конструкция в фигурных скобках будет интерпретирована как макрос и выполнена. <br/>
		/// Например: <br/>
		/// <i>"Работа с шаблонами '{return "макросов";}'".</i>
		/// </remarks>
		/// <returns>Текст с выполнеными шаблонами.</returns>
		public static string Run(string text, MacroContext context, IFormulaMacroCreator formulaCreator = null)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			// Each match is replaced by the macro result; a formula that throws or returns null
			// becomes an empty string, so one bad snippet does not stop the rest of the text.
			return _formulaRegex.Replace(text, match =>
				{
					var formula = match.Groups["code"];

					if (!formula.Success)
					{
					   return string.Empty;
					}

					// A formula from the creator is used when one is given and it returns
					// non-null; otherwise a FormulaMacro is built. Either way it is disposed after
					// each snippet.
					using (var macros = formulaCreator?.CreateFormula(formula.Value) ?? new FormulaMacro(formula.Value))
					{
						try
						{
							return macros.Calculate(context)?.ToString() ?? string.Empty;
						}
						catch
						{
							return string.Empty;
						}
					}
				});
		}

		/// <summary>
		/// Обрабатывает шаблоны в макросах.
		/// </summary>
		/// <param name="text">Текст, содержащий шаблон.</param>
		/// <param name="createContext">Создание контекста выполнения формулы.</param>
		/// <remarks>
		/// Любая конструкция в фигурных скобках будет интерпретирована как макрос и выполнена. <br/>
		/// Например: <br/>
		/// <i>"Работа с шаблонами '{return "макросов";}'".</i>
		/// </remarks>
		/// <returns>Текст с выполнеными шаблонами.</returns>
		public static string Run(string text, Func<(MacroContext Context, IFormulaMacroCreator Creator)> createContext)
		{
			if (createContext == null)
			{
				throw new ArgumentNullException(nameof(createContext));
			}

			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			// The context is created lazily, at most once per call, and only if the text holds at
			// least one snippet. Text without braces never invokes createContext.
			Tuple<(MacroContext Context, IFormulaMacroCreator Creator)> cache = null;

			return _formulaRegex.Replace(text, match =>
				{
					var formula = match.Groups["code"];

					if (!formula.Success)
					{
						return string.Empty;
					}

					// The tuple wrapper separates "not yet created" from a created value, because
					// the value tuple itself cannot be null.
					if (cache == null)
					{
					   cache = Tuple.Create(createContext());
					}

					var context = cache.Item1.Context;
					using (var macros = cache.Item1.Creator?.CreateFormula(formula.Value) ?? new FormulaMacro(formula.Value))
					{
						try
						{
							return macros.Calculate(context)?.ToString() ?? string.Empty;
						}
						catch
						{
							return string.Empty;
						}
					}
				});
		}
	}
}
