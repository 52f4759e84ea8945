using System;

using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Macros.Analyzers
{
	/// <summary>
	/// Analyzer of a process formula: the paths it names are read on the object the formula is
	/// written for (a procedure, state or branch), or left as text without one.
	/// </summary>
	internal sealed class ProcessFormulaAnalyzer : FormulaAnalyzer
	{
		private ProcessFormulaAnalyzer()
			: base(null, _contexts)
		{
		}

		private ProcessFormulaAnalyzer(ParameterGroup parameterGroup)
			: base(parameterGroup, null, _contexts)
		{
		}

		internal static ProcessFormulaAnalyzer Create(string formula, Type providerType, ReferenceObject contextObject)
		{
			if (providerType == null)
				throw new ArgumentNullException(nameof(providerType));

			return contextObject == null
				? new ProcessFormulaAnalyzer()
				: new ProcessFormulaAnalyzer(contextObject.Reference.ParameterGroup);
		}
	}
}
