/*
 * Declares WCF operations for one-way change notifications and object-part delivery, Begin/End
 * asynchronous export and import of parts, and a request-reply read of import bytes by handle.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data
{
	public interface IApplicationServerCallback
	{
		/// <summary>
		/// One-way: the caller gets no reply and does not wait for this operation to be processed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void Notify(
			int token,
			NotificationType type,
			int referenceId,
			int objectId,
			ChangeType changeType,
			int clientView);

		/// <summary>
		/// AsyncPattern makes this method and EndExportPart one logical operation, and WCF pairs
		/// them by name, so renaming either breaks the pairing.
		/// </summary>
		[OperationContract(AsyncPattern = true)]
		IAsyncResult BeginExportPart(
			ExportPartMessage message,
			AsyncCallback callback,
			object state);

		bool EndExportPart(
			IAsyncResult result);
        
        [OperationContract]
        byte[] ReadImportStream(
            IntPtr handle,
            int count);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginImportPart(
            ImportPartMessage message,
            AsyncCallback callback,
            object state);

        bool EndImportPart(
            IAsyncResult result);

        [OperationContract(IsOneWay = true)]
        void ReceiveObjectsPart(
            Guid requestGuid,
            int index,
            DynamicDataSet part);        
	}
}
