/*
 * Data provider proxy that is set up for a single Reference, with no other options.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

public interface IReferenceObjectFromLinkDataListDataProviderProxy : ICommonDataProviderProxy
{
	void Initialize(Reference reference);
}
