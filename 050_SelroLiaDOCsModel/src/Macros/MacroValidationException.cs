using System;
using System.Activities.Validation;
using System.Text;

using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Исключение возникающее при ошибке проверки макроса.
	/// </summary>
	[Serializable]
	public class MacroValidationException : ModelException
	{
		/// <summary>
		/// Инициализирует экземпляр класса <see cref="MacroValidationException"/>.
		/// </summary>
		public MacroValidationException()
		{
		}

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="MacroValidationException"/> 
		/// с заданными ошибки компиляции.
		/// </summary>
		/// <param name="macro">Макрос, вызвавший ошибку.</param>
		/// <param name="innerException">Ошибка компиляции, вызвавшая это исключение.</param>
		public MacroValidationException(string macro, MacroCompileException innerException)
			: base(MacroValidationException.GetMessage(macro), innerException)
		{
		}

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="MacroValidationException"/> 
		/// с заданными исключением проверки мактроазы во флоучарте.
		/// </summary>
		/// <param name="macro">Макрос, вызвавший ошибку.</param>
		/// <param name="innerException">Ошибка компиляции, вызвавшая это исключение.</param>
		public MacroValidationException(string macro, FlowchartMacroValidationException innerException)
			: base(MacroValidationException.GetMessage(macro), innerException)
		{
		}

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="MacroValidationException"/> 
		/// с заданными результатами(ошибки/предупреждения) проверки.
		/// </summary>
		/// <param name="macro">Макрос, вызвавший ошибку.</param>
		/// <param name="results">Результаты проверки.</param>
		public MacroValidationException(string macro, MacroValidationResults results)
			: base(MacroValidationException.GetMessage(macro), MacroValidationException.GetException(macro, results))
		{
		}

		#region static methods

		/// <summary>
		/// With a null macro the message is empty, not just the prefix. A multi-line macro goes on
		/// its own lines after the message; a single-line one is appended in quotes.
		/// </summary>
		internal static string GetMessage(string macro, string message)
		{
			if (macro == null)
			{
				return String.Empty;
			}

			StringBuilder sb = new StringBuilder();
			sb.Append(message);

			if (macro.Contains(Environment.NewLine))
			{
				sb.AppendLine();
				sb.Append(macro);
			}
			else
			{
				sb.Append(" \"").Append(macro).Append('"');
			}

			return sb.ToString();
		}

		private static string GetMessage(string macro)
		{
			return GetMessage(macro, Strings.Messages.MacroValidationError);
		}

		/// <summary>
		/// The inner exception is chosen by validation kind. The compile and flowchart kinds wrap
		/// their own results, so a ResultException on those kinds is not used as the inner
		/// exception. Only a result of neither kind passes ResultException through, which may be
		/// null.
		/// </summary>
		private static Exception GetException(string macro, MacroValidationResults results)
		{
			if (results == null)
			{
				return null;
			}

			if (results.IsTextValidation)
			{
				return new MacroCompileException(macro, results.CompilationResult);
			}

			if (results.IsFlowchartValidation)
			{
				return new FlowchartMacroValidationException(macro, results.FlowchartResults);
			}

			return results.ResultException;
		}

		#endregion
	}
}
