/*
 * Data object view model for a configuration Variable. The Variable is read-only, and the Value is
 * settable and of any type.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IVariableViewModel : IDataObjectViewModel
	{
		Variable Variable { get; }
		object Value { get; set; }
	}
}
