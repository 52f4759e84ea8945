using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Certificate;
using SelroLia.DOCs.Model.References.Credentials;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.NavigationPanel;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.References.Settings;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.WorkingAreas;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.DataModels;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.References.CachingFileServer;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.References.Configurators;
using SelroLia.DOCs.References.StructureVariants;

namespace SelroLia.DOCs.Model
{
    /// <summary>
    /// Класс для доступа к справочникам
    /// </summary>
    public class SystemReferences : IDisposable
    {
        /// <summary>
        /// Cache of reference instances for this connection; every property and Get...Async method
        /// below resolves through it, so the same descriptor returns whatever instance the storage
        /// holds.
        /// </summary>
        private readonly ReferencesStorage _storage;
        
        /// <summary>
        /// Internal constructor: instances are created by the connection layer, not by client code.
        /// </summary>
        internal SystemReferences(ServerConnection connection)
        {
            // A null connection is rejected here because every accessor dereferences Connection
            // without checking.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            // The storage is owned by this object and released in Dispose; the false flag is
            // passed as-is to the storage constructor.
            _storage = new ReferencesStorage(connection, false);
        }

        /// <summary>
        /// Клиентское соедение с <see cref="Server"/>
        /// </summary>
        public ServerConnection Connection { get; }

        /// <summary>
        /// Справочник сертификатов электронной подписи
        /// </summary>
        public CertificateReference Certificates { get => GetReference<CertificateReference>(SpecialReference.Certificates); }

        /// <summary>
        /// Асинхронно получить справочник сертификатов электронной подписи
        /// </summary>
        public async ValueTask<CertificateReference> GetCertificatesAsync(CancellationToken token = default)
            => await GetReferenceAsync<CertificateReference>(SpecialReference.Certificates, token);

        /// <summary>
        /// Справочник цифровых пар ключей (цифровые подписи, сертификаты, шифрование)
        /// </summary>
        public CredentialsReference Credentials { get => GetReference<CredentialsReference>(SpecialReference.Credentials); }

        /// <summary>
        /// Асинхронно получить справочник цифровых пар ключей (цифровые подписи, сертификаты, шифрование)
        /// </summary>
        public async ValueTask<CredentialsReference> GetCredentialsAsync(CancellationToken token = default)
            => await GetReferenceAsync<CredentialsReference>(SpecialReference.Credentials, token);

        /// <summary>
        /// Справочник пользователей
        /// </summary>
        public UserReference Users { get => GetReference<UserReference>(SpecialReference.Users); }

        /// <summary>
        /// Асинхронно получить справочник пользователей
        /// </summary>
        public async ValueTask<UserReference> GetUsersAsync(CancellationToken token = default)
            => await GetReferenceAsync<UserReference>(SpecialReference.Users, token);

        /// <summary>
        /// Справочник глобальных параметров 
        /// </summary>
        public GlobalParameterReference GlobalParameters { get => GetReference<GlobalParameterReference>(SpecialReference.GlobalParameters); }

        /// <summary>
        /// Асинхронно получить справочник глобальных параметров 
        /// </summary>
        public async ValueTask<GlobalParameterReference> GetGlobalParametersAsync(CancellationToken token = default)
            => await GetReferenceAsync<GlobalParameterReference>(SpecialReference.GlobalParameters, token);

        /// <summary>
        /// Справочник макросов
        /// </summary>
        public MacroReference Macros { get => GetReference<MacroReference>(SpecialReference.Macros); }


        /// <summary>
        /// Асинхронно получить справочник макросов
        /// </summary>
        public async ValueTask<MacroReference> GetMacrosAsync(CancellationToken token = default)
            => await GetReferenceAsync<MacroReference>(SpecialReference.Macros, token);

        /// <summary>
        /// Справочник отчетов и печатных форм
        /// </summary>
        public ReportReference Reports { get => GetReference<ReportReference>(SpecialReference.Reports); }

        /// <summary>
        /// Асинхронно получить справочник отчетов и печатных форм
        /// </summary>
        public async ValueTask<ReportReference> GetReportsAsync(CancellationToken token = default)
            => await GetReferenceAsync<ReportReference>(SpecialReference.Reports, token);

        /// <summary>
        /// Справочник единиц измерения
        /// </summary>
        public UnitReference Units { get => GetReference<UnitReference>(SpecialReference.Units); }


        /// <summary>
        /// Асинхронно получить справочник единиц измерения
        /// </summary>
        public async ValueTask<UnitReference> GetUnitsAsync(CancellationToken token = default)
            => await GetReferenceAsync<UnitReference>(SpecialReference.Units, token);

        /// <summary>
        /// Справочник рабочих областей (макетов пользовательских интерфейсов)
        /// </summary>
        public WorkingAreaReference WorkingAreas { get => GetReference<WorkingAreaReference>(SpecialReference.WorkingAreas); }

        /// <summary>
        /// Асинхронно получить справочник рабочих областей (макетов пользовательских интерфейсов)
        /// </summary>
        public async ValueTask<WorkingAreaReference> GetWorkingAreasAsync(CancellationToken token = default)
            => await GetReferenceAsync<WorkingAreaReference>(SpecialReference.WorkingAreas, token);

        /// <summary>
        /// Справочник настроек панели навигации
        /// </summary>
        public NavigationPanelReference NavigationPanel { get => GetReference<NavigationPanelReference>(SpecialReference.NavigationPanel); }

        /// <summary>
        /// Асинхронно получить справочник настроек панели навигации
        /// </summary>
        public async ValueTask<NavigationPanelReference> GetNavigationPanelAsync(CancellationToken token = default)
            => await GetReferenceAsync<NavigationPanelReference>(SpecialReference.NavigationPanel, token);

        /// <summary>
        /// Справочник папок присвоений
        /// </summary>
        public AssignmentFolderReference AssignmentFolders { get => GetReference<AssignmentFolderReference>(AssignmentFolderReference.ReferenceId); }

        /// <summary>
        /// Асинхронно получить справочник папок присвоений
        /// </summary>
        public async ValueTask<AssignmentFolderReference> GetAssignmentFoldersAsync(CancellationToken token = default)
            => await GetReferenceAsync<AssignmentFolderReference>(AssignmentFolderReference.ReferenceId, token: token);

        /// <summary>
        /// Справочник удаленных файл-серверов
        /// </summary>
        public FileServerReference FileServers { get => GetReference<FileServerReference>(SpecialReference.FileServers); }

        /// <summary>
        /// Асинхронно получить справочник удаленных файл-серверов
        /// </summary>
        public async ValueTask<FileServerReference> GetFileServersAsync(CancellationToken token = default)
            => await GetReferenceAsync<FileServerReference>(SpecialReference.FileServers, token);

        /// <summary>
        /// Справочник удаленных кеширующих файл-серверов
        /// </summary>
        public CachingFileServerReference CachingFileServers { get => GetReference<CachingFileServerReference>(SpecialReference.CachingFileServers); }

        /// <summary>
        /// Асинхронно получить справочник удаленных кеширующих файл-серверов
        /// </summary>
        public async ValueTask<CachingFileServerReference> GetCachingFileServersAsync(CancellationToken token = default)
            => await GetReferenceAsync<CachingFileServerReference>(SpecialReference.CachingFileServers, token);

        /// <summary>
        /// Resolved by the reference's own Guid with throwOnError set, so a storage failure
        /// surfaces as an exception, while an absent descriptor still yields null.
        /// </summary>
        public StructureTypesReference StructureTypes { get => GetReference<StructureTypesReference>(StructureTypesReference.ReferenceId, true); }

        /// <summary>
        /// Asynchronous counterpart of StructureTypes, with the same Guid lookup and error mode.
        /// </summary>
        public async ValueTask<StructureTypesReference> GetStructureTypesAsync(CancellationToken token = default)
            => await GetReferenceAsync<StructureTypesReference>(StructureTypesReference.ReferenceId, true, token);

        /// <summary>
        /// Справочник контээкстов проектирования изделия.
        /// </summary>
        public DesignContextsReference DesignContexts { get => GetReference<DesignContextsReference>(SystemParameterGroups.DesignContexts, true); }

        /// <summary>
        /// Асинхронно получить справочник контээкстов проектирования изделия.
        /// </summary>
        public async ValueTask<DesignContextsReference> GetDesignContextsAsync(CancellationToken token = default) 
            => await GetReferenceAsync<DesignContextsReference>(SystemParameterGroups.DesignContexts, true, token);

        /// <summary>
        /// Справочник классификации изделий
        /// </summary>
        public ProductsClassifierReference ProductsClassifier
            => GetReference<ProductsClassifierReference>(SystemParameterGroups.ProductsClassifier, true);

        /// <summary>
        /// Асинхронно получить справочник классификации изделий
        /// </summary>
        public async ValueTask<ProductsClassifierReference> GetProductsClassifierAsync(CancellationToken token = default)
            => await GetReferenceAsync<ProductsClassifierReference>(SystemParameterGroups.ProductsClassifier, true, token);

        /// <summary>
        /// Справочник возможных опций изделий
        /// </summary>
        public ProductOptionsReference ProductOptions
            => GetReference<ProductOptionsReference>(SystemParameterGroups.ProductOptions, true);

        /// <summary>
        /// Справочник возможных значений опций
        /// </summary>
        public ProductOptionValuesReference ProductOptionValues
            => GetReference<ProductOptionValuesReference>(SystemParameterGroups.ProductOptionValues, true);

        /// <summary>
        /// Асинхронно получить справочник возможных опций изделий
        /// </summary>
        public async ValueTask<ProductOptionsReference> GetProductOptionsAsync(CancellationToken token = default)
            => await GetReferenceAsync<ProductOptionsReference>(SystemParameterGroups.ProductOptions, true, token);

        /// <summary>
        /// Асинхронно получить справочник возможных значений опций
        /// </summary>
        public async ValueTask<ProductOptionValuesReference> GetProductOptionValuesAsync(CancellationToken token = default)
            => await GetReferenceAsync<ProductOptionValuesReference>(SystemParameterGroups.ProductOptionValues, true, token);

        /// <summary>
        /// Справочник правил именования ревизий
        /// </summary>
        public RevisionNamingRulesReference RevisionNamingRules
            => GetReference<RevisionNamingRulesReference>(SystemParameterGroups.RevisionNamingRules, true);


        /// <summary>
        /// Асинхронно получить справочник правил именования ревизий
        /// </summary>
        public async ValueTask<RevisionNamingRulesReference> GetRevisionNamingRulesAsync(CancellationToken token = default)
            => await GetReferenceAsync<RevisionNamingRulesReference>(SystemParameterGroups.RevisionNamingRules, true, token);

        /// <summary>
        /// Справочник применяемости в изделии
        /// </summary>
        public ProductsApplicabilityReference ProductsApplicability
        {
            // Returns null instead of querying the catalog when the product data module is not
            // installed, so callers must handle a null reference.
            get
            {
                // The installation check runs on every read; the result is not cached here.
                return Connection.ReferenceCatalog.IsPDMInstalled
                    ? GetReference<ProductsApplicabilityReference>(SystemParameterGroups.ApplicabilityInProducts, true)
                    : null;
            }
        }

        /// <summary>
        /// Асинхронно получить справочник применяемости в изделии
        /// </summary>
        public async ValueTask<ProductsApplicabilityReference> GetProductsApplicabilityAsync(CancellationToken token = default)
        {
            // Same installation check as the synchronous property; returns null without awaiting
            // anything when the module is absent.
            return Connection.ReferenceCatalog.IsPDMInstalled
                ? await GetReferenceAsync<ProductsApplicabilityReference>(SystemParameterGroups.ApplicabilityInProducts, true, token).ConfigureAwait(false)
                : null;
        }

        /// <summary>
        /// Справочник настроек типовых исполнений
        /// </summary>
        public TypicalConfigurationSettingsReference TypicalConfigurationSettings
            => GetReference<TypicalConfigurationSettingsReference>(SystemParameterGroups.TypicalConfigurationSettings, true);
        

        /// <summary>
        /// Асинхронно получить справочник настроек типовых исполнений
        /// </summary>
        public async ValueTask<TypicalConfigurationSettingsReference> GetTypicalConfigurationSettingsAsync(CancellationToken token = default)
            => await GetReferenceAsync<TypicalConfigurationSettingsReference>(SystemParameterGroups.TypicalConfigurationSettings, true, token);

        /// <summary>
        /// Typed only as the base Reference and looked up with throwOnError false, so a storage
        /// failure and a missing descriptor both come back as null.
        /// </summary>
        public Reference MasterDataServers { get => GetReference<Reference>(SystemParameterGroups.MasterDataServers); }

        /// <summary>
        /// Асинхронно получить Справочник "Серверы мастер-данных"
        /// </summary>
        public async ValueTask<Reference> GetMasterDataServersAsync(CancellationToken token = default)
            => await GetReferenceAsync<Reference>(SystemParameterGroups.MasterDataServers, false, token);

        /// <summary>
        /// Справочник "Поисковые запросы"
        /// </summary>
        public SearchQueryReference SearchQueries { get => GetReference<SearchQueryReference>(SystemParameterGroups.SearchQueries); }

        /// <summary>
        /// Асинхронно получить Справочник "Поисковые запросы"
        /// </summary>
        public async ValueTask<SearchQueryReference> GetSearchQueriesAsync(CancellationToken token = default)
            => await GetReferenceAsync<SearchQueryReference>(SystemParameterGroups.SearchQueries, false, token);

        /// <summary>
        /// Справочник настроек сервиса "Конфигураторы"
        /// </summary>
        public ConfiguratorsReference Configurators => GetReference<ConfiguratorsReference>(SystemParameterGroups.Configurators, true);

        /// <summary>
        /// Асинхронно получить справочник настроек сервиса "Конфигураторы"
        /// </summary>
        public async ValueTask<ConfiguratorsReference> GetConfiguratorsAsync(CancellationToken token = default)
            => await GetReferenceAsync<ConfiguratorsReference>(SystemParameterGroups.Configurators, true, token);

       
        /// <summary>
        /// Dialog catalog configured within the project; looked up by Guid with throwOnError set.
        /// </summary>
        public UserDialogsReference UserDialogs { get => GetReference<UserDialogsReference>(SystemParameterGroups.UserDialogs, true); }

        /// <summary>
        /// Асинхронно получить справочник диалоговых окон, настроенных в рамках проекта
        /// </summary>
        public async ValueTask<UserDialogsReference> GetUserDialogsAsync(CancellationToken token = default)
            => await GetReferenceAsync<UserDialogsReference>(SystemParameterGroups.UserDialogs, true, token);

        /// <summary>
        /// Справочник экземпляров изделий
        /// </summary>
        public ProductsInstancesReference ProductsInstances 
            => GetReference<ProductsInstancesReference>(SystemParameterGroups.ProductsInstances, true);

        /// <summary>
        /// Асинхронно получить справочник экземпляров изделий
        /// </summary>
        public async ValueTask<ProductsInstancesReference> GetProductsInstancesAsync(CancellationToken token = default)
            => await GetReferenceAsync<ProductsInstancesReference>(SystemParameterGroups.ProductsInstances, true, token);

        /// <summary>
        /// Справочник номеров тестовых сборок
        /// </summary>
        public ProductsDesignNumbersReference ProductDesignNumbers => GetReference<ProductsDesignNumbersReference>(SystemParameterGroups.ProductDesignNumbers, true);

        /// <summary>
        /// Асинхронно получить справочник номеров тестовых сборок
        /// </summary>
        public async ValueTask<ProductsDesignNumbersReference> GetProductDesignNumbersAsync(CancellationToken token = default)
            => await GetReferenceAsync<ProductsDesignNumbersReference>(SystemParameterGroups.ProductDesignNumbers, true, token);


        /// <summary>
        /// Справочник категорий изделий
        /// </summary>
        public CategoriesReference ProductCategories
            => GetReference<CategoriesReference>(SystemParameterGroups.ProductCategories, true);

        /// <summary>
        /// Асинхронно получить справочник категорий изделий
        /// </summary>
        public async ValueTask<CategoriesReference> GetProductCategoriesAsync(CancellationToken token = default)
            => await GetReferenceAsync<CategoriesReference>(SystemParameterGroups.ProductCategories, true, token);

        /// <summary>
        /// Справочник моделей данных
        /// </summary>
        public DataModelsReference DataModels => GetReference<DataModelsReference>(SystemParameterGroups.DataModels, true);

        /// <summary>
        /// Асинхронно получить справочник моделей данных
        /// </summary>
        public async ValueTask<DataModelsReference> GetDataModelsAsync(CancellationToken token = default)
            => await GetReferenceAsync<DataModelsReference>(SystemParameterGroups.DataModels, true, token);

        /// <summary>
        /// Синхронизация параметров
        /// </summary>
        public NomParametersSynchroReference NomParametersSynchro => GetReference<NomParametersSynchroReference>(SystemParameterGroups.NomParametersSynchroReference, true);

        /// <summary>
        /// Асинхронно получить Синхронизация параметров
        /// </summary>
        public async ValueTask<NomParametersSynchroReference> GetNomParametersSynchroAsync(CancellationToken token = default)
            => await GetReferenceAsync<NomParametersSynchroReference>(SystemParameterGroups.NomParametersSynchroReference, true, token);

        /// <summary>
        /// Catalog of product structure variants; looked up by Guid with throwOnError set, null
        /// only when the descriptor is absent.
        /// </summary>
        public StructureVariantsReference StructureVariants
         => GetReference<StructureVariantsReference>(SystemParameterGroups.StructureVariants, true);

        /// <summary>
        /// Справочник Варианты структуры изделия
        /// </summary>
        public async ValueTask<StructureVariantsReference> GetStructureVariantsAsync(CancellationToken token = default)
          => await GetReferenceAsync<StructureVariantsReference>(SystemParameterGroups.StructureVariants, true, token).ConfigureAwait(false);

        /// <summary>
        /// Справочник наборов таблиц параметрических исполнений
        /// </summary>
        public OptionsTableSetReference OptionsTableSet =>
            GetReference<OptionsTableSetReference>(SystemParameterGroups.OptionsSet, true);

        /// <summary>
        /// Асинхронно получить справочник наборов таблиц параметрических исполнений
        /// </summary>
        /// <param name="token">Токен для отмены асинхронной задачи (опционально)</param>
        public async ValueTask<OptionsTableSetReference> GetOptionsTableSetAsync(CancellationToken token = default) =>
            await GetReferenceAsync<OptionsTableSetReference>(SystemParameterGroups.OptionsSet, true, token);

        /// <summary>
        /// Lookup by a built-in reference kind; the descriptor is passed to the storage with no
        /// null check and throwOnError false.
        /// </summary>
        private T GetReference<T>(SpecialReference reference)
            where T : Reference
        {
            // The synchronous path reads the connection's ReferenceCatalog property, while the
            // async path below awaits GetReferenceCatalogAsync.
            var desc = Connection.ReferenceCatalog.Find(reference);
            // A direct cast: if the storage returns an instance of another type, this throws
            // InvalidCastException rather than returning null.
            return (T)_storage.Get(desc, false);
        }

        /// <summary>
        /// Asynchronous form of the SpecialReference lookup; ConfigureAwait(false) keeps
        /// continuations off the caller's synchronization context.
        /// </summary>
        private async ValueTask<T> GetReferenceAsync<T>(SpecialReference reference, CancellationToken token = default)
           where T : Reference
        {
            // The token covers only catalog loading and storage retrieval, not the cast that
            // follows.
            var desc = (await Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false)).Find(reference);
            return (T)await _storage.GetAsync(desc, false, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Lookup by Guid; throwOnError defaults to false, and properties that need strict
        /// behaviour pass true.
        /// </summary>
        private T GetReference<T>(Guid referenceId, bool throwOnError = false)
            where T : Reference
        {
            var desc = Connection.ReferenceCatalog.Find(referenceId);
            // A Guid absent from the catalog gives null without touching the storage, whatever
            // throwOnError is.
            return desc != null ? (T)_storage.Get(desc, throwOnError) : null;
        }

        /// <summary>
        /// Asynchronous Guid lookup; named arguments let callers pass the token while keeping the
        /// default error mode.
        /// </summary>
        private async ValueTask<T> GetReferenceAsync<T>(Guid referenceId, bool throwOnError = false, CancellationToken token = default)
           where T : Reference
        {
            var desc = (await Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false)).Find(referenceId);
            // Null descriptor short-circuits to null, matching the synchronous overload.
            return desc != null ? (T)await _storage.GetAsync(desc, throwOnError, token).ConfigureAwait(false) : null;
        }

        /// <summary>
        /// Disposes only the owned storage; the Connection passed in is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _storage.Dispose();
            // Suppresses finalization for types derived from this class, which declares no
            // finalizer itself.
            GC.SuppressFinalize(this);
        }
    }
}
