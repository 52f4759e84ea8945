/*
 * Compiles the stored C# macro source on each call and runs its Calculate method against a context
 * that wraps one variable-data parameter, returning the string result. The context is built once
 * in the constructor and reused by every call.
 */
using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Macros;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters
{
	public class VariableDataTechnologicalParametersMacro : IParameterMacro, IDisposable
	{
		private string _sourceCode;
		private readonly MacroContext _macroContext;

		public VariableDataTechnologicalParametersMacro(VariableDataParametersReferenceObject variableDataParameter, string sourceCode)
		{
			_sourceCode = sourceCode;

			_macroContext = new MacroContext(variableDataParameter);
		}

		public string Calculate()
		{
			var dynamicMacro = new DynamicMacro
			{
				DebugMode = true,
				UseCurrentDomain = true
			};

			// A null or empty source is replaced by a template text, and the replacement stays in
			// the field for later calls.
			if (string.IsNullOrEmpty(_sourceCode))
				_sourceCode = Texts.CounterSelectionRuleTemplate;
			dynamicMacro.SourceCodes.Add(new SourceCode(_sourceCode));

			var compilationResult = dynamicMacro.Compile();

			// Compilation errors throw with the full result attached, so Run is only reached after
			// a clean build.
			if (compilationResult.HasErrors)
			{
				throw new MacroCompileException(Texts.CompilationFailedText, compilationResult);
			}

			// A null result passes the cast, but any non-string result throws
			// InvalidCastException.
			return (string)dynamicMacro.Run(_macroContext, "Calculate");
		}

		public void ReplaceExpression(string expression, string defaultValue)
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases nothing here; subclasses can override it to add cleanup.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
