/*
 * Holds the settings and state for working out which reference objects have children. After
 * construction, BuildHasChildrenSelect, LoadReferenceChildsCache and FillHasChildrenColumn are
 * meant to run in that order; each does nothing if the step before it produced nothing. Dispose
 * releases the cache and, if one was created, the database clone.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public class ReferenceChildObjectsInfo : IDisposable
	{
		#region Fields
		/// <summary>
		/// Lazy, so the database is cloned only when DatabaseClone is first read.
		/// </summary>
		private Lazy<DatabaseGateway> _databaseClone;
		#endregion

		public ReferenceChildObjectsInfo(DatabaseGateway database, ParameterGroupsGateway parameterGroups, int clientViewId, int groupId, bool hasChildrenCheck, int maxLifeTimeSeconds, ReferenceLoadSettings loadSettings)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(parameterGroups);
			ArgumentsValidator.ThrowIfGroupIdIsZero(groupId);

			Database = database;
			ParameterGroups = parameterGroups;
			ClientViewId = clientViewId;
			GroupId = groupId;
			HasChildrenCheck = hasChildrenCheck;
			MaxLifeTimeSeconds = maxLifeTimeSeconds;
			LoadSettings = loadSettings;

			// The group must resolve; otherwise construction fails before any child check is
			// configured.
			var group = parameterGroups.GetParameterGroup(groupId, false, false, true)
				?? throw new InvalidOperationException(nameof(parameterGroups.GetParameterGroup));
			var isNotHierarchy = group.HierarchyType == ParameterGroupHierarchyType.None;

			// Without load settings, deleted objects are treated as not loaded.
			DeletedLoadSettings = (LoadSettings != null) ? LoadSettings.LoadDeleted : DeletedLoadSettings.NotLoad;

			// The child check is turned off for non-hierarchical groups, for deleted-only loading,
			// and when the reference cache is disabled for the group, so the later steps do
			// nothing.
			if (isNotHierarchy || DeletedLoadSettings == DeletedLoadSettings.DeletedOnly || ChildObjectsCache.IsReferenceCacheDisabled(GroupId))
				HasChildrenCheck = false;

			_databaseClone = new Lazy<DatabaseGateway>(() => Database.Clone());
		}

		public virtual DatabaseGateway Database { get; }

		public virtual DatabaseGateway DatabaseClone => _databaseClone.Value;

		public virtual ParameterGroupsGateway ParameterGroups { get; }

		public int ClientViewId { get; }

		public int GroupId { get; }

		public int MaxLifeTimeSeconds { get; }

		public bool HasChildrenCheck { get; }

		public ReferenceLoadSettings LoadSettings { get; }

		public DeletedLoadSettings DeletedLoadSettings { get; }

		internal ClientReferenceChildsCache ReferenceChildsCache { get; private set; }

		internal SelectQueryBuilder HasChildrenSelect { get; set; }

		public void BuildHasChildrenSelect(ParameterGroup parameterGroup)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

			// The select is built only for groups that support classes; otherwise it is reset to
			// null, which also turns off LoadReferenceChildsCache.
			HasChildrenSelect = HasChildrenCheck && parameterGroup.SupportsClasses
				? ChildObjectsCacheQueryBuilder.BuildHasChildsQuery(this, parameterGroup)
				: null;
		}

		public void LoadReferenceChildsCache()
		{
			if (HasChildrenCheck && GroupId != 0 && HasChildrenSelect != null)
			{
				ReferenceChildsCache = ChildObjectsCacheReader.ReadChildObjectsInfoCache(this, false);
			}
		}

		public void FillHasChildrenColumn(DynamicDataSet result)
		{
			if (HasChildrenCheck && ReferenceChildsCache != null)
			{
				ChildObjectsCacheHelper.FillDataSet(ReferenceChildsCache, result);
			}
		}

		private void ReleaseDatabaseClone()
		{
			// Checks IsValueCreated, so disposing never creates a clone only to dispose it.
			if (_databaseClone.IsValueCreated)
			{
				_databaseClone.Value.Dispose();
			}
		}

		public void Dispose()
		{
			// After Dispose the cache is null, so FillHasChildrenColumn no longer writes anything.
			ReferenceChildsCache?.Dispose();
			ReferenceChildsCache = null;
			HasChildrenSelect = null;
			ReleaseDatabaseClone();
			GC.SuppressFinalize(this);
		}
	}
}
