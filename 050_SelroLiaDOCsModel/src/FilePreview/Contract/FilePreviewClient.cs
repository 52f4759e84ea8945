/*
 * Declares the caller's side of the file preview service: for each operation there is an abstract
 * ValueTask method that a concrete client must implement, plus a virtual blocking twin. The twin
 * hands the async method and the same arguments, in the same order, to TaskSyncCall.Execute. Both
 * members of a pair carry one AttachedTo name, and the matching abstract method in
 * FilePreviewServer carries that name too. Data can also flow the other way: a plugin exchange
 * started by the service reaches this side through the BackwardExchangePluginData event, which a
 * subclass raises.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

using SelroLia.DOCs.Model.FilePreview.Contract.Models;

#pragma warning disable 1591

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	/// <summary>
	/// Abstract, with only a protected constructor, so instances come from subclasses that supply
	/// every Async method.
	/// </summary>
	public abstract class FilePreviewClient : ServiceClient
	{
		/// <summary>
		/// Same contract name, service name and PerSession mode as FilePreviewServer.Info; the two
		/// values are identical, so change them together.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Model.FilePreview.Contract", "FilePreview", InstanceMode.PerSession);

		/// <summary>
		/// The context parameter defaults to null in every client method, so callers may leave it
		/// out; the server's methods take their context with no default.
		/// </summary>
		[AttachedTo("ShowFile")]
		public abstract ValueTask<IntPtr> ShowFileAsync(int id, ShowFileContext fileContext, ClientCallContext context = null);
		/// <summary>
		/// The blocking variants are virtual, so a subclass may replace one with its own path
		/// instead of going through TaskSyncCall.
		/// </summary>
		[AttachedTo("ShowFile")]
		public virtual IntPtr ShowFile(int id, ShowFileContext fileContext, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(ShowFileAsync, id, fileContext, context);
		}

		[AttachedTo("SetControlSize")]
		public abstract ValueTask SetControlSizeAsync(int id, int width, int height, ClientCallContext context = null);
		[AttachedTo("SetControlSize")]
		public virtual void SetControlSize(int id, int width, int height, ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SetControlSizeAsync, id, width, height, context);
		}

		[AttachedTo("ExchangePluginData")]
		public abstract ValueTask<byte[]> ExchangePluginDataAsync(string pluginModuleName, string pluginClassName, int controlId, byte[] data, ClientCallContext context = null);
		[AttachedTo("ExchangePluginData")]
		public virtual byte[] ExchangePluginData(string pluginModuleName, string pluginClassName, int controlId, byte[] data, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(ExchangePluginDataAsync, pluginModuleName, pluginClassName, controlId, data, context);
		}

		/// <summary>
		/// Passes a service-initiated plugin exchange to the event's subscribers. With no
		/// subscriber, the null-conditional call yields null, and ?? default returns
		/// default(ValueTask&lt;byte[]&gt;), which is a completed task whose result is null, so
		/// callers awaiting it get null rather than an exception. With several subscribers, only
		/// the last one's result comes back, as with any multicast delegate that returns a value.
		/// </summary>
		protected ValueTask<byte[]> RaiseBackwardExchangePluginData(ExchangePluginData data) => BackwardExchangePluginData?.Invoke(this, data) ?? default;

		/// <summary>
		/// Pairs with FilePreviewServer.BackwardExchangePluginData, which uses the same
		/// ExchangePluginData and byte[] type arguments; each handler receives this client as the
		/// sender.
		/// </summary>
		public event TaskEventHandler<ExchangePluginData, byte[]> BackwardExchangePluginData;

		[AttachedTo("GenerateReport")]
		public abstract ValueTask<byte[]> GenerateReportAsync(string moduleName, string className, byte[] data, ClientCallContext context = null);
		[AttachedTo("GenerateReport")]
		public virtual byte[] GenerateReport(string moduleName, string className, byte[] data, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GenerateReportAsync, moduleName, className, data, context);
		}

		[AttachedTo("GetImagePageCount")]
		public abstract ValueTask<int> GetImagePageCountAsync(int id, string filePath, ClientCallContext context = null);
		[AttachedTo("GetImagePageCount")]
		public virtual int GetImagePageCount(int id, string filePath, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetImagePageCountAsync, id, filePath, context);
		}

		[AttachedTo("GetPreviewImage")]
		public abstract ValueTask<byte[]> GetPreviewImageAsync(int id, string filePath, int pageIndex, ClientCallContext context = null);
		[AttachedTo("GetPreviewImage")]
		public virtual byte[] GetPreviewImage(int id, string filePath, int pageIndex, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetPreviewImageAsync, id, filePath, pageIndex, context);
		}

		[AttachedTo("IsInstalledPreviewProgram")]
		public abstract ValueTask<bool> IsInstalledPreviewProgramAsync(int id, string extension, bool isAnyCPUMode, ClientCallContext context = null);
		[AttachedTo("IsInstalledPreviewProgram")]
		public virtual bool IsInstalledPreviewProgram(int id, string extension, bool isAnyCPUMode, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(IsInstalledPreviewProgramAsync, id, extension, isAnyCPUMode, context);
		}

		/// <summary>
		/// Unlike the preview calls, the two service address methods take no preview id;
		/// communication and dataSerializer travel as plain ints.
		/// </summary>
		[AttachedTo("GetCadServiceAddress")]
		public abstract ValueTask<string> GetCadServiceAddressAsync(int communication, int dataSerializer, ClientCallContext context = null);
		[AttachedTo("GetCadServiceAddress")]
		public virtual string GetCadServiceAddress(int communication, int dataSerializer, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadServiceAddressAsync, communication, dataSerializer, context);
		}

		[AttachedTo("GetTechnologyCadExchangeServiceAddress")]
		public abstract ValueTask<string> GetTechnologyCadExchangeServiceAddressAsync(int communication, int dataSerializer, string assemblyPath, string assemblyName, ClientCallContext context = null);
		[AttachedTo("GetTechnologyCadExchangeServiceAddress")]
		public virtual string GetTechnologyCadExchangeServiceAddress(int communication, int dataSerializer, string assemblyPath, string assemblyName, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetTechnologyCadExchangeServiceAddressAsync, communication, dataSerializer, assemblyPath, assemblyName, context);
		}

		[AttachedTo("IsSupportSaving")]
		public abstract ValueTask<bool> IsSupportSavingAsync(int id, ClientCallContext context = null);
		[AttachedTo("IsSupportSaving")]
		public virtual bool IsSupportSaving(int id, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(IsSupportSavingAsync, id, context);
		}

		[AttachedTo("SaveAs")]
		public abstract ValueTask<bool> SaveAsAsync(int id, string filePath, ClientCallContext context = null);
		[AttachedTo("SaveAs")]
		public virtual bool SaveAs(int id, string filePath, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(SaveAsAsync, id, filePath, context);
		}

		/// <summary>
		/// Keyed by a file string rather than by the int id that the other preview calls, such as
		/// ShowFile, SaveAs and Print, use.
		/// </summary>
		[AttachedTo("CloseFilePreviews")]
		public abstract ValueTask CloseFilePreviewsAsync(string file, ClientCallContext context = null);
		[AttachedTo("CloseFilePreviews")]
		public virtual void CloseFilePreviews(string file, ClientCallContext context = null)
		{
			TaskSyncCall.Execute(CloseFilePreviewsAsync, file, context);
		}

		[AttachedTo("IsDocumentChanged")]
		public abstract ValueTask<bool> IsDocumentChangedAsync(int id, ClientCallContext context = null);
		[AttachedTo("IsDocumentChanged")]
		public virtual bool IsDocumentChanged(int id, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(IsDocumentChangedAsync, id, context);
		}

		[AttachedTo("SaveChanges")]
		public abstract ValueTask SaveChangesAsync(int id, ClientCallContext context = null);
		[AttachedTo("SaveChanges")]
		public virtual void SaveChanges(int id, ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SaveChangesAsync, id, context);
		}

		[AttachedTo("GetFilePreviewInformation")]
		public abstract ValueTask<string> GetFilePreviewInformationAsync(int id, ClientCallContext context = null);
		[AttachedTo("GetFilePreviewInformation")]
		public virtual string GetFilePreviewInformation(int id, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetFilePreviewInformationAsync, id, context);
		}

		[AttachedTo("Print")]
		public abstract ValueTask PrintAsync(int id, ClientCallContext context = null);
		[AttachedTo("Print")]
		public virtual void Print(int id, ClientCallContext context = null)
		{
			TaskSyncCall.Execute(PrintAsync, id, context);
		}

		[AttachedTo("ExecuteDocumentRequest")]
		public abstract ValueTask<Tuple<bool, string>> ExecuteDocumentRequestAsync(int id, QueryFilePreview.FilePreviewRequest request, ClientCallContext context = null);
		[AttachedTo("ExecuteDocumentRequest")]
		public virtual Tuple<bool, string> ExecuteDocumentRequest(int id, QueryFilePreview.FilePreviewRequest request, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(ExecuteDocumentRequestAsync, id, request, context);
		}

		/// <summary>
		/// Settings go straight to ServiceClient; apart from the event, this class adds no state of
		/// its own.
		/// </summary>
		protected FilePreviewClient(ClientSettings settings) : base(settings) { }
	}
}
