/*
 * Outcome of an object property dialog: a success flag and the data object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;

public interface IObjectPropertyDialogResult
{
	bool Success { get; }

	IDataObjectViewModel Object { get; }
}
