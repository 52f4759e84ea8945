/*
 * A list of variable view models with a settable OnRemove callback that takes a variable view
 * model.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IVariableCollectionSource : IList<IVariableViewModel>
	{
		Action<IVariableViewModel> OnRemove { get; set; }
	}
}
