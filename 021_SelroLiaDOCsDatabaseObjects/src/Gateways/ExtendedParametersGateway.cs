/*
 * Manages extended parameters: reads go straight to ExtendedParametersReader, and writes change
 * the database and ParameterInfoCache together. SaveParameterInfo validates the object, assigns
 * missing guids and checks group access before a database session opens. Inside the session it
 * resolves parameter, group, class and alias ids, then inserts or updates the row, list values,
 * aliases and reference links, and rebuilds the group views. Afterwards it writes the structure
 * log and registers the result with the import context. Attach and detach edit a clone and save it
 * through SaveParameterInfo, passing the original as the existing parameter; deletion checks every
 * affected group's access before any database work.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Both constructors bind ListValuesGateway to the ExtendedParameterListValues table, so every
	/// list-value call in this class reads and writes that table.
	/// </summary>
	public class ExtendedParametersGateway : BaseParametersGateway, IExtendedParametersGateway
	{
		public ExtendedParametersGateway(DatabaseGateway database, ClientSessionData session = null)
			: base(database, session)
		{
			ListValuesGateway = new ParameterListValuesGateway<ExtendedParameters.Tables>(database, session, ExtendedParameters.Tables.ExtendedParameterListValues);
		}
		public ExtendedParametersGateway(Gateway gateway)
			: base(gateway)
		{
			ListValuesGateway = new ParameterListValuesGateway<ExtendedParameters.Tables>(gateway, ExtendedParameters.Tables.ExtendedParameterListValues);
		}

		public override ParameterInfoCollection GetGroupParameters(int group)
		{
			return ExtendedParametersReader.GetGroupParameters(this, group);
		}

		public override Dictionary<int, ParameterInfoCollection> GetGroupParameters(IEnumerable<int> groups)
		{
			return ExtendedParametersReader.GetGroupParameters(this, groups);
		}

		public override ParameterInfo GetNotCachedParameter(int id)
		{
			return ExtendedParametersReader.GetNotCachedParameter(this, id);
		}

		public override ParameterInfo GetNotCachedParameter(Guid guid)
		{
			return ExtendedParametersReader.GetNotCachedParameter(this, guid);
		}

		public override ParameterInfo GetParameter(int id)
		{
			// Unlike TryGetParameter below, which returns the reader's null, this throws
			// ParameterNotFound when no parameter matches.
			return ExtendedParametersReader.TryGetParameter(this, id) ?? throw Fault.Build(FaultType.ParameterNotFound);
		}

		public override ParameterInfo GetParameter(Guid guid)
		{
			return ExtendedParametersReader.TryGetParameter(this, guid) ?? throw Fault.Build(FaultType.ParameterNotFound);
		}

		public override ParameterInfo TryGetParameter(Guid guid)
		{
			return ExtendedParametersReader.TryGetParameter(this, guid);
		}

		public override ParameterInfo TryGetParameter(int id)
		{
			return ExtendedParametersReader.TryGetParameter(this, id);
		}

		public override ParameterInfoCollection GetParameters()
		{
			return ExtendedParametersReader.GetParameters(this);
		}

		public override ParameterInfoCollection GetParameters(IEnumerable<int> ids)
		{
			return ExtendedParametersReader.GetParameters(this, ids);
		}

		public override ParameterInfoCollection GetParameters(IEnumerable<Guid> guids)
		{
			return ExtendedParametersReader.GetParameters(this, guids);
		}

		/// <summary>
		/// With no import context and no existing parameter, the cache lookup by guid alone decides
		/// between insert and update.
		/// </summary>
		public override int SaveParameterInfo(
			ParameterInfo info)
		{
			return SaveParameterInfo(info, null!, null!);
		}

		public int SaveParameterInfo(
			ParameterInfo parameterInfo,
			ImportContext importContext,
			ExtendedParameterInfo existingParameter)
		{
			return SaveParameterInfo(parameterInfo, importContext, existingParameter, null!);
		}

		/// <summary>
		/// The parameter's own Key.Id is returned, and it is filled in while saving. On the
		/// alias-update path it comes back from the early return, before reference links, view
		/// rebuilding, logging and import registration run.
		/// </summary>
		public int SaveParameterInfo(
			ParameterInfo parameterInfo,
			ImportContext importContext,
			ExtendedParameterInfo? existingParameter,
			ExtendedParameterReferenceLink[] detachedReferenceLinks)
		{
			// Both checks run before the cast below, so a non-extended or deleted parameter fails
			// with a fault rather than an InvalidCastException.
			ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(parameterInfo);

			var extendedParameterInfo = (ExtendedParameterInfo)parameterInfo;
			ParameterInfoValidator.FixErrors(extendedParameterInfo);
			// Guids must exist before the cache lookup by guid. A parameter arriving with
			// Guid.Empty gets a fresh guid, misses the cache and is therefore saved as new.
			CreateParameterNewGuids(extendedParameterInfo);
			var parameterGroups = new ParameterGroupsGateway(this);
			// Access is checked before any database session opens. The result is null when GroupId
			// is 0, which later skips the structure log.
			var parameterGroup = GetParameterGroupWithAccessCheck(parameterGroups, extendedParameterInfo);

			// A supplied existingParameter takes priority over the cache; attach and detach pass
			// the unmodified original here.
			var cachedExtendedParameterInfo = existingParameter
				?? ParameterInfoCache.Find(extendedParameterInfo.Key.Guid) as ExtendedParameterInfo;

			// The parameter is inserted if nothing is cached for its guid, its key is empty, or
			// the database reports no type for the key; otherwise it is updated against the cached
			// copy.
			var saveNewParameter = cachedExtendedParameterInfo == null
				|| extendedParameterInfo.Key.IsEmpty
				|| GetParameterInfoType(extendedParameterInfo.Key) == ParameterInfoType.None;

			using (var databaseSession = new DatabaseSession(Database))
			{
				var parameterAliasesGateway = new ExtendedParameterAliasesGateway(this);

				// This first pass resolves Key.Id and the alias keys from the cache and database
				// before either branch writes anything.
				FillParameterKeys(parameterAliasesGateway, parameterGroups, extendedParameterInfo);
				// An existing aliased parameter only has its alias row updated and its cache
				// entries refreshed, then returns early.
				if (extendedParameterInfo is AliasedParameterInfo aliasedParameterInfo
					&& !saveNewParameter)
				{
					parameterAliasesGateway.UpdateAliasedParameter(
						aliasedParameterInfo,
						cachedExtendedParameterInfo as AliasedParameterInfo);
					ParameterInfoCache.Add(extendedParameterInfo);
					ParameterInfoCache.AddToCachedParameterGroup(aliasedParameterInfo);
					return aliasedParameterInfo.Key.Id;
				}

				if (saveNewParameter)
				{
					ExtendedParametersWriter.InsertParameterInfo(this, extendedParameterInfo);
					ParameterInfoCache.AddToCachedParameterGroup(extendedParameterInfo);
					// Keys are resolved again after the insert: Key.Id is read from the cache by
					// guid a second time, and each alias's ParameterKey is rebuilt from the
					// updated key.
					FillParameterKeys(parameterAliasesGateway, parameterGroups, extendedParameterInfo);
					SaveParameterListValues(extendedParameterInfo, saveNewParameter, importContext);
					// Only new parameters get an automatic link to their GroupId here; the same
					// helper skips parameters that are already linked to a group.
					CreateAttachmentToGroup(parameterAliasesGateway, parameterGroups, parameterGroup, extendedParameterInfo);
					parameterAliasesGateway.SaveParameterNewAliases(extendedParameterInfo, addToCachedParameterGroup: false);
					// This throws if the just-inserted parameter cannot be found in the cache
					// under its new id.
					BindAliasesToCachedExtendedParameter(extendedParameterInfo);
				}
				else if (cachedExtendedParameterInfo != null)
				{
					// The cached copy is passed as the previous state the update compares against.
					ExtendedParametersWriter.UpdateParameterInfo(
						this,
						extendedParameterInfo,
						cachedExtendedParameterInfo);
					ParameterInfoCache.AddToCachedParameterGroup(extendedParameterInfo);
					SaveParameterListValues(extendedParameterInfo, saveNewParameter, importContext);
					// An update adds the new aliases to the cached groups, while an insert above passes
					// false.
					parameterAliasesGateway.SaveParameterNewAliases(extendedParameterInfo, addToCachedParameterGroup: true);
					parameterAliasesGateway.UpdateParameterAliases(extendedParameterInfo);
					ParameterInfoCache.Add(extendedParameterInfo);
				}

				// Reference links are saved on both the insert and the update path. The detached
				// links come from DetachExtendedParameterFromGroup, or null from the shorter
				// overloads.
				LinkedReferencesWriter.SaveReferenceLinks(this, extendedParameterInfo, cachedExtendedParameterInfo, detachedReferenceLinks);
				RebuildParameterGroupViews(parameterAliasesGateway, extendedParameterInfo);
				// This is a no-op after inserting a parameter that was never cached.
				UpdateCachedExtendedParameterAliases(cachedExtendedParameterInfo, extendedParameterInfo);
			}

			if (parameterGroup != null)
				WriteStructureLogEventSaveReferenceParameter(this, parameterGroup, extendedParameterInfo, cachedExtendedParameterInfo);

			// This runs last so the cache already holds the saved parameter when it is reloaded
			// for registration.
			RegisterParameterInImportContext(extendedParameterInfo, importContext);

			return extendedParameterInfo.Key.Id;
		}

		/// <summary>
		/// The saved object's Aliases list is assigned to the cached entry, so both objects then
		/// refer to the same list instance.
		/// </summary>
		private static void BindAliasesToCachedExtendedParameter(ExtendedParameterInfo extendedParameterInfo)
		{
			var cachedExtendedParameterInfo = ParameterInfoCache.Find(extendedParameterInfo.Key.Id) as ExtendedParameterInfo
				?? throw new InvalidOperationException("cachedExtendedParameterInfo");
			var aliases = extendedParameterInfo.Aliases ?? throw new InvalidOperationException("aliases");
			cachedExtendedParameterInfo.Aliases = aliases;
		}

		/// <summary>
		/// Aliases are merged by Key.Id. With cached ids {5, 7} and saved ids {7, 9}, only the
		/// alias with id 9 is appended. The id set is built once before the loop, so new aliases
		/// are not checked against each other.
		/// </summary>
		private static void UpdateCachedExtendedParameterAliases(
			ExtendedParameterInfo? cachedExtendedParameterInfo,
			ExtendedParameterInfo extendedParameterInfo)
		{
			if (cachedExtendedParameterInfo == null)
				return;

			var cachedAliases = cachedExtendedParameterInfo.Aliases;
			var existingIds = cachedAliases.Select(x => x.Key.Id).ToHashSet();
			foreach (var alias in extendedParameterInfo.Aliases)
			{
				if (!existingIds.Contains(alias.Key.Id))
					cachedAliases.Add(alias);
			}
		}

		/// <summary>
		/// Every alias's ParameterKey is rebuilt from the parameter key, even for aliases whose own
		/// key was already set. For a new parameter, Key.Id may still be 0 at this point.
		/// </summary>
		private static void CreateParameterNewGuids(ExtendedParameterInfo extParameterInfo)
		{
			if (extParameterInfo.Key.Guid == Guid.Empty)
				extParameterInfo.Key.Guid = Guid.NewGuid();

			if (extParameterInfo.Aliases.IsNullOrEmpty())
				return;

			extParameterInfo.Aliases.ForEach(x =>
			{
				if (x.Key.IsEmpty)
					x.Key.Guid = Guid.NewGuid();

				x.ParameterKey = new GuidKey(extParameterInfo.Key);
			});
		}

		/// <summary>
		/// This throws ParameterGroupNotFound if a non-zero GroupId does not resolve, and the
		/// access check throws if the caller may not change the group's reference structure.
		/// </summary>
		private static ParameterGroup? GetParameterGroupWithAccessCheck(
			ParameterGroupsGateway parameterGroupsGateway,
			ExtendedParameterInfo extParameterInfo)
		{
			if (extParameterInfo.GroupId != 0)
			{
				var parameterGroup = parameterGroupsGateway.GetParameterGroup(extParameterInfo.GroupId, true, true)
					?? throw Fault.Build(FaultType.ParameterGroupNotFound);

				parameterGroupsGateway.CheckSaveParameterGroupAccess(parameterGroup, AccessCommandId.ReferenceChangeStructure);

				return parameterGroup;
			}

			return null;
		}

		private void CreateAttachmentToGroup(
			ExtendedParameterAliasesGateway aliasesGateway,
			ParameterGroupsGateway parameterGroupsGateway,
			ParameterGroup? parameterGroup,
			ExtendedParameterInfo extParameterInfo)
		{
			// Nothing is attached when the parameter already has a group link or has no GroupId.
			if (extParameterInfo.IsLinkedToAnyGroup || extParameterInfo.GroupId == 0)
				return;

			var classId = 0;

			// The class id stays 0 unless the group supports classes and the parameter has
			// aliases. In that case it is taken from the first alias with a non-empty Alias
			// string, and First throws if none has one.
			if (parameterGroup != null && parameterGroup.SupportsClasses && extParameterInfo.HasAnyAlias)
			{
				classId = extParameterInfo.Aliases
					.First(referenceLink => !string.IsNullOrEmpty(referenceLink.Alias)).ClassId;
			}

			extParameterInfo.AttachToGroup(extParameterInfo.GroupId, classId, string.Empty);
			// Keys are filled again so the new group link gets its group and class ids resolved.
			FillParameterKeys(aliasesGateway, parameterGroupsGateway, extParameterInfo);
		}

		private void SaveParameterListValues(
			ExtendedParameterInfo extParameterInfo,
			bool saveNewParameter,
			ImportContext importContext)
		{
			// A parameter with no list type has its stored values deleted on update; a new one has
			// nothing to delete.
			if (extParameterInfo.ListType == ParameterValueListType.None)
			{
				if (!saveNewParameter)
				{
					ListValuesGateway.DeleteListValues(extParameterInfo.Key.Id);
				}

				return;
			}

			// A null ListValues collection leaves stored values untouched. During import only the
			// updated values are passed on, together with the import context.
			if (extParameterInfo.ListValues != null)
			{
				if (importContext == null)
				{
					SaveListValues(extParameterInfo, extParameterInfo.ListValues);
				}
				else
				{
					SaveListValues(extParameterInfo, extParameterInfo.ListValues.GetUpdatedValues(), importContext);
				}
			}
		}

		private void FillParameterKeys(
			ExtendedParameterAliasesGateway aliasesGateway,
			ParameterGroupsGateway parameterGroups,
			ExtendedParameterInfo parameterInfo)
		{
			// Key.Id is always replaced with the cached id for the guid, and becomes 0 when
			// nothing is cached, even if the caller supplied an id.
			if (parameterInfo.Key.Guid != default(Guid))
			{
				var cachedParameterInfo = ParameterInfoCache.Find(parameterInfo.Key.Guid) as ExtendedParameterInfo;
				parameterInfo.Key.Id = cachedParameterInfo?.Key.Id ?? 0;
			}

			// Parameters with no aliases and no group links need no further key resolution, so the
			// database read below is skipped.
			if (!parameterInfo.HasAnyAlias && !parameterInfo.IsLinkedToAnyGroup)
				return;

			var classesGateway = new ClassesGateway(aliasesGateway);
			// Existing alias ids are read once per call, keyed by alias guid, for use by
			// fillAliasesKeys.
			var parameterAliasesIds = ParametersAliasesReader.ReadParameterReferenceLinkIds(
				Database,
				parameterInfo.Key.Guid,
				null,
				null);

			void fillParameterKeys(ExtendedParameterReferenceLink referenceLink)
			{
				referenceLink.ParameterKey = new GuidKey(parameterInfo.Key);
			}

			void fillGroupKeys(ExtendedParameterReferenceLink referenceLink)
			{
				// A link must carry a group id or guid; otherwise the save stops with the
				// parameter's caption in the message.
				if (referenceLink.GroupKey.IsEmpty)
					throw new InvalidOperationException($"'{parameterInfo.Caption}' reference link {nameof(referenceLink.GroupKey)} is empty");

				// When a guid is present, the id is looked up from it, and a group that is not
				// found yields 0. The id-to-guid lookup below runs only when the guid is unset.
				if (referenceLink.GroupKey.Guid != default)
					referenceLink.GroupKey.Id = parameterGroups.GetParameterGroup(referenceLink.GroupKey.Guid, true)?.Key?.Id ?? 0;

				if (referenceLink.GroupKey.Guid == default)
					referenceLink.GroupKey.Guid = parameterGroups.GetParameterGroup(referenceLink.GroupKey.Id, true)?.Key?.Guid ?? Guid.Empty;
			}

			void fillClassesKeys(ExtendedParameterReferenceLink referenceLink)
			{
				if (referenceLink.ClassKey.IsEmpty)
					return;

				// The same guid-first rule applies to class keys, and an empty class key is left
				// as it is.
				if (referenceLink.ClassKey.Guid != default)
				{
					var classesKeys = classesGateway.GetClassesKeys([referenceLink.ClassKey.Guid]);
					referenceLink.ClassKey.Id = classesKeys.FirstOrDefault()?.Id ?? 0;
				}

				if (referenceLink.ClassKey.Guid == default)
				{
					var classesKeys = classesGateway.GetClassesKeys([referenceLink.ClassKey.Id]);
					referenceLink.ClassKey.Guid = classesKeys.FirstOrDefault()?.Guid ?? Guid.Empty;
				}
			}

			void fillAliasesKeys(ExtendedParameterReferenceLink referenceLink)
			{
				// An alias with no stored row gets id 0, which marks it as new to the alias
				// writes.
				referenceLink.Key.Id = parameterAliasesIds.TryGetValue(referenceLink.Key.Guid, out var aliasKeyId) ? aliasKeyId : 0;
			}

			parameterInfo.Aliases.ForEach(referenceLink =>
			{
				fillParameterKeys(referenceLink);
				fillGroupKeys(referenceLink);
				fillClassesKeys(referenceLink);
				fillAliasesKeys(referenceLink);
			});

			// Links whose group could not be resolved are dropped. For example, a link carrying
			// the guid of a missing group got id 0 above and is removed here.
			parameterInfo.Aliases.RemoveAll(referenceLink => referenceLink.GroupKey.Id == 0);
		}

		private void RegisterParameterInImportContext(
			ExtendedParameterInfo extParameterInfo,
			ImportContext importContext)
		{
			// Import registration is skipped without a context or when no id was assigned.
			if (importContext != null && extParameterInfo.Key.Id != 0)
			{
				// The cache entry is removed and then looked up again by guid. The registered keys
				// come from that fresh lookup, and the call throws if nothing is found.
				ParameterInfoCache.Remove(new[] { extParameterInfo.Key.Id });
				var extParameterInfoCopy = ParameterInfoCache.Find(extParameterInfo.Key.Guid) as ExtendedParameterInfo
					?? throw new InvalidOperationException(nameof(ExtendedParameterInfo));

				importContext.RegisterNewImportedObject(
					new GuidKey(extParameterInfoCopy.Key.Id, extParameterInfoCopy.Key.Guid), ImportedObjectType.ExtendedParameter);

				if (extParameterInfoCopy.Aliases.Count != 0)
				{
					foreach (var alias in extParameterInfoCopy.Aliases)
					{
						// Each alias is registered under the same ImportedObjectType as its
						// parameter.
						importContext.RegisterNewImportedObject(new GuidKey(alias.Key.Id, alias.Key.Guid), ImportedObjectType.ExtendedParameter);
					}
				}
			}
		}

		private static void RebuildParameterGroupViews(
			ExtendedParameterAliasesGateway aliasesGateway,
			ExtendedParameterInfo parameterInfo)
		{
			var batches = ParameterAliasesOptimizeQueries.BuildOptimizeViewsBatches(aliasesGateway, parameterInfo);
			batches.Execute(false);
		}

		/// <summary>
		/// Looking the parameter up by id throws ParameterNotFound for an unknown id. This overload
		/// passes true to the list-values gateway, while the overload below, used by the save
		/// pipeline, passes false.
		/// </summary>
		public override void SaveListValues(int parameterId, ParameterListValueCollection values)
		{
			var parameter = GetParameter(parameterId);
			ListValuesGateway.SaveListValues(parameter, values, true);
		}

		public void SaveListValues(
			ExtendedParameterInfo parameter,
			ParameterListValueCollection values)
		{
			ListValuesGateway.SaveListValues(parameter, values, false);
		}

		public void SaveListValues(
			ExtendedParameterInfo parameter,
			IEnumerable<UpdatedParameterListValue> values,
			IImportContext importContext)
		{
			ListValuesGateway.SaveListValues(parameter, values, importContext);
		}

		public override void DeleteParameterInfo(int id)
		{
			var parameterInfo = GetParameter(id) ?? throw Fault.Build(FaultType.ParameterNotFound);
			ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

			var extParameterInfo = (ExtendedParameterInfo)parameterInfo;
			// The groups come from the aliases and are de-duplicated: aliases in groups 3, 3 and 8
			// give {3, 8}. A parameter without aliases falls back to its own GroupId.
			var aliasGroupIds = extParameterInfo.Aliases.Select(x => x.GroupId).ToHashSet();

			if (aliasGroupIds.Count == 0)
				aliasGroupIds = new HashSet<int> { extParameterInfo.GroupId };

			DeleteParameterInfoCore(extParameterInfo, aliasGroupIds);
		}

		private void DeleteParameterInfoCore(
			ExtendedParameterInfo parameterInfo,
			HashSet<int> aliasGroupIds)
		{
			var parameterGroups = new ParameterGroupsGateway(this);
			var referenceParameterGroups = new List<ParameterGroup>(parameterInfo.Aliases.Count);
			foreach (var parameterGroupId in aliasGroupIds)
			{
				// A non-virtual parameter linked to some groups cannot be deleted through a group
				// it is not linked to.
				if (parameterInfo.IsVirtual == false && parameterInfo.IsLinkedToAnyGroup
					&& !parameterInfo.IsLinkedToGroup(parameterGroupId))
				{
					throw Fault.Build(FaultType.DeleteReferenceParameterToTableParameterNotSupported);
				}

				// Group id 0 is skipped, so it adds no access check and no group whose cache is
				// cleared. Every other group is resolved and access-checked before the session
				// opens.
				if (parameterGroupId != 0)
				{
					var parameterGroup = parameterGroups.GetParameterGroup(parameterGroupId, true)
						?? throw Fault.Build(FaultType.ParameterGroupNotFound);
					parameterGroups.CheckSaveParameterGroupAccess(parameterGroup, AccessCommandId.ReferenceChangeStructure);
					referenceParameterGroups.Add(parameterGroup);
				}
			}

			using (var databaseSession = new DatabaseSession(Database))
			{
				// A virtual aliased parameter loses only its alias and returns, skipping the
				// writer, cache invalidation and logging. A virtual parameter that is not aliased
				// falls through to a full delete.
				if (parameterInfo.IsVirtual)
				{
					var parameterAlias = parameterInfo as AliasedParameterInfo;
					if (parameterAlias != null)
					{
						var aliasesGateway = new ExtendedParameterAliasesGateway(this);
						aliasesGateway.DeleteParameterAlias(parameterAlias, false);
						return;
					}
				}

				ExtendedParametersWriter.DeleteParameterInfo(this, referenceParameterGroups, parameterInfo);

				foreach (var parameterGroup in referenceParameterGroups)
				{
					// Each affected group's cache entry is dropped, so its parameter list is no
					// longer served from the cache after the delete.
					ParameterGroupCache.Remove(parameterGroup.Key.Id);

					if (StructureLogContext.EnableStructureLog)
						new StructureLogWriteGateway(this).WriteEventDeleteReferenceParameter(parameterGroup, parameterInfo);
				}
			}
		}

		public override ParameterInfoType GetParameterInfoType(int id)
		{
			return ParameterInfoTypeHelper.GetParameterInfoType(Database, id);
		}

		public override ParameterInfoType GetParameterInfoType(GuidKey key)
		{
			return ParameterInfoTypeHelper.GetParameterInfoType(this, key);
		}

		/// <summary>
		/// The parameter and group ids must be non-zero. Attaching to a group and class the
		/// parameter is already linked to returns the parameter unchanged, without an access check
		/// or a save.
		/// </summary>
		ExtendedParameterInfo IExtendedParametersGateway.AttachExtendedParameterToGroup(int parameterId, int parameterGroupId, int classId)
		{
			if (parameterId == 0)
				throw new InvalidOperationException("parameterId = 0");

			if (parameterGroupId == 0)
				throw new InvalidOperationException("parameterGroupId = 0");

			var parameterInfo = ((IExtendedParametersGateway)this).GetExtendedParameterInfo(parameterId);
			if (parameterInfo.IsVirtual)
				throw Fault.Build(FaultType.CannotAttachOrDetachReferenceLinkForExtendedParameterAlias);

			if (parameterInfo.IsLinkedToGroupClass(parameterGroupId, classId))
				return parameterInfo;

			CheckParameterGroupAccess(parameterGroupId, AccessCommandId.ReferenceChangeStructure);
			// Changes are made on a clone so that the untouched original can serve as the existing
			// parameter when the clone is saved.
			var parameterInfoCopy = parameterInfo.Clone() as ExtendedParameterInfo ?? throw new InvalidOperationException(nameof(ExtendedParameterInfo));
			var referenceLink = parameterInfoCopy.GetLinkedGroupClass(parameterGroupId, classId);

			if (referenceLink == null)
			{
				referenceLink = parameterInfoCopy.AttachToGroup(parameterGroupId, classId, string.Empty);
				if (referenceLink == null)
					throw Fault.Build(FaultType.CannotAttachOrDetachReferenceLinkForExtendedParameterAlias);
			}
			else
				referenceLink.ClassKey = new GuidKey(classId);

			// The group's cache entry is removed after saving, and the cached parameter is
			// returned; that result can be null if the cache no longer holds it.
			SaveParameterInfo(parameterInfoCopy, null!, parameterInfo);
			ParameterGroupCache.Remove(parameterGroupId);
			return ParameterInfoCache.Find(parameterId) as ExtendedParameterInfo;
		}

		bool IExtendedParametersGateway.DetachExtendedParameterFromGroup(int parameterId, int groupId, int classId)
		{
			ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId);
			ArgumentsValidator.ThrowIfGroupIdIsZero(groupId);

			// Unlike attaching, access is checked before the parameter is loaded.
			CheckParameterGroupAccess(groupId, AccessCommandId.ReferenceChangeStructure);
			ExtendedParameterInfo parameterInfo = ((IExtendedParametersGateway)this).GetExtendedParameterInfo(parameterId);
			if (parameterInfo.IsVirtual)
				throw Fault.Build(FaultType.CannotDetachReferenceLinkFromVirtualExtendedParameter);

			var parameterInfoCopy = (parameterInfo.Clone() as ExtendedParameterInfo)
				?? throw new InvalidOperationException(nameof(ExtendedParameterInfo));
			var detachedAliases = parameterInfoCopy.DetachFromGroup(groupId, classId);

			// If no link matched the group and class, the call fails instead of saving.
			if (detachedAliases.Length == 0)
				throw Fault.Build(FaultType.CannotDetachReferenceLinkFromVirtualExtendedParameter);

			// The detached links go to the reference-link writer. The parameter's cache entry is
			// then removed, so the final lookup reports whether the parameter can be found and is
			// extended.
			SaveParameterInfo(parameterInfoCopy, null!, parameterInfo, detachedAliases);
			ParameterInfoCache.Remove(new[] { parameterId });
			ParameterGroupCache.Remove(groupId);

			return ParameterInfoCache.Find(parameterId) is ExtendedParameterInfo;
		}

		private void CheckParameterGroupAccess(int parameterGroupId, AccessCommandId accessCommandId)
		{
			var parameterGroups = new ParameterGroupsGateway(this);
			// Both flags passed here are false, while the save path passes true, and the result
			// goes to the access check without a null check.
			var parameterGroup = parameterGroups.GetParameterGroup(parameterGroupId, false, false);
			parameterGroups.CheckSaveParameterGroupAccess(parameterGroup, accessCommandId);
		}

		ExtendedParameterInfo? IExtendedParametersGateway.GetExtendedParameterInfo(int parameterId)
		{
			// GetParameter throws for an unknown id, so null here means the parameter exists but
			// is not an extended parameter.
			return GetParameter(parameterId) as ExtendedParameterInfo;
		}

		AliasedParameterInfo? IExtendedParametersGateway.GetAliasedParameterInfo(int aliasedParameterId)
		{
			return ExtendedParameterAliasesGateway.GetAliasedParameterInfo(aliasedParameterId);
		}

		ParameterInfoCollection IExtendedParametersGateway.GetExtendedParametersInfo(IEnumerable<int> parameterIds)
		{
			// A null or empty id list returns an empty collection without calling the reader.
			if (parameterIds.IsNullOrEmpty())
				return new ParameterInfoCollection();

			return GetParameters(parameterIds);
		}

		List<ExtendedParameterReferenceLink> IExtendedParametersGateway.ReadExtendedParametersAliases()
		{
			// Aliases are read from the aliases table through Database, not from the cache.
			return ParametersAliasesReader.ReadParametersAliasesTable(Database);
		}

		ParameterInfoCollection IExtendedParametersGateway.GetExtendedParameters()
		{
			return ParameterInfoCache.GetExtendedParameters();
		}

		ParameterInfoCollection IExtendedParametersGateway.ReadExtendedParameters()
		{
			return ParameterInfoCache.ReadExtendedParameters();
		}

	}
}
