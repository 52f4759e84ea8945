using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Attributes
{
	/// <summary>
	/// Marks a dialog property whose change changes the dialog's layout.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class AffectsLayoutAttribute : Attribute
	{
	}
}
