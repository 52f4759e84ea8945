/*
 * Converts its inner block's value to text for the formula ToString call, with an optional format
 * string taken from ToString("format").
 */
using System;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class ToStringCodeBlock : InnerCodeBlock
	{
		public ToStringCodeBlock(CodeBlock codeBlock)
			: base(codeBlock)
		{
		}

		public ToStringCodeBlock(CodeBlock codeBlock, string format)
			: base(codeBlock)
		{
			Format = format;
		}

		public string Format
		{
			get;
		}

		public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
		{
			object value = Inner.Calculate(context, analyzer);
			// The format applies only to IFormattable values, with a null provider, so
			// current-culture rules apply. Other values use plain ToString, and null becomes an
			// empty string.
			if (Format is not null && value is IFormattable formattable)
				return formattable.ToString(Format, null);

			return value?.ToString() ?? string.Empty;
		}

		public override string ToString()
		{
			return string.Format("'{0}':ToString", Inner);
		}
	
	}
}
