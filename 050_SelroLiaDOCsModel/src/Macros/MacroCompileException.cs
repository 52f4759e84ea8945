using System;
using System.Text;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Diagnostics;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Исключение, возникающее при проблеме компиляции текста макроса.
	/// </summary>
	[Serializable]
	public class MacroCompileException : ModelException
	{
		/// <summary>
		/// Результат компиляции.
		/// </summary>
		public CompilationResult CompilationResult { get; } = new CompilationResult();

		/// <summary>
		/// Создает экземпляр исключения.
		/// </summary>
		public MacroCompileException()
		{
		}

		/// <summary>
		/// Создает экземпляр исключения.
		/// </summary>
		/// <param name="macro">Имя макроса.</param>
		/// <param name="compilationResult">Результат компиляции.</param>
		public MacroCompileException(string macro, CompilationResult compilationResult)
			: base(GetMessage(macro))
		{
			// Replaces the default empty result, so a null argument leaves the property null.
			this.CompilationResult = compilationResult;
		}

		/// <summary>
		/// Создает экземпляр исключения.
		/// </summary>
		public MacroCompileException(string macro, Exception innerException)
			: base(GetMessage(macro), innerException)
		{
		}

		/// <summary>
		/// Получает описание ошибок макроса.
		/// </summary>
		public override string ErrorDetails
		{
			get
			{
				// Falls back to the base details when there is nothing to list: a null result (the
				// parameterless constructor's default can be replaced with null by the
				// two-argument constructor) or a clean one.
				if (this.CompilationResult == null || this.CompilationResult.IsClean)
				{
					return base.ErrorDetails;
				}

				StringBuilder str = new StringBuilder();

				foreach (var element in this.CompilationResult)
				{
					// One line per entry, e.g. line 12, error 1002, text "; expected" gives "12:
					// Error 1002 ; expected".
					str.Append(element.Line).Append(": ").Append(element.IsWarning ? "Warning " : "Error ").Append(element.Number).Append(' ').AppendLine(element.Text);
				}

				return str.ToString();
			}
		}

		private static string GetMessage(string macro)
		{
			// The macro name goes into the message through the shared validation formatter.
			return MacroValidationException.GetMessage(macro, Resources.Strings.Messages.MacrosCompileError);
		}

		/// <summary>
		/// Возвращает сообщение об ошибке макроса при компиляции.
		/// </summary>
		/// <param name="element">Запись о предупреждении / ошибке.</param>
		public static string GetDescription(CompilationResultElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// Unlike ErrorDetails, this uses localized words, e.g. "Error: Line 12 - 1002 ;
			// expected".
			return string.Format(
				"{0}: {1} {2} - {3} {4}",
				element.IsWarning ? Resources.Strings.Texts.WarningText : Resources.Strings.Texts.Error,
				Resources.Strings.Texts.Line,
				element.Line,
				element.Number,
				element.Text);
		}
	}
}
