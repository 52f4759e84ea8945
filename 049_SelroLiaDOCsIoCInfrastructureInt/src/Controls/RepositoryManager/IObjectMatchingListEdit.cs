/*
 * Editor view that exposes its value, its repository item, its name and its data context, all
 * read-only. Its value changes only through SetEditValue.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References.Files;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IObjectMatchingListEdit
	{
		object EditValue { get; }
		IRepositoryItem Properties { get; }
		string Name { get; }
		object DataContext { get; }

		void SetEditValue(object editValue);
	}
}
