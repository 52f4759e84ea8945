/*
 * Describes a CAD contract as an abstract client class. Each operation appears twice: as an
 * abstract method returning a ValueTask that a subclass must supply, and as a virtual synchronous
 * method that hands that abstract method and its own arguments to TaskSyncCall.Execute. Both forms
 * of an operation carry the same AttachedTo name. Every method ends with an optional
 * ClientCallContext that defaults to null and is passed on unchanged. The static Info property
 * describes the service by this namespace string, the name "CAD", a per-session instance mode and
 * buffered transfer.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	/// <summary>
	/// The class declares no fields, so any state lives in ServiceClient or in a subclass. Adding
	/// an operation means adding an abstract async method, a matching synchronous wrapper, and the
	/// same AttachedTo name on both.
	/// </summary>
	public abstract class CADClient : ServiceClient
	{
		/// <summary>
		/// The abstract members carry no behaviour of their own. The subclass decides how each call
		/// is carried out and what its result holds.
		/// </summary>
		[AttachedTo("Open")]
		public abstract ValueTask<CadDocumentRequestResult> OpenAsync(string path, bool readOnly, byte[] byteContext, ClientCallContext context = null);

		/// <summary>
		/// Identifies the document by a Guid instead of a path, yet returns the same
		/// CadDocumentRequestResult type as Open. Code reading the result can handle both opening
		/// routes the same way.
		/// </summary>
		[AttachedTo("OpenVirtual")]
		public abstract ValueTask<CadDocumentRequestResult> OpenVirtualAsync(System.Guid referenceObjectGuid, bool readOnly, byte[] byteContext, ClientCallContext context = null);

		/// <summary>
		/// Returns a plain RequestResult with no payload. The save flag is the only switch between
		/// closing with and without saving.
		/// </summary>
		[AttachedTo("Close")]
		public abstract ValueTask<RequestResult> CloseAsync(CadDocumentData document, bool save, ClientCallContext context = null);

		/// <summary>
		/// ExportContext comes from the CADService namespace rather than Contract, so changing that
		/// type changes this signature too. The outcome comes back as a StringRequestResult.
		/// </summary>
		[AttachedTo("Export")]
		public abstract ValueTask<StringRequestResult> ExportAsync(CadDocumentData document, SelroLia.DOCs.Model.FilePreview.CADService.ExportContext exportContext, ClientCallContext context = null);

		[AttachedTo("Regenerate")]
		public abstract ValueTask<RequestResult> RegenerateAsync(CadDocumentData document, ClientCallContext context = null);

		/// <summary>
		/// Has its own AttachedTo name rather than sharing "Regenerate". The two therefore stay
		/// separate operations, not overloads of one name.
		/// </summary>
		[AttachedTo("RegenerateWithOption")]
		public abstract ValueTask<RequestResult> RegenerateWithOptionAsync(CadDocumentData document, SelroLia.DOCs.Model.FilePreview.CADService.RegenerateOption regenerateOption, ClientCallContext context = null);

		/// <summary>
		/// The report path and the analysis script are both plain strings in that order. Swapping
		/// them still compiles, so the argument order must be kept by hand.
		/// </summary>
		[AttachedTo("Analyze3DModelQuality")]
		public abstract ValueTask<QualityAnalysisCollectionRequestResult> Analyze3DModelQualityAsync(CadDocumentData document, string reportFilePath, string analysisScript, ClientCallContext context = null);

		[AttachedTo("GetVariables")]
		public abstract ValueTask<VariableCollectionRequestResult> GetVariablesAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		/// <summary>
		/// Takes a concrete List, while GetVariables takes none. Both return
		/// VariableCollectionRequestResult, so a save and a read yield the same result shape.
		/// </summary>
		[AttachedTo("SaveVariables")]
		public abstract ValueTask<VariableCollectionRequestResult> SaveVariablesAsync(CadDocumentData document, string ownerId, System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.Models.VariableData> variables, ClientCallContext context = null);

		/// <summary>
		/// The 2D and 3D fragment operations share one result type but have distinct attached
		/// names. Which geometry is asked for is chosen by the method called, not by an argument.
		/// </summary>
		[AttachedTo("GetFragments2D")]
		public abstract ValueTask<FragmentCollectionRequestResult> GetFragments2DAsync(CadDocumentData document, ClientCallContext context = null);

		[AttachedTo("GetFragments3D")]
		public abstract ValueTask<FragmentCollectionRequestResult> GetFragments3DAsync(CadDocumentData document, ClientCallContext context = null);

		[AttachedTo("GetConnectors2D")]
		public abstract ValueTask<ConnectorCollectionRequestResult> GetConnectors2DAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		[AttachedTo("GetConnectors3D")]
		public abstract ValueTask<ConnectorCollectionRequestResult> GetConnectors3DAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		/// <summary>
		/// Uses the same document-plus-ownerId pattern as the connector, variable and property
		/// calls. Here ownerId is passed as a string with no checking in this class.
		/// </summary>
		[AttachedTo("GetLCSs")]
		public abstract ValueTask<LCSCollectionRequestResult> GetLCSsAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		/// <summary>
		/// Four strings and two bools come before the context. Since byConnector and embedded share
		/// a type, as do the two LCS names, a swapped argument compiles silently.
		/// </summary>
		[AttachedTo("InsertFragment3D")]
		public abstract ValueTask<Fragment3DRequestResult> InsertFragment3DAsync(CadDocumentData targetDocument, string targetLCSName, string fragmentPath, string fragmentLCSName, bool byConnector, bool embedded, ClientCallContext context = null);

		/// <summary>
		/// Accepts an ICollection rather than a List, so any collection type satisfies the
		/// contract.
		/// </summary>
		[AttachedTo("SaveInNomenclature")]
		public abstract ValueTask<RequestResult> SaveInNomenclatureAsync(CadDocumentData document, bool recursive, bool autoCheckIn, System.Collections.Generic.ICollection<ProductStructureData> productStructures, ClientCallContext context = null);

		/// <summary>
		/// The parameter is named documentData rather than document. Arguments are forwarded by
		/// position, so the name has no effect on the call.
		/// </summary>
		[AttachedTo("GetProductStructures")]
		public abstract ValueTask<ProductStructureCollectionRequestResult> GetProductStructuresAsync(CadDocumentData documentData, ClientCallContext context = null);

		[AttachedTo("OpenPart")]
		public abstract ValueTask<CadDocumentRequestResult> OpenPartAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		[AttachedTo("OpenLink")]
		public abstract ValueTask<CadDocumentRequestResult> OpenLinkAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		/// <summary>
		/// Returns a nullable double, whereas Compare returns a DoubleRequestResult. Callers of
		/// this method must handle a result whose value can be null.
		/// </summary>
		[AttachedTo("GetRealProperty")]
		public abstract ValueTask<NullableDoubleRequestResult> GetRealPropertyAsync(CadDocumentData document, string ownerId, string propertyName, ClientCallContext context = null);

		[AttachedTo("GetTextProperty")]
		public abstract ValueTask<StringRequestResult> GetTextPropertyAsync(CadDocumentData document, string ownerId, string propertyName, ClientCallContext context = null);

		[AttachedTo("GetProperties")]
		public abstract ValueTask<PropertyCollectionRequestResult> GetPropertiesAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		[AttachedTo("Compare")]
		public abstract ValueTask<DoubleRequestResult> CompareAsync(CadDocumentData document, string ownerId, string ownerLcs, string filePath, string fileLcs, ClientCallContext context = null);

		/// <summary>
		/// OpenLibrary and CloseLibrary take only a full path and no CadDocumentData. Both report
		/// back through a StringRequestResult.
		/// </summary>
		[AttachedTo("OpenLibrary")]
		public abstract ValueTask<StringRequestResult> OpenLibraryAsync(string fullPath, ClientCallContext context = null);

		[AttachedTo("CloseLibrary")]
		public abstract ValueTask<StringRequestResult> CloseLibraryAsync(string fullPath, ClientCallContext context = null);

		/// <summary>
		/// Takes a single string and no document, unlike most operations here.
		/// </summary>
		[AttachedTo("SetIntegrationRule")]
		public abstract ValueTask<RequestResult> SetIntegrationRuleAsync(string integrationRule, ClientCallContext context = null);

		[AttachedTo("IsCorrect")]
		public abstract ValueTask<BoolRequestResult> IsCorrectAsync(CadDocumentData document, string ownerId, ClientCallContext context = null);

		/// <summary>
		/// The optional types array sits before the context. A caller passing a context
		/// positionally must also pass types, or name the context argument.
		/// </summary>
		[AttachedTo("GetPagesInfo")]
		public abstract ValueTask<PageInfoArrayRequestResult> GetPagesInfoAsync(CadDocumentData document, int[] types = null, ClientCallContext context = null);

		/// <summary>
		/// Takes a plugin name and a RestRequestData and returns a RestResponseRequestResult.
		/// </summary>
		[AttachedTo("CallPluginRestService")]
		public abstract ValueTask<RestResponseRequestResult> CallPluginRestServiceAsync(string pluginName, SelroLia.DOCs.Model.FilePreview.Contract.Models.RestRequestData restRequest, ClientCallContext context = null);

		/// <summary>
		/// Protected, and the class is abstract, so only a subclass can create an instance. The
		/// settings go straight to ServiceClient without being read here.
		/// </summary>
		protected CADClient(ClientSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// OpenAsync is passed as a method group bound to this instance. Virtual dispatch therefore
		/// reaches the subclass override, and the wrapper adds no checks of its own. A subclass
		/// that overrides this virtual wrapper as well can make the synchronous and asynchronous
		/// paths differ.
		/// </summary>
		[AttachedTo("Open")]
		public virtual CadDocumentRequestResult Open(string path, System.Boolean readOnly, System.Byte[] byteContext, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(OpenAsync, path, readOnly, byteContext, context);

		[AttachedTo("OpenVirtual")]
		public virtual CadDocumentRequestResult OpenVirtual(System.Guid referenceObjectGuid, System.Boolean readOnly, System.Byte[] byteContext, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(OpenVirtualAsync, referenceObjectGuid, readOnly, byteContext, context);

		/// <summary>
		/// System.Boolean and bool name the same type, so this signature matches CloseAsync
		/// exactly. The arguments reach Execute in the same order the async method declares them.
		/// </summary>
		[AttachedTo("Close")]
		public virtual RequestResult Close(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.Boolean save, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(CloseAsync, document, save, context);

		[AttachedTo("Export")]
		public virtual StringRequestResult Export(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, SelroLia.DOCs.Model.FilePreview.CADService.ExportContext exportContext, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(ExportAsync, document, exportContext, context);

		[AttachedTo("Regenerate")]
		public virtual RequestResult Regenerate(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(RegenerateAsync, document, context);

		/// <summary>
		/// Forwards the RegenerateOption value unchanged. Any default or validation for it has to
		/// live in the async implementation.
		/// </summary>
		[AttachedTo("RegenerateWithOption")]
		public virtual RequestResult RegenerateWithOption(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, SelroLia.DOCs.Model.FilePreview.CADService.RegenerateOption regenerateOption, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(RegenerateWithOptionAsync, document, regenerateOption, context);

		[AttachedTo("Analyze3DModelQuality")]
		public virtual QualityAnalysisCollectionRequestResult Analyze3DModelQuality(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String reportFilePath, System.String analysisScript, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(Analyze3DModelQualityAsync, document, reportFilePath, analysisScript, context);

		[AttachedTo("GetVariables")]
		public virtual VariableCollectionRequestResult GetVariables(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetVariablesAsync, document, ownerId, context);

		/// <summary>
		/// The list reference itself is handed on. This wrapper neither copies nor inspects it.
		/// </summary>
		[AttachedTo("SaveVariables")]
		public virtual VariableCollectionRequestResult SaveVariables(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.Models.VariableData> variables, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(SaveVariablesAsync, document, ownerId, variables, context);

		[AttachedTo("GetFragments2D")]
		public virtual FragmentCollectionRequestResult GetFragments2D(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetFragments2DAsync, document, context);

		[AttachedTo("GetFragments3D")]
		public virtual FragmentCollectionRequestResult GetFragments3D(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetFragments3DAsync, document, context);

		[AttachedTo("GetConnectors2D")]
		public virtual ConnectorCollectionRequestResult GetConnectors2D(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetConnectors2DAsync, document, ownerId, context);

		[AttachedTo("GetConnectors3D")]
		public virtual ConnectorCollectionRequestResult GetConnectors3D(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetConnectors3DAsync, document, ownerId, context);

		[AttachedTo("GetLCSs")]
		public virtual LCSCollectionRequestResult GetLCSs(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetLCSsAsync, document, ownerId, context);


		/// <summary>
		/// Six values plus the context are forwarded in declaration order. Reordering parameters
		/// here without doing the same in InsertFragment3DAsync could still compile when the
		/// swapped types match.
		/// </summary>
		[AttachedTo("InsertFragment3D")]
		public virtual Fragment3DRequestResult InsertFragment3D(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData targetDocument, System.String targetLCSName, System.String fragmentPath, System.String fragmentLCSName, System.Boolean byConnector, System.Boolean embedded, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(InsertFragment3DAsync, targetDocument, targetLCSName, fragmentPath, fragmentLCSName, byConnector, embedded, context);

		/// <summary>
		/// The recursive and autoCheckIn flags share a type and are forwarded positionally, so
		/// their order must match SaveInNomenclatureAsync.
		/// </summary>
		[AttachedTo("SaveInNomenclature")]
		public virtual RequestResult SaveInNomenclature(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.Boolean recursive, System.Boolean autoCheckIn, System.Collections.Generic.ICollection<SelroLia.DOCs.Model.FilePreview.Contract.ProductStructureData> productStructures, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(SaveInNomenclatureAsync, document, recursive, autoCheckIn, productStructures, context);

		[AttachedTo("GetProductStructures")]
		public virtual ProductStructureCollectionRequestResult GetProductStructures(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData documentData, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetProductStructuresAsync, documentData, context);

		[AttachedTo("OpenPart")]
		public virtual CadDocumentRequestResult OpenPart(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(OpenPartAsync, document, ownerId, context);

		[AttachedTo("OpenLink")]
		public virtual CadDocumentRequestResult OpenLink(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(OpenLinkAsync, document, ownerId, context);

		/// <summary>
		/// Forwards document, ownerId and propertyName in that order. The nullable result of
		/// GetRealPropertyAsync is returned as is.
		/// </summary>
		[AttachedTo("GetRealProperty")]
		public virtual NullableDoubleRequestResult GetRealProperty(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, System.String propertyName, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetRealPropertyAsync, document, ownerId, propertyName, context);

		[AttachedTo("GetTextProperty")]
		public virtual StringRequestResult GetTextProperty(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, System.String propertyName, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetTextPropertyAsync, document, ownerId, propertyName, context);

		[AttachedTo("GetProperties")]
		public virtual PropertyCollectionRequestResult GetProperties(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetPropertiesAsync, document, ownerId, context);

		/// <summary>
		/// The four strings after the document are forwarded positionally. A mix-up between
		/// ownerLcs, filePath and fileLcs would not be caught by the compiler.
		/// </summary>
		[AttachedTo("Compare")]
		public virtual DoubleRequestResult Compare(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, System.String ownerLcs, System.String filePath, System.String fileLcs, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(CompareAsync, document, ownerId, ownerLcs, filePath, fileLcs, context);

		[AttachedTo("OpenLibrary")]
		public virtual StringRequestResult OpenLibrary(System.String fullPath, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(OpenLibraryAsync, fullPath, context);

		[AttachedTo("CloseLibrary")]
		public virtual StringRequestResult CloseLibrary(System.String fullPath, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(CloseLibraryAsync, fullPath, context);

		/// <summary>
		/// Like the other wrappers, it passes the context through, so a null context reaches
		/// SetIntegrationRuleAsync as null.
		/// </summary>
		[AttachedTo("SetIntegrationRule")]
		public virtual RequestResult SetIntegrationRule(System.String integrationRule, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(SetIntegrationRuleAsync, integrationRule, context);

		[AttachedTo("IsCorrect")]
		public virtual BoolRequestResult IsCorrect(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.String ownerId, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(IsCorrectAsync, document, ownerId, context);

		/// <summary>
		/// When types is omitted, null is forwarded as is. No empty array is substituted before
		/// GetPagesInfoAsync sees it.
		/// </summary>
		[AttachedTo("GetPagesInfo")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.PageInfoArrayRequestResult GetPagesInfo(SelroLia.DOCs.Model.FilePreview.Contract.CadDocumentData document, System.Int32[] types = null, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(GetPagesInfoAsync, document, types, context);

		[AttachedTo("CallPluginRestService")]
		public virtual RestResponseRequestResult CallPluginRestService(System.String pluginName, SelroLia.DOCs.Model.FilePreview.Contract.Models.RestRequestData restRequest, ClientCallContext context = null) => SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(CallPluginRestServiceAsync, pluginName, restRequest, context);

		/// <summary>
		/// A static get-only property initialised once for the type, so every instance and subclass
		/// shares the same ServiceInfo. Its second argument, "CAD", is the service name. The
		/// instance mode is PerSession and the transfer mode is Buffered.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Model.FilePreview.Contract", "CAD", InstanceMode.PerSession, TransferMode.Buffered);
	}
}
