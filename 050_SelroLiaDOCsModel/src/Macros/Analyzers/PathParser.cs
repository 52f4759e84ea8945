/*
 * Walks a code block tree and runs an action on blocks of a given type. Parse uses this to bind
 * each StringPathCodeBlock's text to a ReferencePath in a parameter group; blocks whose text does
 * not parse stay unbound.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal static class PathParser
	{
		public static void Parse(CodeBlock codeBlock, ParameterGroup group, IFormulaContext context)
        {
			Process(codeBlock, (StringPathCodeBlock pathCodeBlock) =>
			{
				if (ReferencePath.TryParse(pathCodeBlock.StringPath, group, out ReferencePath path))
					pathCodeBlock.SetPath(path, context);
			});
		}

		public static void Process<TCodeBlock>(CodeBlock codeBlock, Action<TCodeBlock> pathCodeBlockAction)
			where TCodeBlock : CodeBlock
		{
			switch (codeBlock)
			{
				// Inner blocks are matched first, so a block that is both inner and of type
				// TCodeBlock is descended into, not acted on. Operator and conditional blocks
				// visit all their branches, and blocks of any other kind are ignored.
				case InnerCodeBlock innerCodeBlock:
					Process(innerCodeBlock.Inner, pathCodeBlockAction);
					break;
				case TCodeBlock pathCodeBlock:
					pathCodeBlockAction(pathCodeBlock);
					break;
				case OperatorCodeBlock operatorCodeBlock:
					Process(operatorCodeBlock.Left, pathCodeBlockAction);
					Process(operatorCodeBlock.Right, pathCodeBlockAction);
					break;
				case IfOperatorCodeBlock ifCodeBlock:
					Process(ifCodeBlock.Condition, pathCodeBlockAction);
					Process(ifCodeBlock.Yes, pathCodeBlockAction);
					Process(ifCodeBlock.No, pathCodeBlockAction);
					break;
			}
		}

	}
}
