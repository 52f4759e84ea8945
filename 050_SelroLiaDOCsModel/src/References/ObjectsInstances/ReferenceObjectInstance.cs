/*
 * Represents one record in the object-instances reference and resolves what it points to: the main
 * object, the complex hierarchy link and instances in other structure variants. The main object
 * and the hierarchy link are copied into a fresh reference whose ActiveStructure matches this
 * instance's reference. They are cached in fields shared by the sync properties and their async
 * methods. When alternate representations are configured, the hierarchy link's child is redirected
 * to the main object. Representation replacement goes to the server after checking the main
 * object. Load settings are extended with the main object's loaded parameters.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using JetBrains.Annotations;

using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using Strings = SelroLia.DOCs.Resources.Strings;
using RequestHandler = SelroLia.DOCs.RPC.Client.RequestHandler;

namespace SelroLia.DOCs.Model.References.ObjectsInstances
{
    /// <summary>
    /// Представляет объект справочника Экземпляры объектов.
    /// </summary>
    public class ReferenceObjectInstance : SpecialReferenceObject<ObjectsInstancesReference>
    {
        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="reference">Справочник, из которого был получен объект</param>
        [DebuggerHidden, DebuggerStepThrough]
        internal ReferenceObjectInstance([NotNull] ObjectsInstancesReference reference) : base(reference)
        {
        }

        #region Business Logic
        /// <summary>
        /// Гуид параметра "Гуид группы АП экземпляра объетка"
        /// </summary>
        public static readonly Guid InstancesAltRepGroupGuidParameterGuid = new Guid("279F2400-D73D-4233-A79E-21234C00C9EC");

        /// <summary>
        /// Cache for the main object, filled on first read by the property or by
        /// GetReferenceObjectAsync and shared by both. It holds the copy made in this instance's
        /// active structure and is replaced only through the internal setter.
        /// </summary>
        private ReferenceObject _referenceObject;
        /// <summary>
        /// Главный объект
        /// </summary>
        public ReferenceObject ReferenceObject
        {
            get
            {
                if (_referenceObject != null)
                    return _referenceObject;

                // If the link is absent or its reference has no load settings, null is returned
                // and nothing is cached, so the next read tries again.
                OneToOneLink link = Links.ToOne[Reference.ParameterGroup.InstancesGroupInfo.LinkToObject];
                if (link?.LinkReference.Objects.LoadSettings == null)
                    return null;
                ReferenceObject obj = link.LinkedObject;
                if (obj == null)
                    return null;
                // The linked object is copied into a new reference with this instance's
                // ActiveStructure, so the main object is seen in the same structure as the
                // instance.
                _referenceObject = GetObjectCopy(obj);
                return _referenceObject;

            }
            internal set
            {
                _referenceObject = value;
            }
        }
        /// <summary>
        /// Cache for the hierarchy link, shared by the property and GetComplexHierarchyLinkAsync; a
        /// null result is never stored, so it is looked up again next time.
        /// </summary>
        private ComplexHierarchyLink _complexHierarchyLink;
        /// <summary>
        /// Связка. Иерархическое отношение между объектами-источниками
        /// </summary>
        public ComplexHierarchyLink ComplexHierarchyLink
        {
            get
            {
                if (_complexHierarchyLink != null)
                {
                    return _complexHierarchyLink;
                }

                InstancesGroupInfo groupInfo = Reference.ParameterGroup.InstancesGroupInfo;
                ComplexHierarchyLink hierarchyLink = Links.ToOneToComplexHierarchy[groupInfo.LinkToHierarchy].LinkedComplexLink;

                if (hierarchyLink == null)
                {
                    return null;
                }

                // The link is copied into a reference set to this instance's active structure, in
                // the same way as the main object.
                hierarchyLink = GetHierarchyLinkCopy(hierarchyLink);

                if (hierarchyLink == null)
                {
                    return null;
                }

                // With no alternate-representation relation in the group info, or no
                // alternate-representation parameter, the copied link is cached as it is and the
                // main object is never read.
                if (groupInfo.LinkToAltRep == null || AltRepGroupGuidParameter == null)
                {
                    _complexHierarchyLink = hierarchyLink;
                    return _complexHierarchyLink;
                }

                // Past this point the main object is required; if it is missing, an
                // InvalidOperationException is thrown whose message is only the property name.
                if (ReferenceObject == null)
                {
                    throw new InvalidOperationException(nameof(ReferenceObject));
                }

                // The child is redirected only when all three hold: the link's child is not the
                // main object, the stored group GUID is set, and that GUID differs from this
                // instance's Guid. Example: child id 10, main object id 12 and a parameter holding
                // another GUID, so the child becomes the main object. With child id 12 nothing
                // changes.
                if (hierarchyLink.ChildObjectId != ReferenceObject.Id &&
                    !AltRepGroupGuidParameter.IsEmpty &&
                    AltRepGroupGuidParameter.GetGuid() != Guid)
                {
                    hierarchyLink.ChangeChildObject(ReferenceObject);
                }

                _complexHierarchyLink = hierarchyLink;
                return _complexHierarchyLink;
            }
            internal set
            {
                _complexHierarchyLink = value;
            }
        }

        /// <summary>
        /// Инстансы связанные с текущим объектом, в структуре-источнике.
        /// </summary>
        /// <remarks>
        /// Если спрособность работы со структурами отключена, то возвращает <see langword="null"/>.
        /// </remarks>
        public IEnumerable<ReferenceObjectInstance> SourceStructureInstances
        {
            get
            {
                // Returns null, not an empty sequence, when structure types are off or the
                // relation has no load settings, so callers must check for null.
                if (!Reference.ParameterGroup.SupportsStructureTypes)
                {
                    return null;
                }

                // Working on a copy of this instance keeps the configuration switch below on the
                // copy's own reference instead of this instance's reference.
                OneToManyRelation relation = GetInstanceCopy().Links.ToMany[Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances];

                if (relation?.LinkReference.Objects.LoadSettings == null)
                {
                    return null;
                }

                relation.LinkReference.Objects.LoadSettings.UseConfigurationSettings = false;
                return relation.GetLinkedObjects<ReferenceObjectInstance>();
            }
        }

        /// <summary>
        /// Параметр, который хранит в себе куда указывает инстанс, 
        /// в случае альтернативной подстановки.
        /// Guid = 279F2400D73D4233A79E21234C00C9EC.
        /// </summary>
        public Parameter AltRepGroupGuidParameter => ParameterValues[InstancesAltRepGroupGuidParameterGuid];

        /// <summary>
        /// Получение главного объекта.
        /// </summary>
        /// <param name="token">Токен отмены операции</param>
        /// <returns><see cref="ReferenceObject"/></returns>
        public async ValueTask<ReferenceObject> GetReferenceObjectAsync(CancellationToken token)
        {
            // Shares the cache with the ReferenceObject property and follows the same checks, but
            // it loads the linked object and creates the copy's reference asynchronously.
            if (_referenceObject != null)
                return _referenceObject;

            OneToOneLink link = Links.ToOne[Reference.ParameterGroup.InstancesGroupInfo.LinkToObject];

            if (link?.LinkReference.Objects.LoadSettings == null)
                return null;

            ReferenceObject obj = await link.GetLinkedObjectAsync(token).ConfigureAwait(false);

            if (obj == null)
            {
                return null;
            }

            _referenceObject = await GetObjectCopyAsync(obj, token).ConfigureAwait(false);
            return _referenceObject;
        }

        /// <summary>
        /// Получение связки.
        /// </summary>
        /// <param name="token">Токен отмены операции</param>
        /// <returns><see cref="ComplexHierarchyLink"/></returns>
        public async ValueTask<ComplexHierarchyLink> GetComplexHierarchyLinkAsync(CancellationToken token)
        {
            if (_complexHierarchyLink != null)
            {
                return _complexHierarchyLink;
            }

            InstancesGroupInfo groupInfo = Reference.ParameterGroup.InstancesGroupInfo;
            // Unlike the property, the relation groups are fetched asynchronously, and the
            // alternate-representation relation is fetched before the link is copied.
            ParameterGroup linkToHierarchy = await groupInfo.GetLinkToHierarchyAsync(token).ConfigureAwait(false);
            ComplexHierarchyLink hierarchyLink = await Links.ToOneToComplexHierarchy[linkToHierarchy].GetLinkedComplexLinkAsync(token).ConfigureAwait(false);

            if (hierarchyLink == null)
            {
                return null;
            }

            ParameterGroup linkToAltRep = await groupInfo.GetLinkToAltRepAsync(token).ConfigureAwait(false);
            hierarchyLink = await GetHierarchyLinkCopyAsync(hierarchyLink, token).ConfigureAwait(false);

            if (linkToAltRep == null || AltRepGroupGuidParameter == null)
            {
                _complexHierarchyLink = hierarchyLink;
                return hierarchyLink;
            }

            // This call may fill the main-object cache, so a later ReferenceObject read returns
            // the same copy.
            ReferenceObject referenceObject = await GetReferenceObjectAsync(token).ConfigureAwait(false);

            if (referenceObject == null)
            {
                throw new InvalidOperationException(nameof(referenceObject));
            }

            if (hierarchyLink.ChildObjectId != referenceObject.Id &&
                !AltRepGroupGuidParameter.IsEmpty &&
                AltRepGroupGuidParameter.GetGuid() != Guid)
            {
                hierarchyLink.ChangeChildObject(referenceObject);
            }

            _complexHierarchyLink = hierarchyLink;
            return _complexHierarchyLink;
        }
        /// <summary>
        /// Замена представления (работает только для инстансов номенклатуры)
        /// </summary>
        /// <param name="sourceNewAltRepId">ID нового ассоциированного представления прародителя</param>
        public int ReplaceRepresentation(int sourceNewAltRepId)
        {
            // Goes through the ReferenceObject property, so this may load and cache the
            // main-object copy.
            ReferenceObject referenceObject = ReferenceObject;

            if (referenceObject == null)
            {
                throw new InvalidOperationException(nameof(referenceObject));
            }

            // Only a main object from the nomenclature reference whose class supports alternate
            // representations passes. Otherwise the message names the offending reference or
            // class.
            var nomenclatureObject = referenceObject as NomenclatureObject;

            if (nomenclatureObject == null)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceDoesntSupportsAltRepsMessage, referenceObject.Reference.Name));
            }

            if (!nomenclatureObject.Class.SupportsAltReps)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.ClassDoesntSupportsAltRepsMessage, nomenclatureObject.Class.Name));
            }

            // The server does the replacement for this reference id and instance id, and its
            // integer result is returned unchanged.
            return Reference.Connection.Server.ReplaceRepresentation(Reference.Id, Id, sourceNewAltRepId);
        }

        /// <summary>
        /// Замена представления (работает только для инстансов номенклатуры) асинхронная версия
        /// </summary>
        /// <param name="sourceNewAltRepId">ID нового ассоциированного представления прародителя</param>
        /// <param name="token">Токен отмены операции</param>
        public async ValueTask<int> ReplaceRepresentationAsync(int sourceNewAltRepId, CancellationToken token = default)
        {
            // Even in this async version the main object is read synchronously through the
            // property.
            ReferenceObject referenceObject = ReferenceObject;

            if (referenceObject == null)
            {
                throw new InvalidOperationException(nameof(referenceObject));
            }

            var nomenclatureObject = referenceObject as NomenclatureObject;

            if (nomenclatureObject == null)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceDoesntSupportsAltRepsMessage, referenceObject.Reference.Name));
            }

            if (!nomenclatureObject.Class.SupportsAltReps)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.ClassDoesntSupportsAltRepsMessage, nomenclatureObject.Class.Name));
            }

            // A RequestHandler is attached only when the reference allows retrying on deadlock;
            // otherwise null is passed to the call context together with the token.
            RequestHandler handler = Reference.CanRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

            return await Reference.Connection.Server.ReplaceRepresentationAsync(Reference.Id, Id, sourceNewAltRepId, new ModelCallContext(token, handler)).ConfigureAwait(false);
        }

        
        /// <summary>
        /// Возвращает инстансы целевой структуры.
        /// </summary>
        /// <param name="targetStructure">Целевая структура.</param>        
        /// <returns>Инстансы, в указанном варианте структуры, связанные через инстанс-источник.</returns>
        public IEnumerable<ReferenceObjectInstance> GetTargetStructureInstances(StructureTypesReferenceObject targetStructure)
        {
            if (!Reference.ParameterGroup.SupportsStructureTypes)
            {
                return null;
            }

            // Uses the swapped side of the source-structure relation, whereas
            // SourceStructureInstances and GetSourceStructureInstancesAsync use the direct side.
            OneToManyRelation relation = GetInstanceCopy().Links.SwappedToMany[Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances];

            // New settings are built from the relation's current ones with only the active
            // structure changed to the target, and they replace the settings on the copy's link
            // reference.
            relation.LinkReference.ConfigurationSettings = new ConfigurationSettings(relation.LinkReference.ConfigurationSettings)
            {
                ActiveStructure =  targetStructure
            };

            return relation.GetLinkedObjects<ReferenceObjectInstance>();
        }

        /// <summary>
        /// Возвращает инстансы целевой структуры.
        /// </summary>
        /// <param name="targetStructure">Целевая структура.</param>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Инстансы, в указанном варианте структуры, связанные через инстанс-источник.</returns>
        public async ValueTask<IEnumerable<ReferenceObjectInstance>> GetTargetStructureInstancesAsync(StructureTypesReferenceObject targetStructure, CancellationToken token = default)
        {
            if (!Reference.ParameterGroup.SupportsStructureTypes)
            {
                return null;
            }

            ReferenceObjectInstance copy = await GetInstanceCopyAsync(token).ConfigureAwait(false);

            OneToManyRelation relation = copy.Links.SwappedToMany[Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances];

            relation.LinkReference.ConfigurationSettings = new ConfigurationSettings(relation.LinkReference.ConfigurationSettings)
            {
                ActiveStructure = targetStructure
            };
            return await relation.GetLinkedObjectsAsync<ReferenceObjectInstance>(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Возвращает инстансы целевых структур.
        /// </summary>
        /// <remarks>
        /// При выставленной способности работы с объектом в структурах, в настройки просмотра ХД нельзя установить структуру.
        /// По этой причине выполняется копия объекта (как объекта, так и настроек просмотра ), в которой просмотр без учета конфигурации.
        /// </remarks>
        /// <returns>Инстансы, в различных вариантах структуры, связанные через инстанс-источник.</returns>
        public IEnumerable<ReferenceObjectInstance> GetTargetStructuresInstances()
        {
            if (!Reference.ParameterGroup.SupportsStructureTypes)
            {
                return null;
            }

            // Unlike GetTargetStructureInstances, configuration is switched off instead of being
            // narrowed to one structure, so instances in every structure variant come back.
            OneToManyRelation relation = GetInstanceCopy().Links.SwappedToMany[Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances];

            if (relation?.LinkReference.Objects.LoadSettings == null)
            {
                return null;
            }

            relation.LinkReference.Objects.LoadSettings.UseConfigurationSettings = false;
            return relation.GetLinkedObjects<ReferenceObjectInstance>();
        }

        /// <summary>
        /// Возвращает инстансы целевых структур.
        /// </summary>
        /// <remarks>
        /// При выставленной способности работы с объектом в структурах, в настройки просмотра ХД нельзя установить структуру. 
        /// По этой причине выполняется копия объекта (как объекта, так и настроек просмотра ), в которой просмотр без учета конфигурации.
        /// </remarks>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Инстансы, в различных вариантах структуры, связанные через инстанс-источник.</returns>
        public async ValueTask<IEnumerable<ReferenceObjectInstance>> GetTargetStructuresInstancesAsync(CancellationToken token = default)
        {
            if (!Reference.ParameterGroup.SupportsStructureTypes)
            {
                return null;
            }

            ReferenceObjectInstance copy = await GetInstanceCopyAsync(token).ConfigureAwait(false);

            OneToManyRelation relation = copy.Links.SwappedToMany[Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances];

            if (relation?.LinkReference.Objects.LoadSettings == null)
            {
                return null;
            }

            relation.LinkReference.Objects.LoadSettings.UseConfigurationSettings = false;

            return await relation.GetLinkedObjectsAsync<ReferenceObjectInstance>(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Возвращает инстансы источника структур.
        /// </summary>
        /// <remarks>
        /// При выставленной способности работы с объектом в структурах, в настройки просмотра ХД нельзя установить структуру.
        /// По этой причине выполняется копия объекта (как объекта, так и настроек просмотра ), в которой просмотр без учета конфигурации.
        /// </remarks>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Инстансы, в различных вариантах структуры, связанные через инстанс-источник.</returns>
        public async ValueTask<IEnumerable<ReferenceObjectInstance>> GetSourceStructureInstancesAsync(CancellationToken token)
        {
            if (!Reference.ParameterGroup.SupportsStructureTypes)
            {
                return null;
            }

            ReferenceObjectInstance copy = await GetInstanceCopyAsync(token).ConfigureAwait(false);

            // Async counterpart of SourceStructureInstances: direct side of the relation, with
            // configuration disabled on the copy.
            OneToManyRelation relation = copy.Links.ToMany[Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances];

            if (relation?.LinkReference.Objects.LoadSettings == null)
            {
                return null;
            }

            relation.LinkReference.Objects.LoadSettings.UseConfigurationSettings = false;
            return await relation.GetLinkedObjectsAsync<ReferenceObjectInstance>(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Both instance-copy helpers throw InvalidOperationException with the message "copy" when
        /// the copy is not a ReferenceObjectInstance.
        /// </summary>
        private ReferenceObjectInstance GetInstanceCopy()
        {
            var copy = GetObjectCopy(this) as ReferenceObjectInstance;
            return copy ?? throw new InvalidOperationException(nameof(copy));
        }

        private async ValueTask<ReferenceObjectInstance> GetInstanceCopyAsync(CancellationToken token)
        {
            var copy = await GetObjectCopyAsync(this, token).ConfigureAwait(false) as ReferenceObjectInstance;
            return copy ?? throw new InvalidOperationException(nameof(copy));
        }

        /// <summary>
        /// Создадим экземпляр ссылочного объекта, в рамках конфигурации текущего инстанса
        /// </summary>
        /// <param name="referenceObject">Ссылочный объект</param>
        /// <returns>копия ссылочного объекта</returns>
        private ReferenceObject GetObjectCopy(ReferenceObject referenceObject)
        {
            // The reference is found in this connection's catalog by the parameter-group id of the
            // object's reference, so the copy goes into a new reference of the same kind. A
            // missing catalog entry throws.
            Reference referenceLink = referenceObject.Reference;
            ReferenceInfo referenceCopyInfo = Reference.Connection.ReferenceCatalog.Find(referenceLink.ParameterGroup.Id);

            if (referenceCopyInfo == null)
            {
                throw new InvalidOperationException("referenceCopy");
            }

            Reference referenceCopy = referenceCopyInfo.CreateReference();
            // Settings start from the new reference's own and take only ActiveStructure from this
            // instance's reference, which ties every copy to the instance's structure.
            referenceCopy.ConfigurationSettings = new ConfigurationSettings(referenceCopy.ConfigurationSettings)
            {
                ActiveStructure = Reference.ConfigurationSettings.ActiveStructure
            };
            
            // CopyAllTo places the object into the new reference, and its result is what the
            // callers cache or read relations from.
            return referenceObject.CopyAllTo(referenceCopy);
        }

        /// <summary>
        /// Создадим экземпляр ссылочного объекта, в рамках конфигурации текущего инстанса
        /// </summary>
        /// <param name="referenceObject">Ссылочный объект</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>копия ссылочного объекта</returns>
        private async ValueTask<ReferenceObject> GetObjectCopyAsync(ReferenceObject referenceObject, CancellationToken token)
        {
            Reference referenceLink = referenceObject.Reference;
            ReferenceInfo referenceCopyInfo = Reference.Connection.ReferenceCatalog.Find(referenceLink.ParameterGroup.Id);

            if (referenceCopyInfo == null)
            {
                throw new InvalidOperationException("referenceCopy");
            }

            // Same as GetObjectCopy, except that the new reference is created asynchronously; the
            // catalog lookup and CopyAllTo stay synchronous.
            Reference referenceCopy = await referenceCopyInfo.CreateReferenceAsync(token).ConfigureAwait(false);
            referenceCopy.ConfigurationSettings = new ConfigurationSettings(referenceCopy.ConfigurationSettings)
            {
                ActiveStructure = Reference.ConfigurationSettings.ActiveStructure
            };

            return referenceObject.CopyAllTo(referenceCopy);
        }

        /// <summary>
        /// Same scheme for hierarchy links: the reference is found by the parameter group of the
        /// link's reference and given this instance's active structure.
        /// </summary>
        private ComplexHierarchyLink GetHierarchyLinkCopy(ComplexHierarchyLink link)
        {
            Reference referenceLink = link.Reference;
            ReferenceInfo referenceCopyInfo = Reference.Connection.ReferenceCatalog.Find(referenceLink.ParameterGroup.Id);

            if (referenceCopyInfo == null)
            {
                throw new InvalidOperationException("referenceCopy");
            }

            Reference referenceCopy = referenceCopyInfo.CreateReference();
            referenceCopy.ConfigurationSettings = new ConfigurationSettings(referenceCopy.ConfigurationSettings)
            {
                ActiveStructure = Reference.ConfigurationSettings.ActiveStructure
            };
            return link.CopyAllTo(referenceCopy);
        }

        private async ValueTask<ComplexHierarchyLink> GetHierarchyLinkCopyAsync(ComplexHierarchyLink link, CancellationToken token)
        {
            Reference referenceLink = link.Reference;
            ReferenceInfo referenceCopyInfo = Reference.Connection.ReferenceCatalog.Find(referenceLink.ParameterGroup.Id);

            if (referenceCopyInfo == null)
            {
                throw new InvalidOperationException("referenceCopy");
            }

            Reference referenceCopy = await referenceCopyInfo.CreateReferenceAsync(token).ConfigureAwait(false);
            referenceCopy.ConfigurationSettings = new ConfigurationSettings(referenceCopy.ConfigurationSettings)
            {
                ActiveStructure = Reference.ConfigurationSettings.ActiveStructure
            };

            return link.CopyAllTo(referenceCopy);
        }

        /// <inheritdoc />
        protected override LoadSettings GetLoadedParametersSettings()
        {
            // Extends the base load settings so that a reload also covers the main object. The
            // relation and that object's loaded parameters are added only when the link exists, is
            // loaded and points at an object; otherwise the base settings are returned unchanged.
            var loadSettings = base.GetLoadedParametersSettings();

            ParameterGroup linkToObjectGroup = Reference.ParameterGroup.InstancesGroupInfo.LinkToObject;

            OneToOneLink link = Links.ToOne[linkToObjectGroup];
            if (link?.IsLoaded != true)
                return loadSettings;

            ReferenceObject sourceObject = link.LinkedObject;
            if (sourceObject == null)
                return loadSettings;

            // AddRelation returns the nested settings for the link, which the source object then
            // fills with the parameters it has loaded.
            RelationLoadSettings relationLoadSettings = loadSettings.AddRelation(linkToObjectGroup);
            sourceObject.AppendLoadedParametersSettings(relationLoadSettings);

            return loadSettings;
        }

        /// <inheritdoc/>
        protected override async ValueTask<LoadSettings> GetLoadedParametersSettingsAsync(CancellationToken token = default)
        {
            // Async version of the same rule, with the link group and the linked object both read
            // asynchronously.
            var loadSettings = await base.GetLoadedParametersSettingsAsync(token).ConfigureAwait(false);

            ParameterGroup linkToObjectGroup = await Reference.ParameterGroup.InstancesGroupInfo.GetLinkToObjectAsync(token).ConfigureAwait(false);

            OneToOneLink link = Links.ToOne[linkToObjectGroup];
            if (link?.IsLoaded != true)
                return loadSettings;

            ReferenceObject sourceObject = await link.GetLinkedObjectAsync(token).ConfigureAwait(false);
            if (sourceObject == null)
                return loadSettings;

            RelationLoadSettings relationLoadSettings = await loadSettings.AddRelationAsync(linkToObjectGroup, token).ConfigureAwait(false);
            await sourceObject.AppendLoadedParametersSettingsAsync(relationLoadSettings, token).ConfigureAwait(false);

            return loadSettings;
        }

        #endregion
    }
}
