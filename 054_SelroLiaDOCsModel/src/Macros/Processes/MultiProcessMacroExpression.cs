/*
 * Validates several process macro expressions in one pass by building a single source text. That
 * text starts with the shared using directives, followed by each expression's class code, numbered
 * 1, 2, 3 in enumeration order. A null sequence returns MacroValidationResults.Empty without
 * building anything.
 */
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	internal sealed class MultiProcessMacroExpression : ProcessMacroExpression
	{
		private MultiProcessMacroExpression(string code)
		{
			SourceCodes.Add(new SourceCode(code));
		}

		public static MacroValidationResults Validate(IEnumerable<ProcessMacroExpression> expressions)
		{
			if (expressions == null)
				return MacroValidationResults.Empty;
			var classId = 0;
			var source = CacheStringBuilder.GetBuilder();
			source.Append(_macroUsings);
			foreach (var expression in expressions)
				source.Append(expression.GetClassCode(++classId));
			using (var sourceCode = new MultiProcessMacroExpression(CacheStringBuilder.GetString(source)))
				return sourceCode.Validate();
		}
	}
}
