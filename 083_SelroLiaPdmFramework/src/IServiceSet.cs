using System;
using System.Windows.Forms;
using SelroLia.PdmFramework.Desktop;
using SelroLia.PdmFramework.Document;
using SelroLia.PdmFramework.Dictionary;
using SelroLia.PdmFramework.Libraries;
using SelroLia.PdmFramework.Mail;
using SelroLia.PdmFramework.Materials;
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Product;
using SelroLia.PdmFramework.RecycleBin;
using SelroLia.PdmFramework.Macros;
using SelroLia.PdmFramework.Publications;
using SelroLia.PdmFramework.Remarks;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Search;
using SelroLia.PdmFramework.Structure;
using SelroLia.PdmFramework.TechnicalRequirements;
using SelroLia.PdmFramework.UiControls;

namespace SelroLia.PdmFramework
{
    /// <summary>
    /// Read-only identity of the connection: server, user and licensed product version.
    /// </summary>
    public interface ICertificate
    {
        string Company { get; }
        string Product { get; }
        Version Version { get; }
        string ServerName { get; }
        string UserName { get; }
    }

    /// <summary>API PDMServiceSet.dll</summary> 
    public interface IServiceSet
    {
        /// <summary>
        /// Provider API PDMFileRepository.
        /// </summary>
        IFileRepository FileRepository { get; }

        /// <summary>
        /// Provider API PDMNomenclatureReference.
        /// </summary>
        INomenclatureReference NomenclatureReference { get; }

        /// <summary>
        /// Provider API PDMDocumentsReferences.
        /// </summary>
        IDocumentsReferense DocumentsReferense { get; }

        /// <summary>
        /// Provider API PDMDesktop.
        /// </summary>
        IDesktop Desktop { get; }

        /// <summary>
        /// Provider API PDMSearch.
        /// </summary>
        ISearch Search { get; }

        /// <summary>
        /// Provider API PDMMaterials.
        /// </summary>
        IMaterials Materials { get; }

        /// <summary>
        /// Provider API PDMMail.
        /// </summary>
        IMail Mail { get; }

        /// <summary>
        /// Provider API IRecycleBin.
        /// </summary>
        IRecycleBin RecycleBin { get; }

        /// <summary>
        /// Provider API IConfigurationSettings.
        /// </summary>
        IConfigurationSettingsGateway ConfigurationSettings { get; }

        /// <summary>
        /// Provider API PDMRemarks.
        /// </summary>
        IRemarksReference RemarksReference { get; }

        /// <summary>
        /// Provider API IPdmLibraryElements.
        /// </summary>
        ILibraryElements LibraryElements { get; }

        /// <summary>
        /// Provider API PDMDictionary.
        /// </summary>
        IDictionaryDialog CreateDictionaryDialog();

        /// <summary>
        /// Overload without an owner; the other overload takes a native window handle to use as
        /// owner.
        /// </summary>
        void ShowReferenceInNewWindow(String description);
        void ShowReferenceInNewWindow(IntPtr owner, String description);
        
        /// <summary>
        /// Only read access is exposed here, so callers cannot swap the certificate.
        /// </summary>
        ICertificate Certificate { get; }

        /// <summary>
        /// Connecting to the PDM server.
        /// </summary>
        bool Connect(Boolean reregister);

        /// <summary>
        /// Connecting to the PDM server.
        /// </summary>
        bool Connect(String connectionParametersData);

        /// <summary>
        /// License allows you to use product.
        /// </summary>
        /// <param name="productLicenseName">Product license name.</param>
        bool AcquireLicense(String productLicenseName);

        /// <summary>
        /// If the function returns true, then the connection to the PDM server is available.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Disconnect from the PDM server.
        /// </summary>
        bool Disconnect();

        /// <summary>
        /// User list selection dialog.
        /// </summary>
        /// <param name="description">Table description in PDM.</param>
        /// <returns></returns>
        IPDMTable SelectDataTable(String description);
        /// <summary>
        /// Same as the overload above, with a native window handle used as the dialog owner.
        /// </summary>
        IPDMTable SelectDataTable(IntPtr owner, String description);

        /// <summary>
        /// User list selection.
        /// </summary>
        /// <param name="description">Table description in PDM.</param>
        /// <returns></returns>
        IPDMTable FindDataTable(String description);

        /// <summary>
        /// Looks a reference up by its global identifier, without showing any UI.
        /// </summary>
        IReference FindReference(Guid guid);

        /// <summary>
        /// Shows a selection dialog parented to parentWnd.
        /// </summary>
        IReference SelectReference(IWin32Window parentWnd);

        /// <summary>
        /// Search system server error.
        /// </summary>
        void MessageShow(IWin32Window owner, Exception exception);

        /// <summary>
        /// Search system server question.
        /// </summary>
        DialogResult MessageQuestionShow(IWin32Window owner, String message, Boolean showPromtOptions, String optionIdentifier);

        /// <summary>
        /// Wait.
        /// </summary>
        Object Wait(String headerText, Boolean enableCancel, Delegate action, Boolean useNewThread, params Object[] args);
        /// <summary>
        /// Adds waitingCountElement, the number of steps for the progress display; the other
        /// arguments work as in the overload above.
        /// </summary>
        Object Wait(String headerText, Boolean enableCancel, Delegate action, Boolean useNewThread, Int32 waitingCountElement, params Object[] args);

        /// <summary>
        /// Wait next step.
        /// </summary>
        Boolean WaitNextStep(String text);

        /// <summary>
        /// Initialize DOCs UI.
        /// </summary>
        void InitializeDOCsClientUI();

        /// <summary>
        /// Show help.
        /// </summary>
        void ShowHelp(Control parent);

        /// <summary>
        /// Overload pair: with and without an owner window handle.
        /// </summary>
        void ChooseRelationProfile(String appName);
        void ChooseRelationProfile(IntPtr owner, String appName);
        /// <summary>
        /// The useCache overload lets a caller bypass cached profiles and get fresh ones.
        /// </summary>
        PDMApplicationRelationProfile GetApplicationRelationProfile(String appName);
        PDMApplicationRelationProfile GetApplicationRelationProfile(String appName, Boolean useCache);


        /// <summary>
        /// Starts the client application itself, as opposed to InitializeDOCsClientUI, which only
        /// sets up its UI.
        /// </summary>
        void RunDOCsClient();

        /// <summary>
        /// Configure a user parameter into variable from inside PTC PRO/ENGINEER, AutoCAD, CADPEG22, SWECAD, KompasService 
        /// </summary>
        void ShowVariablesToParametersDialog(IServiceSet service);

        /// <summary>
        /// Looks a global parameter up by name and returns it as a string.
        /// </summary>
        String GetGlobalParameterByName(String name);

        /// <summary>
        /// Both get and set are exposed, so any caller can change this connection flag.
        /// </summary>
        Boolean ObsoleteConnect { get; set; }

        /// <summary>
        /// You should get working copy using information from database
        /// </summary>
        /// <param name="referenceObject">Link to the database row</param>
        /// <returns></returns>
        OpenningContext GetOpenningContext(Guid referenceObject);
        /// <summary>
        /// Builds the opening context from a local file path instead of a database row id.
        /// </summary>
        OpenningContext GetOpenningContext(string filePath);

        ICommonUiProvider CommonUiProvider { get; }

        /// <summary>
        /// Finds a macro by id; its entry points are run through ICodeMacroProxy.Run.
        /// </summary>
        ICodeMacroProxy FindMacro(Guid macroId);

        IPublicationService PublicationService { get; }
        ITechnicalRequirementService TechnicalRequirementService { get; }
    }
}
