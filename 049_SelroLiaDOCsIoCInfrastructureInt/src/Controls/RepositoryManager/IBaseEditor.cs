/*
 * Two shapes for editors and list items. An editor holds a view-model object, an edit value and a
 * data context, and each of these is settable. A box item exposes a name, a description and a
 * value, and all three are read-only.
 */
using System.ComponentModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IBaseEditor
	{
		IDataObjectViewModel UIObject { get; set; }
		object EditValue { get; set; }
		object DataContext { get; set; }
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IBoxItemViewModel
	{
		string Name { get; }
		string Description { get; }
		object Value { get; }
	}
}
