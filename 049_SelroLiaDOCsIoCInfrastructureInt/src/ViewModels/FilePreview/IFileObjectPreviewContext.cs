/*
 * File preview context that is also disposable, tracks editing state and supports dynamic preview.
 * Initialize ties it to a FileObject, and it carries linked object and reference ids, a linked
 * object Guid, a hierarchy link Guid, parameter and configuration strings and a CAD window type.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.FilePreview
{
	public interface IFileObjectPreviewContext : IFilePreviewContext, System.IDisposable, IFileObjectEditingState, ISupportDynamicPreviewContext
	{
		bool ShowToolsButtons { get; set; }

		string Parameters { get; set; }

		int LinkedObjectId { get; set; }

		int LinkedReferenceId { get; set; }

		System.Guid HierarchyLink { get; set; }

		bool AsyncModeSupported { get; set; }

		System.Guid LinkedObjectGuid { get; set; }

		string ConfigurationSettings { get; set; }

		void Initialize(FileObject file);
		SelroLiaCadWindowType SelroLiaCadWindowType { get; set; }
	}
}
