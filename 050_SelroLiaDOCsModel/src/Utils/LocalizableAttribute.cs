using System;

namespace SelroLia.DOCs.Common.Utilities
{
	/// <summary>
	/// Marks a member whose returned text is localized (taken from the resource strings of the current culture).
	/// </summary>
	[AttributeUsage( AttributeTargets.Method | AttributeTargets.Property, Inherited = false )]
	public sealed class LocalizableAttribute : Attribute
	{
	}
}
