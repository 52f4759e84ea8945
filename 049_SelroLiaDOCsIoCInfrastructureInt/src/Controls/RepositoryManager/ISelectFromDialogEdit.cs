/*
 * Dialog editor that seeds itself from a value and returns a bool from doing so. It also gives
 * back a result value and its view type.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface ISelectFromDialogEdit : ISupportDialog
	{
		object GetResultValue();
		bool InitializeValue(object value);
		Type GetViewType();
	}
}
