using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using ParameterInfoCollection = SelroLia.DOCs.Model.Structure.ParameterInfoCollection;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Класс, позволяющий управлять загрузкой объектов.
	/// </summary>
	public class LoadSettings : ICloneable
	{
		internal DeletedLoadSettings _deletedLoadSettings;
		internal bool _prototypeMode;
		internal bool _partialMode;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="masterGroup">Исходный параметрический тип.</param>
		public LoadSettings(ParameterGroup masterGroup)
			: this(masterGroup, true)
		{

		}

		internal readonly HashSet<int> _parameters = new HashSet<int>();
		private readonly Dictionary<int, RelationLoadSettings> _links = new Dictionary<int, RelationLoadSettings>();

		/// <summary>
		/// Загружать параметры всех ссылок исходного типа.
		/// </summary>
		public bool LoadAllHierarchyParameters { get; set; } = true;

		/// <summary>
		/// Использовать ли настройки из конфигурации по умолчанию.
		/// </summary>
		public bool UseConfigurationSettings { get; set; } = true;

		private readonly List<SortField> _sortFields = new List<SortField>();

		private readonly HashSet<int> _checkRelations = new HashSet<int>();

		/// <summary>
		/// Конструктор типа ссылки по фильтру.
		/// </summary>
		/// <param name="filter">Фильтр</param>
		public LoadSettings(Model.Search.Filter filter)
		{
			// Unlike the ParameterGroup constructor, this one adds no default parameters. Only the
			// parameters named by the filter terms are added.
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			MasterGroup = filter.MasterGroup;

			Add(filter.Terms);
		}

		internal LoadSettings(ParameterGroup masterGroup, bool addDefaultParameters)
		{
			MasterGroup = masterGroup;

			if (addDefaultParameters)
				AddDefaultParameters();
		}

		/// <summary>
		/// Конструктор копии.
		/// </summary>
		/// <param name="source">Исходный объект, копия которого создаётся.</param>
		public LoadSettings(LoadSettings source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			MasterGroup = source.MasterGroup;

			var parameters = new HashSet<int>();

			foreach (var parameter in source._parameters)
			{
				parameters.Add(parameter);
			}

			_parameters = parameters;

			// The dictionary is new, but its RelationLoadSettings values are the same instances as
			// in the source. A change to a relation's settings in the copy also shows in the
			// source.
			_links = new Dictionary<int, RelationLoadSettings>(source._links);
			// The list is new. Sharing the SortField items is harmless because SortField is
			// immutable.
			_sortFields = source._sortFields.ToList();
			_checkRelations.UnionWith(source._checkRelations);
			_deletedLoadSettings = source._deletedLoadSettings;
			_prototypeMode = source._prototypeMode;
			_partialMode = source._partialMode;

			LoadBinaryParameters = source.LoadBinaryParameters;
			LoadAllHierarchyParameters = source.LoadAllHierarchyParameters;
			OmitHasChildrenCheck = source.OmitHasChildrenCheck;
			UseConfigurationSettings = source.UseConfigurationSettings;
		}

		/// <summary>
		/// Исходный параметрический тип.
		/// </summary>
		public ParameterGroup MasterGroup { get; private set; }

		/// <summary>
		/// Определяет, нужно ли загружать удалённые объекты.
		/// </summary>
		public bool LoadDeleted
		{
			get
			{
#pragma warning disable 612
				return _deletedLoadSettings == DeletedLoadSettings.Load;
#pragma warning restore 612
			}
			set
			{
				// LoadOnlyDeleted cannot be changed through this property, so any assignment
				// throws in that state. The getter reports false for it.
				if (_deletedLoadSettings == DeletedLoadSettings.DeletedOnly)
					throw new NotSupportedException();

#pragma warning disable 612
				// Setting false selects NoLoadDeleted and true selects LoadDeleted.
				// LoadOnlyDeleted is never reached from here.
				_deletedLoadSettings = value ? DeletedLoadSettings.Load : DeletedLoadSettings.NotLoad;
#pragma warning restore 612
			}
		}

		/// <summary>
		/// Указывает, нужно ли загружать двоичные значения.
		/// Действует только на серверной стороне.
		/// </summary>
		public bool LoadBinaryParameters { get; set; }

		/// <summary>
		/// Определяет состояние отключения проверки зависимости объекта ссылки от других объектов.
		/// </summary>
		public bool? OmitHasChildrenCheck { get; set; }

		/// <summary>
		/// Использовать режим поддержки настоящих экземпляров объектов.
		/// </summary>
		public bool UseInstanceMode { get; set; }

		/// <summary>
		/// Определяет, что объект ссылки является настоящим и принадлежит указанному объекту ссылки.
		/// </summary>
		public References.ObjectsInstances.ReferenceObjectInstance ParentInstance { get; set; }

		internal bool IsCatalog { get; private set; }

		internal bool IsSystemCatalog { get; private set; }

		internal virtual LoadSettingsType Type => LoadSettingsType.Root;

		/// <summary>
		/// Связи объекта из параметрического типа, для которых нужно определить, есть ли зависимые объекты.
		/// </summary>
		public ReadOnlyCollection<int> RelationsForCheck => _checkRelations.ToList().AsReadOnly();

		/// <summary>
		/// Количество связей объекта из параметрического типа, для которых нужно определить, есть ли зависимые объекты.
		/// </summary>
		public int RelationsForCheckCount => _checkRelations.Count;

		/// <summary>
		/// Параметры исходного параметрического типа, которые будут загружены.
		/// </summary>
		public ParameterInfoCollection Parameters
		{
			get { return new ParameterInfoCollection(MasterGroup.Connection, _parameters.Select(FindParameter)); }
		}

#pragma warning disable 612
		/// <summary>
		/// Возвращает или задает значение, определяющее загружать ли атрибуты структурных типов.
		/// </summary>
		[Obsolete("Not supported")]
		public bool LoadStructureTypes
		{
			// This property is obsolete. It always reports true, and assignments are ignored.
			get { return true; }
			set { }
		}
#pragma warning restore 612

		/// <summary>
		/// Указывает, нужно ли проверять только наличие вложенных папок вместо вложенных папок и объектов
		/// при проверке дочерних объектов при отображении дерева.
		/// </summary>
		public bool CheckOnlyHasSubfolders { get; set; }

		/// <summary>
		/// Добавляет в параметры перечисленные в фильтре или подфильтрах.
		/// </summary>
		/// <param name="filter">Фильтр.</param>
		public void Add(Model.Search.Filter filter)
		{
			Add(filter?.Terms);
		}

		/// <summary>
		/// Добавляет в параметры перечисленные в группе терминов или подгруппах.
		/// </summary>
		/// <param name="termGroup">Группа терминов фильтра.</param>
		public void Add(Model.Search.TermGroup termGroup)
		{
			if (termGroup == null)
				return;

			foreach (var term in termGroup)
			{
				// Nested groups are walked recursively, and reference object terms add their path.
				// All other terms add nothing.
				if (term.IsGroup)
				{
					Add(term.AsGroup);
				}
				else if (term.IsReferenceObjectTerm)
				{
					term.AsReferenceObjectTerm.Path.AddToLoadSettings(this);
				}
			}
		}

		/// <summary>
		/// Добавляет указанный параметр.
		/// </summary>
		/// <param name="parameter">Параметр.</param>
		/// <returns>True, если параметр добавлен; false, если параметр уже был добавлен.</returns>
		public bool Add(ParameterInfo parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			ValidateParameter(parameter);

			return _parameters.Add(parameter.Id);
		}

		private void ValidateParameter(ParameterInfo parameter)
		{
			// Parameters of an any-reference link are accepted only if they are system parameters.
			// All other parameters must belong to the master's one-to-one parameters or to the
			// hierarchy group.
			if (parameter.Group.IsAnyReferenceLink)
			{
				if (!parameter.IsSystem)
					throw new ArgumentException(string.Format(Strings.Messages.ParameterGroupDoesNotContainParameterError, parameter.Group, parameter), nameof(parameter));
			}
			else if (!MasterGroup.OneToOneParameters.Contains(parameter) && MasterGroup.HierarchyGroup?.Parameters.Contains(parameter) == false)
			{
				throw new ArgumentException(string.Format(Strings.Messages.ParameterGroupDoesNotContainParameterError, MasterGroup, parameter), nameof(parameter));
			}
		}

		/// <summary>
		/// Добавляет указанный параметр.
		/// </summary>
		/// <param name="parameterId">Id параметра.</param>
		/// <returns>True, если параметр добавлен; false, если параметр уже был добавлен.</returns>
		public bool Add(int parameterId)
		{
			if (!MasterGroup.OneToOneParameters.Contains(parameterId) && MasterGroup.HierarchyGroup?.Parameters.Contains(parameterId) == false)
			{
				throw new ArgumentException(string.Format(Strings.Messages.ParameterGroupDoesNotContainParameterError, MasterGroup, parameterId), nameof(parameterId));
			}

			return _parameters.Add(parameterId);
		}

		/// <summary>
		/// Добавляет указанный параметр.
		/// </summary>
		/// <param name="parameterGuid">Guid параметра.</param>
		/// <returns>True, если параметр был добавлен, иначе - false.</returns>
		public bool Add(Guid parameterGuid)
		{
			// The lookup covers the master's one-to-one parameters, then the hierarchy group. An
			// unknown Guid throws here, while AddParameters(Guid[]) skips it silently.
			var parameter = GetParameter(parameterGuid) ?? throw new ArgumentException(string.Format(Strings.Messages.ParameterGroupDoesNotContainParameterError, MasterGroup, parameterGuid), nameof(parameterGuid));

			return _parameters.Add(parameter.Id);
		}

		/// <summary>
		/// Добавляет все параметры указанного параметрического типа.
		/// </summary>
		/// <param name="group">Параметрический тип.</param>
		/// <returns>True, если хотя бы один параметр из <paramref name="group"/> был добавлен.</returns>
		public bool AddGroup(ParameterGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			// Only the master group, its hierarchy group or one of its to-one tables may be added
			// whole. Any other group throws.
			if (group != MasterGroup && group != MasterGroup.HierarchyGroup && !MasterGroup.GetToOneTables().Contains(group))
				throw new ArgumentException(string.Format(Strings.Messages.ItemDoesNotContainItemError, group.Type, group, MasterGroup.Type, MasterGroup), nameof(group));

			var modified = false;

			foreach (var parameter in group.Parameters)
			{
				// Every parameter is tried even after the first success, so the result is true if
				// at least one Id was new.
				modified |= _parameters.Add(parameter.Id);
			}

			return modified;
		}

		/// <summary>
		/// Добавляет все параметры указанного параметрического типа.
		/// </summary>
		/// <param name="group">Параметрический тип.</param>
		/// <returns>True, если хотя бы один параметр из <paramref name="group"/> был добавлен.</returns>
#pragma warning disable 612
		[Obsolete("Use AddGroup")]
#pragma warning restore 612
		public bool Add(ParameterGroup group)
		{
			return AddGroup(group);
		}

		/// <summary>
		/// Добавляет указанные параметры.
		/// </summary>
		/// <param name="guids">Guid параметров.</param>
		public void AddParameters(params Guid[] guids)
		{
			if (guids == null)
				return;

			foreach (var guid in guids)
			{
				// Unknown Guids are skipped silently. A null array is ignored.
				var p = GetParameter(guid);

				if (p != null)
					Add(p);
			}
		}

		/// <summary>
		/// Добавляет указанные параметры.
		/// </summary>
		/// <param name="parameters"></param>
		public void AddParameters(IEnumerable<ParameterInfo> parameters)
		{
			if (parameters == null)
				return;

			foreach (var parameter in parameters)
			{
				Add(parameter);
			}
		}

		/// <summary>
		/// Добавляет все параметры исходного параметрического типа.
		/// </summary>
		public void AddMasterGroupParameters()
		{
			foreach (var parameter in MasterGroup.Parameters)
			{
				_parameters.Add(parameter.Id);
			}
		}

		/// <summary>
		/// Добавляет все параметры объекта, включая параметры ссылок на один объект при работе со ссылкой на объекты.
		/// </summary>
#pragma warning disable 612
		[Obsolete("Use AddAllParameters")]
#pragma warning restore 612
		public void LoadOneToOneTables()
		{
			AddAllParameters();
		}

		/// <summary>
		/// Добавляет все параметры объекта, включая параметры ссылок на один объект при работе со ссылкой на объекты.
		/// </summary>
		public void AddAllParameters()
		{
			foreach (var parameter in MasterGroup.OneToOneParameters)
			{
				_parameters.Add(parameter.Id);
			}
		}

		/// <summary>
		/// Добавляет указанные параметры.
		/// </summary>
		/// <param name="parameters">Параметры.</param>
#pragma warning disable 612
		[Obsolete("Use AddParameters")]
#pragma warning restore 612
		public void AddRange(IEnumerable<ParameterInfo> parameters)
		{
			if (parameters == null)
				return;

			// Going through Guids means parameters not found in the master or hierarchy group are
			// skipped instead of throwing.
			AddParameters(parameters.Where(p => p != null).Select(p => p.Guid).ToArray());
		}

		/// <summary>
		/// Определяет, содержит ли указанный параметр.
		/// </summary>
		/// <param name="item">Параметр.</param>
		/// <returns>True, если содержит, иначе - false.</returns>
		public bool Contains(ParameterInfo item)
		{
			return _parameters.Contains(item.Id);
		}

		/// <summary>
		/// Удаляет указанный параметр.
		/// </summary>
		/// <param name="parameter">Параметр.</param>
		/// <returns>True, если параметр был удалён, иначе - false.</returns>
		public bool Remove(ParameterInfo parameter)
		{
			return parameter != null && Remove(parameter.Id);
		}

		/// <summary>
		/// Удаляет указанный параметр.
		/// </summary>
		/// <param name="parameterId">Id параметра.</param>
		/// <returns>True, если параметр был удалён, иначе - false.</returns>
		public bool Remove(int parameterId)
		{
			// The master's default parameter can never be removed. Asking to remove it returns
			// false and leaves the set unchanged.
			return parameterId != MasterGroup.Source.DefaultParameterId && _parameters.Remove(parameterId);
		}

		/// <summary>
		/// Удаляет указанный параметр.
		/// </summary>
		/// <param name="parameterGuid">Guid параметра.</param>
		/// <returns>True, если параметр был удалён, иначе - false.</returns>
		public bool Remove(Guid parameterGuid)
		{
			return Remove(GetParameter(parameterGuid));
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relation">Связь.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public RelationLoadSettings AddRelation(ParameterGroup relation)
		{
			return AddRelation(relation, null);
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relation">Связь.</param>
		/// <param name="token">Токен.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public ValueTask<RelationLoadSettings> AddRelationAsync(ParameterGroup relation, CancellationToken token = default)
		{
			return AddRelationAsync(relation, null, token);
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relation">Связь.</param>
		/// <param name="staticReferenceFunc"></param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public RelationLoadSettings AddRelation(ParameterGroup relation, Func<int, Reference> staticReferenceFunc)
		{
			if (relation == null)
				return null;

			var settings = GetRelation(relation);

			// A relation that is already added returns its existing settings, not null.
			if (settings != null)
				return settings;

			var isSwapped = IsSwappedLink(relation);

			// The relation is re-resolved within the master group and its hierarchy group. A group
			// that cannot be reached there returns null, and nothing is added.
			relation = FindRelation(relation.Id, isSwapped);

			if (relation == null)
				return null;

			// A swapped link is stored under its negated Id, so a swapped and a plain link sharing
			// Id 15 live apart as keys -15 and 15. GetRelation(ParameterGroup) applies the same
			// rule when looking it up.
			_links.Add(isSwapped ? -relation.Id : relation.Id, settings = CreateRelationLoadSetting(relation, staticReferenceFunc));

			return settings;
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relation">Связь.</param>
		/// <param name="staticReferenceFunc"></param>
		/// <param name="token">Токен.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public async ValueTask<RelationLoadSettings> AddRelationAsync(ParameterGroup relation, Func<int, Reference> staticReferenceFunc, CancellationToken token = default)
		{
			if (relation == null)
				return null;

			var settings = GetRelation(relation);

			if (settings != null)
				return settings;

			var isSwapped = IsSwappedLink(relation);

			relation = FindRelation(relation.Id, isSwapped);

			if (relation == null)
				return null;

			_links.Add(isSwapped ? -relation.Id : relation.Id, settings = await CreateRelationLoadSettingAsync(relation, staticReferenceFunc, token).ConfigureAwait(false));

			return settings;
		}

		/// <summary>
		/// Возвращает настройки загрузки зависимых объектов из указанного параметрического типа.
		/// </summary>
		/// <param name="relation">Связь.</param>
		/// <returns>Настройки загрузки зависимых объектов из указанного параметрического типа.</returns>
		public RelationLoadSettings GetRelation(ParameterGroup relation)
		{
			if (relation == null)
				return null;

			// The instances reference is redirected to the link to the object, so both resolve to
			// one shared settings entry.
			if (MasterGroup.SupportsObjectsInstances && MasterGroup.InstancesGroupInfo.InstancesReferenceId == relation.Id)
				return GetRelation(MasterGroup.InstancesGroupInfo.LinkToObject);

			var id = IsSwappedLink(relation) ? -relation.Id : relation.Id;

			return GetRelation(id);
		}

		/// <summary>
		/// Добавляет загрузку связи по её Id.
		/// </summary>
		/// <param name="relationId">Id связи.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public RelationLoadSettings AddRelation(int relationId)
		{
			return AddRelation(relationId, null);
		}

		/// <summary>
		/// Добавляет загрузку связи по её Id.
		/// </summary>
		/// <param name="relationId">Id связи.</param>
		/// <param name="token">Токен.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public ValueTask<RelationLoadSettings> AddRelationAsync(int relationId, CancellationToken token = default)
		{
			return AddRelationAsync(relationId, null, token);
		}

		/// <summary>
		/// Добавляет загрузку связи по её Id.
		/// </summary>
		/// <param name="relationId">Id связи.</param>
		/// <param name="staticReferenceFunc"></param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public RelationLoadSettings AddRelation(int relationId, Func<int, Reference> staticReferenceFunc)
		{
			var settings = GetRelation(relationId);

			if (settings != null)
				return settings;

			var relation = FindRelation(relationId);

			if (relation == null)
				return null;

			_links.Add(relationId, settings = CreateRelationLoadSetting(relation, staticReferenceFunc));

			return settings;
		}

		/// <summary>
		/// Добавляет загрузку связи по её Id.
		/// </summary>
		/// <param name="relationId">Id связи.</param>
		/// <param name="staticReferenceFunc"></param>
		/// <param name="token">Токен.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public async ValueTask<RelationLoadSettings> AddRelationAsync(int relationId, Func<int, Reference> staticReferenceFunc, CancellationToken token = default)
		{
			var settings = GetRelation(relationId);

			if (settings != null)
				return settings;

			var relation = FindRelation(relationId);

			if (relation == null)
				return null;

			_links.Add(relationId, settings = await CreateRelationLoadSettingAsync(relation, staticReferenceFunc, token).ConfigureAwait(false));

			return settings;
		}

		/// <summary>
		/// Возвращает настройки загрузки зависимых объектов с указанным Id.
		/// </summary>
		/// <param name="relationId">Id параметра таблицы зависимых объектов.</param>
		/// <returns>Настройки загрузки зависимых объектов с указанным Id.</returns>
		public RelationLoadSettings GetRelation(int relationId)
		{
			return _links.TryGetValue(relationId, out var settings) ? settings : null;
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relationGuid">Guid связи.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public RelationLoadSettings AddRelation(Guid relationGuid)
		{
			return AddRelation(relationGuid, null);
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relationGuid">Guid связи.</param>
		/// <param name="token">Токен.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена или была добавлена ранее, то возвращает null.
		/// </returns>
		public ValueTask<RelationLoadSettings> AddRelationAsync(Guid relationGuid, CancellationToken token = default)
		{
			return AddRelationAsync(relationGuid, null, token);
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relationGuid">Guid связи.</param>
		/// <param name="staticReferenceFunc"></param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена, то возвращает null.</returns>
		public RelationLoadSettings AddRelation(Guid relationGuid, Func<int, Reference> staticReferenceFunc)
		{
			var relation = FindRelation(relationGuid);

			if (relation == null)
				return null;

			if (!_links.TryGetValue(relation.Id, out var settings))
			{
				_links.Add(relation.Id, settings = CreateRelationLoadSetting(relation, staticReferenceFunc));
			}

			return settings;
		}

		/// <summary>
		/// Добавляет указанную связь.
		/// </summary>
		/// <param name="relationGuid">Guid связи.</param>
		/// <param name="staticReferenceFunc"></param>
		/// <param name="token">Токен.</param>
		/// <returns>Настройки добавленной связи. Если связь не была найдена, то возвращает null.</returns>
		public async ValueTask<RelationLoadSettings> AddRelationAsync(Guid relationGuid, Func<int, Reference> staticReferenceFunc, CancellationToken token = default)
		{
			var relation = FindRelation(relationGuid);

			if (relation == null)
				return null;

			if (!_links.TryGetValue(relation.Id, out var settings))
			{
				_links.Add(relation.Id, settings = await CreateRelationLoadSettingAsync(relation, staticReferenceFunc, token).ConfigureAwait(false));
			}

			return settings;
		}

		private RelationLoadSettings CreateRelationLoadSetting(ParameterGroup relation, Func<int, Reference> staticReferenceFunc)
		{
			// A link group loads its slave group's objects. A table is its own slave group.
			// Any-reference links get their own settings type.
			var slaveGroup = relation.IsLinkGroup ? relation.SlaveGroup : relation;

			if (relation.IsAnyReferenceLink)
				return new AnyReferenceLoadSettings(this, slaveGroup, relation, staticReferenceFunc);

			return new RelationLoadSettings(this, slaveGroup, relation, staticReferenceFunc);
		}

		private async ValueTask<RelationLoadSettings> CreateRelationLoadSettingAsync(ParameterGroup relation, Func<int, Reference> staticReferenceFunc, CancellationToken token)
		{
			var slaveGroup = relation.IsLinkGroup
				? await relation.GetSlaveGroupAsync(token).ConfigureAwait(false)
				: relation;

			if (relation.IsAnyReferenceLink)
				return new AnyReferenceLoadSettings(this, slaveGroup, relation, staticReferenceFunc);

			return new RelationLoadSettings(this, slaveGroup, relation, staticReferenceFunc);
		}

		internal void AddRelation(RelationLoadSettings settings)
		{
			// Keyed by the plain relation Id, this replaces any existing entry.
			_links[settings.Relation.Id] = settings;
		}

		/// <summary>
		/// Добавляет загрузку связи по значениям объекта.
		/// </summary>
		/// <returns>Параметры загрузки по зависимостям объекта.</returns>
#pragma warning disable 612
		[Obsolete("Use links")]
#pragma warning restore 612
		public LinkedObjectLoadSettings AddLinkedObjectRelation()
		{
			if (MasterGroup.Guid != SystemParameterGroups.Nomenclature)
				throw new InvalidOperationException(Strings.Messages.LinkedObjectLoadSettingsReferenceError);

			// The linked-object slot is keyed by the master group's own Id. The cast below relies
			// on that slot holding LinkedObjectLoadSettings.
			if (!_links.TryGetValue(MasterGroup.Id, out var settings))
			{
				_links.Add(MasterGroup.Id, settings = new LinkedObjectLoadSettings(this));
			}

			return (LinkedObjectLoadSettings) settings;
		}

		/// <summary>
		/// Добавляет загрузку свойства "Применяемость".
		/// </summary>
		/// <returns>Параметры загрузки по применяемости объекта.</returns>
		public ApplicabilityRelationLoadSettings AddApplicabilityRelation()
		{
			if (!MasterGroup.SupportsApplicability)
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ApplicabilityNotSupportedForReferenceFormat, MasterGroup));

			// Applicability settings are keyed by the Id of the products applicability reference.
			var id = MasterGroup.Connection.References.ProductsApplicability.Id;

			if (!_links.TryGetValue(id, out var settings))
			{
				_links.Add(id, settings = new ApplicabilityRelationLoadSettings(this));
			}

			return (ApplicabilityRelationLoadSettings) settings;
		}

		/// <summary>
		/// Добавляет параметры загрузки начальных значений объекта, когда объект является ссылкой на конечные объекты.
		/// </summary>
		/// <returns>Параметры загрузки начальных значений объекта.</returns>
		public StartProductRelationLoadSettings AddStartProductRelation()
		{
			if (MasterGroup.Guid != SystemParameterGroups.ApplicabilityInProducts)
				throw new InvalidOperationException(Strings.Messages.ProductLoadSettingsReferenceError);

			// This is a fixed key, separate from the one used for end-product settings.
			if (!_links.TryGetValue(2147483642, out var settings))
			{
				_links.Add(2147483642, settings = new StartProductRelationLoadSettings(this));
			}

			return (StartProductRelationLoadSettings) settings;
		}

		/// <summary>
		/// Добавляет параметры загрузки конечных значений объекта, когда объект является ссылкой на конечные объекты.
		/// </summary>
		/// <returns>Параметры загрузки конечных значений объекта</returns>
		public EndProductRelationLoadSettings AddEndProductRelation()
		{
			if (MasterGroup.Guid != SystemParameterGroups.ApplicabilityInProducts)
				throw new InvalidOperationException(Strings.Messages.ProductLoadSettingsReferenceError);

			// This is a fixed key, separate from the one used for start-product settings.
			if (!_links.TryGetValue(2147483641, out var settings))
			{
				_links.Add(2147483641, settings = new EndProductRelationLoadSettings(this));
			}

			return (EndProductRelationLoadSettings) settings;
		}

		/// <summary>
		/// Регистрирует связь для выполнения проверки о наличии зависимых объектов.
		/// </summary>
		/// <param name="relationId">Id параметра связи, необходимой для проверки наличия зависимых объектов при отображении дерева.
		/// Параметр должен принадлежать параметрическому типу:
		/// * таблицу зависимых объектов <see cref="IReferenceData.DependedTablesGroup"/> объекта ссылки;
		/// * таблицу инструкций с типом записей зависимых объектов <see cref="ParameterType.ReferenceInstructionTable"/> объекта ссылки.
		/// </param>
		/// <param name="swapped">Переключенная связь.</param>
		public void CheckLink(int relationId, bool swapped = false)
		{
			ParameterGroup relation;

			if (swapped)
			{
				relation = MasterGroup.GetSwappedLinks().Find(relationId);
			}
			else
			{
				relation = MasterGroup.GetRelations().Find(relationId);

				// Without swapping, only link groups and one-to-many tables can be checked.
				// Unknown or unusable relations are ignored without an exception.
				if (relation != null && !relation.IsLinkGroup && !relation.IsTableOneToMany)
					relation = null;
			}

			if (IsCorruptedRelation(relation))
				return;

			AddCheckRelation(relation);
		}

		/// <summary>
		/// Регистрирует связь для выполнения проверки о наличии зависимых объектов.
		/// </summary>
		/// <param name="relationGuid">Guid параметра связи, необходимой для проверки наличия зависимых объектов при отображении дерева.
		/// Параметр должен принадлежать параметрическому типу:
		/// * таблицу зависимых объектов <see cref="IReferenceData.DependedTablesGroup"/> объекта ссылки;
		/// * таблицу инструкций с типом записей зависимых объектов <see cref="ParameterType.ReferenceInstructionTable"/> объекта ссылки.
		/// </param>
		/// <param name="swapped">Переключенная связь.</param>
		public void CheckLink(Guid relationGuid, bool swapped = false)
		{
			ParameterGroup relation;

			if (swapped)
			{
				relation = MasterGroup.GetSwappedLinks().Find(relationGuid);
			}
			else
			{
				relation = MasterGroup.GetRelations().Find(relationGuid);

				if (relation != null && !relation.IsLinkGroup && !relation.IsTableOneToMany)
					relation = null;
			}

			if (IsCorruptedRelation(relation))
				return;

			AddCheckRelation(relation);
		}

		/// <summary>
		/// Определяет, зарегистрирована ли указанная связь в списке связей для выполнения проверки наличия зависимых объектов.
		/// </summary>
		/// <param name="id">Id параметра связи, необходимой для проверки наличия зависимых объектов при отображении дерева.
		/// Параметр должен принадлежать параметрическому типу:
		/// * таблицу зависимых объектов <see cref="IReferenceData.DependedTablesGroup"/> объекта ссылки;
		/// * таблицу инструкций с типом записей зависимых объектов <see cref="ParameterType.ReferenceInstructionTable"/> объекта ссылки.
		/// </param>
		/// <returns>* `True` - таблица зарегистрирована;
		/// * `False` - таблица не зарегистрирована.</returns>
		public bool ContainsRelationForCheck(int id)
		{
			return _checkRelations.Contains(id);
		}

		/// <summary>
		/// Регистрирует связь для выполнения обработки проверки о наличии зависимых объектов.
		/// </summary>
		/// <param name="relation">Связь, необходимая для проверки наличия зависимых объектов при отображении дерева.
		/// Параметр должен принадлежать параметрическому типу:
		/// * таблицу зависимых объектов <see cref="IReferenceData.DependedTablesGroup"/> объекта ссылки;
		/// * таблицу инструкций с типом записей зависимых объектов <see cref="ParameterType.ReferenceInstructionTable"/> объекта ссылки.
		/// </param>
		public void CheckLink(ParameterGroup relation)
		{
			if (relation == null)
				return;

			// The relation is resolved again by Id, so it must be one of the master group's
			// relations or swapped links.
			CheckLink(relation.Id, IsSwappedLink(relation));
		}

		private static bool IsCorruptedRelation(ParameterGroup relation)
		{
			// A link group with no slave group is rejected, unless it is an any-reference link or
			// a reference slave group. CreateRelationLoadSetting takes the slave group from such
			// links.
			return relation == null || relation.IsLinkGroup && !relation.IsAnyReferenceLink && !relation.IsReferenceSlaveGroup && relation.SlaveGroup == null;
		}

		private static bool IsSwappedLink(ParameterGroup relation)
		{
			// A link counts as swapped only when it is marked swapped and points back to its own
			// master group. Otherwise its Id alone already tells it apart, so it keeps the
			// positive key.
			return relation.Swapped && relation.MasterGroup.Id == relation.SlaveGroupId;
		}

		private void AddCheckRelation(ParameterGroup relation)
		{
			// Uses the same sign rule as _links. A swapped self-link is registered and sent to the
			// server as a negative Id.
			var id = IsSwappedLink(relation) ? -relation.Id : relation.Id;
			_checkRelations.Add(id);
		}

		/// <summary>
		/// Находит связь по указанному Id в типе объекта и его подтипе таблицы иерархии.
		/// </summary>
		/// <param name="relationId">Id найденной связи.</param>
		/// <param name="swapped">`True` - переключенная связь; `False` - связь не переключена.</param>
		/// <returns></returns>
		protected virtual ParameterGroup FindRelation(int relationId, bool swapped = false)
		{
			var relation = swapped
				? MasterGroup.GetSwappedLinks().Find(relationId)
				: MasterGroup.GetRelations().Find(relationId);

			// Among the master group's own relations, only link groups and one-to-many tables
			// qualify. Anything else falls through to the hierarchy lookup below.
			if (relation != null && !relation.IsLinkGroup && !relation.IsTableOneToMany)
				relation = null;

			if (relation == null)
			{
				var hierarchyGroup = MasterGroup.HierarchyGroup;
				var hierarchyRelation = swapped
					? hierarchyGroup?.GetSwappedLinks().Find(relationId)
					: hierarchyGroup?.GetRelations().Find(relationId);

				relation = hierarchyRelation;

				// In the hierarchy group, only links to one or to many are accepted.
				if (relation != null && !relation.IsLinkToOne && !relation.IsLinkToMany)
					relation = null;

				// The hierarchy group itself may be requested as a relation by its own Id.
				if (relation == null && hierarchyGroup != null && hierarchyGroup.Id == relationId)
					return hierarchyGroup;

				// Uses the same redirect as GetRelation. The instances reference is looked up as
				// the link to the object, together with that link's own swapped state.
				if (MasterGroup.SupportsObjectsInstances && MasterGroup.InstancesGroupInfo.InstancesReferenceId == relationId)
				{
					return FindRelation(MasterGroup.InstancesGroupInfo.LinkToObjectId, IsSwappedLink(MasterGroup.InstancesGroupInfo.LinkToObject));
				}
			}

			return IsCorruptedRelation(relation) ? null : relation;
		}

		/// <summary>
		/// Находит связь по указанному Guid в типе объекта и его подтипе таблицы иерархии.
		/// </summary>
		/// <param name="relationGuid">Guid найденной связи.</param>
		protected virtual ParameterGroup FindRelation(Guid relationGuid)
		{
			var relation = MasterGroup.GetRelations().Find(relationGuid);

			if (relation is { IsLinkGroup: false, IsTableOneToMany: false })
				relation = null;

			if (relation == null)
			{
				relation = MasterGroup.HierarchyGroup?.GetRelations().Find(relationGuid);

				if (relation is { IsLinkToOne: false, IsLinkToMany: false })
					relation = null;

				if (relation == null && MasterGroup.HierarchyGroup?.Guid == relationGuid)
					return MasterGroup.HierarchyGroup;

				if (MasterGroup.SupportsObjectsInstances && MasterGroup.InstancesGroupInfo.InstancesReference?.Guid == relationGuid)
				{
					return FindRelation(MasterGroup.InstancesGroupInfo.LinkToObjectId, IsSwappedLink(MasterGroup.InstancesGroupInfo.LinkToObject));
				}
			}

			return IsCorruptedRelation(relation) ? null : relation;
		}

		internal virtual bool IsLinkToOne => false;

		/// <summary>
		/// Загруженные связи.
		/// </summary>
		public ICollection<RelationLoadSettings> Relations => _links.Values;

		/// <summary>
		/// Удаляет загрузку для указанной связи.
		/// </summary>
		/// <param name="relation">Связь.</param>
		/// <returns>True, если загрузка для указанной связи была удалена, иначе - false.</returns>
		public bool RemoveRelation(ParameterGroup relation)
		{
			return relation != null && _links.Remove(relation.Id);
		}

		/// <summary>
		/// Удаляет загрузку для указанной связи.
		/// </summary>
		/// <param name="settings">Связь.</param>
		/// <returns>True, если загрузка для указанной связи была удалена, иначе - false.</returns>
		public bool RemoveRelation(RelationLoadSettings settings)
		{
			return settings != null && _links.Remove(settings.Relation.Id);
		}

		/// <summary>
		/// Возвращает настройки загрузки указанной связи, добавляя её при необходимости.
		/// </summary>
		/// <param name="linkGroup">Связь.</param>
		/// <returns>Настройки загрузки связи.</returns>
#pragma warning disable 612
		[Obsolete("Use operator AddRelation or GetRelation")]
#pragma warning restore 612
		public LoadSettings GetLinkLoadSettings(ParameterGroup linkGroup)
		{
			return AddRelation(linkGroup);
		}

		/// <summary>
		/// Удаляет загрузку для указанной связи.
		/// </summary>
		/// <param name="linkGroup">Связь.</param>
#pragma warning disable 612
		[Obsolete("Use RemoveRelation")]
#pragma warning restore 612
		public void ClearLinkLoadSettings(ParameterGroup linkGroup)
		{
			RemoveRelation(linkGroup);
		}

		/// <summary>
		/// Добавляет указанные параметры и загружаемые зависимые объекты.
		/// </summary>
		/// <param name="settings">Параметры и связи для добавления.</param>
		public void Append(LoadSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			if (MasterGroup != settings.MasterGroup)
				throw new InvalidOperationException(nameof(settings));

			_parameters.UnionWith(settings._parameters);
			_checkRelations.UnionWith(settings._checkRelations);

			// The Append method needs the same MasterGroup in both settings, otherwise it throws.
			// Parameters and check relations are merged as sets. A sort field is added only if no
			// existing one has the same link group and parameter, and existing orders are kept.
			// The scalar flags are overwritten by the other settings.
			var sortFields = new List<SortField>(settings._sortFields.Count);

			foreach (var sortField in settings._sortFields)
			{
				if (!_sortFields.Any(f => f.LinkGroup == sortField.LinkGroup && f.Parameter == sortField.Parameter))
				{
					sortFields.Add(new SortField(sortField.LinkGroup, sortField.Parameter, sortField.SortOrder));
				}
			}

			_sortFields.AddRange(sortFields);
			_deletedLoadSettings = settings._deletedLoadSettings;
			_prototypeMode = settings._prototypeMode;
			_partialMode = settings._partialMode;
			LoadBinaryParameters = settings.LoadBinaryParameters;
			LoadAllHierarchyParameters = settings.LoadAllHierarchyParameters;
			OmitHasChildrenCheck = settings.OmitHasChildrenCheck;
		}

		/// <summary>
		/// Очищает настройки от параметров, ссылок, сортировок и тд.
		/// </summary>
		public void Clear()
		{
			_parameters.Clear();
			_links.Clear();
			_checkRelations.Clear();
			_sortFields.Clear();

			// Default parameters are restored after clearing, so Clear never leaves the settings
			// without the default visible and required parameters.
			AddDefaultParameters();
		}

		/// <summary>
		/// Очищает настройки и при необходимости добавляет все параметры исходного параметрического типа.
		/// </summary>
		/// <param name="useMaster">Добавлять ли параметры исходного параметрического типа.</param>
#pragma warning disable 612
		[Obsolete("Use Clear() and AddMasterGroupParameters() if useMaster is true")]
#pragma warning restore 612
		public void Clear(bool useMaster)
		{
			Clear();

			if (useMaster)
				AddMasterGroupParameters();
		}

		/// <summary>
		/// Добавляет в параметры параметр по умолчанию.
		/// </summary>
		protected void AddDefaultParameters()
		{
			// There are no defaults to add when there is no master group.
			if (MasterGroup == null)
				return;

			if (MasterGroup.DefaultVisibleParameter != null)
			{
				_parameters.Add(MasterGroup.DefaultVisibleParameter.Id);
			}

			ReferenceManager.LoadRequiredParameters(this, IsLinkToOne);
		}

		private ParameterInfo GetParameter(Guid parameterGuid)
		{
			var parameter = MasterGroup.OneToOneParameters.Find(parameterGuid);

			if (parameter == null && MasterGroup.HierarchyGroup != null)
				parameter = MasterGroup.HierarchyGroup.Parameters.Find(parameterGuid);

			return parameter;
		}

		private ParameterInfo FindParameter(int id)
		{
			// The master's one-to-one parameters are searched first, then the hierarchy group's.
			// Null is returned when neither has the Id.
			var parameter = MasterGroup.OneToOneParameters.Find(id);

			if (parameter == null)
				parameter = MasterGroup.HierarchyGroup?.OneToOneParameters.Find(id);

			return parameter;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<SortField> GetSortFields()
		{
			// This returns the live list, so callers changing it change these settings directly.
			return _sortFields;
		}

		/// <summary>
		/// Добавляет сортировку по указанному параметру.
		/// </summary>
		/// <param name="parameter">Параметр.</param>
		/// <param name="order">Порядок сортировки.</param>
		public SortField AddSortField(ParameterInfo parameter, Model.Search.SortOrder order = Model.Search.SortOrder.Unspecified)
		{
			return AddSortField(null, parameter, order);
		}

		/// <summary>
		/// Добавляет сортировку по указанному параметру.
		/// </summary>
		/// <param name="linkGroup">Тип связанного объекта, в котором находится параметр.</param>
		/// <param name="parameter">Параметр.</param>
		/// <param name="order">Порядок сортировки.</param>
		public SortField AddSortField(ParameterGroup linkGroup, ParameterInfo parameter, Model.Search.SortOrder order = Model.Search.SortOrder.Unspecified)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			// A null link group and the hierarchy table are both stored as null. A sort on a
			// hierarchy parameter therefore matches the same entry as one on the master.
			if (linkGroup == null || linkGroup.IsHierarchyTable)
			{
				ValidateParameter(parameter);
				linkGroup = null;
			}
			else
			{
				// Any other link group must be a one-to-one link of the master group. The
				// parameter must then belong to that link's slave group.
				if (!MasterGroup.OneToOneLinks.Contains(linkGroup))
					throw new ArgumentException(nameof(linkGroup));

				if (!linkGroup.SlaveGroup.OneToOneParameters.Contains(parameter))
					throw new ArgumentException(nameof(parameter));
			}

			var index = _sortFields.FindIndex(f => f.LinkGroup == linkGroup && f.Parameter == parameter);

			SortField result;

			if (index < 0)
			{
				_sortFields.Add(result = new SortField(linkGroup, parameter, order));
			}
			else
			{
				result = this._sortFields[index];

				// An existing entry keeps its position. It is replaced by a new instance only when
				// the order changes, and the same order returns the stored instance.
				if (result.SortOrder != order)
				{
					_sortFields[index] = result = new SortField(linkGroup, parameter, order);
				}
			}

			return result;
		}

		/// <summary>
		/// Удаляет указанную сортировку.
		/// </summary>
		/// <param name="field">Сортировка.</param>
		/// <returns>True, если сортировка была удалена, иначе - false.</returns>
		public bool RemoveSortField(SortField field)
		{
			return _sortFields.Remove(field);
		}

		/// <summary>
		/// Сортировки.
		/// </summary>
		public ReadOnlyCollection<SortField> SortFields => _sortFields.AsReadOnly();

		/// <summary>
		/// Определяет, есть ли сортировки.
		/// </summary>
		public bool HasSortFields => _sortFields.Count > 0;

		/// <summary>
		/// Добавляет указанные сортировки.
		/// </summary>
		/// <param name="sortFields">Сортировки.</param>
		public void AddSortFields(params SortField[] sortFields)
		{
			foreach (var field in sortFields)
			{
				AddSortField(field.LinkGroup, field.Parameter, field.SortOrder);
			}
		}

		/// <summary>
		/// Добавляет указанные сортировки.
		/// </summary>
		/// <param name="sortFields">Сортировки.</param>
		public void AddSortFields(IEnumerable<SortField> sortFields)
		{
			if (sortFields == null)
				throw new ArgumentNullException(nameof(sortFields));

			foreach (var field in sortFields)
			{
				AddSortField(field.LinkGroup, field.Parameter, field.SortOrder);
			}
		}

		/// <summary>
		/// Удаляет все сортировки.
		/// </summary>
		public void ClearSortFields()
		{
			_sortFields.Clear();
		}

		/// <summary>
		/// Контекст, который указывает, как и зачем используется выборка объектов, что позволяет не выполнять проверку
		/// недоступных зависимых объектов. Указанное значение должно быть Guid-ом мектода, свойства, события, содержащего
		/// какой-либо выбор объектов. Например, Guid-ом конкретного свойства типа "Ссылка на объекты", которое не позволяет
		/// отображать таблицу, если при выборе недоступных объектов будут отображены все недоступные объекты. Если же выбор
		/// объектов будет выполнен для таблиц в этом свойстве, то недоступные объекты могут быть отображены только с ограниченным
		/// доступом.
		/// </summary>
		public string SelectionContext { get; set; }

		internal DataLoadSettings ToServerSettings(bool noStates)
		{
			return ToServerSettings(noStates, false);
		}

		internal DataLoadSettings ToServerSettings(bool noStates, bool oneToOneLink)
		{
			// This call changes the settings themselves. Required parameters, format parameters
			// and every index parameter are added to _parameters and stay there after the request
			// is built.
			ReferenceManager.LoadRequiredParameters(this, oneToOneLink);
			ObjectFormat.FillSettings(this, !oneToOneLink);

			foreach (var index in MasterGroup.Indexes)
			{
				foreach (var parameter in index.Parameters)
				{
					_parameters.Add(parameter.Id);
				}
			}

			var serverSettings = new DataLoadSettings
			{
				Offset = 0,
				PageSize = -1,
				LoadChildrenCount = true,
				LoadParameters = new LoadParameters()
			};

			serverSettings.LoadParameters.Parameters = _parameters.ToList();
			serverSettings.LoadParameters.Groups = new List<int>();

			var sorting = new Sorting();

			foreach (var sortField in _sortFields.Select(f => f.ToServerSortField()))
			{
				sorting.Add(sortField);
			}

			serverSettings.Sorting = sorting;

			foreach (var link in Relations)
			{
				// Only to-one links marked Load are sent. Each is converted with oneToOneLink set
				// to true, and its GroupId is overwritten with the relation Id.
				if (link.Load && link.Relation.IsLinkToOne)
				{
					// Links stays null when no such link exists.
					serverSettings.Links ??= new List<LoadParameters>();

					var linkParameters = link.ToServerSettings(false, true).LoadParameters;
					linkParameters.GroupId = link.Relation.Id;

					serverSettings.Links.Add(linkParameters);
				}
			}

			serverSettings.Deleted = _deletedLoadSettings;

			if (noStates)
			{
				// With noStates, States is left null rather than empty.
				serverSettings.States = null;
			}
			else
			{
				// There is always exactly one base state: Acceptance in prototype mode, Working
				// otherwise. Partially and Private are appended after it. For example, prototype
				// mode with partial mode on gives [Acceptance, Partially].
				serverSettings.States = new List<ReferenceDataObject.States>(1)
				{
					_prototypeMode
						? ReferenceDataObject.States.Prototype
						: ReferenceDataObject.States.Normal
				};

				if (_partialMode)
					serverSettings.States.Add(ReferenceDataObject.States.Partial);

				// Private objects are requested only outside prototype mode, and only for groups
				// that support private folders.
				if (!_prototypeMode && MasterGroup.SupportsPrivateFolders)
					serverSettings.States.Add(ReferenceDataObject.States.PrivateFolder);
			}

			return serverSettings;
		}

		internal ObjectLoadSettings ToServer(bool loadRelations, bool isCatalog, bool isSystemCatalog, bool forceLoadRequiredParametersAndIndexes)
		{
			// IsCatalog and IsSystemCatalog are recorded on the instance before conversion. They
			// stay set after the call.
			IsCatalog = isCatalog;
			IsSystemCatalog = isSystemCatalog;

			var masterGroup = MasterGroup;

			// The forced step runs only with a master group. Like ToServerSettings, it adds the
			// required, format and index parameters permanently to _parameters.
			if (forceLoadRequiredParametersAndIndexes && masterGroup != null)
			{
				ReferenceManager.LoadRequiredParameters(this, false);
				ObjectFormat.FillSettings(this, loadRelations);

				foreach (var index in masterGroup.Indexes)
				{
					foreach (var parameter in index.Parameters)
					{
						this._parameters.Add(parameter.Id);
					}
				}
			}

			return ToServerCore(masterGroup, loadRelations, isCatalog);
		}

		internal async ValueTask<ObjectLoadSettings> ToServerAsync(
			bool loadRelations,
			bool isCatalog,
			bool isSystemCatalog,
			bool forceLoadRequiredParametersAndIndexes,
			CancellationToken token)
		{
			IsCatalog = isCatalog;
			IsSystemCatalog = isSystemCatalog;

			var masterGroup = MasterGroup;

			if (forceLoadRequiredParametersAndIndexes && masterGroup != null)
			{
				ReferenceManager.LoadRequiredParameters(this, false);

				await ObjectFormat.FillSettingsAsync(this, loadRelations, token).ConfigureAwait(false);

				foreach (var index in masterGroup.Indexes)
				{
					foreach (var parameter in index.Parameters)
					{
						this._parameters.Add(parameter.Id);
					}
				}
			}

			return await ToServerCoreAsync(masterGroup, loadRelations, isCatalog, token).ConfigureAwait(false);
		}

		private void SetFlags(ParameterGroup masterGroup, bool isCatalog, ObjectLoadSettings result)
		{
			if (masterGroup == null || !masterGroup.HasHierarchy)
				return;

			// An explicit OmitHasChildrenCheck always wins, and false adds no flag. Null defers to
			// the global parameters, except for the global parameters group itself. Only groups
			// with a hierarchy get the flag at all.
			if (OmitHasChildrenCheck.HasValue)
			{
				if (OmitHasChildrenCheck.Value)
					result.Flags |= AdditionalFlags.OmitHasChildrenCheck;
			}
			else if (masterGroup.Guid != SystemParameterGroups.GlobalParameters)
			{
				if (masterGroup.Connection.References.GlobalParameters?.IsOmitHasChildrenCheckEnabled(isCatalog) == true)
				{
					result.Flags |= AdditionalFlags.OmitHasChildrenCheck;
				}
			}
		}

		private async ValueTask SetFlagsAsync(ParameterGroup masterGroup, bool isCatalog, ObjectLoadSettings result, CancellationToken token)
		{
			if (masterGroup == null || !masterGroup.HasHierarchy)
				return;

			if (OmitHasChildrenCheck.HasValue)
			{
				if (OmitHasChildrenCheck.Value)
					result.Flags |= AdditionalFlags.OmitHasChildrenCheck;
			}
			else if (masterGroup.Guid != global::SelroLia.DOCs.Common.SystemParameterGroups.GlobalParameters)
			{
				var globalParameters = await masterGroup.Connection.References.GetGlobalParametersAsync(token).ConfigureAwait(false);

				if (globalParameters != null && await globalParameters.IsOmitHasChildrenCheckEnabledAsync(isCatalog, token).ConfigureAwait(false))
				{
					result.Flags |= AdditionalFlags.OmitHasChildrenCheck;
				}
			}
		}

		private ObjectLoadSettings CreateServerSettings(ParameterGroup masterGroup, HashSet<LoadParameter> parameters)
		{
			List<int> hierarchyParameters = null;

			var result = new ObjectLoadSettings { Offset = 0, Count = -1 };

			// The flag for omitted binary values must match AddParameters, which already leaves
			// blob parameters out in this case.
			if (!LoadBinaryParameters)
				result.Flags |= AdditionalFlags.SkipBinaryData;

			// A hierarchy parameter list exists only when not all hierarchy parameters are loaded
			// and a hierarchy group exists. A null list sends no restriction.
			if (!LoadAllHierarchyParameters && masterGroup?.HierarchyGroup != null)
				result.HierarchyParameters = hierarchyParameters = new List<int>();

			if (masterGroup != null)
			{
				var loadedParameters = new List<ParameterInfo>();

				// The master group's default parameter is always requested, whether or not it is
				// in _parameters.
				parameters.Add(new LoadParameter(masterGroup.Source.DefaultParameterId));

				foreach (var id in _parameters)
				{
					var parameter = masterGroup.OneToOneParameters.Find(id);

					if (parameter != null)
					{
						loadedParameters.Add(parameter);
					}
					else if (hierarchyParameters != null)
					{
						TryAddHierarchyParameter(masterGroup, hierarchyParameters, id);
					}
				}

				AddParameters(parameters, 0, loadedParameters);
			}

			result.OrderParameters = _sortFields.Select(f => f.ToServerOrderParameter()).ToList();

			result.SelectionContext = SelectionContext;

			result.LoadDeleted = _deletedLoadSettings;

#pragma warning disable 612
			// The states follow the same rule as ToServerSettings: one base state, then optional
			// Partially and Private.
			result.States = new List<ReferenceDataObject.States>(1)
			{
				_prototypeMode
					? ReferenceDataObject.States.Prototype
					: ReferenceDataObject.States.Normal
			};
#pragma warning restore 612

			if (_partialMode)
				result.States.Add(ReferenceDataObject.States.Partial);

			if (!_prototypeMode && masterGroup?.SupportsPrivateFolders == true)
				result.States.Add(ReferenceDataObject.States.PrivateFolder);

			return result;
		}

		private ObjectLoadSettings ToServerCore(ParameterGroup masterGroup, bool loadRelations, bool isCatalog)
		{
			var parameters = new HashSet<LoadParameter>();

			var result = CreateServerSettings(masterGroup, parameters);

			SetFlags(masterGroup, isCatalog, result);

			var checkChildren = new List<int>(Relations.Count);
			var checkRelations = _checkRelations.Select(id => new CheckRelation(id)).ToList();

			if (loadRelations)
			{
				// The instance parameter set is resolved once per call, and only in instance mode
				// for groups that support instances. Without it, AddInstancesParameters leaves
				// InstancesParameters unset.
				var instancesParameters = UseInstanceMode && masterGroup?.SupportsObjectsInstances == true
					? masterGroup.InstancesGroupInfo?.InstancesReference?.CreateReference().ParameterGroup.Parameters
					: null;

				foreach (var link in Relations)
				{
					if (!link.Load)
						continue;

					if (link.Relation.IsLinkToOne)
					{
						// Because && binds tighter than ||, a to-one link is loaded in full when
						// it has no static reference. It is also loaded in full when full loading
						// is not forbidden and the static reference cache holds no loaded object.
						// Otherwise only a RelationParameter is sent, carrying the CheckVersion
						// flag.
						if (link.StaticReference == null ||
						    !link.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading) &&
						    !link.StaticReference.Cache.HasLoadedObject)
						{
							var linkMasterGroup = link.MasterGroup;

							ReferenceManager.LoadRequiredParameters(link, true);
							ObjectFormat.FillSettings(link, false);

							AddLinkToOneParameters(link, linkMasterGroup, parameters, checkChildren, checkRelations);
						}
						else
						{
							parameters.Add(new RelationParameter(link.Relation.Id, link.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion)));
						}
					}
					else if (link.Relation.IsHierarchyTable && result.HierarchyParameters != null)
					{
						AddHierarchyParameters(result, link, masterGroup);
					}
					else if (UseInstanceMode && masterGroup?.InstancesGroupInfo?.InstancesReferenceId == link.MasterGroup.Id)
					{
						AddInstancesParameters(result, link, instancesParameters);
					}
				}
			}

			result.CheckRelations = checkRelations;
			result.CheckChildren = checkChildren;

			result.Parameters = parameters.ToList();

			return result;
		}

		private static void AddInstancesParameters(ObjectLoadSettings result, RelationLoadSettings link, ParameterInfoCollection instancesParameters)
		{
			if (instancesParameters == null)
				return;

			// Only Ids known to the instances reference are sent. Each matching link overwrites
			// InstancesParameters.
			var list = new List<int>(link._parameters.Count);

			foreach (var id in link._parameters)
			{
				if (instancesParameters.Find(id) != null)
					list.Add(id);
			}

			result.InstancesParameters = list;
		}

		private async ValueTask<ObjectLoadSettings> ToServerCoreAsync(
			ParameterGroup masterGroup,
			bool loadRelations,
			bool isCatalog,
			CancellationToken token)
		{
			var parameters = new HashSet<LoadParameter>();

			var result = CreateServerSettings(masterGroup, parameters);

			await SetFlagsAsync(masterGroup, isCatalog, result, token).ConfigureAwait(false);

			var checkChildren = new List<int>(Relations.Count);
			var checkRelations = _checkRelations.Select(id => new CheckRelation(id)).ToList();

			if (loadRelations)
			{
				var instancesParameters = UseInstanceMode && masterGroup?.SupportsObjectsInstances == true
					? masterGroup.InstancesGroupInfo?.InstancesReference?.CreateReference().ParameterGroup.Parameters
					: null;

				foreach (var link in Relations)
				{
					if (!link.Load)
						continue;

					if (link.Relation.IsLinkToOne)
					{
						// A to-one link is loaded in full when it has no static reference or when
						// full loading is not forbidden. Otherwise only a RelationParameter is
						// sent, carrying the CheckVersion flag.
						if (link.StaticReference == null || !link.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading))
						{
							var linkMasterGroup = link.MasterGroup;

							ReferenceManager.LoadRequiredParameters(link, true);
							await ObjectFormat.FillSettingsAsync(link, false, token).ConfigureAwait(false);

							AddLinkToOneParameters(link, linkMasterGroup, parameters, checkChildren, checkRelations);
						}
						else
						{
							parameters.Add(new RelationParameter(link.Relation.Id, link.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion)));
						}
					}
					else if (link.Relation.IsHierarchyTable && result.HierarchyParameters != null)
					{
						AddHierarchyParameters(result, link, masterGroup);
					}
					else if (UseInstanceMode && masterGroup?.InstancesGroupInfo?.InstancesReferenceId == link.MasterGroup.Id)
					{
						AddInstancesParameters(result, link, instancesParameters);
					}
				}
			}

			result.CheckRelations = checkRelations;
			result.CheckChildren = checkChildren;

			result.Parameters = parameters.ToList();

			return result;
		}

		private static void AddHierarchyParameters(ObjectLoadSettings result, RelationLoadSettings link, ParameterGroup masterGroup)
		{
			// This cast holds because CreateServerSettings is the only place that sets
			// HierarchyParameters, and it always uses a List<int>.
			var hierarchyParameters = (List<int>) result.HierarchyParameters;

			foreach (var id in link._parameters)
			{
				TryAddHierarchyParameter(masterGroup, hierarchyParameters, id);
			}
		}

		private static void TryAddHierarchyParameter(ParameterGroup masterGroup, List<int> hierarchyParameters, int parameterId)
		{
			var parameter = masterGroup.HierarchyGroup.Parameters.Find(parameterId);

			// System hierarchy parameters are never listed. Callers reach this only when
			// HierarchyParameters was created, which requires a hierarchy group.
			if (parameter != null && !parameter.IsSystem)
				hierarchyParameters.Add(parameterId);
		}

		private void AddLinkToOneParameters(
			RelationLoadSettings link,
			ParameterGroup linkMasterGroup,
			HashSet<LoadParameter> parameters,
			List<int> checkChildren,
			List<CheckRelation> checkRelations)
		{
			// The linked group's default parameter is always requested under the relation Id,
			// alongside the link's own parameters.
			parameters.Add(new LoadParameter(link.Relation.Id, linkMasterGroup.Source.DefaultParameterId));

			var loadedParameters = link._parameters.ToArray().Select(id => linkMasterGroup.OneToOneParameters.Find(id));

			AddParameters(parameters, link.Relation.Id, loadedParameters);

			// Child checks are sent only for linked references that have a hierarchy and whose
			// link asks for LoadHasChildren.
			if (link.LoadHasChildren && linkMasterGroup.IsReference && linkMasterGroup.HasHierarchy)
			{
				checkChildren.Add(link.Relation.Id);
			}

			foreach (var id in link._checkRelations)
			{
				// Nested check relations are qualified by the to-one link's relation Id. Top-level
				// ones carry only their own Id.
				checkRelations.Add(new CheckRelation(link.Relation.Id, id));
			}
		}

		private void AddParameters(HashSet<LoadParameter> parameters, int linkId, IEnumerable<ParameterInfo> sourceParameters)
		{
			foreach (var parameter in sourceParameters)
			{
				// System parameters are never sent as load parameters. Binary (blob) parameters
				// are sent only when LoadBinaryParameters is true.
				if (parameter == null || parameter.IsSystem)
					continue;

				if (!parameter.Type.IsBlob || LoadBinaryParameters)
				{
					parameters.Add(new LoadParameter(linkId, parameter.Id));
				}
			}
		}

		internal void Reset(ParameterGroup masterGroup)
		{
			MasterGroup = masterGroup;

			// Removals are collected first because a HashSet or Dictionary cannot be changed while
			// it is being enumerated.
			var removedParameters = new List<int>();

			foreach (var id in _parameters)
			{
				if (!MasterGroup.OneToOneParameters.Contains(id))
				{
					removedParameters.Add(id);
				}
			}

			removedParameters.ForEach(id =>
			{
				_parameters.Remove(id);
			});

			if (MasterGroup != null)
			{
				// The new group's default parameter is re-added after the unknown Ids are removed.
				_parameters.Add(MasterGroup.Source.DefaultParameterId);
			}

			// The list is reused to collect link keys that no longer resolve under the new master
			// group. The remaining links are rebound to their new relation.
			removedParameters.Clear();

			foreach (var link in _links)
			{
				var relation = FindRelation(link.Key);

				if (relation == null)
				{
					removedParameters.Add(link.Key);
					continue;
				}

				link.Value.ResetRelation(relation);
			}

			removedParameters.ForEach(id =>
			{
				_links.Remove(id);
			});
		}

		internal LoadSettings CopyForAdditionalLoader()
		{
			// This copy has no parameters, relations or sorting, only the state and loading flags.
			// It always loads binary values and restricts hierarchy parameters to the listed ones.
			var result = new LoadSettings(MasterGroup, false);
			result._deletedLoadSettings = _deletedLoadSettings;
			result._prototypeMode = _prototypeMode;
			result._partialMode = _partialMode;
			result.LoadBinaryParameters = true;
			result.LoadAllHierarchyParameters = false;
			result.OmitHasChildrenCheck = OmitHasChildrenCheck;
			result.UseConfigurationSettings = UseConfigurationSettings;
			return result;
		}

		/// <summary>
		/// Преобразует в строковый вид.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// This requires MasterGroup to be set.
			return MasterGroup.Name;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Создаёт копию объекта.
		/// </summary>
		/// <returns></returns>
		public LoadSettings Clone()
		{
			return new LoadSettings(this);
		}

		/// <summary>
		/// Сортировка.
		/// </summary>
		public class SortField
		{
			internal SortField(ParameterGroup linkGroup, ParameterInfo parameter, Model.Search.SortOrder order)
			{
				LinkGroup = linkGroup;
				Parameter = parameter;
				SortOrder = order;
			}

			/// <summary>
			/// Параметрический тип.
			/// </summary>
			public ParameterGroup LinkGroup { get; }

			/// <summary>
			/// Параметр, по которому производится поиск.
			/// </summary>
			public ParameterInfo Parameter { get; }

			/// <summary>
			/// Содержит значение, определяющее порядок сортировки.
			/// </summary>
			public Model.Search.SortOrder SortOrder { get; }

			internal Sorting.SortField ToServerSortField()
			{
				return new Sorting.SortField
				{
					LinkId = LinkGroup?.Id ?? 0,
					GroupId = Parameter.Group.Id,
					ParameterId = Parameter.IsSystem ? -(int) Parameter.SystemType : Parameter.Id,
					Order = (SelroLia.DOCs.Data.Search.SortOrder)SortOrder
				};
			}

			internal OrderParameter ToServerOrderParameter()
			{
				return new OrderParameter
				{
					LinkId = LinkGroup?.Id ?? 0,
					GroupId = Parameter.Group.Id,
					ParameterId = Parameter.IsSystem ? -(int) Parameter.SystemType : Parameter.Id,
					Order = (SelroLia.DOCs.Data.Search.SortOrder)SortOrder
				};
			}
		}
	}
}
