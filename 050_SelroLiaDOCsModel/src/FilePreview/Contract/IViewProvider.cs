/*
 * Declares the duplex, session-required WCF contract of the file preview host. A client must
 * supply an IViewProviderCallback instance, through which the host calls
 * BackwardExchangePluginData during the session. Most operations address a control by an Int32 id.
 * SetControlSize is one-way, so the caller neither waits for it nor receives faults from it; every
 * other operation declares FaultData.
 */
using System;
using System.ServiceModel;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	[ServiceContract(Namespace = "http://SelroLiaDOCsFilePreviewProvider", CallbackContract = typeof(IViewProviderCallback), SessionMode = SessionMode.Required)]
	public interface IViewProvider
	{
		[FaultContract(typeof(FaultData))]
		[OperationContract]
		IntPtr ShowFile(Int32 id, ShowFileContext context);

		[OperationContract(IsOneWay = true)]
		void SetControlSize(Int32 id, Int32 width, Int32 height);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		byte[] ExchangePluginData(string pluginModuleName, string pluginClassName, Int32 controlId, byte[] data);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		byte[] GenerateReport(string moduleName, string className, byte[] context);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		Int32 GetImagePageCount(Int32 id, string filePath);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		byte[] GetPreviewImage(Int32 id, string filePath, int pageIndex);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		Boolean IsInstalledPreviewProgram(Int32 id, string extension, bool isAnyCPUMode);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		string GetCadServiceAddress();

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		bool IsSupportSaving(int id);

		[FaultContract(typeof(FaultData))]
		[OperationContract]
		bool SaveAs(int id, string filePath);
	}

	public interface IViewProviderCallback
	{
		[FaultContract(typeof(FaultData))]
		[OperationContract]
		byte[] BackwardExchangePluginData(string pluginModuleName, string pluginClassName, byte[] data);
	}
}
