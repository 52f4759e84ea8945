/*
 * Holds the outcome of removing complex hierarchy links: the links that changed and the view
 * models involved, both settable.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface IRemoveComplexHierarchyLinksResult
	{
		List<ComplexHierarchyLink> ChangedLinks { get; set; }
		IReferenceObjectViewModel[] ViewModels { get; set; }
	}
}
