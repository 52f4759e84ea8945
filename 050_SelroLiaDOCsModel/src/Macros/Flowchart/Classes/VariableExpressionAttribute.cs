/*
 * Marker attribute for properties only; it carries no data.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	[AttributeUsage(AttributeTargets.Property)]
	public class VariableExpressionAttribute : Attribute
	{
		public VariableExpressionAttribute()
		{
		}
	}
}
