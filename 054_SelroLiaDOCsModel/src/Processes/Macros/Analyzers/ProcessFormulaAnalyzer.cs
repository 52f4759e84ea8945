using System;

using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Macros.Analyzers
{
	/// <summary>
	/// Gives the analyzer of a process formula: the paths it names are read on the object the
	/// formula is written for (a procedure, state or branch), or left as text without one.
	/// </summary>
	internal static class ProcessFormulaAnalyzer
	{
		internal static FormulaAnalyzer Create(string formula, Type providerType, ReferenceObject contextObject)
		{
			if (providerType == null)
				throw new ArgumentNullException(nameof(providerType));

			return contextObject == null
				? FormulaAnalyzer.Create()
				: FormulaAnalyzer.Create(contextObject.Reference.ParameterGroup);
		}
	}
}
