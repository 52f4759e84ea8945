/*
 * WCF contract with one request-reply operation that returns update download results.
 */
using System.ServiceModel;

namespace SelroLia.DOCs.Data
{
	[ServiceContract(Namespace = "http://SelroLiaDOCsServer")]
	public interface IAutoUpdateService
	{
		[OperationContract]
		UpdateDownloadResultMessage DownloadUpdate(UpdateDownloadRequestMessage request);
	}
}
