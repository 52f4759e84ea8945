/*
 * Data provider proxy that is set up for one Reference; includeOtherReferences defaults to false.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

public interface IReferenceObjectDataDataProviderProxy : ICommonDataProviderProxy
{
	void Initialize(Reference reference, bool includeOtherReferences = false);
}
