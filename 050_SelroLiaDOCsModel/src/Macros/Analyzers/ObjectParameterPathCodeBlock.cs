/*
 * Macro formula node for a parameter path on an object produced by another formula node,
 * optionally chained after an earlier path block; evaluation runs the inner node, then hands its
 * result and this node to the analyzer.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Utils;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed partial class ObjectParameterPathCodeBlock : StringPathCodeBlock
	{
		private readonly CodeBlock _objectCodeBlock;

		public ObjectParameterPathCodeBlock(CodeBlock objectCodeBlock, in ReadOnlySpan<char> path)
			: base (in path)
		{
			_objectCodeBlock = objectCodeBlock ?? throw new ArgumentNullException(nameof(objectCodeBlock));
		}

		public ObjectParameterPathCodeBlock(CodeBlock objectCodeBlock, StringPathCodeBlock previous, in ReadOnlySpan<char> path)
			: base (previous, in path)
		{
			_objectCodeBlock = objectCodeBlock ?? throw new ArgumentNullException(nameof(objectCodeBlock));
		}

		public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
		{
			object obj = _objectCodeBlock.Calculate(context, analyzer);

			return analyzer.CalculateObjectParameterPath(obj, this);
		}

		public override string ToString()
		{
			// The text nests the inner node's own text, so an inner node printing X gives X->Par.
			return $"{_objectCodeBlock}->Par";
		}
	}
}
