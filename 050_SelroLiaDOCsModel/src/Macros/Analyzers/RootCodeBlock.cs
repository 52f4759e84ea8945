/*
 * Top of every tree returned by FormulaAnalyzer.Parse. It evaluates the inner block and passes the
 * result through MacroManager.ConvertProxyValue.
 */
using SelroLia.DOCs.Model.Internal.Macros;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class RootCodeBlock : InnerCodeBlock
	{
		public RootCodeBlock(CodeBlock codeBlock)
			: base(codeBlock)
		{
		}

		public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
		{
			return MacroManager.ConvertProxyValue(Inner.Calculate(context, analyzer));
		}

	}
}
