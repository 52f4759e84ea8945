/*
 * Image column contract that reports a property type and turns an edit value and its data object
 * view model into a display value.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
	public interface IImageColumnViewModelWpf
	{
		Type PropertyType { get; }

		IDisplayValue GetVisibleValue(object editValue, IDataObjectViewModel component);
	}
}
