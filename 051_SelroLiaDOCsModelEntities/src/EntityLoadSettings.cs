/*
 * Collects what a load of reference entities should fetch: which parameters, which sort order,
 * whether deleted records are included, and which linked groups get nested settings of their own.
 * Parameters are stored as integer ids in two sets, one for the reference group's own one-to-one
 * parameters and one for its hierarchy group, with system parameters stored as negated enum
 * values. Linked groups are kept in a lazily created dictionary keyed by link id or by fixed
 * reserved keys, each entry holding a child EntityLinkLoadSettings that points back to this
 * object. The internal helpers merge those sets across the owner and hierarchy link, and MergeFrom
 * and SyncFrom copy one settings object into another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities.Path;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SortField = SelroLia.DOCs.Model.References.LoadSettings.SortField;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using ParameterInfoCollection = SelroLia.DOCs.Model.Structure.ParameterInfoCollection;

namespace SelroLia.DOCs.Model.Entities
{
	public class EntityLoadSettings
	{
		#region Constructors

		/// <summary>
		/// A null masterGroup leaves both group properties null; most members read ReferenceGroup
		/// or MasterGroup without a check, so such an instance only supports the members that avoid
		/// them.
		/// </summary>
		internal EntityLoadSettings(ParameterGroup masterGroup, bool prototypeMode = false)
		{
			if (masterGroup != null)
			{
				MasterGroup = masterGroup;
				// For a hierarchy table the entity data lives in its master group, so parameter
				// and link lookups run against that group rather than the table itself.
				ReferenceGroup = masterGroup.IsHierarchyTable ? masterGroup.MasterGroup : masterGroup;
			}

			PrototypeMode = prototypeMode;
		}

		#endregion
		#region Properties

		private ConfigurationSettings _specialConfigurationSettings;

		public virtual ServerConnection Connection => MasterGroup.Connection;

		public ParameterGroup MasterGroup { get; }

		public ParameterGroup ReferenceGroup { get; }

		public bool PrototypeMode { get; }

		public bool UseConfigurationSettings { get; set; } = true;

		public virtual ConfigurationSettings ConfigurationSettings
		{
			get
			{
				// A special configuration takes precedence; assigning null falls back to the
				// connection's configuration again.
				return _specialConfigurationSettings ?? Connection.ConfigurationSettings;
			}

			set => _specialConfigurationSettings = value;
		}

		public ConfigurationSettings SpecialConfigurationSettings => _specialConfigurationSettings;

		public bool PreloadSystemParameters { get; set; }

		public bool UseCache { get; set; }

		public bool LoadHierarchy { get; set; } = true;

		public bool LoadMissingParents { get; set; } = true;

		public bool OmitHasChildrenCheck { get; set; } = true;

		public RelationLoadSettings.RecursiveLoadDirection HierarchyDirection { get; set; }

		#endregion
		#region Methods

		public override string ToString()
		{
			return MasterGroup.Name;
		}

		internal HashSet<int> GetParametersForSettings()
		{
			// Returns a fresh set, so callers may change it without touching this object's
			// parameters.
			var result = new HashSet<int>(_parameters);

			// Hierarchy-table settings belong to a link under an owner, so the owner's plain
			// parameters are added; root settings instead add those of the child link registered
			// under the hierarchy group's id, if one was added.
			if (MasterGroup.IsHierarchyTable)
			{
				if (this is EntityLinkLoadSettings linkSettings)
				{
					result.AddRange(linkSettings.Owner._parameters);
				}
			}
			else
			{
				if (_links != null)
				{
					var hierarchyGroup = MasterGroup.HierarchyGroup;
					if (hierarchyGroup != null && _links.TryGetValue(hierarchyGroup.Id, out var linkSettings))
					{
						result.AddRange(linkSettings._parameters);
					}
				}
			}

			return result;
		}

		internal HashSet<int> GetHierarchyParametersForSettings()
		{
			// Same merge as GetParametersForSettings, applied to the hierarchy parameter sets.
			var result = new HashSet<int>(_hierarchyParameters);

			if (MasterGroup.IsHierarchyTable)
			{
				if (this is EntityLinkLoadSettings linkSettings)
				{
					result.AddRange(linkSettings.Owner._hierarchyParameters);
				}
			}
			else
			{
				if (_links != null)
				{
					var hierarchyGroup = MasterGroup.HierarchyGroup;
					if (hierarchyGroup != null && _links.TryGetValue(hierarchyGroup.Id, out var linkSettings))
					{
						result.AddRange(linkSettings._hierarchyParameters);
					}
				}
			}

			return result;
		}

		internal bool HasSystemParametersForSettings()
		{
			// Negative ids are system parameters, since AddParameter stores them as the negated
			// enum value; this checks the same sets GetParametersForSettings would merge, stopping
			// at the first hit.
			if (_parameters.Any(id => id < 0))
			{
				return true;
			}

			if (MasterGroup.IsHierarchyTable)
			{
				if (this is EntityLinkLoadSettings linkSettings)
				{
					if (linkSettings.Owner._parameters.Any(id => id < 0))
					{
						return true;
					}
				}
			}
			else
			{
				if (_links != null)
				{
					var hierarchyGroup = MasterGroup.HierarchyGroup;
					if (hierarchyGroup != null && _links.TryGetValue(hierarchyGroup.Id, out var linkSettings))
					{
						if (linkSettings._parameters.Any(id => id < 0))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		internal bool HasSystemHierarchyParametersForSettings()
		{
			// Hierarchy counterpart of HasSystemParametersForSettings, scanning the same owner or
			// hierarchy-link sets for negative ids.
			if (_hierarchyParameters.Any(id => id < 0))
			{
				return true;
			}

			if (MasterGroup.IsHierarchyTable)
			{
				if (this is EntityLinkLoadSettings linkSettings)
				{
					if (linkSettings.Owner._hierarchyParameters.Any(id => id < 0))
					{
						return true;
					}
				}
			}
			else
			{
				if (_links != null)
				{
					var hierarchyGroup = MasterGroup.HierarchyGroup;
					if (hierarchyGroup != null && _links.TryGetValue(hierarchyGroup.Id, out var linkSettings))
					{
						if (linkSettings._hierarchyParameters.Any(id => id < 0))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		#endregion
		#region Parameters

		/// <summary>
		/// Ids of the reference group's one-to-one parameters; an id of zero or above is a
		/// parameter id, a negative id is a negated system parameter value, decoded by
		/// FindParameter.
		/// </summary>
		private readonly HashSet<int> _parameters = new HashSet<int>();

		/// <summary>
		/// Ids of the hierarchy group's parameters, using the same sign encoding as _parameters.
		/// </summary>
		private readonly HashSet<int> _hierarchyParameters = new HashSet<int>();

		public bool HasParameters => _parameters.Count > 0;

		public ParameterInfoCollection Parameters
		{
			get
			{
				// Resolves ids against the group that owns the one-to-one parameters, which for a
				// hierarchy table is its master group; the collection is rebuilt on every read.
				var group = MasterGroup.IsHierarchyTable ? MasterGroup.MasterGroup : MasterGroup;
				return new ParameterInfoCollection(Connection, _parameters.Select(id => FindParameter(group, id)));
			}
		}

		public bool HasHierarchyParameters => _hierarchyParameters.Count > 0;

		public ParameterInfoCollection HierarchyParameters
		{
			get
			{
				// With no hierarchy group there is nothing to resolve against, so an empty
				// collection is returned even if ids are stored.
				var group = MasterGroup.IsHierarchyTable ? MasterGroup : MasterGroup.HierarchyGroup;
				return new ParameterInfoCollection(Connection, group == null ? Array.Empty<ParameterInfo>() : _hierarchyParameters.Select(id => FindParameter(group, id)));
			}
		}

		public bool AddParameter(int parameterId)
		{
			// The reference group is checked before its hierarchy group, so an id found in both
			// lands only in _parameters; an id found in neither, or already present, makes this
			// return false.
			if (ReferenceGroup.OneToOneParameters.Find(parameterId) != null)
			{
				return _parameters.Add(parameterId);
			}
			else if (ReferenceGroup.HierarchyGroup?.Parameters.Find(parameterId) != null)
			{
				return _hierarchyParameters.Add(parameterId);
			}

			return false;
		}

		public void AddParameters(params int[] parameterIds)
		{
			// Results of the single-item calls are dropped, so unknown or duplicate ids are
			// ignored silently.
			foreach (var parameterId in parameterIds)
			{
				AddParameter(parameterId);
			}
		}

		public void AddParameters(IEnumerable<int> parameterIds)
		{
			// A null sequence is treated as empty rather than rejected.
			if (parameterIds == null)
			{
				return;
			}

			foreach (var parameterId in parameterIds)
			{
				AddParameter(parameterId);
			}
		}

		public bool AddParameter(Guid parameterGuid)
		{
			// The Guid is turned into the integer id that EntityParameterManager assigns, so later
			// Contains and Remove calls by id match what was stored here.
			var parameter = ReferenceGroup.OneToOneParameters.Find(parameterGuid);
			if (parameter != null)
			{
				return _parameters.Add(EntityParameterManager.GetParameterId(parameter));
			}

			parameter = ReferenceGroup.HierarchyGroup?.Parameters.Find(parameterGuid);
			if (parameter != null)
			{
				return _hierarchyParameters.Add(EntityParameterManager.GetParameterId(parameter));
			}

			return false;
		}

		public void AddParameters(params Guid[] parameterGuids)
		{
			foreach (var parameterGuid in parameterGuids)
			{
				AddParameter(parameterGuid);
			}
		}

		public void AddParameters(IEnumerable<Guid> parameterGuids)
		{
			if (parameterGuids == null)
			{
				return;
			}

			foreach (var parameterGuid in parameterGuids)
			{
				AddParameter(parameterGuid);
			}
		}

		public bool AddParameter(SystemParameterType systemParameter)
		{
			// A system parameter the reference group exposes is stored negated, for example an
			// enum value of 3 becomes -3, keeping it apart from ordinary ids of zero or above.
			if (ReferenceGroup.OneToOneParameters.Find(systemParameter) != null)
			{
				return _parameters.Add(-(int)systemParameter);
			}

			return false;
		}

		public void AddParameters(params SystemParameterType[] systemParameters)
		{
			foreach (var systemParameter in systemParameters)
			{
				AddParameter(systemParameter);
			}
		}

		public void AddParameters(IEnumerable<SystemParameterType> systemParameters)
		{
			if (systemParameters == null)
			{
				return;
			}

			foreach (var systemParameter in systemParameters)
			{
				AddParameter(systemParameter);
			}
		}

		public bool AddHierarchyParameter(SystemParameterType systemParameter)
		{
			// Same negated encoding as AddParameter, but checked against and stored in the
			// hierarchy group's parameters.
			if (ReferenceGroup.HierarchyGroup?.Parameters.Find(systemParameter) != null)
			{
				return _hierarchyParameters.Add(-(int)systemParameter);
			}

			return false;
		}

		public void AddHierarchyParameters(params SystemParameterType[] systemParameters)
		{
			foreach (var systemParameter in systemParameters)
			{
				AddHierarchyParameter(systemParameter);
			}
		}

		public void AddHierarchyParameters(IEnumerable<SystemParameterType> systemParameters)
		{
			if (systemParameters == null)
			{
				return;
			}

			foreach (var systemParameter in systemParameters)
			{
				AddHierarchyParameter(systemParameter);
			}
		}

		public bool Add(ParameterInfo parameter)
		{
			// Membership is checked by the parameter object itself, reference group first, then
			// the hierarchy group.
			if (ReferenceGroup.OneToOneParameters.Contains(parameter))
			{
				return _parameters.Add(EntityParameterManager.GetParameterId(parameter));
			}
			else if (ReferenceGroup.HierarchyGroup?.Parameters.Contains(parameter) == true)
			{
				return _hierarchyParameters.Add(EntityParameterManager.GetParameterId(parameter));
			}

			return false;
		}

		public void Add(params ParameterInfo[] parameters)
		{
			foreach (var parameter in parameters)
			{
				Add(parameter);
			}
		}

		public void Add(IEnumerable<ParameterInfo> parameters)
		{
			if (parameters == null)
			{
				return;
			}

			foreach (var parameter in parameters)
			{
				Add(parameter);
			}
		}

		/// <summary>
		/// Internal path that skips the group check and stores the system field as a negated value
		/// in the plain set.
		/// </summary>
		internal void AddParameter(SystemFields systemField)
		{
			_parameters.Add(-(int)systemField);
		}

		internal void AddHierarchyParameter(SystemFields systemField)
		{
			_hierarchyParameters.Add(-(int)systemField);
		}

		public bool ContainsParameter(int parameterId)
		{
			// Checks the raw id in both sets without consulting any group.
			return _parameters.Contains(parameterId) || _hierarchyParameters.Contains(parameterId);
		}

		public bool ContainsParameter(Guid parameterGuid)
		{
			// Looks in the set matching the group where the Guid is found, so a parameter of the
			// reference group is never searched in the hierarchy set.
			var parameter = ReferenceGroup.OneToOneParameters.Find(parameterGuid);
			if (parameter != null)
			{
				return _parameters.Contains(EntityParameterManager.GetParameterId(parameter));
			}

			parameter = ReferenceGroup.HierarchyGroup?.Parameters.Find(parameterGuid);
			if (parameter != null)
			{
				return _hierarchyParameters.Contains(EntityParameterManager.GetParameterId(parameter));
			}

			return false;
		}

		public bool ContainsParameter(SystemParameterType systemParameter)
		{
			// Returns false whenever the reference group does not expose this system parameter,
			// even if its negated value sits in the set.
			if (ReferenceGroup.OneToOneParameters.Find(systemParameter) != null)
			{
				return _parameters.Contains(-(int)systemParameter);
			}

			return false;
		}

		public bool ContainsHierarchyParameter(SystemParameterType systemParameter)
		{
			if (ReferenceGroup.HierarchyGroup?.Parameters.Find(systemParameter) != null)
			{
				return _hierarchyParameters.Contains(-(int)systemParameter);
			}

			return false;
		}

		public bool Contains(ParameterInfo parameter)
		{
			// Converts the parameter to its id and checks both sets, without asking which group
			// owns it.
			return parameter != null && (_parameters.Contains(EntityParameterManager.GetParameterId(parameter)) || _hierarchyParameters.Contains(EntityParameterManager.GetParameterId(parameter)));
		}

		public bool RemoveParameter(int parameterId)
		{
			// The or short-circuits, so the hierarchy set is only touched when the id was not in
			// the plain set.
			return _parameters.Remove(parameterId) || _hierarchyParameters.Remove(parameterId);
		}

		public bool RemoveParameter(Guid parameterGuid)
		{
			// Removal follows the same group resolution as the Guid overload of AddParameter.
			var parameter = ReferenceGroup.OneToOneParameters.Find(parameterGuid);
			if (parameter != null)
			{
				return _parameters.Remove(EntityParameterManager.GetParameterId(parameter));
			}

			parameter = ReferenceGroup.HierarchyGroup?.Parameters.Find(parameterGuid);
			if (parameter != null)
			{
				return _hierarchyParameters.Remove(EntityParameterManager.GetParameterId(parameter));
			}

			return false;
		}

		public bool RemoveParameter(SystemParameterType systemParameter)
		{
			if (ReferenceGroup.OneToOneParameters.Find(systemParameter) != null)
			{
				return _parameters.Remove(-(int)systemParameter);
			}

			return false;
		}

		public bool RemoveHierarchyParameter(SystemParameterType systemParameter)
		{
			if (ReferenceGroup.HierarchyGroup?.Parameters.Find(systemParameter) != null)
			{
				return _hierarchyParameters.Remove(-(int)systemParameter);
			}

			return false;
		}

		public bool Remove(ParameterInfo parameter)
		{
			// As with RemoveParameter by id, only one set loses the id, the plain set having
			// priority.
			return parameter != null && (_parameters.Remove(EntityParameterManager.GetParameterId(parameter)) || _hierarchyParameters.Remove(EntityParameterManager.GetParameterId(parameter)));
		}

		#endregion
		#region Filter

		public void Add(Filter filter)
		{
			// A null filter passes a null term group, which the next overload ignores.
			Add(filter?.Terms);
		}

		public void Add(TermGroup termGroup)
		{
			if (termGroup == null)
			{
				return;
			}

			// Walks nested groups recursively and lets each reference-object term's path register
			// what it needs into this settings object; other term kinds add nothing.
			foreach (var term in termGroup)
			{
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
		#endregion
		#region SortFields

		private readonly List<SortField> _sortFields = new List<SortField>();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<SortField> GetSortFields()
		{
			return _sortFields;
		}

		/// <summary>
		/// A read-only wrapper over the same list, so later changes show through it.
		/// </summary>
		public ReadOnlyCollection<SortField> SortFields => _sortFields.AsReadOnly();

		public bool HasSortFields => _sortFields.Count > 0;

		public string SelectionContext { get; set; }

		public SortField AddSortField(ParameterInfo parameter, SortOrder order = SortOrder.Unspecified)
		{
			return AddSortField(null, parameter, order);
		}

		public SortField AddSortField(ParameterGroup linkGroup, ParameterInfo parameter, SortOrder order = SortOrder.Unspecified)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			// A null link or a hierarchy table means the parameter belongs to the reference
			// itself; the link is normalized to null so both cases match the same stored field.
			if (linkGroup == null || linkGroup.IsHierarchyTable)
			{
				ValidateParameter(parameter);
				linkGroup = null;
			}
			else
			{
				// A real link must be a one-to-one link of the reference group, and the parameter
				// must belong to that link's slave group.
				if (!ReferenceGroup.OneToOneLinks.Contains(linkGroup))
				{
					throw new ArgumentException(nameof(linkGroup));
				}

				if (!linkGroup.SlaveGroup.OneToOneParameters.Contains(parameter))
				{
					throw new ArgumentException(nameof(parameter));
				}
			}

			// A field with the same link and parameter is updated in place with the new order, so
			// its position in the sort sequence is kept; a matching order returns the stored
			// instance unchanged.
			var existingIndex = _sortFields.FindIndex(f => f.LinkGroup == linkGroup && f.Parameter == parameter);
			SortField sortField;
			if (existingIndex < 0)
			{
				_sortFields.Add(sortField = new SortField(linkGroup, parameter, order));
			}
			else
			{
				sortField = _sortFields[existingIndex];
				if (sortField.SortOrder != order)
				{
					_sortFields[existingIndex] = sortField = new SortField(linkGroup, parameter, order);
				}
			}

			return sortField;
		}

		public void AddSortFields(params SortField[] sortFields)
		{
			// Each field goes through AddSortField, so the same validation and duplicate handling
			// apply.
			foreach (var sortField in sortFields)
			{
				AddSortField(sortField.LinkGroup, sortField.Parameter, sortField.SortOrder);
			}
		}

		public void AddSortFields(IEnumerable<SortField> sortFields)
		{
			// Unlike the parameter collection overloads, a null sequence here throws instead of
			// being ignored.
			if (sortFields == null)
			{
				throw new ArgumentNullException(nameof(sortFields));
			}

			foreach (var sortField in sortFields)
			{
				AddSortField(sortField.LinkGroup, sortField.Parameter, sortField.SortOrder);
			}
		}

		public bool RemoveSortField(SortField field)
		{
			return _sortFields.Remove(field);
		}

		public void ClearSortFields()
		{
			_sortFields.Clear();
		}

		private void ValidateParameter(ParameterInfo parameter)
		{
			// Parameters from an any-reference link group are only accepted when they are system
			// parameters; others are checked against the reference group's one-to-one parameters
			// and its hierarchy group's parameters.
			if (parameter.Group.IsAnyReferenceLink)
			{
				if (!parameter.IsSystem)
				{
					throw new ArgumentException(string.Format(Resources.Strings.Messages.ParameterGroupDoesNotContainParameterError, parameter.Group, parameter), nameof(parameter));
				}
			}
			else if (!ReferenceGroup.OneToOneParameters.Contains(parameter) &&
				ReferenceGroup.HierarchyGroup != null && !ReferenceGroup.HierarchyGroup.Parameters.Contains(parameter))
			{
				throw new ArgumentException(string.Format(Resources.Strings.Messages.ParameterGroupDoesNotContainParameterError, ReferenceGroup, parameter), nameof(parameter));
			}
		}

		#endregion
		#region DeletedLoadSettings

		/// <summary>
		/// Starts at the enum default; LoadDeleted below reads and writes it, and the internal
		/// getter exposes the exact state to the loader.
		/// </summary>
		private DeletedLoadSettings _deletedLoadSettings;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal DeletedLoadSettings GetDeletedLoadSettings()
		{
			return _deletedLoadSettings;
		}

		public bool LoadDeleted
		{
			get
			{
				// Only the Load state reads as true, so the DeletedOnly state reads as false.
				return _deletedLoadSettings == DeletedLoadSettings.Load;
			}
			set
			{
				// The DeletedOnly state cannot be changed through this property, since a true or
				// false value would lose it.
				if (_deletedLoadSettings == DeletedLoadSettings.DeletedOnly)
				{
					throw new NotSupportedException();
				}

				_deletedLoadSettings = value ? DeletedLoadSettings.Load : DeletedLoadSettings.NotLoad;
			}
		}
		#endregion
		#region Links

		/// <summary>
		/// Fixed dictionary keys for the special applicability and product entries; they share
		/// _links with link-id keys, so a link with one of these ids would map to the same slot.
		/// </summary>
		private const int ApplicabilityLinkKey = 2147483642;

		private const int StartProductLinkKey = 2147483641;

		private const int EndProductLinkKey = 2147483640;

		/// <summary>
		/// Created on first use by AddLinkCore, the special Add methods or AppendLinks; null means
		/// no links were ever added.
		/// </summary>
		private Dictionary<int, EntityLinkLoadSettings> _links;

		public bool HasLinks => _links?.Count > 0;

		/// <summary>
		/// The dictionary value collection is exposed directly, or an empty array when no link was
		/// ever added.
		/// </summary>
		public IReadOnlyCollection<EntityLinkLoadSettings> Links => (IReadOnlyCollection<EntityLinkLoadSettings>)_links?.Values ?? Array.Empty<EntityLinkLoadSettings>();

		public EntityLinkLoadSettings GetLink(int linkId)
		{
			// Lookup is by raw key, so it finds the special entries too when passed their reserved
			// keys.
			return _links != null && _links.TryGetValue(linkId, out var linkSettings) ? linkSettings : null;
		}

		public EntityLinkLoadSettings GetLink(Guid linkGuid)
		{
			// The Guid is resolved to a link group first, so an unknown or rejected Guid returns
			// null.
			var link = FindLink(linkGuid);
			if (link != null)
			{
				return GetLink(link.Id);
			}

			return null;
		}

		public EntityLinkLoadSettings GetLink(ParameterGroup link)
		{
			if (link != null)
			{
				return GetLink(link.Id);
			}

			return null;
		}

		protected virtual ParameterGroup FindLink(int linkId, bool swapped = false)
		{
			// The reference group's own relations are searched first and only link groups or
			// one-to-many tables are kept; swapped selects its swapped links instead.
			var link = swapped ? ReferenceGroup.GetSwappedLinks().Find(linkId) : ReferenceGroup.GetRelations().Find(linkId);
			if (link != null && !link.IsLinkGroup && !link.IsTableOneToMany)
			{
				link = null;
			}

			if (link == null)
			{
				// The hierarchy group's relations are the fallback, where only link-to-one and
				// link-to-many groups count.
				var referenceGroupHierarchyGroup = ReferenceGroup.HierarchyGroup;
				link = swapped ? referenceGroupHierarchyGroup?.GetSwappedLinks().Find(linkId) : referenceGroupHierarchyGroup?.GetRelations().Find(linkId);
				if (link != null && !link.IsLinkToOne && !link.IsLinkToMany)
				{
					link = null;
				}

				// Asking for the hierarchy group's own id yields the hierarchy group itself,
				// returned before the corruption check.
				if (link == null && referenceGroupHierarchyGroup != null && referenceGroupHierarchyGroup.Id == linkId)
				{
					return referenceGroupHierarchyGroup;
				}
			}

			// A link group lacking a slave group is rejected here, since AddLinkCore would build
			// its settings from that slave group.
			return !IsCorruptedLink(link) ? link : null;
		}

		protected virtual ParameterGroup FindLink(Guid linkGuid)
		{
			// Same search order as the id overload, but without the swapped variant.
			var link = ReferenceGroup.GetRelations().Find(linkGuid);
			if (link != null && !link.IsLinkGroup && !link.IsTableOneToMany)
			{
				link = null;
			}

			if (link == null)
			{
				link = ReferenceGroup.HierarchyGroup?.GetRelations().Find(linkGuid);
				if (link != null && !link.IsLinkToOne && !link.IsLinkToMany)
				{
					link = null;
				}

				if (link == null && ReferenceGroup.HierarchyGroup?.Guid == linkGuid)
				{
					return ReferenceGroup.HierarchyGroup;
				}
			}

			return !IsCorruptedLink(link) ? link : null;
		}

		private static bool IsCorruptedLink(ParameterGroup link)
		{
			// Null counts as corrupted, which lets callers test both cases at once; any-reference
			// links pass without a slave group.
			return link == null || link.IsLinkGroup && !link.IsAnyReferenceLink && link.SlaveGroup == null;
		}

		private static bool IsSwappedLink(ParameterGroup link)
		{
			// A swapped link that points back to its own master group, which FindLink must look up
			// among the swapped links.
			return link.Swapped && link.MasterGroup.Id == link.SlaveGroupId;
		}

		internal IReadOnlyCollection<EntityLinkLoadSettings> GetLinks()
		{
			// Unlike Links, returns null when no links exist.
			return _links?.Values;
		}

		public EntityLinkLoadSettings AddLink(int linkId)
		{
			// An id that FindLink does not accept gives null instead of an exception.
			return AddLinkCore(FindLink(linkId));
		}

		public ValueTask<EntityLinkLoadSettings> AddLinkAsync(int linkId, CancellationToken token = default)
		{
			return AddLinkCoreAsync(FindLink(linkId), token);
		}

		public EntityLinkLoadSettings AddLink(Guid linkGuid)
		{
			return AddLinkCore(FindLink(linkGuid));
		}

		public ValueTask<EntityLinkLoadSettings> AddLinkAsync(Guid linkGuid, CancellationToken token = default)
		{
			return AddLinkCoreAsync(FindLink(linkGuid), token);
		}

		public EntityLinkLoadSettings AddLink(ParameterGroup link)
		{
			if (link == null)
			{
				throw new ArgumentNullException(nameof(link));
			}

			// Only the id of the given group is used; it is looked up again so that only a link
			// this reference accepts is registered.
			return AddLinkCore(FindLink(link.Id, IsSwappedLink(link)));
		}

		public ValueTask<EntityLinkLoadSettings> AddLinkAsync(ParameterGroup link, CancellationToken token = default)
		{
			if (link == null)
			{
				throw new ArgumentNullException(nameof(link));
			}

			return AddLinkCoreAsync(FindLink(link.Id, IsSwappedLink(link)), token);
		}

		private EntityLinkLoadSettings AddLinkCore(ParameterGroup link)
		{
			if (link == null)
			{
				return null;
			}

			// Adding the same link twice returns the first settings object, so settings made on it
			// are kept.
			var linkSettings = GetLink(link.Id);
			if (linkSettings == null)
			{
				// A link group's entities live in its slave group, which becomes the child's
				// master group; other links are their own master group.
				var masterGroup = link.IsLinkGroup ? link.SlaveGroup : link;
				linkSettings = CreateLinkExportSettings(masterGroup, link);

				if (_links == null)
				{
					_links = new Dictionary<int, EntityLinkLoadSettings>();
				}

				_links[link.Id] = linkSettings;
			}

			return linkSettings;
		}

		private async ValueTask<EntityLinkLoadSettings> AddLinkCoreAsync(ParameterGroup link, CancellationToken token)
		{
			if (link == null)
			{
				return null;
			}

			var linkSettings = GetLink(link.Id);
			if (linkSettings == null)
			{
				// Same as AddLinkCore, but the slave group is fetched asynchronously.
				var masterGroup = link.IsLinkGroup ? await link.GetSlaveGroupAsync(token).ConfigureAwait(false) : link;
				linkSettings = CreateLinkExportSettings(masterGroup, link);

				if (_links == null)
				{
					_links = new Dictionary<int, EntityLinkLoadSettings>();
				}

				_links[link.Id] = linkSettings;
			}

			return linkSettings;
		}

		private EntityLinkLoadSettings CreateLinkExportSettings(ParameterGroup masterGroup, ParameterGroup link)
		{
			// Any-reference links get the specialized settings type; every child receives this
			// object as its owner.
			if (link.IsAnyReferenceLink)
			{
				return new EntityAnyLinkLoadSettings(this, masterGroup, link);
			}

			return new EntityLinkLoadSettings(this, masterGroup, link);
		}

		[Obsolete("Not supported", true)]
		public LinkedEntityLoadSettings GetLinkedEntity()
		{
			throw new NotSupportedException();
		}

		[Obsolete("Not supported", true)]
		public LinkedEntityLoadSettings AddLinkedEntity()
		{
			throw new NotSupportedException();
		}

		public ApplicabilityEntityLoadSettings GetApplicabilityEntity()
		{
			// Throws for references without applicability support instead of returning null.
			if (!ReferenceGroup.SupportsApplicability)
			{
				throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ApplicabilityNotSupportedForReferenceFormat, ReferenceGroup));
			}

			// Returns null until AddApplicabilityEntity has created the entry.
			if (_links == null || !_links.TryGetValue(ApplicabilityLinkKey, out var linkSettings))
			{
				return null;
			}

			return (ApplicabilityEntityLoadSettings)linkSettings;
		}

		public ApplicabilityEntityLoadSettings AddApplicabilityEntity()
		{
			if (!ReferenceGroup.SupportsApplicability)
			{
				throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ApplicabilityNotSupportedForReferenceFormat, ReferenceGroup));
			}

			if (_links == null)
			{
				_links = new Dictionary<int, EntityLinkLoadSettings>();
			}

			// Created once and reused, under the reserved key rather than a group id.
			if (!_links.TryGetValue(ApplicabilityLinkKey, out var linkSettings))
			{
				_links.Add(ApplicabilityLinkKey, linkSettings = new ApplicabilityEntityLoadSettings(this));
			}

			return (ApplicabilityEntityLoadSettings)linkSettings;
		}

		public StartProductEntityLoadSettings GetStartProductEntity()
		{
			// Product entries exist only for the applicability-in-products system reference.
			if (ReferenceGroup.Guid != SystemParameterGroups.ApplicabilityInProducts)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.ProductLoadSettingsReferenceError);
			}

			if (_links == null || !_links.TryGetValue(StartProductLinkKey, out var linkSettings))
			{
				return null;
			}

			return (StartProductEntityLoadSettings)linkSettings;
		}

		public StartProductEntityLoadSettings AddStartProductEntity()
		{
			if (ReferenceGroup.Guid != SystemParameterGroups.ApplicabilityInProducts)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.ProductLoadSettingsReferenceError);
			}

			if (_links == null)
			{
				_links = new Dictionary<int, EntityLinkLoadSettings>();
			}

			// Created once under its reserved key and returned on later calls.
			if (!_links.TryGetValue(StartProductLinkKey, out var linkSettings))
			{
				_links.Add(StartProductLinkKey, linkSettings = new StartProductEntityLoadSettings(this));
			}

			return (StartProductEntityLoadSettings)linkSettings;
		}

		public EndProductEntityLoadSettings GetEndProductEntity()
		{
			if (ReferenceGroup.Guid != SystemParameterGroups.ApplicabilityInProducts)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.ProductLoadSettingsReferenceError);
			}

			if (_links == null || !_links.TryGetValue(EndProductLinkKey, out var linkSettings))
			{
				return null;
			}

			return (EndProductEntityLoadSettings)linkSettings;
		}

		public EndProductEntityLoadSettings AddEndProductEntity()
		{
			if (ReferenceGroup.Guid != SystemParameterGroups.ApplicabilityInProducts)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.ProductLoadSettingsReferenceError);
			}

			if (_links == null)
			{
				_links = new Dictionary<int, EntityLinkLoadSettings>();
			}

			// Same pattern as the start-product entry, under its own reserved key.
			if (!_links.TryGetValue(EndProductLinkKey, out var linkSettings))
			{
				_links.Add(EndProductLinkKey, linkSettings = new EndProductEntityLoadSettings(this));
			}

			return (EndProductEntityLoadSettings)linkSettings;
		}

		[Obsolete("Not supported", true)]
		public StructureTypesEntityLoadSettings GetStructureTypesEntity()
		{
			throw new NotSupportedException();
		}

		[Obsolete("Not supported", true)]
		public StructureTypesEntityLoadSettings AddStructureTypesEntity()
		{
			throw new NotSupportedException();
		}

		#endregion
		#region Prepare For Loading

		public static EntityLoadSettings Create(ReferenceInfo referenceInfo, bool prototypeMode = false)
		{
			if (referenceInfo == null)
			{
				throw new ArgumentNullException(nameof(referenceInfo));
			}

			// Only references with normal activity status can be loaded.
			if (referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
			{
				throw new InvalidOperationException(string.Format(Resources.Strings.Messages.OpenInnactiveReferenceError, referenceInfo.Name));
			}

			// The description group of the reference becomes the master group.
			return new EntityLoadSettings(referenceInfo.Description, prototypeMode);
		}

		public static async ValueTask<EntityLoadSettings> CreateAsync(ReferenceInfo referenceInfo, bool prototypeMode = false, CancellationToken token = default)
		{
			if (referenceInfo == null)
			{
				throw new ArgumentNullException(nameof(referenceInfo));
			}

			if (referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
			{
				throw new InvalidOperationException(string.Format(Resources.Strings.Messages.OpenInnactiveReferenceError, referenceInfo.Name));
			}

			// Same checks as Create, with the description fetched asynchronously.
			return new EntityLoadSettings(await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false), prototypeMode);
		}

		public static EntityLoadSettings Create(ParameterGroup referenceGroup, bool prototypeMode = false)
		{
			if (referenceGroup == null)
			{
				throw new ArgumentNullException(nameof(referenceGroup));
			}

			// The group must itself be a reference and active; hierarchy tables reached through it
			// are handled by the constructor.
			if (!referenceGroup.IsReference)
			{
				throw new ArgumentException(string.Format(Resources.Strings.Messages.ParameterGroupIsNotReference, referenceGroup), nameof(referenceGroup));
			}

			if (referenceGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				throw new InvalidOperationException(string.Format(Resources.Strings.Messages.OpenInnactiveReferenceError, referenceGroup.Name));
			}

			return new EntityLoadSettings(referenceGroup, prototypeMode);
		}

		#endregion
		#region Tools

		internal virtual LoadSettingsType Type => LoadSettingsType.Root;

		private Filter _accessFilter;

		internal Filter GetAccessFilter(bool isSlave)
		{
			// A cached filter is returned on later calls whatever isSlave is passed then.
			if (_accessFilter != null)
			{
				return _accessFilter;
			}

			var args = new SpecialFilterArgs(ReferenceGroup, isSlave);
			var filter = ReferenceManager.GetSpecialFilter(args);

			// The special-filter provider decides through args.UseCache whether its filter may be
			// reused for this settings object.
			if (args.UseCache)
			{
				_accessFilter = filter;
			}

			return filter;
		}

		internal void MergeFrom(EntityLoadSettings loadSettings, bool hierarchy = true)
		{
			UseConfigurationSettings = loadSettings.UseConfigurationSettings;
			_specialConfigurationSettings = loadSettings._specialConfigurationSettings;
			PreloadSystemParameters = loadSettings.PreloadSystemParameters;

			// Parameters and sort fields are appended to what is already here; scalar options and
			// the access filter are overwritten.
			_parameters.AddRange(loadSettings._parameters);
			_hierarchyParameters.AddRange(loadSettings._hierarchyParameters);

			_accessFilter = loadSettings._accessFilter;
			_deletedLoadSettings = loadSettings._deletedLoadSettings;

			_sortFields.AddRange(loadSettings._sortFields);
			UseCache = loadSettings.UseCache;

			// The source's child link settings are added by key, so both objects hold the same
			// child instances afterward.
			AppendLinks(loadSettings._links?.Values);

			// With hierarchy false the hierarchy loading options here stay as they are.
			if (hierarchy)
			{
				LoadHierarchy = loadSettings.LoadHierarchy;
				LoadMissingParents = loadSettings.LoadMissingParents;
				HierarchyDirection = loadSettings.HierarchyDirection;
				OmitHasChildrenCheck = loadSettings.OmitHasChildrenCheck;
			}
		}

		internal void SyncFrom(EntityLoadSettings loadSettings, bool hierarchy = true)
		{
			// Clearing first makes parameters and sort fields an exact copy of the source; links
			// are not cleared, so existing ones stay and same-key ones are replaced.
			_parameters.Clear();
			_hierarchyParameters.Clear();
			_sortFields.Clear();
			MergeFrom(loadSettings, hierarchy);
		}

		internal void AppendLinks(IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList)
		{
			if (linkSettingsList == null)
			{
				return;
			}

			if (_links == null)
			{
				_links = new Dictionary<int, EntityLinkLoadSettings>();
			}

			foreach (var linkSettings in linkSettingsList)
			{
				// Keyed by the child's own link key, replacing any entry already under that key.
				_links[linkSettings.GetLinkKey()] = linkSettings;
			}
		}

		internal virtual int GetKey()
		{
			// Root settings are keyed by their master group id; subclasses may supply another key.
			return MasterGroup.Id;
		}

		private static ParameterInfo FindParameter(ParameterGroup group, int id)
		{
			// Ids of zero or above are ordinary parameters; a negative id such as -3 is decoded
			// back to system parameter 3 and looked up among all parameters.
			if (id >= 0)
			{
				return group.OneToOneParameters.Find(id);
			}

			return group.Parameters.Find((SystemParameterType)(-id));
		}

		#endregion
	}
}
