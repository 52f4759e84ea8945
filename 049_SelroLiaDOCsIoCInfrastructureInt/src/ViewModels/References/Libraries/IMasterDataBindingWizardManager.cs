/*
 * Shows a master data binding wizard asynchronously for a selection owner and a ReferenceObject
 * passed as the data exchange rule, and returns a bool.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References.Libraries
{
	public interface IMasterDataBindingWizardManager
	{
		Task<bool> ShowMasterDataBindingWizardAsync(ISupportSelection owner, ReferenceObject dataExchangeRule, CancellationToken cancellationToken);
	}
}
