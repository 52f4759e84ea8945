/*
 * Marks an assembly and a class in it so the diagnostics setup action can find them by reflection.
 */
using System;

namespace SelroLia.DOCs.ServerSetup.Actions.Diagnostics
{
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
	public sealed class DiagnosticsServiceAttribute : Attribute
	{
		public DiagnosticsServiceAttribute() : base() { }
    }
}
