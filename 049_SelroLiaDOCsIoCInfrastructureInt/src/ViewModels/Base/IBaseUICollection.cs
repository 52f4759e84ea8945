/*
 * Bindable list of view models tied to a data source and an owning object. It is a typed,
 * change-notifying IList with typed add, reset, remove and index lookup. It also has a bindings
 * reset and a way to lock and unlock ListChanged events.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IBaseUICollection : ITypedList, IList, INotifyCollectionChanged
	{
		IDataSourceViewModel DataSourceViewModel { get; }
		IDataObjectViewModel Owner { get; }

		void Add(IDataObjectViewModel item);
		void Reset(IDataObjectViewModel item);
		bool Remove(IDataObjectViewModel item);
		int IndexOf(IDataObjectViewModel item);

		void ResetBindings();

		void LockListChangedEvents();
		void UnlockListChangedEvents();

		event ListChangedEventHandler ListChanged;
	}
}
