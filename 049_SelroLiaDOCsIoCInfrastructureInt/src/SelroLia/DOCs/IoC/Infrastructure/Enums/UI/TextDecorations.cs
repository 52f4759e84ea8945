/*
 * Combinable text decorations, for example Underline | Strikethrough = 3.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	[Flags]
	public enum TextDecorations
	{
		None = 0,
		Underline = 1,
		Strikethrough = 2,
		OverLine = 4,
		Baseline = 8
	}
}
