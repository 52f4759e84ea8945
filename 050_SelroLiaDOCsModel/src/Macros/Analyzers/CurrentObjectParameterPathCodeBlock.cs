/*
 * Macro formula node for a parameter path on the current object, optionally chained after an
 * earlier path block; the analyzer evaluates it from the macro context and this node.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Utils;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class CurrentObjectParameterPathCodeBlock : StringPathCodeBlock
	{
		public CurrentObjectParameterPathCodeBlock(in ReadOnlySpan<char> path)
			: base(in path)
		{
		}

		/// <summary>
		/// Variant that hands an earlier path block to the base constructor along with the path.
		/// </summary>
		public CurrentObjectParameterPathCodeBlock(StringPathCodeBlock previous, in ReadOnlySpan<char> path)
			: base(previous, in path)
		{
		}

		public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
		{
			return analyzer.CalculateCurrentObjectParameterPath(context, this);
		}

		public override string ToString()
		{
			return "CurObj->Par";
		}
	}
}
