/*
 * Declares the contract of a remote CAD service as an abstract server class. Every operation is an
 * abstract method that returns a ValueTask of a request-result type and takes a ServerCallContext
 * as its last parameter. Each method carries an AttachedTo attribute whose string matches its own
 * name. Open, OpenVirtual, OpenPart and OpenLink return a CadDocumentRequestResult. Most other
 * operations identify their target by a CadDocumentData argument, and many also take an ownerId
 * string. The static Info property describes the service as a whole.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.FilePreview.Contract.Models;
using SelroLia.DOCs.Model.FilePreview.CADService;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// A concrete server must derive from this class and implement every abstract operation,
    /// because none of them has a body here.
    /// </summary>
    public abstract class CADServer : ServiceServer
    {
 	    /// <summary>
 	    /// Opens a document by file path and passes the readOnly flag and the raw byteContext bytes
 	    /// to the implementation unchanged.
 	    /// </summary>
 	    [AttachedTo("Open")]
	    public abstract ValueTask<CadDocumentRequestResult> Open(string path, bool readOnly, byte[] byteContext, ServerCallContext context);
	    /// <summary>
	    /// Works like Open, but identifies the document by a Guid instead of a file path.
	    /// </summary>
	    [AttachedTo("OpenVirtual")]
	    public abstract ValueTask<CadDocumentRequestResult> OpenVirtual(Guid referenceObjectGuid, bool readOnly, byte[] byteContext, ServerCallContext context);
	    /// <summary>
	    /// The save flag tells the implementation whether to save the document before closing it,
	    /// and the outcome comes back as a plain RequestResult.
	    /// </summary>
	    [AttachedTo("Close")]
	    public abstract ValueTask<RequestResult> Close(CadDocumentData document, bool save, ServerCallContext context);
        /// <summary>
        /// The ExportContext carries the export settings, and the result is returned as a string.
        /// </summary>
        [AttachedTo("Export")]
		public abstract ValueTask<StringRequestResult> Export(CadDocumentData document, ExportContext exportContext, ServerCallContext context);
        [AttachedTo("Regenerate")]
        public abstract ValueTask<RequestResult> Regenerate(CadDocumentData document, ServerCallContext context);
        [AttachedTo("RegenerateWithOption")]
        public abstract ValueTask<RequestResult> RegenerateWithOption(CadDocumentData document, RegenerateOption regenerateOption, ServerCallContext context);
        /// <summary>
        /// Takes both a report file path and an analysis script as strings, and returns a
        /// collection of quality-analysis results.
        /// </summary>
        [AttachedTo("Analyze3DModelQuality")]
        public abstract ValueTask<QualityAnalysisCollectionRequestResult> Analyze3DModelQuality(CadDocumentData document, string reportFilePath, string analysisScript, ServerCallContext context);
 	    [AttachedTo("GetVariables")]
	    public abstract ValueTask<VariableCollectionRequestResult> GetVariables(CadDocumentData document, string ownerId, ServerCallContext context);
	    /// <summary>
	    /// Takes the variables to save as a list and returns a variable collection, the same result
	    /// type that GetVariables returns.
	    /// </summary>
	    [AttachedTo("SaveVariables")]
	    public abstract ValueTask<VariableCollectionRequestResult> SaveVariables(CadDocumentData document, string ownerId, List<VariableData> variables, ServerCallContext context);
 	    [AttachedTo("GetFragments2D")]
	    public abstract ValueTask<FragmentCollectionRequestResult> GetFragments2D(CadDocumentData document, ServerCallContext context);
 	    [AttachedTo("GetFragments3D")]
	    public abstract ValueTask<FragmentCollectionRequestResult> GetFragments3D(CadDocumentData document, ServerCallContext context);
 	    /// <summary>
 	    /// The 2D and 3D connector calls and GetLCSs narrow their query by the ownerId string
 	    /// within the given document.
 	    /// </summary>
 	    [AttachedTo("GetConnectors2D")]
	    public abstract ValueTask<ConnectorCollectionRequestResult> GetConnectors2D(CadDocumentData document, string ownerId, ServerCallContext context);
 	    [AttachedTo("GetConnectors3D")]
	    public abstract ValueTask<ConnectorCollectionRequestResult> GetConnectors3D(CadDocumentData document, string ownerId, ServerCallContext context);
 	    [AttachedTo("GetLCSs")]
	    public abstract ValueTask<LCSCollectionRequestResult> GetLCSs(CadDocumentData document, string ownerId, ServerCallContext context);
        /// <summary>
        /// Inserts a fragment file into the target document, with an LCS name given for the target
        /// and for the fragment. The byConnector and embedded flags are passed to the
        /// implementation as they are.
        /// </summary>
        [AttachedTo("InsertFragment3D")]
        public abstract ValueTask<Fragment3DRequestResult> InsertFragment3D(CadDocumentData targetDocument, string targetLCSName, string fragmentPath, string fragmentLCSName, bool byConnector, bool embedded, ServerCallContext context);
        [AttachedTo("SaveInNomenclature")]
        public abstract ValueTask<RequestResult> SaveInNomenclature(CadDocumentData document, bool recursive, bool autoCheckIn, ICollection<ProductStructureData> productStructures, ServerCallContext context);
        [AttachedTo("GetProductStructures")]
        public abstract ValueTask<ProductStructureCollectionRequestResult> GetProductStructures(CadDocumentData documentData, ServerCallContext context);
        [AttachedTo("OpenPart")]
        public abstract ValueTask<CadDocumentRequestResult> OpenPart(CadDocumentData document, string ownerId, ServerCallContext context);
        [AttachedTo("OpenLink")]
        public abstract ValueTask<CadDocumentRequestResult> OpenLink(CadDocumentData document, string ownerId, ServerCallContext context);
        [AttachedTo("GetRealProperty")]
        public abstract ValueTask<NullableDoubleRequestResult> GetRealProperty(CadDocumentData document, string ownerId, string propertyName, ServerCallContext context);
        [AttachedTo("GetTextProperty")]
        public abstract ValueTask<StringRequestResult> GetTextProperty(CadDocumentData document, string ownerId, string propertyName, ServerCallContext context);
        [AttachedTo("GetProperties")]
        public abstract ValueTask<PropertyCollectionRequestResult> GetProperties(CadDocumentData document, string ownerId, ServerCallContext context);
        /// <summary>
        /// Compares an owner and its LCS in the document with a file and its LCS, and returns a
        /// double.
        /// </summary>
        [AttachedTo("Compare")]
        public abstract ValueTask<DoubleRequestResult> Compare(CadDocumentData document, string ownerId, string ownerLcs, string filePath, string fileLcs, ServerCallContext context);
        /// <summary>
        /// OpenLibrary and CloseLibrary take only a full path and no document data.
        /// </summary>
        [AttachedTo("OpenLibrary")]
        public abstract ValueTask<StringRequestResult> OpenLibrary(string fullPath, ServerCallContext context);
        [AttachedTo("CloseLibrary")]
        public abstract ValueTask<StringRequestResult> CloseLibrary(string fullPath, ServerCallContext context);
        [AttachedTo("SetIntegrationRule")]
        public abstract ValueTask<RequestResult> SetIntegrationRule(string integrationRule, ServerCallContext context);
        [AttachedTo("IsCorrect")]
        public abstract ValueTask<BoolRequestResult> IsCorrect(CadDocumentData document, string ownerId, ServerCallContext context);
        /// <summary>
        /// The types array chooses which page kinds to report on.
        /// </summary>
        [AttachedTo("GetPagesInfo")]
        public abstract ValueTask<PageInfoArrayRequestResult> GetPagesInfo(CadDocumentData document, int[] types, ServerCallContext context);
        /// <summary>
        /// Sends a RestRequestData to the plugin named by pluginName and returns that plugin's REST
        /// response.
        /// </summary>
        [AttachedTo("CallPluginRestService")]
        public abstract ValueTask<RestResponseRequestResult> CallPluginRestService(string pluginName, RestRequestData restRequest, ServerCallContext context);

        /// <summary>
        /// The constructor is protected, so only derived server classes can create instances.
        /// </summary>
        protected CADServer()
        {
        }

        /// <summary>
        /// Created once when the class is initialized, with the namespace string, the service name
        /// "CAD", InstanceMode.Single and TransferMode.None.
        /// </summary>
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Model.FilePreview.Contract", "CAD", InstanceMode.Single, TransferMode.None);
    }
}
