/*
 * Settings for a control. IControlSettings identifies a control by interface name and context, and
 * optionally by folder GUID. It builds an interface name from a type and loads and saves its
 * internal settings for an owner. IControlSettingsData adds a width and a height.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IControlSettings : ISettingsContainer
	{
		string Interface { get; set; }
		string Context { get; set; }
		Guid FolderGuid { get; set; }
		bool SupportsFolderContext { get; }
		/// <summary>
		/// UseFolderContext is settable on its own, separately from the read-only
		/// SupportsFolderContext.
		/// </summary>
		bool UseFolderContext { get; set; }
		bool IsCopySettings { get; }

		string BuildInterfaceName(Type type);
		Task LoadInternalControlSettingsAsync(ISettingsContainerOwner viewModel, CancellationToken token);
		/// <summary>
		/// Loading is asynchronous while saving is synchronous, though both take a cancellation
		/// token.
		/// </summary>
		void SaveInternalControlSettings(ISettingsContainerOwner viewModel, CancellationToken token);
	}

	public interface IControlSettingsData : ISettingsData
	{
		double Width { get; set; }
		double Height { get; set; }
	}
}
