using SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IDialogBox
	{
		/// <summary>
		/// Commit applies the dialog's changes, and Close ends it with the given result.
		/// </summary>
		void Commit();

		void Close(DialogResult messageBoxResult);
	}

	public interface IDialogOwnerWindowSource
	{
		/// <summary>
		/// Предназначение: возвращать диалоговое окно или окно, в котором не работает IDialogOwnerViewModel.
		/// </summary>
		/// <returns>Диалоговое окно или окно, в котором не работает IDialogOwnerViewModel.</returns>
		object GetWindow();
	}
}
