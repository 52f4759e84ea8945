/*
 * Macro formula node for a link path on the current object; evaluation goes straight to the
 * analyzer, which receives the macro context and this node.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Utils;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class CurrentObjectLinkPathCodeBlock : StringPathCodeBlock
	{
		public CurrentObjectLinkPathCodeBlock(in ReadOnlySpan<char> path)
			: base(in path)
		{
		}

		public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
		{
			return analyzer.CalculateCurrentObjectLinkPath(context, this);
		}

		public override string ToString()
		{
			// Fixed label, independent of the stored path.
			return "CurObj->Link";
		}
	}
}
