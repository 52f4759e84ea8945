/*
 * Macro formula node for a link path on an object produced by another formula node: that inner
 * node is evaluated first, and its result goes to the analyzer together with this node.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Utils;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed partial class ObjectLinkPathCodeBlock : StringPathCodeBlock
	{
		private readonly CodeBlock _objectCodeBlock;

		public ObjectLinkPathCodeBlock(CodeBlock objectCodeBlock, in ReadOnlySpan<char> path)
			: base (in path)
		{
			// A null inner node is rejected here, so Calculate can call it without a check.
			_objectCodeBlock = objectCodeBlock ?? throw new ArgumentNullException(nameof(objectCodeBlock));
		}

		public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
		{
			object obj = _objectCodeBlock.Calculate(context, analyzer);

			return analyzer.CalculateObjectLinkPath(obj, this);
		}

		public override string ToString()
		{
			return $"{_objectCodeBlock}->Link";
		}
	}
}
