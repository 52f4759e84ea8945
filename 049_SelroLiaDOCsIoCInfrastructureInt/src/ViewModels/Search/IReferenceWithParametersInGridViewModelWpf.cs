/*
 * Attaches a PropertyChangedEventArgs handler to a reference-with-parameters view model that
 * raises property change notifications.
 */
using System;
using System.ComponentModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IReferenceWithParametersInGridViewModelWpf
	{
		void AddHandler(INotifyPropertyChanged referenceWithParametersViewModel, System.EventHandler<PropertyChangedEventArgs> handler);
	}
}
