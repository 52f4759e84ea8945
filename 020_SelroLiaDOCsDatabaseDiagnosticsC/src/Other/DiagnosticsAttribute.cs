/*
 * Tags an enum field with the Type that GetDiagnostics returns for it; one per field.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Other
{
	using System;

	[AttributeUsage(AttributeTargets.Field)]
	class DiagnosticsAttribute : Attribute
	{
		public Type Target
		{
			get;
			protected set;
		}

		public DiagnosticsAttribute(Type value)
		{
			Target = value;
		}
	}
}
