/*
 * Declares the session-required WCF contract of a CAD service. Open, OpenPart and OpenLink return
 * a CadDocument, and the caller passes that document back to later operations in the same session.
 * Every operation lists FaultData as its fault contract. Every operation wraps its output in
 * RequestResult, using the generic form when it carries a value.
 */
using System.ServiceModel;
using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	/// <summary>
	/// SessionMode.Required makes the contract reject bindings without sessions. The namespace must
	/// match the service's contract namespace, or messages are not dispatched.
	/// </summary>
	[ServiceContract(Namespace = "http://SelroLiaDOCsFilePreviewProvider", SessionMode = SessionMode.Required)]
	public interface ICADService
	{
		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<CadDocument> Open(string path, bool readOnly, object context);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult Close(CadDocument document, bool save);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<string> Export(CadDocument document, ExportContext context);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult Regenerate(CadDocument document);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<VariableCollection> GetVariables(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<VariableCollection> SaveVariables(CadDocument document, string ownerId, VariableCollection variables);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<FragmentCollection> GetFragments2D(CadDocument document);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<FragmentCollection> GetFragments3D(CadDocument document);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<ConnectorCollection> GetConnectors2D(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<ConnectorCollection> GetConnectors3D(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<LCSCollection> GetLCSs(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<Fragment3D> InsertFragment3D(CadDocument targetDocument, string targetLCSName, string fragmentPath, string fragmentLCSName, bool byConnector, bool embedded);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult SaveInNomenclature(CadDocument document, bool recursive);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<CadDocument> OpenPart(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<CadDocument> OpenLink(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<double?> GetRealProperty(CadDocument document, string ownerId, string propertyName);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<string> GetTextProperty(CadDocument document, string ownerId, string propertyName);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<PropertyCollection> GetProperties(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<double> Compare(CadDocument document, string ownerId, string ownerLcs, string filePath, string fileLcs);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<string> OpenLibrary(string fullPath);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<string> CloseLibrary(string fullPath);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult SetIntegrationRule(string integrationRule);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<bool> IsCorrect(CadDocument document, string ownerId);

		[OperationContract]
		[FaultContract(typeof(FaultData))]
		RequestResult<PageInfo[]> GetPagesInfo(CadDocument document, int[] types = null);
	}
}
