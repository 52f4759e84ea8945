/*
 * Declares the receiving side of the file preview service as abstract ValueTask methods for an
 * implementation to fill in, each carrying the same AttachedTo name as its FilePreviewClient
 * counterpart. Unlike the client, every method requires a ServerCallContext and has no blocking
 * variant. The one path from this side back to the caller is BackwardExchangePluginData. That
 * property stays null until SetupBackwardExchangePluginData supplies a writer, so an
 * implementation must not use it before then.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Server;

using SelroLia.DOCs.Model.FilePreview.Contract.Models;

#pragma warning disable 1591

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	/// <summary>
	/// Apart from BackwardExchangePluginData, this class holds no state; everything else is left to
	/// ServiceServer and the implementing subclass.
	/// </summary>
	public abstract class FilePreviewServer : ServiceServer
	{
		/// <summary>
		/// Must equal FilePreviewClient.Info. PerSession mode keeps one instance for the owner's
		/// session, so the previews shown by id stay for its later calls.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Model.FilePreview.Contract", "FilePreview", InstanceMode.PerSession);

		[AttachedTo("ShowFile")]
		public abstract ValueTask<IntPtr> ShowFile(int id, ShowFileContext fileContext, ServerCallContext context);

		[AttachedTo("SetControlSize")]
		public abstract ValueTask SetControlSize(int id, int width, int height, ServerCallContext context);

		[AttachedTo("ExchangePluginData")]
		public abstract ValueTask<byte[]> ExchangePluginData(string pluginModuleName, string pluginClassName, int controlId, byte[] data, ServerCallContext context);

		/// <summary>
		/// The two attributes hide this method from IntelliSense and designers. A null writer
		/// throws ArgumentNullException, and a second call replaces the earlier writer.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public void SetupBackwardExchangePluginData(FeedbackWriter<ExchangePluginData, byte[]> notify) => BackwardExchangePluginData = notify ?? throw new ArgumentNullException(nameof(notify));

		/// <summary>
		/// Because the setter is private, only the setup method assigns it. Its type arguments
		/// match those of the client's BackwardExchangePluginData event.
		/// </summary>
		public FeedbackWriter<ExchangePluginData, byte[]> BackwardExchangePluginData { get; private set; }

		[AttachedTo("GenerateReport")]
		public abstract ValueTask<byte[]> GenerateReport(string moduleName, string className, byte[] data, ServerCallContext context);

		[AttachedTo("GetImagePageCount")]
		public abstract ValueTask<int> GetImagePageCount(int id, string filePath, ServerCallContext context);

		[AttachedTo("GetPreviewImage")]
		public abstract ValueTask<byte[]> GetPreviewImage(int id, string filePath, int pageIndex, ServerCallContext context);

		[AttachedTo("IsInstalledPreviewProgram")]
		public abstract ValueTask<bool> IsInstalledPreviewProgram(int id, string extension, bool isAnyCPUMode, ServerCallContext context);

		[AttachedTo("GetCadServiceAddress")]
		public abstract ValueTask<string> GetCadServiceAddress(int communication, int dataSerializer, ServerCallContext context);

		[AttachedTo("GetTechnologyCadExchangeServiceAddress")]
		public abstract ValueTask<string> GetTechnologyCadExchangeServiceAddress(int communication, int dataSerializer, string assemblyPath, string assemblyName, ServerCallContext context);

		[AttachedTo("IsSupportSaving")]
		public abstract ValueTask<bool> IsSupportSaving(int id, ServerCallContext context);

		[AttachedTo("SaveAs")]
		public abstract ValueTask<bool> SaveAs(int id, string filePath, ServerCallContext context);

		[AttachedTo("CloseFilePreviews")]
		public abstract ValueTask CloseFilePreviews(string file, ServerCallContext context);

		[AttachedTo("IsDocumentChanged")]
		public abstract ValueTask<bool> IsDocumentChanged(int id, ServerCallContext context);

		[AttachedTo("SaveChanges")]
		public abstract ValueTask SaveChanges(int id, ServerCallContext context);

		[AttachedTo("GetFilePreviewInformation")]
		public abstract ValueTask<string> GetFilePreviewInformation(int id, ServerCallContext context);

		[AttachedTo("Print")]
		public abstract ValueTask Print(int id, ServerCallContext context);

		[AttachedTo("ExecuteDocumentRequest")]
		public abstract ValueTask<Tuple<bool, string>> ExecuteDocumentRequest(int id, QueryFilePreview.FilePreviewRequest request, ServerCallContext context);
	}
}
