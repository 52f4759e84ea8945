/*
 * Looks up view models either for a reference object, by instance or Guid, or for a complex
 * hierarchy link, by instance or link Guid. Each lookup returns an enumerable, so several view
 * models can match.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface ISupportFindViewModels
	{
		IEnumerable<IReferenceObjectViewModel> FindViewModels(ReferenceObject referenceObject);
		IEnumerable<IReferenceObjectViewModel> FindViewModels(Guid referenceObjectGuid);
		IEnumerable<IReferenceObjectViewModel> FindViewModels(ComplexHierarchyLink hierarchyLink);
		IEnumerable<IReferenceObjectViewModel> FindViewModelsByHierarchyLinkId(Guid hierarchyLinkId);
	}
}
