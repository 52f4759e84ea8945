/*
 * Links a parent to a child composition object with amount, position and unit, and exposes the
 * underlying ComplexHierarchyLink; only Amount is settable.
 */
using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IComplexHierarchyLink
	{
		Guid Guid { get; }
		double Amount { get; set; }
		int Position { get; }
		string Unit { get; }
		ICompositionObject Parent { get; }
		ICompositionObject Child { get; }
		ComplexHierarchyLink Link { get; }
	}
}
