/*
 * Creates and edits the definition of a reference (a catalog of records) on top of the shared
 * parameter-group builder. One constructor opens an existing reference for editing after a
 * structure-edit license check, and the other starts a new group in a folder after checking the
 * development license; CreateForEditAsync is the asynchronous form of opening for editing.
 * Properties read and write the underlying Data record and call SetModified only when a value
 * actually changes, while enforcing cross-field rules: stages force access control on, an author
 * access group forces owner support, and desktop support implies the recycle bin. Save hands off
 * to the base class and then creates or refreshes ReferenceInfo, while moving, activation and
 * access-refresh methods call the server directly and activation reloads the description through
 * Initialize.
 */
namespace SelroLia.DOCs.Model.Structure.Builders
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Model.Access;
    using SelroLia.DOCs.Model.Internal;
    using SelroLia.DOCs.Model.Licensing;
    using SelroLia.DOCs.Model.References.Users;
    using SelroLia.DOCs.Model.Stages;
    using SelroLia.DOCs.References.Configurators;
    using SelroLia.DOCs.Resources.Strings;
    using SelroLia.DOCs.RPC.Client;
    using Strings = SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Конструктор справочника.
    /// </summary>
    public sealed class ReferenceBuilder : ParameterGroupBuilder
    {
        #region Поля

        /// <summary>
        /// Cached scheme object kept in step with Data.SchemeId. It is filled from the description
        /// when editing, and cleared whenever stage support is toggled.
        /// </summary>
        private Scheme _scheme;
        /// <summary>
        /// Cached default stage kept in step with Data.DefaultStageId. It is reset whenever the
        /// scheme changes or stage support is toggled.
        /// </summary>
        private SchemeStage _defaultStage;
        /// <summary>
        /// Lazily filled by the AuthorAccess getter from the server, using
        /// Data.AuthorAccessGroupId. The setter also writes it directly, so a stored group is not
        /// fetched again.
        /// </summary>
        private AccessGroup _authorAccess;
        /// <summary>
        /// Lazily loaded naming rule, shared by the RevisionNamingRule getter and
        /// GetRevisionNamingRuleAsync. It is looked up only while revisions are supported, and once
        /// it is non-null it is returned as cached.
        /// </summary>
        private SelroLia.DOCs.Model.References.Revisions.RevisionNamingRuleObject _revisionNamingRule;
        /// <summary>
        /// Lazily looked up configurator. It stays null when PDM is not installed, and a null
        /// result is not cached, so every read retries the lookup.
        /// </summary>
        private Configurator _configurator;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Таким образом невозможно создать новый справочник
        /// </summary>
        private ReferenceBuilder()
        {
        }

        /// <summary>
        /// Открытие конструктора для редактирования справочника
        /// </summary>
        /// <param name="reference"> Справочник </param>
        public ReferenceBuilder(ReferenceInfo reference)
            : base(ValidateNotNull(reference, "reference").Description)
        {
            // Обычному пользователю не разрешается редактирования справочника
            CheckEditReferenceLicense(reference);

            // A non-null ReferenceInfo marks edit mode. FolderId, IsActive, UpdateReferenceInfo
            // and the activation and move methods all depend on it.
            this.ReferenceInfo = reference;

            // The folder starts as the current parent. FolderId compares the two, so reassigning
            // Folder later is what signals a pending move.
            this.Folder = this.ReferenceInfo.Parent;

            // Scheme and default stage are read synchronously from the loaded description here.
            // CreateForEditAsync fetches them with GetSchemeAsync and GetDefaultStageAsync
            // instead.
            this._scheme = this.ParameterGroup.Scheme;
            this._defaultStage = this.ParameterGroup.DefaultStage;
        }

        /// <summary>
        /// Создание конструктора в указанной папке
        /// </summary>
        /// <param name="folder"> Папка, в которую нужно поместить создаваемый справочник </param>
        public ReferenceBuilder(ReferenceCatalogFolder folder)
            : base(ValidateNotNull(folder, "folder").Catalog.Connection, ParameterGroupType.Reference)
        {
            // Creating a reference requires the connection-wide UserReferenceDevelopment license.
            // Editing instead checks the structure-edit license that the existing reference itself
            // reports.
            if (!folder.Catalog.Connection.HasLicense(LicenseFunction.UserReferenceDevelopment))
            {
                throw new InvalidOperationException(Strings.Messages.NoLicenseToCreateReferences);
            }

            // A new builder keeps only the folder. ReferenceInfo stays null until the first Save
            // creates it in UpdateReferenceInfo.
            this.Folder = folder;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Справочник
        /// </summary>
        public ReferenceInfo ReferenceInfo { get; private set; }

        /// <summary>
        /// Папка, в которой размещается справочник
        /// </summary>
        public ReferenceCatalogFolder Folder { get; private set; }

        /// <summary>
        /// Тип иерархии
        /// </summary>
        public ReferenceHierarchyType HierarchyType
        {
            get => (ReferenceHierarchyType)this.Data.HierarchyType;
            set
            {
                // Assigning the current value returns early, so it neither asks the data layer nor
                // marks the builder modified.
                if (this.HierarchyType == value)
                {
                    return;
                }

                // Model and data hierarchy enums are converted by numeric value, so their members
                // must line up.
                SelroLia.DOCs.Data.ParameterGroupHierarchyType hierarchyType = (SelroLia.DOCs.Data.ParameterGroupHierarchyType)value;

                // While the group is new (IsAdded), any hierarchy type is accepted. For a saved
                // group, Data.CanChangeHierarchyType must allow the switch, otherwise
                // NotSupportedException is thrown and Data is left unchanged.
                if (this.IsAdded == false && this.Data.CanChangeHierarchyType(hierarchyType) == false)
                {
                    throw new NotSupportedException(Strings.Messages.CannotChangeHierarchyType);
                }

                this.Data.HierarchyType = hierarchyType;

                this.SetModified();
            }
        }

        /// <summary>
        /// Видимость
        /// </summary>
        public ReferenceVisibility Visibility
        {
            get => (ReferenceVisibility)this.Data.Visibility;

            set
            {
                if (this.Visibility != value)
                {
                    // Stored through a numeric cast to the data-layer visibility enum, in the same
                    // way the getter reads it back.
                    this.Data.Visibility = (ParameterGroupVisibility)value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Сохранять ли изменения пользовательских настроек для каждого пользователя
        /// </summary>
        public bool SupportsDesktop
        {
            get => this.Data.SupportsDesktop;

            set
            {
                if (this.SupportsDesktop != value)
                {
                    this.Data.SupportsDesktop = value;
                    // The stored recycle-bin flag is the inverse of the desktop flag. For example,
                    // turning desktop on stores Data.SupportsRecycleBin = false, but the
                    // SupportsRecycleBin getter still reports true through SupportsDesktop.
                    // Turning desktop off stores true, so the recycle bin stays on.
                    this.Data.SupportsRecycleBin = !value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// С использованием технологии "Корзина"
        /// </summary>
        public bool SupportsRecycleBin
        {
            // Desktop support implies the recycle bin, so the effective value is the OR of both
            // flags rather than the stored recycle-bin flag alone.
            get => this.SupportsDesktop || this.Data.SupportsRecycleBin;

            set
            {
                // The type check runs before the equality check. For any type other than Reference
                // or TableOneToMany, even assigning the current value throws.
                if (this.Type != ParameterGroupType.Reference &&
                    this.Type != ParameterGroupType.TableOneToMany)
                {
                    throw new NotSupportedException();
                }

                if (this.SupportsRecycleBin != value)
                {
                    // The recycle bin cannot be turned off while desktop support is on, because
                    // the getter would keep reporting true. Turn SupportsDesktop off first.
                    if (this.SupportsDesktop && value == false)
                    {
                        throw new InvalidOperationException();
                    }

                    this.Data.SupportsRecycleBin = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Использовать ли журнал изменений справочника
        /// </summary>
        public bool SupportsDataChangeLog
        {
            get => this.Data.LogData;

            set
            {
                if (this.SupportsDataChangeLog != value)
                {
                    this.Data.LogData = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать электронные версии
        /// </summary>
        public bool SupportsRevisions
        {
            get => this.Data.SupportsRevisions;

            set
            {
                if (this.SupportsRevisions != value)
                {
                    this.Data.SupportsRevisions = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Правило именования ревизий
        /// </summary>
        public SelroLia.DOCs.Model.References.Revisions.RevisionNamingRuleObject RevisionNamingRule
        {
            get
            {
                // The rule is looked up by the stored GUID only when nothing is cached and
                // revisions are enabled. With revisions off and an empty cache, the getter returns
                // null.
                if (this._revisionNamingRule is null && this.Data.SupportsRevisions)
                {
                    Guid ruleGuid = this.Data.RevisionNamingRuleGuid;
                    this._revisionNamingRule = this.Connection.References.RevisionNamingRules.GetRevisionNamingRule(ruleGuid);
                }

                return this._revisionNamingRule;
            }

            set
            {
                this._revisionNamingRule = value;
                // A null rule clears the stored GUID. The builder is marked modified even when the
                // same rule is assigned again.
                this.Data.RevisionNamingRuleGuid = this._revisionNamingRule is null ? Guid.Empty : value.Guid;
                this.SetModified();
            }
        }

        /// <summary>
        /// Конфигуратор
        /// </summary>
        public Configurator Configurator
        {
            get
            {
                if (this._configurator is null)
                {
                    Guid configuratorGuid = this.Data.ConfiguratorGuid;
                    // Configurators are looked up only when PDM is installed. Otherwise null is
                    // returned and the stored GUID is ignored.
                    this._configurator = this.Connection.ReferenceCatalog.IsPDMInstalled ? this.Connection.References.Configurators.Find(configuratorGuid) : null;
                }

                return this._configurator;
            }

            set
            {
                this._configurator = value;
                this.Data.ConfiguratorGuid = this._configurator is null ? Guid.Empty : value.Guid;
                // Setting the configurator is the only way to change
                // SupportsConfigurationSettings, whose own setter always throws. The flag is true
                // exactly when a configurator is assigned.
                this.Data.SupportsConfigurationSettings = this._configurator is not null;
                this.SetModified();
            }
        }

        /// <summary>
        /// Поддерживать прототипы
        /// </summary>
        public bool SupportsPrototypes
        {
            get => this.Data.SupportsPrototype;

            set
            {
                if (this.SupportsPrototypes != value)
                {
                    // A saved reference that already supports prototypes cannot drop that support,
                    // but it can gain it. A new group can switch either way.
                    if (!this.IsAdded && this.SupportsPrototypes)
                    {
                        throw new NotSupportedException(Strings.Messages.CannotChangePrototypesSupport);
                    }

                    this.Data.SupportsPrototype = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать стадии
        /// </summary>
        public bool SupportsStages
        {
            get => this.Data.SupportsStages;

            set
            {
                if (this.SupportsStages != value)
                {
                    // Если добавляем поддержку стадий, то нужно добавить поддержку контроля доступа
                    if (value && this.CheckAccess == AccessRightsMode.Disabled)
                    {
                        // Going through the CheckAccess setter also marks the builder modified.
                        // This runs before SupportsStages is set, so the stages-plus-disabled
                        // check in that setter is never hit here.
                        this.CheckAccess = AccessRightsMode.AccessEnabled;
                    }

                    this.Data.SupportsStages = value;
                    // Toggling stage support in either direction discards the scheme and default
                    // stage, both the stored ids and the cached objects. After enabling stages,
                    // Scheme must be assigned again.
                    this.Data.SchemeId = 0;
                    this.Data.DefaultStageId = 0;
                    this._scheme = null;
                    this._defaultStage = null;

                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать дополнительные параметры
        /// </summary>
        public bool SupportsExtendedParameters
        {
            get => this.Data.SupportsExtendedParameters;

            set
            {
                if (this.SupportsExtendedParameters != value)
                {
                    this.Data.SupportsExtendedParameters = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать метки допуска
        /// </summary>
        public bool SupportsMandatoryAccess
        {
            get => this.Data.SupportsMandatoryAccess;

            set
            {
                if (this.SupportsMandatoryAccess != value)
                {
                    this.Data.SupportsMandatoryAccess = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать владельца
        /// </summary>
        public bool SupportsOwner
        {
            get => this.Data.SupportsOwner;

            set
            {
                if (this.SupportsOwner != value)
                {
                    if (!this.IsAdded && this.SupportsOwner)
                    {
                        // Once a saved reference supports an owner, it cannot be turned off.
                        // Turning it on, for example from the AuthorAccess setter, is always
                        // allowed.
                        throw new NotSupportedException(Strings.Messages.CannotChangeOwnerSupport);
                    }

                    this.Data.SupportsOwner = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать экземпляры объектов
        /// </summary>
        public bool SupportsObjectsInstances
        {
            get => this.Data.SupportsObjectsInstances;

            set
            {
                if (this.SupportsObjectsInstances != value)
                {
                    this.Data.SupportsObjectsInstances = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать типы структур
        /// </summary>
        public bool SupportsStructureTypes
        {
            get => this.Data.SupportsStructureTypes;

            set
            {
                if (this.SupportsStructureTypes != value)
                {
                    this.Data.SupportsStructureTypes = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать настройки конфигураций
        /// </summary>
        [Obsolete]
        public bool SupportsConfigurationSettings
        {
            get => this.Data.SupportsConfigurationSettings;

            // Always throws. The stored flag follows the Configurator setter instead.
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Регулируемое использование типов или конфигураций объектов
        /// </summary>
        public bool SupportsDesignContexts
        {
            get => this.Data.SupportsDesignContexts;

            set
            {
                if (this.SupportsDesignContexts != value)
                {
                    this.Data.SupportsDesignContexts = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать даты действия
        /// </summary>
        public bool SupportsActivityDates
        {
            get => this.Data.SupportsActivityDates;

            set
            {
                if (this.SupportsActivityDates != value)
                {
                    this.Data.SupportsActivityDates = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать параметрику
        /// </summary>
        public bool SupportsApplicability
        {
            get => this.Data.SupportsApplicability;

            set
            {
                if (this.SupportsApplicability != value)
                {
                    this.Data.SupportsApplicability = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Получить/установить уникальный индекс
        /// </summary>
        public UniqueIndex UniqueIndex
        {
            get
            {
                // New groups and non-reference groups report no unique index, because the index is
                // looked up in the description's Indexes, which exist only for a saved group.
                if (!this.Type.IsReference || this.IsAdded)
                {
                    return null;
                }

                // An id of zero or less means there is no unique index. A positive id that matches
                // no index also yields null through FirstOrDefault.
                if (this.Data.UniqueIndexId > 0)
                {
                    return this.ParameterGroup.Indexes.FirstOrDefault(i => i.Id == this.Data.UniqueIndexId);
                }

                return null;
            }

            set
            {
                // Compared against the getter, so on a new group, where the getter is null,
                // assigning null is a silent no-op.
                if (this.UniqueIndex == value)
                {
                    return;
                }

                if (!this.Type.IsReference)
                {
                    throw new NotSupportedException();
                }

                if (value == null)
                {
                    this.Data.UniqueIndexId = 0;
                }
                else
                {
                    // A new group cannot take a unique index, and the index must belong to this
                    // group's Indexes. Either failure throws ArgumentException and leaves the
                    // stored id unchanged.
                    if (this.IsAdded || this.ParameterGroup.Indexes.Contains(value) == false)
                    {
                        throw new ArgumentException("value");
                    }

                    this.Data.UniqueIndexId = value.Id;
                }

                this.SetModified();
            }
        }

        /// <summary>
        /// Схема стадий
        /// </summary>
        public Scheme Scheme
        {
            get => this._scheme;

            set
            {
                // A deleted scheme is treated as null, so assigning one clears the current scheme
                // instead of storing it.
                if (value is not null && value.IsDeleted)
                {
                    value = null;
                }

                if (this._scheme == value)
                {
                    return;
                }

                // Assigning a scheme, even clearing one, turns stage support on if it was off.
                // That setter zeroes the scheme and stage and may switch access control on, so it
                // must run before the new scheme is stored below, or the scheme would be wiped.
                if (!this.SupportsStages)
                {
                    this.SupportsStages = true;
                }

                this._scheme = value;
                this.Data.SchemeId = this._scheme == null ? 0 : this._scheme.Id;
                // The default stage is always cleared when the scheme changes, because a stage
                // from the old scheme would no longer belong to the new one.
                this._defaultStage = null;
                this.Data.DefaultStageId = 0;
                this.SetModified();
            }
        }

        /// <summary>
        /// Применяемая по умолчанию исходная стадия
        /// </summary>
        public SchemeStage DefaultStage
        {
            get => this._defaultStage;

            set
            {
                // This check comes before the equality check, so without a scheme even assigning
                // null throws.
                if (this.Scheme == null)
                {
                    throw new InvalidOperationException(Strings.Messages.CanNotSetDefaultStageWithoutSchemeError);
                }

                if (this._defaultStage == value)
                {
                    return;
                }

                if (value != null)
                {
                    // The stage must belong to the current scheme and must not be deleted.
                    // Otherwise ArgumentException is thrown naming the stage and the scheme.
                    if (value.Scheme != this.Scheme || value.IsDeleted)
                    {
                        throw new ArgumentException(string.Format(Strings.Messages.StageIsNotInSchemeError, value, this.Scheme), nameof(value));
                    }
                }

                this._defaultStage = value;
                // The stored id is the id of the underlying Stage, not of the SchemeStage wrapper.
                this.Data.DefaultStageId = this._defaultStage == null ? 0 : this._defaultStage.Stage.Id;
                this.SetModified();
            }
        }

        /// <summary>
        /// Распространяемые на авторов группы доступа
        /// </summary>
        public AccessGroup AuthorAccess
        {
            get
            {
                // Only reference groups with a positive stored group id have an author access
                // group. Everything else reads as null without calling the server.
                if (!this.Type.IsReference || this.Data.AuthorAccessGroupId <= 0)
                {
                    return null;
                }

                if (this._authorAccess == null)
                {
                    SelroLia.DOCs.Data.GuidKey key = new(this.Data.AuthorAccessGroupId, Guid.Empty);
                    // If the server returns no group, nothing is cached, so the next read asks the
                    // server again.
                    var accessGroup = this.Connection.Server.GetAccessGroup(key, null);

                    if (accessGroup != null)
                    {
                        this._authorAccess = new AccessGroup(this.Connection, accessGroup);
                    }
                }

                return this._authorAccess;
            }

            set
            {
                // Comparison is against the group read through the getter, so a stored id is
                // taken into account even before the group is cached.
                if (value == this.AuthorAccess)
                {
                    return;
                }

                // Writing the cache directly means the getter will not refetch from the server for
                // the assigned group.
                this._authorAccess = value;

                if (value == null)
                {
                    this.Data.AuthorAccessGroupId = 0;
                }
                else
                {
                    // Clearing the group only zeroes the stored id and does not turn owner support
                    // off.
                    this.Data.AuthorAccessGroupId = value.Id;

                    // При добавлении группы доступа автора нужно добавить поддержку владельца
                    this.SupportsOwner = true;
                }

                this.SetModified();
            }
        }

        /// <summary>
        /// Применяемый контроль доступа.
        /// </summary>
        public AccessRightsMode CheckAccess
        {
            get => (AccessRightsMode)this.Data.CheckAccess;

            set
            {
                if (this.CheckAccess != value)
                {
                    // Access control cannot be disabled while stages are supported. Turn
                    // SupportsStages off first, which only resets the scheme and stage and leaves
                    // this value unchanged.
                    if (this.SupportsStages && value == AccessRightsMode.Disabled)
                    {
                        throw new InvalidOperationException(Strings.Messages.CanNotRemoveCheckAccessAndSupportStagesError);
                    }

                    this.Data.CheckAccess = (int)value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Поддерживать шифрование
        /// </summary>
        public bool SupportsEncryption
        {
            get => this.Data.SupportsEncryption;

            set
            {
                this.Data.SupportsEncryption = value;
                this.SetModified();
            }
        }

        /// <summary>
        /// Справочник является активным
        /// </summary>
        public bool IsActive => this.ReferenceInfo is not null &&
                                this.ReferenceInfo.ActivityStatus == GroupActivityStatus.Normal;

        /// <summary>
        /// Идентификатор папки
        /// </summary>
        protected internal override int? FolderId
        {
            get
            {
                // The folder id is sent for a new group (no ReferenceInfo), when Folder differs
                // from the stored parent (a pending move), or when object instances are supported.
                // Otherwise null is returned. For example, editing a saved reference without
                // instances in its original folder yields null.
                return this.ReferenceInfo == null || this.ReferenceInfo.Parent != this.Folder ||
                    this.Data.SupportsObjectsInstances
                    ? this.Folder.Id
                    : default(int?);
            }
        }

        /// <summary>
        /// True only when instances are being switched on for a saved reference whose stored info
        /// lacks them. For a new builder, ReferenceInfo?. yields null and null == false is false,
        /// so no generation is flagged.
        /// </summary>
        internal bool InstancesStructureGenerationRequired => this.SupportsObjectsInstances &&
                               this.ReferenceInfo?.SupportsObjectsInstances == false;

        /// <summary>
        /// Saving uses the long-change timeout exactly when instance structure generation is
        /// required, and the base timeout otherwise.
        /// </summary>
        protected internal override TimeSpan SaveGroupTimeout =>
            this.InstancesStructureGenerationRequired
                ? SelroLia.DOCs.Model.Internal.Connection.ConnectionTimeouts.LongChange
                : base.SaveGroupTimeout;

        #endregion

        #region Методы

        #region Статические

        /// <summary>
        /// Asynchronous counterpart of the editing constructor. It checks the license, loads the
        /// description asynchronously, and fills the same fields that the constructor fills.
        /// </summary>
        public static async ValueTask<ReferenceBuilder> CreateForEditAsync(ReferenceInfo reference, CancellationToken token = default)
        {
            ValidateNotNull(reference, nameof(reference));

            CheckEditReferenceLicense(reference);

            var parameterGroup = await reference.GetDescriptionAsync(token).ConfigureAwait(false);
            // The private constructor leaves the base uninitialized. InitializeAsync must run
            // before ParameterGroup is used on the lines below.
            var builder = new ReferenceBuilder();

            await builder.InitializeAsync(parameterGroup, token).ConfigureAwait(false);

            builder.ReferenceInfo = reference;
            builder.Folder = builder.ReferenceInfo.Parent;
            builder._scheme = await builder.ParameterGroup.GetSchemeAsync(token).ConfigureAwait(false);
            builder._defaultStage = await builder.ParameterGroup.GetDefaultStageAsync(token).ConfigureAwait(false);

            return builder;
        }

        public override void Save(bool createNameParameter)
        {
            // An unchanged builder for an existing reference skips the save entirely, so
            // ReferenceInfo is not refreshed either.
            if (!this.IsModified && !this.IsAdded)
            {
                return;
            }

            base.Save(createNameParameter);
            // After the base save, ReferenceInfo is created for a new reference or refreshed for
            // an existing one. From then on the builder behaves as in edit mode, for FolderId,
            // IsActive and the activation methods.
            this.UpdateReferenceInfo();
        }

        public override async Task SaveAsync(bool createNameParameter, CancellationToken token = default)
        {
            if (!this.IsModified && !this.IsAdded)
            {
                return;
            }

            await base.SaveAsync(createNameParameter, token).ConfigureAwait(false);
            this.UpdateReferenceInfo();
        }

        protected override void Validate()
        {
            // If revisions are on but no rule is found, nothing is checked, as in the async path.
            if (this.SupportsRevisions && this.RevisionNamingRule is not null && !this.RevisionNamingRule.IsAvailable())
            {
                throw new InvalidOperationException(Strings.Messages.RevisionNamingRuleUnavailableError);
            }
        }

        protected override async ValueTask ValidateAsync(CancellationToken token = default)
        {
            // With revisions off, the rule is not checked at all.
            if (!this.SupportsRevisions)
            {
                return;
            }

            // Loads the rule through the asynchronous path, which also fills the cache shared with
            // the RevisionNamingRule property.
            var rule = await this.GetRevisionNamingRuleAsync(token).ConfigureAwait(false);

            if (rule is null)
            {
                return;
            }

            // A rule that exists but reports itself unavailable blocks saving with
            // InvalidOperationException.
            if (!await rule.IsAvaliableAsync(token).ConfigureAwait(false))
            {
                throw new InvalidOperationException(Strings.Messages.RevisionNamingRuleUnavailableError);
            }
        }

        /// <summary>
        /// Правило именования ревизий
        /// </summary>
        public async Task<SelroLia.DOCs.Model.References.Revisions.RevisionNamingRuleObject> GetRevisionNamingRuleAsync(CancellationToken token = default)
        {
            if (this._revisionNamingRule is null && this.Data.SupportsRevisions)
            {
                Guid ruleGuid = this.Data.RevisionNamingRuleGuid;
                // The rule collection is fetched asynchronously first, then the rule is looked up
                // by the stored GUID. The result is cached in the same field that the synchronous
                // getter uses.
                this._revisionNamingRule = await (await this.Connection.References.GetRevisionNamingRulesAsync(token).ConfigureAwait(false))
                    .GetRevisionNamingRuleAsync(ruleGuid, token).ConfigureAwait(false);
            }

            return this._revisionNamingRule;
        }

        /// <summary>
        /// Удаление контейнера справочнка и информации о нем (ReferenceInfo)
        /// </summary>
        /// <param name="reference"> Удаляемый справочник </param>
        public static void Delete(ReferenceInfo reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // System groups are rejected by GUID before any server call, so nothing is deleted for
            // them.
            if (SystemParameterGroups.IsSystemParameterGroup(reference.Guid))
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.DeleteSystemParameterGroupError, reference.Name));
            }

            // The group is deleted before the catalog entry is removed. If DeleteGroup throws, the
            // reference stays in the catalog.
            DeleteGroup(reference.Description, false);
            reference.Catalog.RemoveReference(reference);
        }

        /// <summary>
        /// Удаление контейнера справочника и информации о нем (ReferenceInfo)
        /// </summary>
        /// <param name="reference"> Удаляемый справочник </param>
        /// <param name="token"> Token отмены задачи </param>
        public static async Task DeleteAsync(ReferenceInfo reference, CancellationToken token = default)
        {
            if (reference is null)
            {
                throw new ArgumentNullException("reference");
            }

            if (SystemParameterGroups.IsSystemParameterGroup(reference.Guid))
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.DeleteSystemParameterGroupError, reference.Name));
            }

            await DeleteGroupAsync(reference.Description, false, token).ConfigureAwait(false);
            // Same order as Delete: the catalog entry is removed only after the asynchronous group
            // deletion completes.
            reference.Catalog.RemoveReference(reference);
        }

        #endregion

        /// <summary>
        /// Перенос справочника в другую папку
        /// </summary>
        /// <param name="folder"> Папка, в которую нужно перенести справочник </param>
        public void MoveToAnotherFolder(ReferenceCatalogFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // Moving to the current folder returns before the administrator check, so a
            // non-administrator calling it with the same folder gets no error.
            if (folder == this.Folder)
            {
                return;
            }

            if (!this.Connection.IsAdministrator)
            {
                throw new InvalidOperationException(Strings.Messages.ReferenceCatalogChangingDenied);
            }

            // A new group only records the folder and is moved when it is saved, through FolderId.
            // A saved reference is moved on the server immediately, without Save and without
            // marking the builder modified.
            if (this.IsAdded)
            {
                this.Folder = folder;
                this.SetModified();
            }
            else
            {
                this.Connection.Server.MoveReferenceCatalogItem(this.ParameterGroup.Id, folder.Id, null);
                this.Folder = folder;

                // The refresh runs after Folder is updated, so the reference info picks up the new
                // parent from the builder.
                this.ReferenceInfo.Refresh(this);
            }
        }

        /// <summary>
        /// Перенос справочника в другую папку
        /// </summary>
        /// <param name="folder"> Папка, в которую нужно перенести справочник </param>
        /// <param name="token"> Token отмены задачи </param>
        public async Task MoveToAnotherFolderAsync(ReferenceCatalogFolder folder, CancellationToken token = default)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (folder == this.Folder)
            {
                return;
            }

            if (!this.Connection.IsAdministrator)
            {
                throw new InvalidOperationException(Strings.Messages.ReferenceCatalogChangingDenied);
            }

            if (this.IsAdded)
            {
                this.Folder = folder;
                this.SetModified();
            }
            else
            {
                // Same flow as MoveToAnotherFolder, with the server move awaited before Folder and
                // ReferenceInfo are updated.
                await this.Connection.Server.MoveReferenceCatalogItemAsync(this.ParameterGroup.Id, folder.Id, token).ConfigureAwait(false);
                this.Folder = folder;

                this.ReferenceInfo.Refresh(this);
            }
        }

        /// <summary>
        /// Деактивация справочника
        /// </summary>
        public void Deactivate()
        {
            // An unsaved builder (ReferenceInfo null) or an already inactive reference makes this
            // a no-op.
            if (this.ReferenceInfo is not null && this.IsActive)
            {
                this.SetReferenceActivityStatus(false);
            }
        }

        /// <summary>
        /// Деактивация справочника
        /// </summary>
        /// <param name="token"> Token отмены задачи </param>
        public async Task DeactivateAsync(CancellationToken token = default)
        {
            // Same guards as Deactivate: the server is called only for a saved reference that is
            // currently active.
            if (this.ReferenceInfo is not null && this.IsActive)
            {
                await this.SetReferenceActivityStatusAsync(false, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Активация справочника
        /// </summary>
        public void Activate()
        {
            // Called only for a saved reference that is not already active. IsActive is false for
            // any status other than Normal.
            if (this.ReferenceInfo is not null && !this.IsActive)
            {
                this.SetReferenceActivityStatus(true);
            }
        }

        /// <summary>
        /// Активация справочника
        /// </summary>
        /// <param name="token"> Token отмены задачи </param>
        public async Task ActivateAsync(CancellationToken token = default)
        {
            // Same guards as Activate, with the status change awaited.
            if (this.ReferenceInfo is not null && !this.IsActive)
            {
                await this.SetReferenceActivityStatusAsync(true, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Обновление распространяемых на ссылочные объекты настроек доступа.
        /// </summary>
        public void RefreshInheritedAccesses()
        {
            // Link-inherited accesses are updated first, then the access cache for this reference,
            // and finally the stage access cache as a whole.
            this.Connection.Server.UpdateLinkInheritedAccesses(this.ReferenceInfo.Id, null);
            this.Connection.Server.AccessCacheRefreshReference(this.ReferenceInfo.Id);
            this.Connection.Server.AccessCacheRefreshStages(null);
        }

        /// <summary>
        /// Обновить основной доступ объектов.
        /// В случае таблицы обновляется строковый или табличный доступ.
        /// </summary>
        public void RefreshMainAccesses()
        {
            // Refreshes only this reference's access cache and leaves link-inherited accesses and
            // stages untouched.
            this.Connection.Server.AccessCacheRefreshReference(this.ReferenceInfo.Id);
        }

        /// <summary>
        /// Сбрасывает настройки пользователей.
        /// Если указано <paramref name="clearViews"/> = true, то также очищаются настройки наборов колонок и дополнительные колонки.
        /// </summary>
        public void ResetUsersSettings(bool clearViews)
        {
            // Works by reference id, so it applies only once the reference has been saved and
            // ReferenceInfo exists.
            this.Connection.Server.ClearReferenceUsersSettings(this.ReferenceInfo.Id, clearViews);
        }

        /// <summary>
        /// Сбрасывает пользовательские настройки web-клиента для указанного пользователя и указанной конфигурации.
        /// </summary>
        public void ResetUserWebSettings(User user, Model.Configuration.WebConfiguration configuration)
        {
            // Only administrators may reset another user's web-client settings for a given
            // configuration.
            if (!this.Connection.IsAdministrator)
            {
                throw new InvalidOperationException(Strings.Messages.ResetUserWebSettingsDenied);
            }

            this.Connection.Server.ClearReferenceUserWebSettings(this.ReferenceInfo.Id, user.Id, configuration.Guid, null);
        }

        /// <summary>
        /// Перестройка индексов полнотекстового поиска выбранного справочника, если он выключен.
        /// </summary>
        public void RecreateFullTextSearchIndicies()
        {
            // Rebuilding the full-text indexes is refused while the reference is active.
            if (this.IsActive)
            {
                throw new InvalidOperationException(Strings.Messages.RecreatingFullTextSearchIndiciesCanNotBeDoneOnActiveReference);
            }

            this.Connection.Server.RecreateFullTextSearchIndicies(this.ReferenceInfo.Id);
        }

        private static void CheckEditReferenceLicense(ReferenceInfo reference)
        {
            // The required license is the one the reference itself reports for structure editing,
            // checked against that reference's connection.
            if (!reference.Connection.HasLicense(reference.GetStructureEditLicense()))
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.NoLicenseToEditReferenceStructure, reference));
            }
        }

        private void UpdateReferenceInfo()
        {
            // The first save of a new builder creates the info from the builder. Later saves
            // refresh the existing object in place.
            if (this.ReferenceInfo == null)
            {
                this.ReferenceInfo = new ReferenceInfo(this);
            }
            else
            {
                this.ReferenceInfo.Refresh(this);
            }
        }

        private void SetReferenceActivityStatus(bool active)
        {
            if (active)
            {
                // Activation validates the default parameter before contacting the server, so a
                // failing structure is not activated.
                this.ParameterGroup.ValidateDefaultParameter();
            }

            this.Connection.Server.SetReferenceActivityStatus(this.ReferenceInfo.Id, active);

            // The access cache is refreshed only when activating a reference that has access
            // control enabled.
            if (active && this.CheckAccess != AccessRightsMode.Disabled)
            {
                this.Connection.Server.AccessCacheRefreshReference(this.ReferenceInfo.Id);
            }

            // After deactivation the cached source is marked as needing regeneration before the description is
            // reloaded, so stale state is not taken as current.
            if (!active)
            {
                this.ParameterGroup.Source.ActivityStatus = SelroLia.DOCs.Data.GroupActivityStatus.NeedRegenerate;
            }

            // The description is reloaded and the builder re-initialized from it, so
            // ParameterGroup and Data reflect the server state after the status change.
            var parameterGroup = this.ReferenceInfo.RefreshDescription();
            this.Initialize(parameterGroup);
        }

        private async Task SetReferenceActivityStatusAsync(bool active, CancellationToken token)
        {
            if (active)
            {
                // Before the server call, the asynchronous activation validates both the default
                // parameter and the parameter ranges.
                this.ParameterGroup.ValidateDefaultParameter();
                this.ParameterGroup.ValidateRanges();
            }

            await this.Connection.Server.SetReferenceActivityStatusAsync(this.ReferenceInfo.Id, active, token).ConfigureAwait(false);

            if (!active)
            {
                // As in the synchronous path, a deactivated group's cached source is flagged for
                // regeneration before the description is reloaded.
                this.ParameterGroup.Source.ActivityStatus = SelroLia.DOCs.Data.GroupActivityStatus.NeedRegenerate;
            }

            var parameterGroup = await this.ReferenceInfo.RefreshDescriptionAsync(token).ConfigureAwait(false);
            // Re-initializes the builder from the reloaded description, as the synchronous path
            // does.
            this.Initialize(parameterGroup);
        }

        #endregion
    }
}
