/*
 * Models a nomenclature item that can be versioned, varied and replaced. It exposes typed
 * parameters and tracks a base-version link. It finds related versions and variants by building
 * search filters and loading matches through a hierarchy loader. It creates new versions, variants
 * and replacements by copying objects inside a save set that is committed or cancelled as a unit.
 * The private flag _versionCreating is raised around each deliberate change of the base-version
 * link or Version value: CanChangeLink refuses that link otherwise, and VersionParameter skips its
 * automatic denotation rewrite while the flag is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using IndexParameter = SelroLia.DOCs.Model.Structure.UniqueIndex.Parameter;
using Filter = SelroLia.DOCs.Model.Search.Filter;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	/// <summary>
	/// Класс для работы с объектами произвольных типов, представленными в виде номенклатурной справочной объекта.
	/// </summary>
    /// <remarks>
    /// В каждый конкретный момент времени объект может присутствовать, как минимум в одной из трех иерархий: в иерархии номенклатурного справочника, 
    /// в иерархии справочника, на которую ссылается номенлатурный объект, а так же в иерархии модели. В случае, если объект ведется по номенлатуре, то номенклатура является
    /// главной для объекта. 
    /// </remarks>
    /// <example>
    /// Пример информации деталей (номенклатура + справочник состава изделий) в структурном дереве (для клиента - содержимое таблицы).
    /// <code source="Desktop.cs" region="ComplexHierarchyExample1" lang="C#" />
    /// <code source="Desktop.vb" region="ComplexHierarchyExample1" lang="VB.NET" />
    /// Информация вхождения в сборку расположена в свойствах "Позиция" и "Примечания" ("Position" и "Notes") справочника состава.
    /// </example>
    /// <example>
    /// Пример информации деталей (номенклатура + справочник состава изделий) в коллекции родительских объектов.
    /// <code source="Desktop.cs" region="ComplexHierarchyExample2" lang="C#" />
    /// <code source="Desktop.vb" region="ComplexHierarchyExample2" lang="VB.NET" />
    /// </example>
    /// <seealso cref="NomenclatureReference"/>
	public class NomenclatureObject : NomenclatureReferenceObject
	{
        /// <summary>
        /// True only for the span of a deliberate version or variant edit, and always reset in a
        /// finally block. While true, CanChangeLink lets the base-version link change and
        /// VersionParameter.SetValue leaves Denotation untouched. The flag is per instance, so the
        /// create methods raise it on the new result object rather than on this one.
        /// </summary>
        private Boolean _versionCreating;

        /// <summary>
        /// Создает объект
        /// </summary>
        /// <param name="reference">Ссылка, в которую добавляется объект</param>
        /// <example>
        /// Пример создания объектов номенклатурного справочника.
        /// <code source="Desktop.cs" region="CreatingNomenclatureObject" lang="C#" />
        /// <code source="Desktop.vb" region="CreatingNomenclatureObject" lang="VB.NET" />
        /// </example>
		internal NomenclatureObject(NomenclatureReference reference) : base(reference)
		{
		}
        
		/// <summary>
		/// Параметр "Обозначение"
		/// </summary>
		public StringParameter Denotation { get { return (StringParameter)this[FieldKeys.Denotation]; } }

		/// <summary>
		/// Параметр "Наименование варианта"
		/// </summary>
		public StringParameter VariantName { get { return (StringParameter)this[FieldKeys.VariantName]; } }

        /// <summary>
        /// Параметр "Код 1С"
        /// </summary>
        public StringParameter Code { get { return (StringParameter)this[FieldKeys.Code]; } }

		/// <summary>
        /// Параметр "Версия"
		/// </summary>
		public StringParameter Version { get { return (StringParameter)this[FieldKeys.Version]; } }

		/// <summary>
        /// Параметр "Формат"
        /// </summary>
		public StringParameter Format { get { return (StringParameter)this[FieldKeys.Format]; } }

		/// <summary>
        /// Параметр "Масса"
		/// </summary>
		public DoubleParameter Mass { get { return (DoubleParameter)this[FieldKeys.Mass]; } }

		/// <summary>
        /// Параметр "Конец продукта"
		/// </summary>
		public BooleanParameter IsEndOfProduct { get { return (BooleanParameter)this[FieldKeys.EndOfProduct]; } }

		/// <summary>
        /// Параметр "Литера"
		/// </summary>
		public StringParameter Letter { get { return (StringParameter)this[FieldKeys.Letter]; } }

		/// <summary>
        /// Параметр "Заменяемый"
		/// </summary>
		public StringParameter AltRep { get { return (StringParameter)this[FieldKeys.AltRep]; } }

		/// <summary>
		/// Параметр "Наименование замены"
		/// </summary>
		public StringParameter AltRepName { get { return (StringParameter)this[FieldKeys.AltRepName]; } }

		/// <summary>
		/// Параметр "Код замены"
		/// </summary>
		public StringParameter AltRepCode { get { return (StringParameter)this[FieldKeys.AltRepCode]; } }

		/// <summary>
		/// Параметр "Идентификатор группы замен"
		/// </summary>
		public GuidParameter AltRepGroupGuid
		{
			get
			{
				return (GuidParameter)this[FieldKeys.AltRepGroupGuid];
			}
        }

        /// <summary>
        /// Определяет, является ли объект заменой другого объекта.
        /// </summary>
        public Boolean IsAltRep
        {
            get
            {
                // A replacement is an object whose replacement-group Guid is set and differs from
                // its own Guid. A group Guid equal to this.Guid marks the group's own item, and
                // Guid.Empty or a missing parameter means no group. For example, an object with
                // Guid A and group A gives false, while one with Guid B and group A gives true.
                return AltRepGroupGuid != null && AltRepGroupGuid.Value != Guid.Empty && AltRepGroupGuid.Value != this.Guid;
            }
        }

        /// <summary>
        /// Свойство получения и установки версии для данного объекта
        /// </summary>
        public NomenclatureObject BaseVersion
        {
            // Reads the object at the other end of the one-to-one base-version link and casts it
            // to NomenclatureObject; null means this object is not a version.
            get { return (NomenclatureObject)BaseVersionLink.LinkedObject; }
            // Private, so outside code goes through SetBaseVersion or the create methods, which
            // raise _versionCreating first; without that flag CanChangeLink refuses the change.
            private set { BaseVersionLink.SetLinkedObject(value); }
        }

        /// <summary>
        /// Looked up by relation key on each access. Its LinkGroup is also passed to the ObjectId
        /// search terms in IsBaseVersion, GetVersions and FillIsBaseVersionMap, which applies those
        /// terms through the base-version link.
        /// </summary>
        private OneToOneLink BaseVersionLink { get { return Links.ToOne[RelationKeys.BaseVersion]; } }

        /// <summary>
        /// Метод установки версии, если это разрешено настройками
        /// </summary>
        public void SetBaseVersion(NomenclatureObject newBaseVersion, String versionName = null, String denotation = null)
        {
            // Setting the same base version again does nothing; this includes null to null, so
            // detaching an object that is not a version is a no-op.
            if (BaseVersion == newBaseVersion)
            {
                return;
            }

            // Validation applies only when attaching. Detaching with null skips every check and
            // just clears the link and the Version value below.
            if (newBaseVersion != null)
            {

                // Versions form a single level: the new base must not itself be a version, so a
                // chain such as C based on B based on A is rejected.
                if (newBaseVersion.IsVersion)
                {
                    throw new ArgumentException(Messages.VersionCanNotBeABaseVersion, "newBaseVersion");
                }

                if (newBaseVersion == this)
                {
                    throw new ArgumentException(Messages.ObjectCanNotBeOwnVersion, "newBaseVersion");
                }

                // An object that others already use as their base cannot become a version itself.
                // IsBaseVersion runs a server search, so this check costs a query.
                if (IsBaseVersion)
                {
                    throw new InvalidOperationException(Messages.BaseVersionCanNotSetAsVersion);
                }

                // When no denotation is supplied, it is built by appending the version name to the
                // new base's denotation. For example, base denotation "ABC.001" and version "-01"
                // give "ABC.001-01".
                if (denotation.IsNullOrEmpty())
                {
                    denotation = newBaseVersion.Denotation.Value + versionName;
                }

                // ValidateCreateVersion checks this object, so the call is also rejected when this
                // object is a replacement, its class lacks version support, versionName is null,
                // or the object is newly added or deleted.
                ValidateCreateVersion(versionName);
            }

            // Remembers whether the caller already opened an edit session. If so, this method
            // neither ends nor cancels it, leaving commit or rollback to the caller.
            Boolean changing = this.Changing;

            if (!changing)
            {
                // Opens its own edit session only when none is active; it is closed by EndChanges
                // or CancelChanges below.
                this.BeginChanges(true);
            }

            // Raised before the link and Version are written, so CanChangeLink accepts the
            // base-version change and the Version write does not rewrite Denotation on its own.
            _versionCreating = true;

            // Captured before the change so the catch block can put the old link back if anything
            // below throws.
            NomenclatureObject oldBaseVersion = this.BaseVersion;

            try
            {
                this.BaseVersion = newBaseVersion;

                // Detaching clears Version but leaves Denotation as it is.
                if (newBaseVersion == null)
                {
                    this.Version.Value = String.Empty;
                }
                else
                {
                    // Version is written before Denotation. With the flag raised, the Version
                    // write leaves Denotation alone, so the explicit denotation is what remains.
                    this.Version.Value = versionName;
                    this.Denotation.Value = denotation;
                }

                if (!changing)
                {
                    this.EndChanges();
                }
            }
            catch
            {
                // Rolls back only a session this method opened; in a caller-owned session the
                // exception simply propagates. The old link is restored before CancelChanges while
                // _versionCreating is still true, so CanChangeLink still allows the change.
                if (!changing)
                {
                    this.BaseVersion = oldBaseVersion;
                    this.CancelChanges();
                }

                throw;
            }
            finally
            {
                _versionCreating = false;
            }
        }

        public String GetBaseDenotation()
        {
            // Gives the denotation of the version family's root: this object's own denotation when
            // it is not a version, otherwise its base's. The create methods append the version
            // name to this value, so a new version made from version "X1" of base "X" with name
            // "2" gets "X2", not "X12".
            return !IsVersion
                ? Denotation.Value
                : (String)BaseVersion.Denotation;
        }

        /// <summary>
        /// Метод получения является ли выбранный объект версией или нет.
        /// </summary>
        /// <returns>Возвращает true - если объект является версией</returns>
        public Boolean IsVersion
        {
            get
            {
                // A non-null base-version link is the only test, so reading this property resolves
                // the link.
                return BaseVersion != null;
            }
        }

        public Boolean IsBaseVersion
        {
            get
            {
                // Classes without version support can never be a base, and the search below is
                // skipped.
                if (!Class.SupportsVersions)
                {
                    return false;
                }

                // A version cannot be a base, because SetBaseVersion refuses chains, so no search
                // is needed.
                if (IsVersion)
                {
                    return false;
                }

                // For a slave reference, a fresh NomenclatureReference on the same connection is
                // built and searched instead of the slave reference itself.
                NomenclatureReference reference = Reference.IsSlave ? new NomenclatureReference(Reference.Connection) : Reference;

                ParameterGroup parameterGroup = reference.ParameterGroup;

                using (Filter filter = new Filter(parameterGroup))
                {
                    // Matches objects whose base-version link points to this object's id.
                    filter.Terms.AddTerm(parameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, this._baseObject.Id, this.BaseVersionLink.LinkGroup);

                    // For a non-variant object, only versions with an empty variant name count.
                    // For a variant, versions with any variant name count.
                    if (!IsVariant)
                    {
                        filter.Terms.AddTerm(this.VariantName.ParameterInfo, ComparisonOperator.Equal, String.Empty);
                    }

                    // Asks for at most one result; any hit means at least one version depends on
                    // this object.
                    return reference.Find(filter, 1, new MacroContext(parameterGroup)).FirstOrDefault() != null;
                }
            }
        }

        public override Boolean CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
        {
            // The base-version link is locked unless _versionCreating is set on this object, so
            // only SetBaseVersion and the create methods can change it. Every other link follows
            // the base rules.
            if (link.LinkGroup.Guid == NomenclatureReferenceObject.RelationKeys.BaseVersion && !_versionCreating)
            {
                return false;
            }

            return base.CanChangeLink(link, addObject, removeObject);
        }

        /// <summary>
        /// Метод получения всех версий текущего объекта (вместе с ним).
        /// </summary>
        /// <returns>Возвращает список объектов</returns>
        public List<NomenclatureObject> GetVersions()
        {
            // Returns an empty list, not a list holding this object, when the class does not
            // support versions.
            if (!Class.SupportsVersions)
            {
                return new List<NomenclatureObject>();
            }

            // For a version, the family is collected from its base, so every member gets the same
            // list. IsVersion already implies BaseVersion is non-null.
            if (IsVersion && BaseVersion != null)
            {
                // When the base wraps a base object with this object's Guid, recursing would query
                // the same object again, so only this object is returned.
                if (BaseVersion._baseObject.Guid == this._baseObject.Guid)
                {
                    return new List<NomenclatureObject>(1) { this };
                }

                return BaseVersion.GetVersions();
            }

            using (Filter filter = new Filter(Reference.ParameterGroup))
            {
                // Selects the objects that name this object as their base version.
                filter.Terms.AddTerm(Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, this._baseObject.Id, BaseVersionLink.LinkGroup);

                // For a non-variant base, versions that are variants are left out. BaseVersion is
                // always null at this point, because versions returned above.
                if (BaseVersion == null && !IsVariant)
                {
                    filter.Terms.AddTerm(VariantName.ParameterInfo, ComparisonOperator.Equal, String.Empty);
                }

                // The filter is turned into load settings and evaluated by a loader that loads
                // recursively from the reference root, so versions are found wherever they sit in
                // the hierarchy.
                LoadSettingsFilter settings = filter.ToLoadSettingsFilter(new MacroContext(Reference.ParameterGroup));

                RootObjectComplexHierarchyLoader loader = new RootObjectComplexHierarchyLoader(Reference.Root, settings);

                // This object is placed first, followed by the loaded versions that are
                // NomenclatureObjects.
                List<NomenclatureObject> objects = new List<NomenclatureObject>() { this };

                objects.AddRange(loader.RecursiveLoad(-1, Reference.LoadSettings).OfType<NomenclatureObject>());

                return objects;
            }
        }

        /// <summary>
        /// Метод получения всех версий текущего объекта асинхронно.
        /// </summary>
        /// <returns>Возвращает список объектов</returns>
        public async ValueTask<List<NomenclatureObject>> GetVersionsAsync()
        {
            // Mirrors GetVersions step for step. Only the recursion into the base and the
            // hierarchy load are awaited, using ConfigureAwait(false) so continuations do not
            // resume on a captured context.
            if (!Class.SupportsVersions)
            {
                return new List<NomenclatureObject>();
            }

            if (IsVersion && BaseVersion != null)
            {
                if (BaseVersion._baseObject.Guid == this._baseObject.Guid)
                {
                    return new List<NomenclatureObject>(1) { this };
                }

                return await BaseVersion.GetVersionsAsync().ConfigureAwait(false);
            }

            // The using declaration keeps the filter alive until the method completes, after the
            // awaited load.
            using var filter = new Filter(Reference.ParameterGroup);

            filter.Terms.AddTerm(Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, this._baseObject.Id, BaseVersionLink.LinkGroup);

            if (BaseVersion == null && !IsVariant)
            {
                filter.Terms.AddTerm(VariantName.ParameterInfo, ComparisonOperator.Equal, String.Empty);
            }

            LoadSettingsFilter settings = filter.ToLoadSettingsFilter(new MacroContext(Reference.ParameterGroup));

            RootObjectComplexHierarchyLoader loader = new RootObjectComplexHierarchyLoader(Reference.Root, settings);

            List<NomenclatureObject> objects = new List<NomenclatureObject>() { this };

            objects.AddRange((await loader.RecursiveLoadAsync(-1, Reference.LoadSettings).ConfigureAwait(false)).OfType<NomenclatureObject>());

            return objects;
        }

        /// <summary>
        /// Метод получения всех вариантов текущего объекта (вместе с ним).
        /// </summary>
        /// <returns>Возвращает список объектов</returns>
        public List<NomenclatureObject> GetVariants()
        {
            // Starts from an empty filter and lets the private overload add the matching terms.
            // GetMainObject reuses that overload with an extra variant-name term.
            using (Filter filter = new Filter(Reference.ParameterGroup))
            {
                return GetVariants(filter);
            }
        }

        /// <summary>
        /// Метод получения всех вариантов текущего объекта асинхронно.
        /// </summary>
        /// <returns>Возвращает список объектов</returns>
        public ValueTask<List<NomenclatureObject>> GetVariantsAsync()
        {
            // Hands an empty filter to the private async overload and returns its ValueTask
            // directly.
            using (Filter filter = new Filter(Reference.ParameterGroup))
            {
                return GetVariantsAsync(filter);
            }
        }

        private List<NomenclatureObject> GetVariants(Filter filter)
        {
            // A version whose base is a variant delegates to that base, so the search uses the
            // base's denotation, name and revision name.
            if (BaseVersion != null && BaseVersion.IsVariant)
            {
                return BaseVersion.GetVariants(filter);
            }

            // RevisionName is an optional system parameter; when the reference lacks it, objects
            // of any revision name match.
            ParameterInfo revisionNameParameterInfo = Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.RevisionName);

            // Restricts the search to the same revision name when the reference has that system
            // parameter.
            if (revisionNameParameterInfo != null)
            {
                filter.Terms.AddTerm(revisionNameParameterInfo, ComparisonOperator.Equal, SystemFields.RevisionName);
            }

            // Variants are recognised by sharing denotation and name with this object. The variant
            // name itself is not restricted here, so this object and the main object also match.
            filter.Terms.AddTerm(Denotation.ParameterInfo, ComparisonOperator.Equal, Denotation.GetString());
            filter.Terms.AddTerm(Name.ParameterInfo, ComparisonOperator.Equal, Name.GetString());

            MacroContext context = new MacroContext(Reference.ParameterGroup);

            // Loads matches recursively from the reference root and keeps only NomenclatureObject
            // instances from what the loader returns.
            return new RootObjectComplexHierarchyLoader(Reference.Root, filter.ToLoadSettingsFilter(context))
                .RecursiveLoad(-1, Reference.LoadSettings)
                .OfType<NomenclatureObject>()
                .ToList();
        }
        
        private async ValueTask<List<NomenclatureObject>> GetVariantsAsync(Filter filter)
        {
            // Same steps as the synchronous overload, awaiting the delegation to a variant base
            // and the hierarchy load.
            if (BaseVersion != null && BaseVersion.IsVariant)
            {
                return await BaseVersion.GetVariantsAsync(filter).ConfigureAwait(false);
            }

            ParameterInfo revisionNameParameterInfo = Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.RevisionName);

            if (revisionNameParameterInfo != null)
            {
                filter.Terms.AddTerm(revisionNameParameterInfo, ComparisonOperator.Equal, SystemFields.RevisionName);
            }

            filter.Terms.AddTerm(Denotation.ParameterInfo, ComparisonOperator.Equal, Denotation.GetString());
            filter.Terms.AddTerm(Name.ParameterInfo, ComparisonOperator.Equal, Name.GetString());

            MacroContext context = new MacroContext(Reference.ParameterGroup);

            return (await new RootObjectComplexHierarchyLoader(Reference.Root, filter.ToLoadSettingsFilter(context))
                .RecursiveLoadAsync(-1, Reference.LoadSettings).ConfigureAwait(false))
                .OfType<NomenclatureObject>()
                .ToList();
        }

        /// <summary>
        /// Метод получения головного объекта для объекта
        /// </summary>
        public NomenclatureObject GetMainObject()
        {
            using (Filter filter = new Filter(Reference.ParameterGroup))
            {
                // Restricting the variant search to an empty variant name leaves the non-variant
                // object with this denotation and name. The first match is returned, or null when
                // none exists; called on a main object, it finds that object itself.
                filter.Terms.AddTerm(VariantName.ParameterInfo, ComparisonOperator.Equal, String.Empty);

                return GetVariants(filter).FirstOrDefault();
            }
        }

        /// <summary>
        /// Метод получения головного объекта для объекта асинхронно
        /// </summary>
        public async ValueTask<NomenclatureObject> GetMainObjectAsync()
        {
            // Async counterpart of GetMainObject; the using declaration keeps the filter until the
            // awaited search ends.
            using var filter = new Filter(Reference.ParameterGroup);

            filter.Terms.AddTerm(VariantName.ParameterInfo, ComparisonOperator.Equal, String.Empty);

            return (await GetVariantsAsync(filter).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <summary>
        /// Метод получение, является ли объект вариантом
        /// </summary>
        public Boolean IsVariant
        {
            get
            {
                // Converts the parameter to a string implicitly. Whitespace-only names count as no
                // variant, matching the IsNullOrWhiteSpace checks in the variant validators.
                return !String.IsNullOrWhiteSpace(VariantName);
            }
        }

        /// <summary>
        /// Является ли текущий объект вариантом указанного объекта
        /// </summary>
        /// <param name="object">объект, являющийся "основным" для текущего объекта</param>
        /// <returns>true - если является вариантом</returns>
        public Boolean IsVariantOf(NomenclatureObject @object)
        {
            // Cheap checks come first. The candidate must be a different, non-variant object of
            // the same class with identical name and denotation, and this object must be a
            // variant. Any failure returns false without reading the unique index.
            if (@object == null || @object == this || Class != @object.Class || !IsVariant || @object.IsVariant ||
                @object.Name.Value != Name.Value || @object.Denotation.Value != Denotation.Value)
            {
                return false;
            }

            // When the class has a unique index, every index parameter except the variant name
            // must also hold equal values, so objects that differ in any other index field are not
            // variants of each other.
            if (Class.UniqueIndex != null)
            {
                foreach (IndexParameter parameter in Class.UniqueIndex.Parameters)
                {
                    if (parameter.Info.Guid == FieldKeys.VariantName)
                    {
                        continue;
                    }

                    // Values are fetched by parameter id; a parameter this object lacks is skipped
                    // rather than compared.
                    Parameter param1 = ParameterValues.GetParameter(parameter.Info.Id);
                    Parameter param2 = @object.ParameterValues.GetParameter(parameter.Info.Id);

                    if (param1 != null && !Object.Equals(param1.Value, param2.Value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Извещения на изменение, в которых указан данный объект
        /// в качестве заменяемого
        /// </summary>
        public ModificationNoticeWithActionsReferenceObject[] ModificationNotices
        {
            get
            {
                // Returns null when there is no to-many link for the notices' linked-objects
                // relation, and an empty array when the link exists but holds no notices with
                // actions.
                ReferenceObjectCollection collection = Links.ToMany.Find(ModificationNoticeBaseReferenceObject.Fields.LinkedObjects)?.Objects;

                if (collection == null)
                {
                    return null;
                }

                // Loads the collection on first access; later reads reuse the loaded state.
                if (collection.State == LoadState.NotLoaded)
                {
                    collection.Load();
                }

                // Objects in the link that are not notices with actions are dropped.
                return collection.OfType<ModificationNoticeWithActionsReferenceObject>().ToArray();
            }
        }

        /// <summary>
        /// Метод создания версии на основе текущего объекта. Создается новый объект в справочнике 
        /// по номенклатуре, создается новый объект в справочнике, на который ссылается номенклатурный объект, и создается копия
        /// объекта на основе текущего объекта.
        /// </summary>
        /// <param name="versionName">Строка формата, в котором задано имя версии</param>
        /// <param name="copyChildren">Метод копирования содержимого справочника состава изделия</param>
        /// <param name="copyFiles">Копировать файлы</param>
        /// <param name="skip">Идентификаторы параметров, которые не нужно копировать</param>
        /// <param name="changeCopyFilesFolder">Изменить папку хранения копируемых файлов</param>
        /// <param name="copyFilesFolderPath">Путь до папки, в которую необходимо поместить копируемые файлы</param>
        /// <returns>Созданный объект версии</returns>
        [Obsolete]
        public NomenclatureObject CreateVersion(
            String versionName,
            Boolean copyChildren,
            Boolean copyFiles,
            IEnumerable<Guid> skip = null,
            Boolean changeCopyFilesFolder = false,
            String copyFilesFolderPath = null,
            String denotation = null)
        {
            // The checks here are written inline instead of calling ValidateCreateVersion, so this
            // overload does not reject replacement objects. Unlike ValidateCreateVersion, it also
            // requires a linked object.
            if (!this.Class.SupportsVersions)
            {
                throw new InvalidOperationException(
                    string.Format(Messages.ObjectDoesNotSupportVersionsError, this.Class));
            }

            if (versionName == null)
            {
                throw new ArgumentNullException("versionName", Messages.VersionNameIsEmptyError);
            }

            if (this.IsAdded || this.IsDeleted)
            {
                throw new InvalidOperationException(Messages.ObjectNotSavedMessage);
            }

            // This overload works through the linked object in the other reference, so an object
            // without one cannot be versioned here.
            if (this.LinkedObject == null)
            {
                throw new InvalidOperationException(Messages.LinkedObjectNotFoundError);
            }

            // The default denotation is the family root's denotation plus the version name.
            if (denotation.IsNullOrEmpty())
            {
                denotation = this.GetBaseDenotation() + versionName;
            }

            // Copies the linked object first, under the same parent and skipping the given
            // parameter ids. GetNewObject then returns the new counterpart from the copy set.
            ReferenceObjectCopySet copySet = this.LinkedObject.Reference.CopyReferenceObject(this.LinkedObject, this.LinkedObject.Parent, (ClassObject)null, false, skip);

            ReferenceObject copyLinkedObject = copySet.GetNewObject(this.LinkedObject);

            try
            {
                // Each nomenclature rule maps a nomenclature parameter to a parameter of the
                // linked reference. Only the denotation and version rules are written here, so the
                // linked copy holds the new values before the nomenclature copy exists.
                foreach (NomenclatureRule rule in this.Class.Rules)
                {
                    if (rule.NomenclatureParameter == this.Denotation.ParameterInfo)
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = denotation;
                    }
                    else if (rule.NomenclatureParameter == this.Version.ParameterInfo)
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = versionName;
                    }
                }
            }
            catch
            {
                // If a rule write fails, the whole copy set is cancelled, so the partly made
                // linked copy is not kept.
                copySet.CancelChanges();

                throw;
            }

            // The linked copy may already belong to a save set. If it does not, one is created
            // below so the linked copy and the nomenclature copy commit together.
            ReferenceObjectSaveSet saveSet = copyLinkedObject.SaveSet;

            NomenclatureObject result = null;

            try
            {
                // The nomenclature copy takes the nomenclature type that the linked copy's class
                // points to, keeping both sides paired. CreateCopyImplementation adds the
                // replacement-group Guid to the skip set, so a version never inherits this
                // object's replacement group.
                result = (NomenclatureObject)this.CreateCopy((ClassObject)copyLinkedObject.Class.LinkedNomenclatureType, null, skip, true, true);

                if (saveSet == null)
                {
                    saveSet = new ReferenceObjectSaveSet { copyLinkedObject };
                }

                try
                {
                    // Lets the base-version link be set and stops the Version write from rewriting
                    // Denotation. The flag is cleared in finally even if an assignment throws.
                    result._versionCreating = true;
                    result.LinkedObject = copyLinkedObject;
                    result.Version.Value = versionName;
                    // A version of a version is attached to the original base, keeping the family
                    // one level deep.
                    result.BaseVersion = this.BaseVersion ?? this;
                }
                finally
                {
                    result._versionCreating = false;
                }

                // Copies each composition link of this object onto the new version, with the same
                // child and link parameter values. Each link is committed on its own with
                // EndChanges.
                if (copyChildren)
                {
                    foreach (ComplexHierarchyLink childLink in this.Children.GetHierarchyLinks())
                    {
                        ComplexHierarchyLink resultChildLink = result.CreateChildLink(childLink.ChildObject);

                        resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);

                        resultChildLink.EndChanges();
                    }
                }

                // The new version joins the save set only after its children are linked, so
                // saveSet.EndChanges commits the linked copy and the version together.
                saveSet.Add(result);

                // The creating notification fires before files are copied and before the version
                // event is raised.
                result.RaiseReferenceObjectCreating(false);

                if (copyFiles)
                {
                    // Files are copied with the copy set as their save set. The folder path is
                    // used only when changeCopyFilesFolder is true; otherwise the copies stay in
                    // each file's own folder.
                    CopyFiles(result, versionName, copySet, changeCopyFilesFolder ? copyFilesFolderPath : null);
                }

                // Handlers receive the new version as the macro object, the source as
                // SourceObject, and Obsolete set to true.
                MacroContext context = new MacroContext(result);

                context["SourceObject"] = this;
                context["Obsolete"] = true;

                this.Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureCreateVersion, context, this.Reference);

                // The commit happens only after the event handlers have run, so a handler that
                // throws cancels the whole operation.
                saveSet.EndChanges();
            }
            catch
            {
                // saveSet can be null here only when CreateCopy threw before the fallback set was
                // made. In that case the version, if created, and the linked copy are cancelled
                // one by one.
                if (saveSet == null)
                {
                    if (result != null)
                    {
                        result.CancelChanges();
                    }

                    copyLinkedObject.CancelChanges();
                }
                else
                {
                    saveSet.CancelChanges();
                }

                throw;
            }

            return result;
        }

        //  Устарело
        [Obsolete]
        public NomenclatureObject CreateVersion(
            String versionName,
            ReferenceObject prototype,
            Boolean copyChildren,
            CopyReferenceObjectsContext context = null,
            String denotation = null)
        {
            // The same precondition checks as the first overload, including the requirement for a
            // linked object.
            if (!this.Class.SupportsVersions)
            {
                throw new InvalidOperationException(
                    string.Format(Messages.ObjectDoesNotSupportVersionsError, this.Class));
            }

            if (versionName == null)
            {
                throw new ArgumentNullException("versionName", Messages.VersionNameIsEmptyError);
            }

            if (this.IsAdded || this.IsDeleted)
            {
                throw new InvalidOperationException(Messages.ObjectNotSavedMessage);
            }

            if (this.LinkedObject == null)
            {
                throw new InvalidOperationException(Messages.LinkedObjectNotFoundError);
            }

            if (denotation.IsNullOrEmpty())
            {
                denotation = this.GetBaseDenotation() + versionName;
            }

            ReferenceObjectCopySet copySet = null;

            ReferenceObject copyLinkedObject;

            // Without a prototype, a new linked object of the same class is created under the same
            // parent. With one, the prototype is copied, either with fixed options or through the
            // supplied copy context.
            if (prototype == null)
            {
                copyLinkedObject = this.LinkedObject.Reference.CreateReferenceObject(this.LinkedObject.Parent, this.LinkedObject.Class);
            }
            else
            {
                // The prototype must share the linked object's class; otherwise ArgumentException
                // is thrown with the parameter name as its message.
                if (prototype.Class != this.LinkedObject.Class)
                {
                    throw new ArgumentException("prototype");
                }

                if (context == null)
                {
                    copySet = this.LinkedObject.Reference.CopyReferenceObject(prototype, this.LinkedObject.Parent, true, true);
                }
                else
                {
                    copySet = this.LinkedObject.Reference.CopyReferenceObject(prototype, context);
                }

                // A null copy set ends the call with null, before anything else is created.
                if (copySet == null)
                {
                    return null;
                }

                copyLinkedObject = copySet.GetNewObject(prototype);
            }

            try
            {
                // Unlike the first overload, every rule is written here. The denotation and
                // version rules get the new values, and all other rules copy this object's current
                // values, which fills a blank linked object created without a prototype.
                foreach (NomenclatureRule rule in this.Class.Rules)
                {
                    if (rule.NomenclatureParameter == this.Denotation.ParameterInfo)
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = denotation;
                    }
                    else if (rule.NomenclatureParameter == this.Version.ParameterInfo)
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = versionName;
                    }
                    else
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = this[rule.NomenclatureParameter].Value;
                    }
                }
            }
            catch
            {
                // Cancels whichever holds the partial work: the lone new linked object, or the
                // copy set when a prototype was copied.
                if (copySet == null)
                {
                    copyLinkedObject.CancelChanges();
                }
                else
                {
                    copySet.CancelChanges();
                }

                throw;
            }

            ReferenceObjectSaveSet saveSet = copyLinkedObject.SaveSet;

            NomenclatureObject result = null;

            try
            {
                // Parameters listed in context.Skip are skipped; with no context, only the
                // parameters CreateCopyImplementation always adds are skipped.
                result = (NomenclatureObject)this.CreateCopy((ClassObject)copyLinkedObject.Class.LinkedNomenclatureType, null, context?.Skip, true, true);

                if (saveSet == null)
                {
                    saveSet = new ReferenceObjectSaveSet { copyLinkedObject };
                }

                try
                {
                    result._versionCreating = true;
                    result.LinkedObject = copyLinkedObject;
                    result.Version.Value = versionName;
                    result.BaseVersion = this.BaseVersion ?? this;
                }
                finally
                {
                    result._versionCreating = false;
                }

                if (copyChildren)
                {
                    foreach (ComplexHierarchyLink childLink in this.Children.GetHierarchyLinks())
                    {
                        ComplexHierarchyLink resultChildLink = result.CreateChildLink(childLink.ChildObject);

                        resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);

                        resultChildLink.EndChanges();
                    }
                }

                saveSet.Add(result);

                result.RaiseReferenceObjectCreating(false);

                // Named context2 because context is the copy-context parameter. This overload
                // never copies files.
                MacroContext context2 = new MacroContext(result);

                context2["SourceObject"] = this;
                context2["Obsolete"] = true;

                this.Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureCreateVersion, context2, this.Reference);

                saveSet.EndChanges();
            }
            catch
            {
                if (saveSet == null)
                {
                    if (result != null)
                    {
                        result.CancelChanges();
                    }

                    copyLinkedObject.CancelChanges();
                }
                else
                {
                    saveSet.CancelChanges();
                }

                throw;
            }

            return result;
        }

        /// <summary>
        /// Создание версии номенклатурного объекта (устанавливается связь версии с главной версией. Если он отсутствует с текущим объектом)
        /// </summary>
        /// <param name="versionName">Номер версии</param>
        /// <param name="denotation">Обозначение версии</param>
        /// <param name="copyChildren">Копировать содержимое справочника состава изделий</param>
        /// <param name="copyFiles">Копировать файлы</param>
        /// <param name="copyFilesNewFolderPath">Путь до папки, в которую необходимо поместить копируемый файл</param>
        /// <param name="skip">Идентификаторы параметров, которые не нужно копировать. Если не указан, то будут созданы соответсвующие версии для ссылок</param>
        /// <returns>Созданный объект-версия</returns>
        public NomenclatureObject CreateVersion(String versionName, String denotation, Boolean copyChildren, Boolean copyFiles, String copyFilesNewFolderPath = null, IEnumerable<Guid> skip = null)
        {
            // Delegates to CreateVersionObject with no prototype and no copy context; files are
            // copied only when copyFiles is true.
            return CreateVersionObject(versionName, denotation, copyChildren, skip, null, null, copyFiles, copyFilesNewFolderPath);
        }

        /// <summary>
        /// Создание версии номенклатурного объекта (устанавливается связь версии с главной версией. Если он отсутствует с текущим объектом)
        /// </summary>
        /// <param name = "versionName">Номер версии</param>
        /// <param name = "denotation">Обозначение версии</param>
        /// <param name = "prototype">
        /// Объект-прототип, из которого будет получены значения параметров. Если не указан, то будет
        /// скопирован сам объект
        /// </param>
        /// <param name = "copyChildren">Копировать содержимое справочника состава изделий</param>
        /// <param name = "context">Контекст копирования объектов. В данном контексте будет сохранена информацию о копировании</param>
        /// <returns>Созданный объект-версия</returns>
        public NomenclatureObject CreateVersion(
            String versionName,
            String denotation,
            ReferenceObject prototype,
            Boolean copyChildren,
            CopyReferenceObjectsContext context = null)
        {
            // Passes context.Skip as the skip list, so parameters excluded by the copy context are
            // also left out when this object is copied.
            return CreateVersionObject(versionName, denotation, copyChildren, context?.Skip, prototype, context);
        }

        private NomenclatureObject CreateVersionObject(
            String versionName,
            String denotation,
            Boolean copyChildren,
            IEnumerable<Guid> skip,
            ReferenceObject prototype,
            CopyReferenceObjectsContext context,
            Boolean copyFiles = false,
            String copyFilesNewFolderPath = null)
        {
            // Validation runs before the default denotation is built, so a null versionName throws
            // instead of producing a denotation.
            ValidateCreateVersion(versionName);

            if (denotation.IsNullOrEmpty())
            {
                denotation = this.GetBaseDenotation() + versionName;
            }

            // This path copies the nomenclature object and does not copy a linked object itself.
            // The save set is disposed when the block ends, after EndChanges or CancelChanges.
            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                NomenclatureObject result = null;

                try
                {
                    // Without a prototype, this object is copied into its own class. With one, the
                    // prototype is copied within this reference, and copyChildren is passed on
                    // when no copy context is given.
                    if (prototype == null)
                    {
                        result = (NomenclatureObject)this.CreateCopy(this.Class, null, skip, true, true);
                    }
                    else
                    {
                        ReferenceObjectCopySet copySet = null;

                        try
                        {
                            if (context == null)
                            {
                                copySet = this.Reference.CopyReferenceObject(prototype, null, copyChildren, true);
                            }
                            else
                            {
                                copySet = this.Reference.CopyReferenceObject(prototype, context);
                            }

                            result = copySet.GetNewObject(prototype) as NomenclatureObject;
                        }
                        catch
                        {
                            // Only the inner copy set is cancelled here; the rethrown exception
                            // then reaches the outer catch, which cancels the save set.
                            copySet?.CancelChanges();

                            throw;
                        }
                    }

                    // A prototype copy that yields no NomenclatureObject ends the call with null;
                    // the using block still disposes the save set.
                    if (result == null)
                    {
                        return null;
                    }

                    // Added before any edits, so every later change to result is committed or
                    // cancelled with the save set.
                    saveSet.Add(result);

                    try
                    {
                        result._versionCreating = true;
                        result.Version.Value = versionName;
                        // Denotation is written explicitly because the raised flag suppresses
                        // VersionParameter's automatic suffix logic.
                        result.Denotation.Value = denotation;
                        result.BaseVersion = this.BaseVersion ?? this;
                    }
                    finally
                    {
                        result._versionCreating = false;
                    }

                    if (copyChildren)
                    {
                        // Children are always taken from this object, even when a prototype
                        // supplied the parameter values.
                        foreach (ComplexHierarchyLink childLink in Children.GetHierarchyLinks())
                        {
                            ComplexHierarchyLink resultChildLink = result.CreateChildLink(childLink.ChildObject);
                            resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);
                            resultChildLink.EndChanges();
                        }
                    }

                    result.RaiseReferenceObjectCreating(false);

                    if (copyFiles)
                    {
                        // Copied files go into the same save set, so they commit or roll back with
                        // the version.
                        CopyFiles(result, versionName, saveSet, copyFilesNewFolderPath);
                    }

                    MacroContext context2 = new MacroContext(result);
                    context2["SourceObject"] = this;
                    // Handlers get VersionCreating set to true and the copy context, which may be
                    // null, in place of the Obsolete flag used by the attributed overloads.
                    context2["VersionCreating"] = true;
                    context2["CopyReferenceObjectsContext"] = context;
                    this.Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureCreateVersion, context2, this.Reference);

                    saveSet.EndChanges();
                }
                catch
                {
                    saveSet.CancelChanges();

                    throw;
                }

                return result;
            }
        }

        /// <summary>
        /// Checks in order: replacement objects, class support, a null name, then added or deleted
        /// state. An empty string is accepted as a version name; only null is rejected.
        /// </summary>
        private void ValidateCreateVersion(String versionName)
        {
            if (IsAltRep)
            {
                throw new InvalidOperationException(Messages.CannotCreateVersionFromAltRepError);
            }

            if (!Class.SupportsVersions)
            {
                throw new InvalidOperationException(string.Format(Messages.ObjectDoesNotSupportVersionsError, Class));
            }

            if (versionName == null)
            {
                throw new ArgumentNullException("versionName", Messages.VersionNameIsEmptyError);
            }

            if (IsAdded || IsDeleted)
            {
                throw new InvalidOperationException(Messages.ObjectNotSavedMessage);
            }
        }

        /// <summary>
        /// Метод создания замены для текущего объекта.
        /// </summary>
        /// <param name="altRepName">Строка формата, в которой содержится имя заменяемого объекта.</param>
        /// <param name="altRepCode">Строка формата, в которой содержится код заменяемого объекта.</param>
        /// <param name="copyChildren">Метод копирования вложенных объектов.</param>
        /// <param name="skip">Коллекция идентификаторов параметров для пропуска при копировании содержимого объекта</param>
        /// <param name="copyFiles">Копировать файлы</param>
        /// <param name="copyFilesNewFolderPath">Путь до папки, в которую необходимо поместить копируемый файл</param>
        /// <returns>Созданный объект замены</returns>
        public NomenclatureObject CreateAltRep(String altRepName, String altRepCode, Boolean copyChildren, IEnumerable<Guid> skip = null, Boolean copyFiles = false, String copyFilesNewFolderPath = null)
        {
            // Delegates with no prototype and no copy context.
            return CreateAltRepObject(altRepName, altRepCode, copyChildren, skip, null, null, copyFiles, copyFilesNewFolderPath);
        }

        /// <summary>
        /// Создание замены объекта.
        /// </summary>
        /// <param name="altRepName">Строка формата, в которой содержится имя заменяемого объекта.</param>
        /// <param name="altRepCode">Строка формата, в которой содержится код заменяемого объекта</param>
        /// <param name="copyChildren">Создать дочерние объекты.</param>
        /// <param name="prototype">Объект прототип</param>
        /// <param name="context">Контекст копирования объектов. В данном контексте будет сохранена информацию о копировании</param>
        /// <returns>Созданный объект замены</returns>
        public NomenclatureObject CreateAltRep(
            String altRepName,
            String altRepCode,
            Boolean copyChildren,
            ReferenceObject prototype,
            CopyReferenceObjectsContext context = null)
        {
            // Uses context.Skip as the skip list when a context is given.
            return CreateAltRepObject(altRepName, altRepCode, copyChildren, context?.Skip, prototype, context);
        }

        /// <summary>
        /// Метод создания варианта текущего объекта. Создается новый объект и устанавливается связь вариантов. 
        /// </summary>
        /// <param name="variantName">Строка формата, содержащая имя варианта.</param>
        /// <param name="copyChildren">Метод копирования содержимого справочника состава изделия.</param>
        /// <param name="skip">Коллекция идентификаторов параметров для пропуска при копировании содержимого объекта</param>
        /// <param name="copyFiles">Копировать файлы</param>
        /// <param name="copyFilesNewFolderPath">Путь до папки, в которую необходимо поместить копируемые файлы</param>
        /// <returns>Созданный объект варианта</returns>
        public NomenclatureObject CreateVariant(
            String variantName,
            Boolean copyChildren,
            IEnumerable<Guid> skip = null,
            Boolean copyFiles = false,
            String copyFilesNewFolderPath = null)
        {
            // Delegates with no prototype and no copy context.
            return CreateVariantObject(variantName, copyChildren, skip, null, null, copyFiles, copyFilesNewFolderPath);
        }

        /// <summary>
        /// Создание варианта номенклатурного объекта.
        /// </summary>
        /// <param name="variantName">Строка формата, в которой содержится имя заменяемого объекта.</param>
        /// <param name="copyChildren">Создать дочерние объекты</param>
        /// <param name="prototype">Объект прототип</param>
        /// <param name="context">Контекст копирования объектов. В данном контексте будет сохранена информацию о копировании</param>
        /// <returns>Созданный объект варианта</returns>
        public NomenclatureObject CreateVariant(
            String variantName,
            Boolean copyChildren,
            ReferenceObject prototype,
            CopyReferenceObjectsContext context = null)
        {
            // Uses context.Skip as the skip list when a context is given.
            return CreateVariantObject(variantName, copyChildren, context?.Skip, prototype, context);
        }
        
        //  Устарело
        [Obsolete]
        public NomenclatureObject CreateVariant(
        String variantName,
        Boolean copyChildren,
        Boolean copyFiles,
        IEnumerable<System.Guid> skip = null,
        Boolean changeCopyFilesFolder = false,
        String copyFilesFolderPath = null)
        {
            // Unlike ValidateCreateVariant, this path does not reject replacement objects but does
            // require a linked object. An added, deleted or unlinked object gets an
            // InvalidOperationException with no message.
            if (variantName == null)
            {
                throw new ArgumentNullException("variantName", Messages.VariantNameIsEmptyError);
            }

            if (String.IsNullOrWhiteSpace(variantName))
            {
                throw new ArgumentException(Messages.VariantNameIsEmptyError, "variantName");
            }

            if (this.IsAdded || this.IsDeleted || this.LinkedObject == null)
            {
                throw new InvalidOperationException();
            }

            // Uniqueness is checked with the variant name replaced by the new one, so a clash is
            // reported before anything is copied.
            Dictionary<Int32, Object> parameters = new Dictionary<Int32, Object>(1) { { this.VariantName.ParameterInfo.Id, variantName } };

            try
            {
                _baseObject.CheckUnique(parameters, true);
            }
            catch (ObjectNotUniqueException exception)
            {
                // The error text is built line by line: the clash message, then a note for a match
                // in the recycle bin or the client view of a match that was just added.
                StringBuilder builder = new StringBuilder();

                builder.AppendLine(string.Format(Messages.VariantExistsError, variantName));

                if (exception.CheckResult.IsObjectDeleted)
                {
                    builder.AppendLine(Messages.UniqueObjectObjectInRecycleBinMessage);
                }
                else if (exception.CheckResult.AddedClientView != null)
                {
                    builder.AppendLine(string.Format(Messages.UniqueObjectAddedMessage, exception.CheckResult.AddedClientView.ToString()));
                }

                throw new InvalidOperationException(builder.ToString());
            }

            // The linked object is copied under its own parent, skipping the given parameter ids,
            // and its new counterpart is taken from the copy set.
            ReferenceObjectCopySet copySet = LinkedObject.Reference.CopyReferenceObject(LinkedObject, LinkedObject.Parent, (ClassObject)null, false, skip);

            ReferenceObject copyLinkedObject = copySet.GetNewObject(LinkedObject);

            try
            {
                // Only the variant-name rule is written to the linked copy; every other value
                // stays as the copy produced it.
                foreach (NomenclatureRule rule in this.Class.Rules)
                {
                    if (rule.NomenclatureParameter == this.VariantName.ParameterInfo)
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = variantName;
                    }
                }
            }
            catch
            {
                copySet.CancelChanges();

                throw;
            }

            ReferenceObjectSaveSet saveSet = copyLinkedObject.SaveSet;

            NomenclatureObject result = null;

            try
            {
                result = (NomenclatureObject)CreateCopy((ClassObject)copyLinkedObject.Class.LinkedNomenclatureType, null, skip, true, true);

                if (saveSet == null)
                {
                    saveSet = new ReferenceObjectSaveSet { copyLinkedObject };
                }

                // Raised only when this object is a version, because only then is the base-version
                // link written below. For a main object the flag stays false, but Version is not
                // written, so no denotation rewrite happens.
                result._versionCreating = IsVersion;

                try
                {
                    result.LinkedObject = copyLinkedObject;
                    // Name and denotation are set explicitly because variants are recognised by
                    // matching name and denotation in GetVariants and IsVariantOf.
                    result.Name.Value = this.Name;
                    result.Denotation.Value = this.Denotation;
                    result.VariantName.Value = variantName;

                    // A variant of a version joins the same base, so it stays in that version
                    // family.
                    if (IsVersion)
                    {
                        result.BaseVersion = BaseVersion;
                    }
                }
                finally
                {
                    result._versionCreating = false;
                }

                if (copyChildren)
                {
                    foreach (ComplexHierarchyLink childLink in this.Children.GetHierarchyLinks())
                    {
                        ComplexHierarchyLink resultChildLink = result.CreateChildLink(childLink.ChildObject);

                        resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);

                        resultChildLink.EndChanges();
                    }
                }

                saveSet.Add(result);

                result.RaiseReferenceObjectCreating(false);

                if (copyFiles)
                {
                    // Copied file names get the variant name as a parenthesised suffix.
                    CopyFiles(result, variantName, copySet, changeCopyFilesFolder ? copyFilesFolderPath : null);
                }

                MacroContext context = new MacroContext(result);

                context["SourceObject"] = this;
                context["Obsolete"] = true;

                // Raises the variant event rather than the version event.
                this.Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureCreateVariant, context, this.Reference);

                saveSet.EndChanges();
            }
            catch
            {
                if (saveSet == null)
                {
                    if (result != null)
                    {
                        result.CancelChanges();
                    }

                    copyLinkedObject.CancelChanges();
                }
                else
                {
                    saveSet.CancelChanges();
                }

                throw;
            }

            return result;
        }

        //  Устарело
        [Obsolete]
        public NomenclatureObject CreateVariant(
        String variantName,
        ReferenceObject prototype,
        Boolean copyChildren,
        CopyReferenceObjectsContext context = null)
        {
            // The same checks as the other variant overload: a non-blank name and a saved,
            // undeleted object with a linked object.
            if (variantName == null)
            {
                throw new ArgumentNullException("variantName", Messages.VariantNameIsEmptyError);
            }

            if (String.IsNullOrWhiteSpace(variantName))
            {
                throw new ArgumentException(Messages.VariantNameIsEmptyError, "variantName");
            }

            if (this.IsAdded || this.IsDeleted || this.LinkedObject == null)
            {
                throw new InvalidOperationException();
            }

            Dictionary<Int32, Object> parameters = new Dictionary<Int32, Object>(1) { { this.VariantName.ParameterInfo.Id, variantName } };

            try
            {
                _baseObject.CheckUnique(parameters, true);
            }
            catch (ObjectNotUniqueException exception)
            {
                StringBuilder builder = new StringBuilder();

                builder.AppendLine(string.Format(Messages.VariantExistsError, variantName));

                if (exception.CheckResult.IsObjectDeleted)
                {
                    builder.AppendLine(Messages.UniqueObjectObjectInRecycleBinMessage);
                }
                else if (exception.CheckResult.AddedClientView != null)
                {
                    builder.AppendLine(string.Format(Messages.UniqueObjectAddedMessage, exception.CheckResult.AddedClientView.ToString()));
                }

                throw new InvalidOperationException(builder.ToString());
            }

            ReferenceObjectCopySet copySet = null;

            ReferenceObject copyLinkedObject;

            // Without a prototype, a new linked object of the same class is created under the same
            // parent; with one, the prototype is copied after its class is checked.
            if (prototype == null)
            {
                copyLinkedObject = this.LinkedObject.Reference.CreateReferenceObject(this.LinkedObject.Parent, this.LinkedObject.Class);
            }
            else
            {
                if (prototype.Class != this.LinkedObject.Class)
                {
                    throw new ArgumentException("prototype");
                }

                if (context == null)
                {
                    copySet = this.LinkedObject.Reference.CopyReferenceObject(prototype, this.LinkedObject.Parent, true, true);
                }
                else
                {
                    copySet = this.LinkedObject.Reference.CopyReferenceObject(prototype, context);
                }

                if (copySet == null)
                {
                    return null;
                }

                copyLinkedObject = copySet.GetNewObject(prototype);
            }

            try
            {
                // Every rule except the variant-name rule copies this object's current value,
                // which fills a blank linked object when no prototype was given.
                foreach (NomenclatureRule rule in this.Class.Rules)
                {
                    if (rule.NomenclatureParameter == this.VariantName.ParameterInfo)
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = variantName;
                    }
                    else
                    {
                        copyLinkedObject[rule.ReferenceParameter].Value = this[rule.NomenclatureParameter].Value;
                    }
                }
            }
            catch
            {
                if (copySet == null)
                {
                    copyLinkedObject.CancelChanges();
                }
                else
                {
                    copySet.CancelChanges();
                }

                throw;
            }

            ReferenceObjectSaveSet saveSet = copyLinkedObject.SaveSet;

            NomenclatureObject result = null;

            try
            {
                result = (NomenclatureObject)CreateCopy((ClassObject)copyLinkedObject.Class.LinkedNomenclatureType, null, context?.Skip, true, true);

                if (saveSet == null)
                {
                    saveSet = new ReferenceObjectSaveSet { copyLinkedObject };
                }

                result._versionCreating = IsVersion;

                try
                {
                    result.LinkedObject = copyLinkedObject;
                    result.Name.Value = this.Name;
                    result.Denotation.Value = this.Denotation;
                    result.VariantName.Value = variantName;

                    if (IsVersion)
                    {
                        result.BaseVersion = BaseVersion;
                    }
                }
                finally
                {
                    result._versionCreating = false;
                }

                if (copyChildren)
                {
                    foreach (ComplexHierarchyLink childLink in this.Children.GetHierarchyLinks())
                    {
                        ComplexHierarchyLink resultChildLink = result.CreateChildLink(childLink.ChildObject);

                        resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);

                        resultChildLink.EndChanges();
                    }
                }

                saveSet.Add(result);

                result.RaiseReferenceObjectCreating(false);

                MacroContext context2 = new MacroContext(result);

                context2["SourceObject"] = this;
                context2["Obsolete"] = true;

                this.Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureCreateVariant, context2, this.Reference);

                saveSet.EndChanges();
            }
            catch
            {
                if (saveSet == null)
                {
                    if (result != null)
                    {
                        result.CancelChanges();
                    }

                    copyLinkedObject.CancelChanges();
                }
                else
                {
                    saveSet.CancelChanges();
                }

                throw;
            }

            return result;
        }

        /// <summary>
        /// Works on the newly created copy passed as source. It takes the files that copy received
        /// through its links, removes those links, creates renamed file copies in the given save
        /// set and links the copies instead.
        /// </summary>
        private static void CopyFiles(ReferenceObject source, String additionalFileName, ReferenceObjectSaveSet saveSet, String copyFilesNewFolderPath = null)
        {
            // The nomenclature files relation is preferred. A null source yields no link and no
            // linked object, so the method returns below.
            OneToManyRelation link = source?.Links.ToMany.Find(NomenclatureReferenceObject.RelationKeys.Files);

            ReferenceObject linkedSource = (source as NomenclatureObject)?.LinkedObject;
            // On the linked object, the files link is the first to-many link whose slave group is
            // the system Files group.
            OneToManyRelation linkedObjectLink = linkedSource?.Links.ToMany.FirstOrDefault(l => l.LinkGroup?.SlaveGroup?.Guid == SystemParameterGroups.Files);
            Boolean hasNomenclatureLink = link != null;

            // Without a nomenclature files relation, the linked object and its files link are used
            // instead.
            if (link == null)
            {
                source = linkedSource;
                link = linkedObjectLink;
            }

            if (link == null)
            {
                return;
            }

            List<FileObject> files = source.GetObjects(link.LinkGroup).OfType<FileObject>().ToList();

            // Links are cleared before the copies are added. When the nomenclature relation was
            // used, the linked object's file link is cleared too and not refilled.
            source.ClearLinks(link.LinkGroup);
            if (hasNomenclatureLink && linkedObjectLink != null)
            {
                linkedSource.ClearLinks(linkedObjectLink.LinkGroup);
            }

            foreach (FileObject sourceFileObject in files)
            {
                // Invalid file-name characters are dropped from the suffix by splitting on them
                // and joining the pieces, so "v1/2" becomes "v12".
                string[] specChars = additionalFileName.Split(System.IO.Path.GetInvalidFileNameChars());

                String fileNameWtExt = null;

                // When the file class has an extension, that many characters plus one for the dot
                // are cut from the end of the name, so "part.dwg" with extension "dwg" gives
                // "part".
                if (!String.IsNullOrEmpty(sourceFileObject.Class.Extension))
                {
                    fileNameWtExt = sourceFileObject.Name.Value.Remove(sourceFileObject.Name.Value.Length - sourceFileObject.Class.Extension.Length - 1, sourceFileObject.Class.Extension.Length + 1);
                }

                // The cleaned suffix goes in parentheses before the extension: "part.dwg" with
                // suffix "v2" becomes "part(v2).dwg". Without a class extension, the whole name
                // gets the suffix, as in "readme(v2)".
                fileNameWtExt = (fileNameWtExt ?? sourceFileObject.Name.Value) + "(" + String.Join(String.Empty, specChars) + ")" + (fileNameWtExt == null ? String.Empty : "." + sourceFileObject.Class.Extension);

                Files.FolderObject copiedFilesParent = null;

                if (copyFilesNewFolderPath != null)
                {
                    // The target folder is looked up by relative path in the file's reference. If
                    // it is not found or is not a folder, the copy stays in the original file's
                    // folder.
                    copiedFilesParent = sourceFileObject.Reference.FindByRelativePath(copyFilesNewFolderPath) as Files.FolderObject;
                }

                // The file copy joins the given save set, so it is committed with the new object.
                FileObject copiedfileObject = sourceFileObject.CreateCopy(fileNameWtExt, copiedFilesParent ?? sourceFileObject.Parent, saveSet);

                source.AddLinkedObject(link.LinkGroup, copiedfileObject);
            }
        }

        /// <summary>
        /// Rejects replacements, null or whitespace-only names, and added or deleted objects, then
        /// checks that the new variant name is unique. Unlike the attributed overloads, it does not
        /// require a linked object.
        /// </summary>
        private void ValidateCreateVariant(String variantName)
        {
            if (IsAltRep)
            {
                throw new InvalidOperationException(Messages.CannotCreateVariantFromAltRepError);
            }

            if (variantName == null)
            {
                throw new ArgumentNullException("variantName", Messages.VariantNameIsEmptyError);
            }

            if (String.IsNullOrWhiteSpace(variantName))
            {
                throw new ArgumentException(Messages.VariantNameIsEmptyError, "variantName");
            }

            if (IsAdded || IsDeleted)
            {
                throw new InvalidOperationException();
            }

            Dictionary<Int32, Object> parameters = new Dictionary<Int32, Object>(1) { { VariantName.ParameterInfo.Id, variantName } };

            try
            {
                _baseObject.CheckUnique(parameters, true);
            }
            catch (ObjectNotUniqueException exception)
            {
                StringBuilder builder = new StringBuilder();

                builder.AppendLine(string.Format(Messages.VariantExistsError, variantName));

                if (exception.CheckResult.IsObjectDeleted)
                {
                    builder.AppendLine(Messages.UniqueObjectObjectInRecycleBinMessage);
                }
                else if (exception.CheckResult.AddedClientView != null)
                {
                    builder.AppendLine(string.Format(Messages.UniqueObjectAddedMessage, exception.CheckResult.AddedClientView.ToString()));
                }

                throw new InvalidOperationException(builder.ToString());
            }
        }

        private NomenclatureObject CreateAltRepObject(
            String altRepName,
            String altRepCode,
            Boolean copyChildren,
            IEnumerable<Guid> skip,
            ReferenceObject prototype,
            CopyReferenceObjectsContext context,
            Boolean copyFiles = false,
            String copyFilesNewFolderPath = null)
        {
            // A null replacement name becomes empty, so the error message and the file suffix
            // below never hold null. The code must still be non-blank.
            if (altRepName == null)
            {
                altRepName = String.Empty;
            }

            ValidateCreateAltRep(altRepName, altRepCode);

            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                NomenclatureObject result = null;

                try
                {
                    result = CreateCopyFromObject(copyChildren, skip, prototype, context);

                    if (result == null)
                    {
                        return null;
                    }

                    saveSet.Add(result);

                    // The replacement keeps this object's name, denotation, version and revision
                    // name. It joins this object's replacement group through the group Guid, which
                    // the copy skipped. Version is written after the group Guid, so IsAltRep is
                    // already true and VersionParameter leaves the copied denotation alone.
                    result.Name.Value = this.Name;
                    result.Denotation.Value = this.Denotation;
                    result.AltRepName.Value = altRepName;
                    result.AltRepCode.Value = altRepCode;
                    result.AltRepGroupGuid.Value = AltRepGroupGuid.Value;
                    result.Version.Value = this.Version.Value;
                    result.SystemFields.RevisionName = this.SystemFields.RevisionName;
                    // Copied files get "name - code" as their suffix. For example, name "Bolt" and
                    // code "02" produce "(Bolt - 02)" in the file name. No event is raised for
                    // replacements.
                    CopyObjectDataForObjectCopy(altRepName + " - " + altRepCode, copyChildren, copyFiles, copyFilesNewFolderPath, saveSet, result);

                    saveSet.EndChanges();
                }
                catch
                {
                    saveSet.CancelChanges();

                    throw;
                }

                return result;
            }
        }

        /// <summary>
        /// Shared by the replacement and variant paths. Without a prototype, it copies this object
        /// into its own class. With one, it copies the prototype using fixed options or the given
        /// context, and returns null when no copy set results or the new object is not a
        /// NomenclatureObject.
        /// </summary>
        private NomenclatureObject CreateCopyFromObject(
            Boolean copyChildren,
            IEnumerable<Guid> parametersGuidsToSkip,
            ReferenceObject prototype,
            CopyReferenceObjectsContext context)
        {
            if (prototype == null)
            {
                return (NomenclatureObject)CreateCopy(Class, null, parametersGuidsToSkip, true, true);
            }

            ReferenceObjectCopySet copySet = null;

            try
            {
                if (context == null)
                {
                    copySet = Reference.CopyReferenceObject(prototype, null, copyChildren, true);
                }
                else
                {
                    copySet = Reference.CopyReferenceObject(prototype, context);
                }

                return copySet?.GetNewObject(prototype) as NomenclatureObject;
            }
            catch
            {
                // Cancels only a partly made copy set; the caller handles its own save set.
                copySet?.CancelChanges();

                throw;
            }
        }

        /// <summary>
        /// Finishes a copy the same way the version path does: child links, then the creating
        /// notification, then files into the caller's save set. The caller adds objectCopy to that
        /// save set before calling.
        /// </summary>
        private void CopyObjectDataForObjectCopy(
            String additionalFileName,
            Boolean copyChildren,
            Boolean copyFiles,
            String copyFilesNewFolderPath,
            ReferenceObjectSaveSet saveSet,
            NomenclatureObject objectCopy)
        {
            if (copyChildren)
            {
                foreach (ComplexHierarchyLink childLink in Children.GetHierarchyLinks())
                {
                    ComplexHierarchyLink resultChildLink = objectCopy.CreateChildLink(childLink.ChildObject);

                    resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);

                    resultChildLink.EndChanges();
                }
            }

            objectCopy.RaiseReferenceObjectCreating(false);

            if (copyFiles)
            {
                CopyFiles(objectCopy, additionalFileName, saveSet, copyFilesNewFolderPath);
            }
        }

        private void ValidateCreateAltRep(String altRepName, String altRepCode)
        {
            // A replacement can only be made from an object that already has a replacement-group
            // Guid, in a class that supports replacements.
            if (!Class.SupportsAltReps || AltRepGroupGuid == null || AltRepGroupGuid.Value == Guid.Empty)
            {
                throw new InvalidOperationException(string.Format(Messages.AltRepCannotBeCreatedFromCurrentObjectError, Class.Name));
            }

            // Revision containers cannot serve as the source.
            if (SystemFields.IsRevisionsContainer)
            {
                throw new InvalidOperationException(Messages.AltRepCannotBeCreatedFromRevisionContainerError);
            }

            if (String.IsNullOrWhiteSpace(altRepCode))
            {
                throw new ArgumentException(Messages.AltRepCodeEmptyError, "altRepCode");
            }

            if (IsAdded || IsDeleted)
            {
                throw new InvalidOperationException();
            }

            // Uniqueness is tested on the replacement code, not on the name.
            Dictionary<Int32, Object> parameters = new Dictionary<Int32, Object>(1) { { this.AltRepCode.ParameterInfo.Id, altRepCode } };

            try
            {
                _baseObject.CheckUnique(parameters, true);
            }
            catch (ObjectNotUniqueException exception)
            {
                StringBuilder builder = new StringBuilder();

                builder.AppendLine(string.Format(Messages.AltRepAlreadyExistsError, altRepName, altRepCode));

                if (exception.CheckResult.IsObjectDeleted)
                {
                    builder.AppendLine(Messages.UniqueObjectObjectInRecycleBinMessage);
                }
                else if (exception.CheckResult.AddedClientView != null)
                {
                    builder.AppendLine(string.Format(Messages.UniqueObjectAddedMessage, exception.CheckResult.AddedClientView.ToString()));
                }

                throw new InvalidOperationException(builder.ToString());
            }
        }

        private NomenclatureObject CreateVariantObject(
            String variantName,
            Boolean copyChildren,
            IEnumerable<Guid> skip,
            ReferenceObject prototype,
            CopyReferenceObjectsContext context,
            Boolean copyFiles = false,
            String copyFilesNewFolderPath = null)
        {
            // Validation, including the uniqueness check, happens before the save set is opened or
            // anything is copied.
            ValidateCreateVariant(variantName);

            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                NomenclatureObject result = null;

                try
                {
                    result = CreateCopyFromObject(copyChildren, skip, prototype, context);

                    if (result == null)
                    {
                        return null;
                    }

                    saveSet.Add(result);

                    // As in the other variant paths, the flag is raised only when this object is a
                    // version, which is the only case where the base-version link is written.
                    result._versionCreating = IsVersion;

                    try
                    {
                        result.Name.Value = this.Name;
                        result.Denotation.Value = this.Denotation;
                        result.VariantName.Value = variantName;

                        if (IsVersion)
                        {
                            result.BaseVersion = BaseVersion;
                        }
                    }
                    finally
                    {
                        result._versionCreating = false;
                    }

                    CopyObjectDataForObjectCopy(variantName, copyChildren, copyFiles, copyFilesNewFolderPath, saveSet, result);

                    MacroContext macroContext = new MacroContext(result);
                    macroContext["SourceObject"] = this;
                    // Handlers get VariantCreating set to true plus the copy context, which may be
                    // null.
                    macroContext["VariantCreating"] = true;
                    macroContext["CopyReferenceObjectsContext"] = context;
                    Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureCreateVariant, macroContext, Reference);

                    saveSet.EndChanges();
                }
                catch
                {
                    saveSet.CancelChanges();

                    throw;
                }

                return result;
            }
        }

        /// <summary>
        /// Обновляет текущий объект на основании указанного номенклатурного объекта.
        /// </summary>
        /// <param name="variantObject">номенклатурный объект</param>
        /// <returns>Возвращает список обновленных объектов</returns>
        [Obsolete]
        public List<ReferenceObject> UpdateByVariant(NomenclatureObject variantObject)
        {
            if (variantObject == null)
            {
                throw new ArgumentNullException(nameof(variantObject));
            }

            // Only a genuine variant of this object, as judged by IsVariantOf, may be merged into
            // it.
            if (!variantObject.IsVariantOf(this))
            {
                throw new ArgumentException(string.Format(Messages.ObjectIsNotVariantOfObjectError, variantObject, this), nameof(variantObject));
            }

            // Tries a silent check-out first. If this object is still not checked out by the
            // current user, or the linked object is not, the update is refused before any change.
            if (!this.IsCheckedOutByCurrentUser)
            {
                this.CheckOut(false);
            }

            if (!this.IsCheckedOutByCurrentUser)
            {
                throw new InvalidOperationException(string.Format(Messages.ChangeObjectDeniedError, this));
            }

            if (!this.LinkedObject.IsCheckedOutByCurrentUser)
            {
                throw new InvalidOperationException(string.Format(Messages.ChangeLinkedObjectDeniedError, this.LinkedObject));
            }

            try
            {
                // Opens changes on this object and its linked object, and adds the linked object
                // to this object's save set so both commit together at EndChanges.
                this.BeginChanges(true);

                this.CreateSaveSet();
                this.LinkedObject.BeginChanges(true);
                this.SaveSet.Add(this.LinkedObject);

                List<ReferenceObject> updatedObjects = new List<ReferenceObject> { this, this.LinkedObject };

                // The result for this object is ignored: with a null file variant name, files are
                // not merged and the call returns null. The linked-object call returns the files
                // it overwrote, and they are added to the list.
                UpdateByVariant(this, variantObject, null);
                updatedObjects.AddRange(UpdateByVariant(this.LinkedObject, variantObject.LinkedObject, variantObject.VariantName.Value));

                // After the variant's values are copied in, the variant name is cleared so this
                // object stays the main object.
                this.VariantName.Value = String.Empty;

                // Existing nomenclature composition links are deleted and replaced by copies of
                // the variant's child links, with the same link parameter values.
                foreach (NomenclatureHierarchyLink link in this.Children.GetHierarchyLinks().OfType<NomenclatureHierarchyLink>())
                {
                    this.DeleteLink(link);
                }

                foreach (ComplexHierarchyLink childLink in variantObject.Children.GetHierarchyLinks())
                {
                    ComplexHierarchyLink resultChildLink = this.CreateChildLink(childLink.ChildObject);

                    resultChildLink.ParameterValues.SetValues(childLink.ParameterValues);

                    resultChildLink.EndChanges();
                }

                MacroContext context = new MacroContext(this);

                context["SourceObject"] = variantObject;

                // Handlers see this object as the macro object and the variant as SourceObject.
                this.Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.NomenclatureUpdateByVariant, context, this.Reference);

                this.EndChanges();

                // Signatures are copied from the variant only after EndChanges, and only when the
                // global parameter UpdateByVariantWithSign exists, is Boolean and is true.
                GlobalParameter parameter = this.Reference.Connection.References.GlobalParameters.Find("UpdateByVariantWithSign");

                if (parameter?.Class.IsBoolean == true && parameter.Value.GetBoolean())
                {
                    this.Reference.Connection.Server.CopyObjectSignatures(this.Reference.Id, true, variantObject.Id, variantObject.SystemFields.Version, this.Id, this.SystemFields.Version, null);
                }

                return updatedObjects;
            }
            catch
            {
                // Any failure cancels this object's changes and rethrows.
                this.CancelChanges();

                throw;
            }
        }

        /// <summary>
        /// Обновляет объект на основании указанного номенклатурного объекта.
        /// </summary>
        /// <param name="originalObject">исходный объект</param>
        /// <param name="variantObject">варианст объекта</param>
        /// <param name="fileVariantName">Имя варианта, который обновляется, для файлов</param>
        /// <returns>Возвращает список обновленных объектов</returns>
        private static List<ReferenceObject> UpdateByVariant(ReferenceObject originalObject, ReferenceObject variantObject, String fileVariantName)
        {
            // Overwrites all parameter values first, then rebuilds links from the variant in this
            // order: to-one links, table links, file links, other to-many links and any-reference
            // links.
            originalObject.ParameterValues.SetValues(variantObject.ParameterValues);

            foreach (OneToOneLink link in originalObject.Links.ToOne)
            {
                ReferenceObject linkedObject;

                // To-one links whose group type is OneToOne are left alone. Other to-one links
                // take the variant's linked object when the variant has one.
                if (link.LinkGroup.LinkType != LinkType.OneToOne && variantObject.TryGetObject(link.LinkGroup.Guid, out linkedObject))
                {
                    link.SetLinkedObject(linkedObject);
                }
            }

            List<ReferenceObject> updatedFiles = null;

            // The list exists only when a file variant name is given; otherwise the method returns
            // null.
            if (fileVariantName != null)
            {
                updatedFiles = new List<ReferenceObject>();
            }

            foreach (OneToManyRelation link in originalObject.Links.ToMany)
            {
                if (link.IsTableOneToMany)
                {
                    OneToManyTable table = (OneToManyTable)link;

                    // Table rows are replaced. All rows are deleted, then each variant row is
                    // copied into the table and committed on its own, and cancelled if that commit
                    // fails.
                    table.DeleteAll();

                    foreach (ReferenceObject linkedObject in variantObject.GetObjects(table.LinkGroup))
                    {
                        ReferenceObject newLinkedObject = linkedObject.CreateCopy(table);

                        try
                        {
                            newLinkedObject.EndChanges();
                        }
                        catch
                        {
                            newLinkedObject.CancelChanges();

                            throw;
                        }
                    }

                    continue;
                }

                OneToManyLink oneToManyLink = (OneToManyLink)link;
                // With a file variant name, links to the system Files group are merged file by
                // file instead of being replaced.
                if (fileVariantName != null && oneToManyLink.LinkGroup.SlaveGroup.Guid == SystemParameterGroups.Files)
                {
                    oneToManyLink.Objects.Load();

                    List<FileObject> destExistingFileObjects = new List<FileObject>(oneToManyLink.Objects.OfType<FileObject>());

                    foreach (FileReferenceObject sourceFileObject in variantObject.GetObjects(oneToManyLink.LinkGroup).OfType<FileReferenceObject>())
                    {
                        if (sourceFileObject.IsFile)
                        {
                            string fileName = sourceFileObject.Name.Value;
                            // A variant file is recognised by the "(name)" suffix before its
                            // extension. For variant "v2", "part(v2).dwg" maps back to "part.dwg",
                            // the reverse of the names CopyFiles produces.
                            string variantFileName = "(" + fileVariantName + ")" + System.IO.Path.GetExtension(fileName);

                            if (fileName.EndsWith(variantFileName))
                            {
                                fileName = fileName.Remove(fileName.Length - variantFileName.Length).TrimEnd() + System.IO.Path.GetExtension(fileName);
                                List<FileObject> filesWtRightNames = destExistingFileObjects.Where(f => (String)f.Name == fileName).ToList();
                                if (filesWtRightNames.Count > 0)
                                {
                                    FileObject destinationFileObject = null;
                                    // When several original files share that name, the one in the
                                    // same folder as the variant file is preferred, falling back
                                    // to the first.
                                    if (filesWtRightNames.Count > 1)
                                    {
                                        destinationFileObject = filesWtRightNames.FirstOrDefault(f => f._baseObject.ObjectInfo.ParentId == sourceFileObject._baseObject.ObjectInfo.ParentId);
                                    }
                                    if (destinationFileObject == null)
                                    {
                                        destinationFileObject = filesWtRightNames[0];
                                    }
                                    // The target file must end up checked out by the current user;
                                    // a silent check-out is tried first.
                                    if (!destinationFileObject.IsCheckedOutByCurrentUser)
                                    {
                                        destinationFileObject.CheckOut(false);
                                    }

                                    if (!destinationFileObject.IsCheckedOutByCurrentUser)
                                    {
                                        throw new InvalidOperationException(string.Format(Messages.ChangeLinkedFileDeniedError, destinationFileObject));
                                    }

                                    // Calls GetHeadRevision on the variant file, then overwrites
                                    // the target's local file with the variant file's local file
                                    // and clears the read-only flag. The target is recorded as
                                    // updated, and no link is changed.
                                    sourceFileObject.GetHeadRevision();

                                    if (System.IO.File.Exists(destinationFileObject.LocalPath))
                                    {
                                        System.IO.File.Delete(destinationFileObject.LocalPath);
                                    }

                                    System.IO.File.Copy(sourceFileObject.LocalPath, destinationFileObject.LocalPath);
                                    new System.IO.FileInfo(destinationFileObject.LocalPath).IsReadOnly = false;
                                    updatedFiles.Add(destinationFileObject);
                                    continue;
                                }
                            }

                            // A variant file with no matching original is linked only in
                            // many-to-many groups.
                            if (oneToManyLink.LinkGroup.LinkType == LinkType.ManyToMany)
                            {
                                oneToManyLink.AddLinkedObject(sourceFileObject);
                            }
                        }
                    }

                    continue;
                }

                // Other to-many links are replaced entirely unless their type is OneToMany, which
                // is left untouched.
                if (oneToManyLink.LinkGroup.LinkType != LinkType.OneToMany)
                {
                    oneToManyLink.RemoveAll();

                    foreach (ReferenceObject linkedObject in variantObject.GetObjects(oneToManyLink.LinkGroup))
                    {
                        oneToManyLink.AddLinkedObject(linkedObject);
                    }
                }
            }

            foreach (AnyReferenceLink link in originalObject.Links.AnyReference)
            {
                // Any-reference links are cleared and refilled from the variant.
                link.Clear();

                foreach (ReferenceObject linkedObject in variantObject.GetObjects(link.LinkGroup))
                {
                    link.AddLinkedObject(linkedObject);
                }
            }

            return updatedFiles;
        }

        /// <summary>
        /// Метод, определяющий наличие связанного объекта.
        /// </summary>
        /// <value>true - если объект загружен.</value>
        [Obsolete]
        public Boolean HasLinkedObject
        {
            get
            {
                return this.LinkedObject != null;
            }
        }

        /// <summary>
        /// Метод, возвращающий ссылку на связанный объект
        /// </summary>
        [Obsolete]
        public ReferenceObject LinkedObject
        {
            get
            {
                // The link to the paired object is found through the synchronisation settings by
                // class Guid. When those settings are missing, Guid.Empty is passed to
                // TryGetObject.
                Guid guidToLinkRefGuid = Reference.Connection.References.NomParametersSynchro?.GetLinkGuidToLinkedReference(Class.Guid) ?? Guid.Empty;
                ReferenceObject refObj;
                TryGetObject(guidToLinkRefGuid, out refObj);
                return refObj;
            }
            internal set
            {
                // The setter acts only inside an edit session, and only when this object has a
                // to-one link with that Guid; otherwise the assignment does nothing.
                if (Changing)
                {
                    Guid guidToLinkRefGuid = Reference.Connection.References.NomParametersSynchro?.GetLinkGuidToLinkedReference(Class.Guid) ?? Guid.Empty;
                    if (Links.ToOne.Find(guidToLinkRefGuid) != null)
                    {
                        SetLinkedObject(guidToLinkRefGuid, value);
                    }
                }
            }
        }

        /// <summary>
        /// Метод, определяющий, загружен ли связанный объект.
        /// </summary>
        /// <value>true - если загружен.</value>
        [Obsolete]
        public Boolean IsLinkedObjectLoaded
        {
            get
            {
                // Also true when the class has no linked class, since then there is nothing to
                // load.
                return this.LinkedObject != null || this.Class.LinkedClass == null;
            }
        }

        /// <summary>
        /// Метод, определяющий идентификатор связанного объекта.
        /// </summary>
        /// <value>Идентификатор объекта.</value>
        /// <remarks>
        /// Однозначно определяет объект в справочнике.
        /// </remarks>
        [Obsolete]
        public Int32 LinkedObjectId
        {
            get
            {
                // Zero stands for no linked object.
                return this.LinkedObject?.Id ?? 0;
            }
        }

        /// <summary>
        /// Метод, определяющий идентификатор справочника связанного объекта.
        /// </summary>
        /// <value>Идентификатор справочника.</value>
        /// <remarks>
        /// Однозначно определяет справочник, в котором содержится объект.
        /// </remarks>
        [Obsolete]
        public Int32 LinkedObjectReferenceId
        {
            get
            {
                ReferenceObject linkedObject = LinkedObject;
                // Without a linked object, falls back to the id of the reference that owns the
                // linked class, or zero when the class has none.
                return linkedObject == null ? Class.LinkedClass?.Classes.Owner.Id ?? 0 : linkedObject.Reference.Id;
            }
        }

        public List<NomenclatureObject> GetSimilarObjects()
        {
            // Builds a broad search for likely duplicates of this object. It matches the same
            // class, the unique-index values, and each non-empty, non-system string parameter as a
            // substring, and excludes this object.
            using (Filter filter = new Filter(Reference.ParameterGroup.ReferenceInfo))
            {
                ReferenceObjectTerm classTerm = filter.Terms.AddTerm(Reference.ParameterGroup.ClassParameterInfo, ComparisonOperator.Equal, this.Class);

                if (this.Class.UniqueIndex != null)
                {
                    foreach (IndexParameter parameter in this.Class.UniqueIndex.Parameters)
                    {
                        Parameter indexParameter = this.ParameterValues.GetParameter(parameter.Info.Id);

                        if (indexParameter != null && !indexParameter.IsEmpty)
                        {
                            // Substring matching is used where the parameter supports it;
                            // otherwise equality is used.
                            ComparisonOperator paramOperator = ComparisonOperator.ContainsSubstring;

                            if (!parameter.Info.GetComparisonOperators().Contains(paramOperator))
                            {
                                paramOperator = ComparisonOperator.Equal;
                            }

                            filter.Terms.AddTerm(parameter.Info, paramOperator, indexParameter.Value);
                        }
                    }

                    // With a unique index, the class term is widened to every class that shares
                    // that index.
                    classTerm.Operator = ComparisonOperator.IsOneOf;
                    classTerm.Value = Reference.Classes.GetIndexClasses(this.Class.UniqueIndex);
                }

                // A saved object excludes itself; an object with an id of zero or less has nothing
                // to exclude.
                if (this._baseObject.Id > 0)
                {
                    filter.Terms.AddTerm(this.Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.NotEqual, this._baseObject.Id);
                }

                foreach (ParameterInfo info in this.Reference.ParameterGroup.Parameters)
                {
                    if (!info.IsSystem && info.Type.IsString && !this[info].IsEmpty)
                    {
                        filter.Terms.AddTerm(this.Reference.ParameterGroup[info.Guid], ComparisonOperator.ContainsSubstring, this[info].GetString());
                    }
                }

                if (this.Reference.IsSlave)
                {
                    // For a slave reference, the search runs on a full nomenclature reference and
                    // each hit is copied into this reference.
                    return ((Reference)new NomenclatureReference(Reference.Connection)).Find(filter).Select(o => o.CopyTo(Reference, false)).OfType<NomenclatureObject>().ToList();
                }

                return ((Reference)Reference).Find(filter).OfType<NomenclatureObject>().ToList();
            }
        }

        /// <summary>
        /// Метод добавления объекта в структуру
        /// </summary>
        /// <param name="parentObject">Родительский объект, в котором добавляется объект</param>
        /// <param name="linkParameters">Параметры связи</param>
        /// <returns>Созданная связь с родительским объектом</returns>
        public ComplexHierarchyLink AddToParent(NomenclatureReferenceObject parentObject, IDictionary<Int32, Object> linkParameters)
        {
            // Creates the parent link, applies the optional link parameters and commits the link.
            // On failure the link is cancelled and the exception rethrown.
            ComplexHierarchyLink link = CreateParentLink(parentObject);

            try
            {
                if (linkParameters != null)
                {
                    link.ParameterValues.SetValues(linkParameters);
                }

                link.EndChanges();
            }
            catch
            {
                link.CancelChanges();

                throw;
            }

            return link;
        }

        protected override void OnSave(Boolean isAdded)
        {
            // The change notification fires before the base save, and only when the object is new
            // or modified; the event carries whether it was modified.
            if (this.IsModified || isAdded)
            {
                this.Reference.RaiseNomenclatureObjectChanged(new NomenclatureObjectChangedEventArgs(this.Guid, this.IsModified));
            }

            base.OnSave(isAdded);
        }

        protected override void OnDelete()
        {
            // Deletion is announced after the base work has run.
            base.OnDelete();

            this.Reference.RaiseNomenclatureObjectChanged(NomenclatureObjectChangedEventArgs.CreateDeletedEventArgs(this.Guid));
        }

        protected override void OnMoved()
        {
            base.OnMoved();
        }

        protected override ReferenceObjectParameters CreateParameters()
        {
            // Supplies the private parameter collection, so the Version field gets
            // VersionParameter and its denotation logic.
            return new Parameters(this);
        }

        [Obsolete("Use Class.IsMaterialObject")]
        public Boolean IsMaterialObject { get { return Class.IsMaterialObject; } }

        public override Boolean CanCopy(ParameterInfo parameter)
        {
            // Version and the replacement-group Guid are never copied, so a plain copy starts
            // outside any version or replacement group.
            return
                parameter.Guid != NomenclatureReferenceObject.FieldKeys.Version &&
                parameter.Guid != NomenclatureReferenceObject.FieldKeys.AltRepGroupGuid;
        }

        public override Boolean CanCopy(ParameterGroup relation)
        {
            // The base-version, LinkedTP and change-notice relations are not copied.
            return
                relation.Guid != NomenclatureReferenceObject.RelationKeys.BaseVersion &&
                relation.Guid != NomenclatureReferenceObject.RelationKeys.LinkedTP &&
                relation.Guid != NomenclatureReferenceObject.RelationKeys.ChangeNotices;
        }

        protected override void AfterCreateRevision(ReferenceObject revision)
        {
            base.AfterCreateRevision(revision);

            // A checked-out revision of a version is attached to the same base with this object's
            // version and denotation through SetBaseVersion, which raises the flag and runs its
            // checks.
            if (BaseVersion != null && revision.IsCheckedOut && revision is NomenclatureObject)
            {
                ((NomenclatureObject)revision).SetBaseVersion(BaseVersion, Version.GetString(), (String)Denotation);
            }
        }

        protected override ReferenceObject CreateCopyImplementation(ClassObject newClass, ReferenceObject parentObject, HashSet<Guid> skip = null, Boolean loadLinks = true, Boolean forRevision = false, Boolean copyLinks = true)
        {
            // Builds a new set so the caller's skip set is not modified, and always adds the
            // replacement-group Guid.
            HashSet<Guid> skipParameters = new HashSet<Guid>();

            if (skip != null)
            {
                skipParameters.AddRange(skip);
            }

            skipParameters.Add(NomenclatureReferenceObject.FieldKeys.AltRepGroupGuid);

            return base.CreateCopyImplementation(newClass, parentObject, skipParameters, loadLinks, forRevision, copyLinks);
        }

        protected override bool ValidateCanCreateRevision(Boolean throwOnError = false)
        {
            if (!base.ValidateCanCreateRevision(throwOnError))
            {
                return false;
            }

            // Replacements cannot have revisions; throwOnError chooses between throwing and
            // returning false.
            if (IsAltRep)
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException(Messages.CannotCreateRevisionFromAltRepError);
                }

                return false;
            }

            return true;
        }

        internal override DesktopOperationItem OnDesktopOperation(DesktopOperationInfo info, DesktopOperationItem parent, Boolean ignoreMultipleEntry = false)
        {
            // Before the listed desktop operations, an object that still serves as the base of
            // some version is blocked.
            if (CanCheckBaseVersion(info))
            {
                CheckBaseVersion(info);
            }

            return base.OnDesktopOperation(info, parent, ignoreMultipleEntry);
        }

        private bool CanCheckBaseVersion(DesktopOperationInfo info)
        {
            // Covers the operations that remove an object: check-out for delete, undoing a
            // check-out of a newly added object, and check-in of a deletion. && binds tighter than
            // ||, so each lock-state test belongs to its own operation type.
            return info.Type == DesktopOperationType.CheckOutForDelete
                   || info.Type == DesktopOperationType.UndoCheckOut && LockState == ReferenceObjectLockState.CheckedOutForAdd
                   || info.Type == DesktopOperationType.CheckIn && LockState == ReferenceObjectLockState.CheckedOutForDelete;
        }

        private void CheckBaseVersion(DesktopOperationInfo info)
        {
            bool? isBaseVersion = null;

            // When the operation runs on a packet of objects, the answers for the whole packet are
            // computed once and cached as a context property; the first object checked fills the
            // cache.
            DesktopObjectPacketSet<ReferenceObject> packetSet = PacketSet;

            if (packetSet != null)
            {
                if (packetSet.GetContextProperty("IsBaseVersion") is not Dictionary<Int32, Boolean> dictionary)
                {
                    dictionary = FillIsBaseVersionMap(packetSet, info);
                }

                // Objects missing from the map fall back to the per-object IsBaseVersion search.
                if (dictionary.TryGetValue(Id, out Boolean value))
                {
                    isBaseVersion = value;
                }
            }

            if (isBaseVersion ?? IsBaseVersion)
            {
                throw new InvalidOperationException(
                    string.Format(Messages.CanNotDeleteBaseVersionObject, this));
            }
        }

        private Dictionary<Int32, Boolean> FillIsBaseVersionMap(DesktopObjectPacketSet<ReferenceObject> packetSet, DesktopOperationInfo info)
        {
            // Works out in one search whether each eligible object in the packet is a base
            // version. Classes without version support, and objects that are themselves versions,
            // are marked false without searching.
            var result = new Dictionary<Int32, Boolean>(packetSet.Count);

            var objects = new List<NomenclatureObject>(packetSet.Count);

            foreach (ReferenceObject referenceObject in packetSet)
            {
                NomenclatureObject nomObject = referenceObject as NomenclatureObject;

                if (nomObject == null || !nomObject.CanCheckBaseVersion(info))
                {
                    continue;
                }

                if (!nomObject.Class.SupportsVersions)
                {
                    result[nomObject.Id] = false;
                }
                else
                {
                    objects.Add(nomObject);
                }
            }

            if (objects.Count > 0)
            {
                NomenclatureReference reference = Reference.IsSlave ? new NomenclatureReference(Reference.Connection) : Reference;

                ParameterGroup parameterGroup = reference.ParameterGroup;

                LoadSettings settings = new LoadSettings(parameterGroup, false);

                settings.AddRelation(RelationKeys.BaseVersion);

                // Fills the base-version relation for all candidates in one call before IsVersion
                // is read for each of them.
                RelationTree.Fill(objects, settings);

                var dictionary = new Dictionary<Int32, NomenclatureObject>(objects.Count);

                foreach (NomenclatureObject reference_ in objects)
                {
                    if (reference_.IsVersion)
                    {
                        result[reference_.Id] = false;
                    }
                    else
                    {
                        dictionary[reference_.Id] = reference_;
                    }
                }

                if (dictionary.Count > 0)
                {
                    using (Filter filter = new Filter(parameterGroup))
                    {
                        // A single IsOneOf search finds every object whose base version is among
                        // the remaining ids.
                        filter.Terms.AddTerm(parameterGroup[SystemParameterType.ObjectId], ComparisonOperator.IsOneOf, dictionary.Keys, BaseVersionLink.LinkGroup);

                        List<ReferenceObject> list = reference.Find(filter, new MacroContext(parameterGroup));

                        if (list.Count == 0)
                        {
                            foreach (NomenclatureObject reference_ in dictionary.Values)
                            {
                                result[reference_.Id] = false;
                            }
                        }
                        else
                        {
                            // Found versions are grouped by the id of their base.
                            Dictionary<Int32, List<NomenclatureObject>> dictionary2 = new Dictionary<Int32, List<NomenclatureObject>>(list.Count);

                            foreach (NomenclatureObject nomenclatureObject in list.OfType<NomenclatureObject>())
                            {
                                NomenclatureObject baseVersion = nomenclatureObject.BaseVersion;

                                if (baseVersion != null)
                                {
                                    Int32 baseVersionId = baseVersion.Id;

                                    if (!dictionary2.TryGetValue(baseVersionId, out List<NomenclatureObject> versions))
                                    {
                                        dictionary2.Add(baseVersionId, versions = new List<NomenclatureObject>());
                                    }

                                    versions.Add(nomenclatureObject);
                                }
                            }

                            foreach (NomenclatureObject nomObject in dictionary.Values)
                            {
                                int nomObjectId = nomObject.Id;

                                dictionary2.TryGetValue(nomObjectId, out List<NomenclatureObject> versions);

                                if (versions.IsNullOrEmpty())
                                {
                                    result[nomObjectId] = false;
                                }
                                else
                                {
                                    // As in IsBaseVersion, a non-variant base counts only versions
                                    // with an empty variant name. For example, a base whose only
                                    // versions have variant name "A" gets false.
                                    if (!nomObject.IsVariant)
                                    {
                                        versions = versions.Where(v => v.VariantName.IsEmpty).ToList();
                                    }

                                    result[nomObjectId] = versions.Count > 0;
                                }
                            }
                        }
                    }
                }
            }

            // Stored even when empty, so later objects in the packet reuse it instead of repeating
            // the search.
            packetSet.SetContextProperty("IsBaseVersion", result);

            return result;
        }

        /// <summary>
        /// Parameter collection that creates a VersionParameter for the Version field and uses the
        /// base factory for every other field.
        /// </summary>
        private class Parameters : ReferenceObjectParameters
        {
            public Parameters(NomenclatureObject owner)
                : base(owner)
            {
            }

            public new NomenclatureObject Object
            {
                get
                {
                    return (NomenclatureObject)base.Object;
                }
            }

            protected override Parameter CreateParameter(ParameterInfo info)
            {
                if (info.Guid == NomenclatureReferenceObject.FieldKeys.Version)
                {
                    return new VersionParameter(this, info);
                }

                return base.CreateParameter(info);
            }
        }

        /// <summary>
        /// Version field that keeps the denotation's trailing version text in step whenever the
        /// version changes.
        /// </summary>
        private class VersionParameter : StringParameter
        {
            public VersionParameter(Parameters owner, ParameterInfo info)
                : base(owner, info)
            {
            }

            public new Parameters Owner
            {
                get
                {
                    return (Parameters)base.Owner;
                }
            }

            /// <summary>
            /// The new value is stored first. The denotation is then adjusted, except while
            /// _versionCreating is set or the object is a replacement.
            /// </summary>
            protected override void SetValue(object value)
            {
                String oldValue = Value;

                base.SetValue(value);

                if (Owner.Object._versionCreating || Owner.Object.IsAltRep)
                {
                    return;
                }

                String newDenotation = String.Empty;

                String oldDenotation = Owner.Object.Denotation.Value;

                // From an empty version, the new value is appended: denotation "D" with version
                // set to "1" gives "D1". When the old version ends the denotation, that ending is
                // replaced: "D1" with version changed from "1" to "2" gives "D2".
                if (String.IsNullOrEmpty(oldValue))
                {
                    newDenotation = oldDenotation + Value;
                }
                else if (oldDenotation.EndsWith(oldValue))
                {
                    oldDenotation = oldDenotation.Substring(0, oldDenotation.Length - oldValue.Length);
                    newDenotation = oldDenotation + Value;
                }

                // If the old version is not a suffix of the denotation, or the result is empty,
                // the denotation is left unchanged.
                if (!String.IsNullOrEmpty(newDenotation))
                {
                    Owner.Object.Denotation.Value = newDenotation;
                }
            }
        }
    }
}
