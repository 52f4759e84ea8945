/*
 * Builds per-edition catalogues of product licenses. Each ModuleLicense pairs a LicenseId with a
 * display name and a read-only list of LicenseFunction values, and each ModuleSetLicense groups
 * several modules under its own id. The nested static classes Eng, Ger and Rus each build their
 * edition's catalogue from static fields and return it from GetLicenses. The private Licenses
 * property picks one edition the first time it is read, based on
 * ProductConfiguration.RegistryLanguageKeyName, and caches it in a static SortedList keyed by
 * LicenseId. All the static lookups read that shared cache, so the configuration value present at
 * first access fixes the edition for every later call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Licensing
{
    /// <summary>
    /// Within this class, ordering puts module sets ahead of single modules and sorts by name among
    /// objects of the same type. Equality for ordering and for lookups rests on the id alone.
    /// </summary>
    public class ModuleLicense : IComparable<ModuleLicense>
    {
        /// <summary>
        /// Key for CompareTo equality and for the cached SortedList; Id and LicenseId both expose
        /// it.
        /// </summary>
        private LicenseId _id;
        private string _name;
        /// <summary>
        /// Exposed through Functions as an IList, but it cannot be modified through that interface.
        /// </summary>
        private ReadOnlyCollection<LicenseFunction> _functions;

        /// <summary>
        /// Null until Licenses first runs; after that it holds the chosen edition, and nothing in
        /// this class resets it.
        /// </summary>
        private static SortedList<LicenseId, ModuleLicense> _licenses;

        /// <summary>
        /// Internal, so only this assembly can create entries. The params array is wrapped by
        /// ReadOnlyCollection rather than copied, and an explicit null array makes that constructor
        /// throw ArgumentNullException.
        /// </summary>
        internal ModuleLicense(LicenseId id, string name, params LicenseFunction[] functions)
        {
            _id = id;
            _name = name;
            _functions = new ReadOnlyCollection<LicenseFunction>(functions);
        }

        public int Id
        {
            // Numeric value of the enum, for callers that cannot use the internal LicenseId
            // property.
            get { return (int)_id; }
        }

        /// <summary>
        /// False for a plain module; being virtual lets a set type report true, so callers can tell
        /// the two apart without a type check.
        /// </summary>
        public virtual bool IsModuleSet
        {
            get { return false; }
        }

        internal LicenseId LicenseId
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Typed as IList but backed by a ReadOnlyCollection, so Add, Remove or an indexer write
        /// through it throws NotSupportedException.
        /// </summary>
        public IList<LicenseFunction> Functions
        {
            get { return _functions; }
        }

        /// <summary>
        /// Explicit interface implementation, so it is reached through
        /// IComparable&lt;ModuleLicense&gt;, which is what the default comparer used by List.Sort
        /// calls.
        /// </summary>
        int IComparable<ModuleLicense>.CompareTo(ModuleLicense other)
        {
            // Any instance sorts after null.
            if (other == null)
            {
                return 1;
            }

            // Equal ids compare as equal, even when the two objects differ in type or name.
            if (_id == other._id)
            {
                return 0;
            }

            // Same runtime type, so the order is alphabetical by name using culture-sensitive
            // String.Compare. Comparing a module named "CRM" with one whose name starts with a
            // later letter returns a negative value.
            if (other.GetType() == GetType())
            {
                return String.Compare(_name, other._name);
            }

            // Types differ. If other is a set, this instance sorts after it (1); otherwise this
            // sorts first (-1). A ModuleSetLicense compared against a plain module therefore gets
            // -1, which puts sets ahead of modules, unless the derived type supplies its own
            // comparison.
            return other is ModuleSetLicense ? 1 : -1;
        }

        internal virtual string GetFullName()
        {
            // Inserts Name into the ModuleFullNameFormat resource text; virtual so a derived type
            // can build a different full name.
            return String.Format(Strings.Texts.ModuleFullNameFormat, Name);
        }

        #region ALL_PRODUCT_LICENSES
        /// <summary>
        /// The catalogue is built on the first read only. Later reads return the same cached list,
        /// so changing the language key afterwards has no effect.
        /// </summary>
        private static SortedList<LicenseId, ModuleLicense> Licenses
        {
            get
            {
                if (_licenses == null)
                {
                    // "Ger" and "Eng" select their own catalogues. "Rus", any other value and a
                    // null key (which falls to default) all select the Rus catalogue.
                    switch (SelroLia.DOCs.Common.ProductConfiguration.RegistryLanguageKeyName)
                    {
                        case "Ger":
                            // ToDictionary keys each entry by its id and throws ArgumentException
                            // if two entries in one edition share an id. The SortedList then
                            // orders entries by the enum's numeric value.
                            _licenses = new SortedList<LicenseId, ModuleLicense>(Ger.GetLicenses().ToDictionary(l => l._id));
                            break;
                        case "Eng":
                            _licenses = new SortedList<LicenseId, ModuleLicense>(Eng.GetLicenses().ToDictionary(l => l._id));
                            break;
                        case "Rus":
                        default:
                            _licenses = new SortedList<LicenseId, ModuleLicense>(Rus.GetLicenses().ToDictionary(l => l._id));
                            break;
                    }
                }

                return _licenses;
            }
        }

        public static List<ModuleLicense> GetLicenses()
        {
            // Copies the cached values into a fresh list so that sorting, and any change the
            // caller makes to the list, leaves the shared cache untouched; the license objects
            // themselves are shared.
            List<ModuleLicense> licenses = Licenses.Values.ToList();
            // Sorts through the IComparable implementation above, so the result is sets first,
            // then modules, each group by name, instead of the id order kept by the SortedList.
            licenses.Sort();
            return licenses;
        }

        /// <summary>
        /// Iterator method: nothing runs until the result is enumerated, not even the null check,
        /// and the cache is read at that point.
        /// </summary>
        internal static IEnumerable<ModuleLicense> GetLicenses(IEnumerable<LicenseId> licenseIds)
        {
            // A null id sequence yields an empty result rather than an exception.
            if (licenseIds == null)
            {
                yield break;
            }

            ModuleLicense moduleLicense;

            // Ids are resolved in input order. An id missing from the active edition is skipped
            // silently, and a repeated id yields the same license again. Under Ger, for example,
            // the ids Client, Chancellery, Client yield Client twice, because Ger defines no
            // Chancellery license.
            foreach (LicenseId id in licenseIds)
            {
                if (Licenses.TryGetValue(id, out moduleLicense))
                {
                    yield return moduleLicense;
                }
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the active edition has no license with this id,
        /// so callers must check the result.
        /// </summary>
        internal static ModuleLicense GetLicense(LicenseId id)
        {
            ModuleLicense license;
            return Licenses.TryGetValue(id, out license) ? license : null;
        }
        #endregion

        #region ENG_PRODUCT_LICENSES
        /// <summary>
        /// Catalogue used for the "Eng" key. Static field initialisers run in textual order on
        /// first use, so each module must be declared above every set that lists it, or that set
        /// would receive null for it.
        /// </summary>
        public static class Eng
        {
            /// <summary>
            /// Builds a new array on each call; only fields listed here reach the keyed cache and
            /// the lookups.
            /// </summary>
            public static ModuleLicense[] GetLicenses()
            {
                return new ModuleLicense[]
                {
                    Client,
                    CRM,
                    ReportDesigner,
                    ProductStructure,
                    Materials,
                    WorkflowManagement,
                    ProjectManagement,
                    Administration,
                    Development,
                    SelroLiaCadIntegration,
                    CreoIntegration,
                    SolidWorksIntegration,
                    DeltaDesignIntegration,
                    InventorIntegration,
                    AutoCADIntegration,
                    NxIntegration,
                    SolidEdgeIntegration,
                    StandardSet,
                    OfficeSet,
                    ProfessionalSet,
                    EnterpriseSet,
                    АdministratorSet,
                    DeveloperSet
                };
            }

            /// <summary>
            /// The Eng client carries EditReferenceObjects, EditTasks and MSOfficeIntegration
            /// itself. The Rus edition moves these into a separate DataEditing module.
            /// </summary>
            public static readonly ModuleLicense Client = new ModuleLicense(
                LicenseId.Client,
                Strings.Texts.LicenseClient,
                LicenseFunction.Connect,
                LicenseFunction.EditReferenceObjects,
                LicenseFunction.SendMailItem,
                LicenseFunction.RunProcesses,
                LicenseFunction.MSOfficeIntegration,
                LicenseFunction.EditLinearProcedures,
                LicenseFunction.EditAssignments,
                LicenseFunction.EditTasks,
                LicenseFunction.EditCodifier
            );

            /// <summary>
            /// Uses a literal name instead of a Strings.Texts entry, so it reads the same whatever
            /// the resource culture.
            /// </summary>
            public static readonly ModuleLicense CRM = new ModuleLicense(
                LicenseId.Crm,
                "CRM",
                LicenseFunction.EditCRM,
                LicenseFunction.EditFiles
            );

            /// <summary>
            /// GenerateBOM is listed here and in ProductStructure, so both modules' Functions
            /// contain it.
            /// </summary>
            public static readonly ModuleLicense ReportDesigner = new ModuleLicense(
                LicenseId.Report,
                Strings.Texts.ReportsLicense,
                LicenseFunction.CreateReports,
                LicenseFunction.GenerateTechReports,
                LicenseFunction.GenerateBOM
            );

            public static readonly ModuleLicense ProductStructure = new ModuleLicense(
                LicenseId.Nomenclature,
                Strings.Texts.NomenclatureLicense,
                LicenseFunction.EditNomenclature,
                LicenseFunction.EditModificationNotices,
                LicenseFunction.GenerateBOM,
                LicenseFunction.EditFiles
            );

            /// <summary>
            /// Only EditMaterials here; the Rus Materials module also lists EditFiles.
            /// </summary>
            public static readonly ModuleLicense Materials = new ModuleLicense(
                LicenseId.Materials,
                Strings.Texts.MaterialsLicense,
                LicenseFunction.EditMaterials
            );

            /// <summary>
            /// EditProcedures also appears in Administration, so either module carries it.
            /// </summary>
            public static readonly ModuleLicense WorkflowManagement = new ModuleLicense(
                LicenseId.Workflow,
                Strings.Texts.WorkflowLicense,
                LicenseFunction.EditProcedures
            );

            public static readonly ModuleLicense ProjectManagement = new ModuleLicense(
                LicenseId.ProjectManagement,
                Strings.Texts.ProjectsLicense,
                LicenseFunction.EditProjects
            );

            /// <summary>
            /// Here Administration also lists SystemReferenceDevelopment, which the Ger and Rus
            /// Administration modules leave to Development.
            /// </summary>
            public static readonly ModuleLicense Administration = new ModuleLicense(
                LicenseId.Administration,
                Strings.Texts.AdministrationLicense,
                LicenseFunction.EditProcedures,
                LicenseFunction.Configuration,
                LicenseFunction.SystemReferenceDevelopment
            );

            /// <summary>
            /// Each CAD integration module maps one license id to a single matching function, with
            /// a literal display name.
            /// </summary>
            public static readonly ModuleLicense SelroLiaCadIntegration = new ModuleLicense(
                LicenseId.SelroLiaIntegration,
                "T-FLEX CAD",
                LicenseFunction.SelroLiaCADIntegration
            );

            /// <summary>
            /// The id is ProEIntegration while the function and name use Creo; lookups go only by
            /// the id.
            /// </summary>
            public static readonly ModuleLicense CreoIntegration = new ModuleLicense(
                LicenseId.ProEIntegration,
                "PTC Creo",
                LicenseFunction.CreoIntegration
            );

            public static readonly ModuleLicense SolidWorksIntegration = new ModuleLicense(
                LicenseId.SolidWorksIntegration,
                "Solid Works",
                LicenseFunction.SolidWorksIntegration
            );

            public static readonly ModuleLicense DeltaDesignIntegration = new ModuleLicense(
                LicenseId.DeltaDesignIntegration,
                "Delta Design",
                LicenseFunction.DeltaDesignIntegration
            );

            public static readonly ModuleLicense InventorIntegration = new ModuleLicense(
                LicenseId.InventorIntegration,
                "Autodesk Inventor",
                LicenseFunction.InventorIntegration
            );

            public static readonly ModuleLicense AutoCADIntegration = new ModuleLicense(
                LicenseId.AutoCADIntegration,
                "AutoCAD",
                LicenseFunction.AutoCADIntegration
            );

            public static readonly ModuleLicense NxIntegration = new ModuleLicense(
                LicenseId.NxIntegration,
                "Siemens NX",
                LicenseFunction.NxIntegration
            );

            public static readonly ModuleLicense SolidEdgeIntegration = new ModuleLicense(
                LicenseId.SolidEdgeIntegration,
                "Solid Edge",
                LicenseFunction.SolidEdgeIntegration
            );

            /// <summary>
            /// Takes every value EnumHelper&lt;LicenseFunction&gt;.AllValues returns except None,
            /// so its list follows that helper rather than the fixed lists used by Ger and Rus.
            /// </summary>
            public static readonly ModuleLicense Development = new ModuleLicense(
                LicenseId.Development,
                Strings.Texts.DevelopmentLicense,
                AdvancedEnumsExtensions.EnumHelper<LicenseFunction>.AllValues.Where(f => f != LicenseFunction.None).ToArray()
            );

            /// <summary>
            /// Sets take module licenses instead of functions. The modules are declared above, so
            /// they are already initialised when this runs.
            /// </summary>
            public static readonly ModuleSetLicense StandardSet = new ModuleSetLicense(
                LicenseId.SetStandard,
                Strings.Texts.StandardSet,
                Client
            );

            /// <summary>
            /// The Eng OfficeSet has Client and CRM only; the Ger OfficeSet adds Reports.
            /// </summary>
            public static readonly ModuleSetLicense OfficeSet = new ModuleSetLicense(
                LicenseId.SetOffice,
                Strings.Texts.OfficeSet,
                Client,
                CRM
            );

            /// <summary>
            /// Bundles the client with reports, CAD integration, product structure, materials and
            /// workflow.
            /// </summary>
            public static readonly ModuleSetLicense ProfessionalSet = new ModuleSetLicense(
                LicenseId.SetProfessional,
                Strings.Texts.ProfessionalSet,
                Client,
                ReportDesigner,
                SelroLiaCadIntegration,
                ProductStructure,
                Materials,
                WorkflowManagement
            );

            /// <summary>
            /// The field is EnterpriseSet but the id is SetCorporate; only the id matters for
            /// lookups.
            /// </summary>
            public static readonly ModuleSetLicense EnterpriseSet = new ModuleSetLicense(
                LicenseId.SetCorporate,
                Strings.Texts.EnterpriseSet,
                Client,
                CRM,
                ReportDesigner,
                SelroLiaCadIntegration,
                ProductStructure,
                Materials,
                WorkflowManagement,
                ProjectManagement
            );

            /// <summary>
            /// Same modules as ProfessionalSet without ProductStructure and Materials, plus
            /// Administration.
            /// </summary>
            public static readonly ModuleSetLicense АdministratorSet = new ModuleSetLicense(
                LicenseId.SetAdministrator,
                Strings.Texts.AdministratorSet,
                Client,
                ReportDesigner,
                SelroLiaCadIntegration,
                WorkflowManagement,
                Administration
            );

            /// <summary>
            /// Client plus Development, whose list already covers every function except None.
            /// </summary>
            public static readonly ModuleSetLicense DeveloperSet = new ModuleSetLicense(
                LicenseId.SetDeveloper,
                Strings.Texts.DeveloperSet,
                Client,
                Development
            );
        }
        #endregion

        #region GER_PRODUCT_LICENSES
        /// <summary>
        /// Catalogue used for the "Ger" key. It has no StandardSet, DeveloperSet, Materials,
        /// workflow, project or extra CAD integration licenses, so GetLicense returns null for
        /// those ids under this edition.
        /// </summary>
        public static class Ger
        {
            public static ModuleLicense[] GetLicenses()
            {
                // Every field of this class is listed, so all of them reach the cache.
                return new ModuleLicense[]
                {
                    Client,
                    CRM,
                    Reports,
                    SelroLiaCadIntegration,
                    Nomenclature,
                    Administration,
                    Development,
                    OfficeSet,
                    ProfessionalSet,
                    AdministratorSet
                };
            }

            /// <summary>
            /// Compared with the Eng client, this one lacks MSOfficeIntegration and
            /// EditAssignments.
            /// </summary>
            public static readonly ModuleLicense Client = new ModuleLicense(
                LicenseId.Client,
                Strings.Texts.LicenseClient,
                LicenseFunction.Connect,
                LicenseFunction.EditReferenceObjects,
                LicenseFunction.SendMailItem,
                LicenseFunction.EditLinearProcedures,
                LicenseFunction.RunProcesses,
                LicenseFunction.EditTasks,
                LicenseFunction.EditCodifier
            );

            public static readonly ModuleLicense CRM = new ModuleLicense(
                LicenseId.Crm,
                "CRM",
                LicenseFunction.EditFiles,
                LicenseFunction.EditCRM
            );

            /// <summary>
            /// Only CreateReports; the Eng ReportDesigner also lists GenerateTechReports and
            /// GenerateBOM.
            /// </summary>
            public static readonly ModuleLicense Reports = new ModuleLicense(
                LicenseId.Report,
                Strings.Texts.ReportsLicense,
                LicenseFunction.CreateReports
            );

            public static readonly ModuleLicense SelroLiaCadIntegration = new ModuleLicense(
                LicenseId.SelroLiaIntegration,
                "T-FLEX CAD",
                LicenseFunction.SelroLiaCADIntegration
            );

            /// <summary>
            /// Lists GenerateBOM itself, since Reports here does not carry it.
            /// </summary>
            public static readonly ModuleLicense Nomenclature = new ModuleLicense(
                LicenseId.Nomenclature,
                Strings.Texts.NomenclatureLicense,
                LicenseFunction.EditFiles,
                LicenseFunction.EditNomenclature,
                LicenseFunction.EditModificationNotices,
                LicenseFunction.GenerateBOM
            );

            /// <summary>
            /// No SystemReferenceDevelopment here; that function sits in Development.
            /// </summary>
            public static readonly ModuleLicense Administration = new ModuleLicense(
                LicenseId.Administration,
                Strings.Texts.AdministrationLicense,
                LicenseFunction.EditProcedures,
                LicenseFunction.Configuration
            );

            /// <summary>
            /// An explicit three-function list, unlike the Eng Development, which is derived from
            /// the enum helper.
            /// </summary>
            public static readonly ModuleLicense Development = new ModuleLicense(
                LicenseId.Development,
                Strings.Texts.DevelopmentLicense,
                LicenseFunction.SystemReferenceDevelopment,
                LicenseFunction.UserReferenceDevelopment,
                LicenseFunction.MacroDevelopment
            );

            public static readonly ModuleSetLicense OfficeSet = new ModuleSetLicense(
                LicenseId.SetOffice,
                Strings.Texts.OfficeSet,
                Client,
                CRM,
                Reports
            );

            /// <summary>
            /// Like OfficeSet, plus CAD integration and Nomenclature.
            /// </summary>
            public static readonly ModuleSetLicense ProfessionalSet = new ModuleSetLicense(
                LicenseId.SetProfessional,
                Strings.Texts.ProfessionalSet,
                Client,
                CRM,
                Reports,
                SelroLiaCadIntegration,
                Nomenclature
            );

            /// <summary>
            /// Combines all seven single modules of this edition.
            /// </summary>
            public static readonly ModuleSetLicense AdministratorSet = new ModuleSetLicense(
                LicenseId.SetAdministrator,
                Strings.Texts.AdministratorSet,
                Client,
                CRM,
                Reports,
                SelroLiaCadIntegration,
                Nomenclature,
                Administration,
                Development
            );
        }
        #endregion

        #region RUS_PRODUCT_LICENSES
        /// <summary>
        /// Catalogue used for "Rus" and for any unrecognised key. Fields are assigned in a static
        /// constructor rather than by initialisers, which lets the full list be built once and
        /// reused as the content of DevelopmentSet.
        /// </summary>
        public static class Rus
        {
            /// <summary>
            /// Each readonly field is assigned exactly once, in the static constructor below.
            /// </summary>
            public static readonly ModuleLicense Client;
            public static readonly ModuleLicense DataEditing;
            public static readonly ModuleLicense Chancellery;
            public static readonly ModuleLicense CRM;
            public static readonly ModuleLicense SelroLiaCadIntegration;
            public static readonly ModuleLicense Nomenclature;
            public static readonly ModuleLicense Materials;
            public static readonly ModuleLicense Projects;
            public static readonly ModuleLicense Reports;
            public static readonly ModuleLicense Administration;
            public static readonly ModuleLicense Development;
            public static readonly ModuleLicense StructuredDocuments;
            public static readonly ModuleLicense RequirementsManagement;
            public static readonly ModuleLicense RisksManagement;
            public static readonly ModuleLicense CreoIntegration;
            public static readonly ModuleLicense SolidWorksIntegration;
            public static readonly ModuleLicense DeltaDesignIntegration;
            public static readonly ModuleLicense InventorIntegration;
            public static readonly ModuleLicense AutoCADIntegration;
            public static readonly ModuleLicense KompasIntegration;
            public static readonly ModuleLicense NxIntegration;
            public static readonly ModuleLicense SolidEdgeIntegration;
            public static readonly ModuleLicense CatiaIntegration;
            public static readonly ModuleSetLicense BasicSet;
            public static readonly ModuleSetLicense StandardSet;
            public static readonly ModuleSetLicense ECMSet;
            public static readonly ModuleSetLicense PDMSet;
            public static readonly ModuleSetLicense ChancellerySet;
            public static readonly ModuleSetLicense CRMSet;
            public static readonly ModuleSetLicense ProjectManagementSet;
            public static readonly ModuleSetLicense АdministratorSet;
            public static readonly ModuleSetLicense RequirementsManagementSet;
            public static readonly ModuleSetLicense RisksManagementSet;
            public static readonly ModuleLicense Technology;
            public static readonly ModuleLicense Rationing;
            public static readonly ModuleLicense RationingWelding;
            public static readonly ModuleLicense RationingCoating;
            public static readonly ModuleSetLicense TechnologySet;
            public static readonly ModuleSetLicense RationingSet;
            public static readonly ModuleLicense Metrology;
            public static readonly ModuleSetLicense MetrologySet;
            public static readonly ModuleSetLicense MdmBasicSet;
            public static readonly ModuleSetLicense MdmSet;
            public static readonly ModuleLicense ElectronicManuals;
            public static readonly ModuleSetLicense ElectronicManualsSet;
            public static readonly ModuleLicense KanbanBoards;
            public static readonly ModuleSetLicense KanbanBoardsSet;
            public static readonly ModuleSetLicense DevelopmentSet;

            /// <summary>
            /// Complete catalogue including DevelopmentSet, filled once by the static constructor.
            /// </summary>
            private static readonly ModuleLicense[] _licenses;

            /// <summary>
            /// Statements run top to bottom, so every module is assigned before any set that lists
            /// it; a set built earlier would capture null.
            /// </summary>
            static Rus()
            {
                // This client leaves reference-object, file and task editing to DataEditing.
                // BasicSet, which holds only Client, therefore does not include those functions.
                Client = new ModuleLicense(
                    LicenseId.Client,
                    Strings.Texts.LicenseClient,
                    LicenseFunction.Connect,
                    LicenseFunction.SendMailItem,
                    LicenseFunction.RunProcesses,
                    LicenseFunction.EditLinearProcedures,
                    LicenseFunction.EditAssignments,
                    LicenseFunction.EditCodifier
                );

                // Split out of the client in this edition. Most sets below pair it with Client.
                DataEditing = new ModuleLicense(
                        LicenseId.Editing,
                        Strings.Texts.DataEditingLic,
                        LicenseFunction.EditReferenceObjects,
                        LicenseFunction.EditFiles,
                        LicenseFunction.MSOfficeIntegration,
                        LicenseFunction.EditTasks
                    );

                // EditFiles is repeated in Chancellery, CRM, Nomenclature, Materials, Projects and
                // DataEditing, so any of them carries it.
                Chancellery = new ModuleLicense(
                    LicenseId.Chancellery,
                    Strings.Texts.ChancelleryLicense,
                    LicenseFunction.EditFiles,
                    LicenseFunction.EditChancelleryObjects
                );

                CRM = new ModuleLicense(
                    LicenseId.Crm,
                    "CRM",
                    LicenseFunction.EditFiles,
                    LicenseFunction.EditCRM
                );

                // Unlike Eng and Ger, this name comes from a Strings.Texts entry instead of a
                // literal.
                SelroLiaCadIntegration = new ModuleLicense(
                    LicenseId.SelroLiaIntegration,
                    Strings.Texts.LicenseSelroLiaIntegration,
                    LicenseFunction.SelroLiaCADIntegration
                );

                Nomenclature = new ModuleLicense(
                    LicenseId.Nomenclature,
                    Strings.Texts.NomenclatureLicense,
                    LicenseFunction.EditFiles,
                    LicenseFunction.EditNomenclature,
                    LicenseFunction.EditModificationNotices,
                    LicenseFunction.GenerateBOM
                );

                Materials = new ModuleLicense(
                    LicenseId.Materials,
                    Strings.Texts.LicenseMaterials,
                    LicenseFunction.EditFiles,
                    LicenseFunction.EditMaterials
                );

                // The field is Projects, but the id is ProjectManagement. It also repeats
                // EditTasks from DataEditing.
                Projects = new ModuleLicense(
                    LicenseId.ProjectManagement,
                    Strings.Texts.ProjectsLicense,
                    LicenseFunction.EditFiles,
                    LicenseFunction.EditProjects,
                    LicenseFunction.EditTasks
                );

                Reports = new ModuleLicense(
                    LicenseId.Report,
                    Strings.Texts.ReportsLicense,
                    LicenseFunction.CreateReports
                );

                Administration = new ModuleLicense(
                    LicenseId.Administration,
                    Strings.Texts.AdministrationLicense,
                    LicenseFunction.EditProcedures,
                    LicenseFunction.Configuration
                );

                // Same three functions as the Ger Development module.
                Development = new ModuleLicense(
                    LicenseId.Development,
                    Strings.Texts.DevelopmentLicense,
                    LicenseFunction.SystemReferenceDevelopment,
                    LicenseFunction.UserReferenceDevelopment,
                    LicenseFunction.MacroDevelopment
                );

                StructuredDocuments = new ModuleLicense(
                    LicenseId.StructuredDocumentsManagement,
                    Strings.Texts.StructuredDocumentsLicense,
                    LicenseFunction.StructuredDocuments
                );

                RequirementsManagement = new ModuleLicense(
                    LicenseId.ModuleRequirementsManagement,
                    Strings.Texts.RequirementsManagementLicense,
                    LicenseFunction.RequirementsManagement
                );

                // Keyed by RisksManagement; the set below reuses this module's display text.
                RisksManagement = new ModuleLicense(
                            LicenseId.RisksManagement,
                            Strings.Texts.RisksManagementLicense,
                            LicenseFunction.RisksManagement
                        );

                CreoIntegration = new ModuleLicense(
                    LicenseId.ProEIntegration,
                    "PTC Creo",
                    LicenseFunction.CreoIntegration
                );

                SolidWorksIntegration = new ModuleLicense(
                    LicenseId.SolidWorksIntegration,
                    "Solid Works",
                    LicenseFunction.SolidWorksIntegration
                );

                DeltaDesignIntegration = new ModuleLicense(
                    LicenseId.DeltaDesignIntegration,
                    "Delta Design",
                    LicenseFunction.DeltaDesignIntegration
                );

                InventorIntegration = new ModuleLicense(
                    LicenseId.InventorIntegration,
                    "Autodesk Inventor",
                    LicenseFunction.InventorIntegration
                );

                AutoCADIntegration = new ModuleLicense(
                    LicenseId.AutoCADIntegration,
                    "AutoCAD",
                    LicenseFunction.AutoCADIntegration
                );

                // Kompas takes its name from Strings.Texts, while the other CAD integrations use
                // literals.
                KompasIntegration = new ModuleLicense(
                    LicenseId.KompasIntegration,
                    Strings.Texts.KompasIntegrationLicense,
                    LicenseFunction.KompasIntegration
                );

                NxIntegration = new ModuleLicense(
                    LicenseId.NxIntegration,
                    "Siemens NX",
                    LicenseFunction.NxIntegration
                );

                SolidEdgeIntegration = new ModuleLicense(
                    LicenseId.SolidEdgeIntegration,
                    "Solid Edge",
                    LicenseFunction.SolidEdgeIntegration
                );

                CatiaIntegration = new ModuleLicense(
                    LicenseId.CatiaIntegration,
                    "Catia",
                    LicenseFunction.CatiaIntegration
                );

                // BasicSet holds only Client, and StandardSet adds DataEditing; the two differ by
                // that one module.
                BasicSet = new ModuleSetLicense(
                    LicenseId.SetBasic,
                    Strings.Texts.BasicLic,
                    Client
                );

                StandardSet = new ModuleSetLicense(
                    LicenseId.SetStandard,
                    Strings.Texts.StandartLic,
                    Client,
                    DataEditing
                );

                ECMSet = new ModuleSetLicense(
                    LicenseId.SetEcmMinimal,
                    Strings.Texts.ECMSet,
                    Client,
                    DataEditing,
                    Chancellery
                );

                // PDMSet reuses LicenseId.SetProfessional, the id Eng and Ger give to
                // ProfessionalSet, so under Rus that id resolves to this set.
                PDMSet = new ModuleSetLicense(
                    LicenseId.SetProfessional,
                    "PDM",
                    Client,
                    DataEditing,
                    SelroLiaCadIntegration,
                    Nomenclature,
                    Materials
                );

                ChancellerySet = new ModuleSetLicense(
                    LicenseId.SetChancellery,
                    Strings.Texts.CancellerySet,
                    Client,
                    Chancellery
                );

                // Keyed by SetManager and named with the literal "CRM", the same display name as
                // the CRM module.
                CRMSet = new ModuleSetLicense(
                    LicenseId.SetManager,
                    "CRM",
                    Client,
                    Chancellery,
                    CRM
                );

                ProjectManagementSet = new ModuleSetLicense(
                    LicenseId.SetProjectManager,
                    Strings.Texts.ProjectManagementSet,
                    Client,
                    DataEditing,
                    Projects
                );

                // Client and DataEditing plus Reports and Administration; no CAD integration,
                // unlike the Eng set with the same id.
                АdministratorSet = new ModuleSetLicense(
                    LicenseId.SetAdministrator,
                    Strings.Texts.AdministratorSetLic,
                    Client,
                    DataEditing,
                    Reports,
                    Administration
                );

                RequirementsManagementSet = new ModuleSetLicense(
                    LicenseId.SetRequirementsManagement,
                    Strings.Texts.RequirementsManagementSetLicense,
                    Client,
                    DataEditing,
                    RequirementsManagement,
                    StructuredDocuments
                );

                // Its name is the module's RisksManagementLicense text; MetrologySet,
                // ElectronicManualsSet and KanbanBoardsSet likewise reuse their module's text.
                RisksManagementSet = new ModuleSetLicense(
                                   LicenseId.SetRisksManagement,
                                   Strings.Texts.RisksManagementLicense,
                                   Client,
                                   RisksManagement
                                );

                // Repeats EditModificationNotices from Nomenclature and GenerateTechReports, which
                // no other Rus module lists.
                Technology = new ModuleLicense(
                    LicenseId.Technology,
                    Strings.Texts.TechnologyLicense,
                    LicenseFunction.Technology,
                    LicenseFunction.EditModificationNotices,
                    LicenseFunction.GenerateTechReports
                );

                Rationing = new ModuleLicense(
                    LicenseId.Rationing,
                    Strings.Texts.RationingLicense,
                    LicenseFunction.Rationing
                );

                RationingWelding = new ModuleLicense(
                    LicenseId.RationingWelding,
                    Strings.Texts.RationingWeldingLicense,
                    LicenseFunction.RationingWelding
                );

                RationingCoating = new ModuleLicense(
                    LicenseId.RationingCoating,
                    Strings.Texts.RationingCoatingLicense,
                    LicenseFunction.RationingCoating
                );

                // Equals PDMSet's modules plus Technology.
                TechnologySet = new ModuleSetLicense(
                    LicenseId.SetTechnology,
                    Strings.Texts.TechnologySet,
                    Client,
                    DataEditing,
                    Technology,
                    SelroLiaCadIntegration,
                    Nomenclature,
                    Materials
                );

                // TechnologySet plus the three rationing modules: Rationing, RationingWelding and
                // RationingCoating.
                RationingSet = new ModuleSetLicense(
                    LicenseId.RationingSet,
                    Strings.Texts.RationingSet,
                    Client,
                    DataEditing,
                    Technology,
                    SelroLiaCadIntegration,
                    Rationing,
                    RationingWelding,
                    RationingCoating,
                    Nomenclature,
                    Materials
                );

                Metrology = new ModuleLicense(
                    LicenseId.MetrologyModule,
                    Strings.Texts.MetrologyLicense,
                    LicenseFunction.Metrology
                );

                MetrologySet = new ModuleSetLicense(
                    LicenseId.MetrologySet,
                    Strings.Texts.MetrologyLicense,
                    Client,
                    Metrology
                );

                // Uses the overload that takes a module array and a separate LicenseFunction
                // array. LicenseFunction.Mdm is passed to the set directly, because no standalone
                // Mdm module exists. The set's id is MdmModule.
                MdmBasicSet = new ModuleSetLicense(
                    LicenseId.MdmModule,
                    Strings.Texts.MdmBasicLicense,
                    new ModuleLicense[] { Client, DataEditing, Materials },
                    new LicenseFunction[] { LicenseFunction.Mdm }
                );

                // Passes the same Mdm function as MdmBasicSet, over a wider module array that adds
                // Reports and Administration.
                MdmSet = new ModuleSetLicense(
                    LicenseId.MdmSet,
                    Strings.Texts.MdmLicense,
                    new ModuleLicense[] { Client, DataEditing, Materials, Reports, Administration },
                    new LicenseFunction[] { LicenseFunction.Mdm }
                );

                ElectronicManuals = new ModuleLicense(
                    LicenseId.ElectronicManuals,
                    Strings.Texts.ElectronicManuals,
                    LicenseFunction.ElectronicManuals
                );

                ElectronicManualsSet = new ModuleSetLicense(
                    LicenseId.ElectronicManualsSet,
                    Strings.Texts.ElectronicManuals,
                    Client,
                    ElectronicManuals,
                    DataEditing,
                    Nomenclature,
                    Materials,
                    SelroLiaCadIntegration
                );

                KanbanBoards = new ModuleLicense(
                    LicenseId.KanbanBoards,
                    Strings.Texts.KanbanBoards,
                    LicenseFunction.KanbanBoards
                    );

                KanbanBoardsSet = new ModuleSetLicense(
                    LicenseId.SetKanbanBoards,
                    Strings.Texts.KanbanBoards,
                    Client,
                    KanbanBoards
                    );

                // Lists every entry except DevelopmentSet, 47 in all. Order does not matter,
                // because Licenses re-sorts by id. A license missing from this list can neither be
                // looked up nor be part of DevelopmentSet.
                ModuleLicense[] licenses = new ModuleLicense[]
                {
                    Client,
                    DataEditing,
                    Chancellery,
                    CRM,
                    Nomenclature,
                    Materials,
                    Projects,
                    Reports,
                    Administration,
                    Development,
                    RequirementsManagement,
                    StructuredDocuments,
                    ElectronicManuals,
                    KanbanBoards,
                    SelroLiaCadIntegration,
                    CreoIntegration,
                    SolidWorksIntegration,
                    DeltaDesignIntegration,
                    InventorIntegration,
                    AutoCADIntegration,
                    KompasIntegration,
                    NxIntegration,
                    SolidEdgeIntegration,
                    CatiaIntegration,
                    BasicSet,
                    StandardSet,
                    ECMSet,
                    PDMSet,
                    ChancellerySet,
                    CRMSet,
                    ProjectManagementSet,
                    RequirementsManagementSet,
                    АdministratorSet,
                    MdmBasicSet,
                    MdmSet,
                    RisksManagement,
                    RisksManagementSet,
                    ElectronicManualsSet,
                    KanbanBoardsSet,
                    Technology,
                    Rationing,
                    RationingWelding,
                    RationingCoating,
                    TechnologySet,
                    RationingSet,
                    Metrology,
                    MetrologySet
                };

                // Built after the list so it can take the whole array, sets included, as its
                // modules. It cannot contain itself, because it was still null when the array was
                // filled.
                DevelopmentSet = new ModuleSetLicense(
                    LicenseId.SetDeveloper,
                    Strings.Texts.DevelopmentSetLic,
                    licenses
                );

                // Appends DevelopmentSet, giving the 48 entries that become the Rus cache.
                _licenses = licenses.Concat(new ModuleLicense[] { DevelopmentSet }).ToArray();
            }

            public static ModuleLicense[] GetLicenses()
            {
                // Returns the shared array itself rather than a copy; Licenses only reads from it.
                return _licenses;
            }
        }
        #endregion
    }
}
