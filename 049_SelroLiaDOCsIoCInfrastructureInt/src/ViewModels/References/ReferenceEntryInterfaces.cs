// View-model interfaces of the references' views that the other view-model interfaces use:
// written from those interfaces (members only as they use them).

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	/// <summary>
	/// View model of an entry of a reference's view (an object or a folder).
	/// </summary>
	public interface IReferenceEntryViewModel
	{
	}

	/// <summary>
	/// View model of a catalog entry (a folder of a reference's catalog).
	/// </summary>
	public interface ICatalogEntryViewModel
	{
	}

	/// <summary>
	/// Collection of reference objects shown by a view.
	/// </summary>
	public interface IReferenceObjectUICollection
	{
	}

	/// <summary>
	/// Owner of reference object hyperlinks (opens the object a link points at).
	/// </summary>
	public interface ISupportReferenceObjectHyperlink
	{
	}

	/// <summary>
	/// Settings a reference's grid or tree view starts with.
	/// </summary>
	public interface IInitialSettings
	{
	}

	/// <summary>
	/// View model of a search term on reference objects.
	/// </summary>
	public interface IReferenceObjectTermViewModel
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	/// <summary>
	/// A view model that shows a progress indicator while it runs actions that may open dialogs.
	/// </summary>
	public interface ISupportProgressIndicatorWithDialogs : ISupportProgressIndicator
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
	/// <summary>
	/// A view model that can be reset and reloaded.
	/// </summary>
	public interface ISupportResetAndReload
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	/// <summary>
	/// View model of a group of search terms.
	/// </summary>
	public interface IFilterGroupViewModel
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
	/// <summary>
	/// A view model whose settings a customization repository keeps.
	/// </summary>
	public interface IViewModelWithSettings
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs
{
	/// <summary>
	/// An item of a dialog's header.
	/// </summary>
	public interface IHeaderItem
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands
{
	/// <summary>
	/// Saved settings of a command's link on a bar.
	/// </summary>
	public interface ICommandLinkSettings
	{
	}

	/// <summary>
	/// Saved settings of a command manager.
	/// </summary>
	public interface ICommandManagerSettingsDataBase
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces
{
	/// <summary>
	/// A value as a control displays it.
	/// </summary>
	public interface IDisplayValue
	{
	}
}
