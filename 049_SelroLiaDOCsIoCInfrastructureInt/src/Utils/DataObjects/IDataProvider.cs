/*
 * Supplies data in one named format for a collection of view models. GetDataPresent checks whether
 * the data is available, and GetData produces it. ICommonDOCsDataObject.Add accepts these
 * providers.
 */
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects
{
	public interface IDataProvider
	{
		string Format { get; }

		bool GetDataPresent(IReadOnlyCollection<IDataObjectViewModel> uiObjects);
		object GetData(IReadOnlyCollection<IDataObjectViewModel> uiObjects);
	}
}
