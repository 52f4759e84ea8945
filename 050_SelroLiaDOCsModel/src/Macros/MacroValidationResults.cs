/*
 * Carries the outcome of checking a macro, built from one of three sources: a text compilation
 * result, a flowchart validation result, or an exception caught during validation. Each internal
 * constructor sets the matching Is...Validation flag and derives the error and warning flags from
 * its source, while Empty has every flag false and no payload. ThrowIfError turns a failed result
 * into a MacroValidationException, whose constructor reads these same flags to pick the inner
 * exception, and ToString builds a text report once and caches it.
 */
using System;
using System.Activities.Validation;
using System.Text;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Результат проверки макроса.
	/// </summary>
	public class MacroValidationResults
	{
		/// <summary>
		/// Shared result with no errors, no warnings and no payload, so ThrowIfError does nothing
		/// on it.
		/// </summary>
		public static readonly MacroValidationResults Empty = new MacroValidationResults();

		private readonly bool _hasWarnings;

		/// <summary>
		/// Cache for ToString; it stays null until the first call and is never reset.
		/// </summary>
		private string _description;

		private MacroValidationResults()
		{
		}

		internal MacroValidationResults(CompilationResult compilationResult)
		{
			CompilationResult = compilationResult ?? throw new ArgumentNullException(nameof(compilationResult));
			IsTextValidation = true;
			// Error and warning flags are copied once here, so later reads do not consult the
			// compilation result again.
			HasErrors = compilationResult.HasErrors;
			_hasWarnings = compilationResult.HasWarnings;
		}

		internal MacroValidationResults(ValidationResults results)
		{
			FlowchartResults = results ?? throw new ArgumentNullException(nameof(results));
			IsFlowchartValidation = true;
			// A flowchart result counts as failed as soon as Errors is non-empty; warnings alone
			// leave HasErrors false.
			HasErrors = results.Errors.Count != 0;
			_hasWarnings = results.Warnings.Count != 0;
		}

		internal MacroValidationResults(Exception exception, MacroRunnerType macroType)
		{
			// Macro kinds other than Text and Flowchart set neither flag, so ThrowIfError and
			// ToString treat such a result as exception-only.
			switch (macroType)
			{
				case MacroRunnerType.Text:
					IsTextValidation = true;
					break;

				case MacroRunnerType.Flowchart:
					IsFlowchartValidation = true;
					break;
			}

			ResultException = exception ?? throw new ArgumentNullException(nameof(exception));
			// An exception always marks the result as failed, with no warnings.
			HasErrors = true;
		}

		#region properties

		/// <summary>
		/// Определяет, есть ли ошибки при компиляции.
		/// </summary>
		public bool HasErrors { get; private set; }

		/// <summary>
		/// Определяет, есть ли предупреждения при компиляции.
		/// </summary>
		public bool HasWarnings => _hasWarnings;

		/// <summary>
		/// Определяет, является ли результат проверки результатом компиляции.
		/// </summary>
		public bool IsTextValidation { get; private set; }

		/// <summary>
		/// Результат компиляции.
		/// </summary>
		public CompilationResult CompilationResult { get; }

		/// <summary>
		/// Определяет, является ли результат проверки результатом проверки флоучарта.
		/// </summary>
		public bool IsFlowchartValidation { get; }

		/// <summary>
		/// Результат проверки флоучарта.
		/// </summary>
		public ValidationResults FlowchartResults { get; }

		/// <summary>
		/// Результат из-за исключения.
		/// </summary>
		public Exception ResultException { get; private set; }

		#endregion

		#region public methods

		/// <summary>
		/// Проверяет наличие ошибки в результатах проверки. 
		/// </summary>
		public void ThrowIfError()
		{
			// The exception case is checked first, so it gets the compile-error message even
			// though HasErrors is also true for it.
			if (ResultException != null)
			{
				throw new MacroValidationException(Strings.Messages.MacrosCompileError, this);
			}

			if (HasErrors)
			{
				throw new MacroValidationException(Strings.Messages.MacroValidationError, this);
			}
		}

		/// <summary>
		/// Преобразует этот экземпляр в строку.
		/// </summary>
		public override string ToString()
		{
			if (_description == null)
			{
				StringBuilder sb = new StringBuilder();

				// Only one branch runs: a text result lists each compilation element, a flowchart
				// result lists its errors before its warnings.
				if (IsTextValidation)
				{
					if (CompilationResult != null)
					{
						foreach (CompilationResultElement element in CompilationResult)
						{
							sb.AppendLine(MacroCompileException.GetDescription(element));
						}
					}
				}
				else if (IsFlowchartValidation)
				{
					if (FlowchartResults != null)
					{
						foreach (var error in FlowchartResults.Errors)
						{
							sb.AppendLine(FlowchartMacroValidationException.GetDescription(error));
						}

						foreach (var warning in FlowchartResults.Warnings)
						{
							sb.AppendLine(FlowchartMacroValidationException.GetDescription(warning));
						}
					}
				}

				if (ResultException != null)
				{
					sb.AppendLine(ExceptionHelper.ExceptionToString(ResultException));
				}

				_description = sb.ToString();
			}

			return _description;
		}

		#endregion
	}
}
