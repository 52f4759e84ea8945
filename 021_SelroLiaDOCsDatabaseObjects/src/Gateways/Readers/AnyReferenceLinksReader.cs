/*
 * Builds the select for the objects of one slave group that are reached from a master id through a
 * cross-link of a given link group. BuildSelectQuery resets the reader's data set and aliases,
 * applies any revision terms for the group and lets the digital-structure initializer add its
 * legacy queries. It then fills the query in OnBuildSelectQuery and wraps it with
 * BuildResultQuery. OnBuildSelectQuery adds the reference data columns, access and state terms,
 * three cross-link columns and the cross-link join, and stores a new ReferenceLoadInfo that
 * callers read through LoadInfo after a build.
 */
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Export;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public class AnyReferenceLinksReader : ListReader
	{
		/// <summary>
		/// Alias of the cross-links join, built from the link group id, so link group 17 gives
		/// "crl17"; the added columns and all join terms use it.
		/// </summary>
		private readonly string _crosslinksJoinAlias;

		private readonly int _linkGroupId;
		private readonly int _masterGroupId;

		private readonly ReferenceGateway _referenceGateway;
		private readonly DataLoadSettings _loadSettings;

		private ReferenceLoadInfo _loadInfo;
		internal ReferenceLoadInfo LoadInfo => _loadInfo;

		protected internal override bool SupportsRevisionSelection => true;

		/// <summary>
		/// Reads the objects of slave group <paramref name="groupId"/> linked to master object
		/// <paramref name="masterRecordId"/> through the any-reference link <paramref name="linkGroupId"/>.
		/// </summary>
		public AnyReferenceLinksReader(int groupId, int linkGroupId, int masterRecordId, DataLoadSettings loadSettings,
			SessionContext sessionContext, ReferenceGateway referenceGateway)
			: base(groupId, new ObjectLoadSettings
			{
				Filter = new LoadSettingsFilter(),
				LoadDeleted = loadSettings.Deleted,
				States = loadSettings.States,
				CatalogFolders = loadSettings.CatalogFolders
			}, sessionContext)
		{
			_linkGroupId = linkGroupId;
			// Used as the MasterID value that every cross-link join matches.
			_masterGroupId = masterRecordId;
			_loadSettings = loadSettings;
			_referenceGateway = referenceGateway;
			_crosslinksJoinAlias = "crl" + linkGroupId;
		}

		public SelectQueryBuilder BuildQuery()
		{
			return BuildSelectQuery();
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			// Cleared on every build so that calling BuildQuery again does not keep data set
			// entries or aliases from an earlier query.
			DataSet.Clear();
			Aliases.Clear();

			var mainGroup = GetMainGroup();

			var query = CreateQuery(mainGroup, out var mainGroupAlias);

			// When the load settings hold revision terms for this group, they take the place of
			// the plain filter terms. Those are nulled so that only the revision term group
			// filters the rows.
			if (_loadSettings.AllSelectRevisionsTerms?.TryGetValue(GroupIdCore, out var revisionsTerms) == true)
			{
				Settings.Filter.SelectRevisionsTermGroup = revisionsTerms;
				Settings.Filter.Terms = null;
			}

			NonRecursiveQueryInitializersFactory.GetDigitalStructureInitializer(this, mainGroup)
				.BuildLegacyQueries(query);


			OnBuildSelectQuery(query, mainGroup, new ParameterGroupCollection { mainGroup }, mainGroupAlias);

			return BuildResultQuery(query, mainGroup, mainGroupAlias);
		}

		private void OnBuildSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, string mainGroupAlias)
		{
			// Recreated on every build, so LoadInfo describes only the most recent query.
			_loadInfo = new ReferenceLoadInfo();

			var loadParameters = new LoadParameters();
			loadParameters.Groups.Add(GroupIdCore);

			query.EncryptionSupported = _referenceGateway.EncryptionSupported;

			ReferenceDataQueryBuilder.AddGetReferenceDataQueryParameters(_referenceGateway, mainGroup, null, loadParameters,
				_loadSettings.SkipBinaryData, _loadInfo, groups, query);

			// Each row carries the client views that added and deleted the link and the link's
			// context, under aliases made from the join alias.
			query.AddField(_crosslinksJoinAlias, Fields.CrossLinks.AddedClientViewID, DatabaseEntityNameCreator.Alias(_crosslinksJoinAlias, Fields.CrossLinks.AddedClientViewID));
			query.AddField(_crosslinksJoinAlias, Fields.CrossLinks.DeletedClientViewID, DatabaseEntityNameCreator.Alias(_crosslinksJoinAlias, Fields.CrossLinks.DeletedClientViewID));
			query.AddField(_crosslinksJoinAlias, Fields.CrossLinks.Context, DatabaseEntityNameCreator.Alias(_crosslinksJoinAlias, Fields.CrossLinks.Context));

			_referenceGateway.AddAdditionalTerms(
				mainGroup, _referenceGateway.Alias(mainGroup), query, query.Where, mainGroup.SupportsDesktop,
				SelroLia.DOCs.DatabaseObjects.AccessRightsMode.Enabled, _loadSettings.Deleted, _loadSettings.States);

			var digitalStructureName = GetDigitalStructureName(GroupIdCore);

			string digitalStructureAlias = null;

			if (!string.IsNullOrEmpty(digitalStructureName))
			{
				// Only the first recursive member of the digital-structure CTE gets the cross-link
				// join. It is given no digital-structure alias, so there SlaveID is matched to the
				// main group's object id.
				var recursiveUnions = GetDigitalStructureCteQuery(GroupIdCore).RecursiveUnion;

				if (!recursiveUnions.IsNullOrEmpty())
				{
					digitalStructureAlias = AliasBuilder.BuildForDigitalStructure(mainGroup);

					var recursiveSubQueryDigitalStructure = recursiveUnions.ElementAt(0) as SelectQueryBuilder;

					AddCrosslinksJoin(recursiveSubQueryDigitalStructure, mainGroup, mainGroupAlias);

					CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(query, mainGroup, mainGroupAlias, null,
						digitalStructureName, digitalStructureAlias, Field(SystemFields.ObjectId), "Ref_s_ObjectID", false, false);
				}
			}			

			// When the hierarchy join was made, the main query matches SlaveID to the
			// Ref_s_ContainerID column of the digital-structure alias instead of to the main
			// object id.
			AddCrosslinksJoin(query, mainGroup, mainGroupAlias, digitalStructureAlias);            

			query.AddOrder(_referenceGateway.Field(mainGroup, SystemFields.ObjectId), SortOrder.Ascending);
		}

		private void AddCrosslinksJoin(SelectQueryBuilder query, ParameterGroup mainGroup, string mainGroupAlias, string digitalStructureAlias = null)
		{
			var crosslinksJoin = 
				query.AddJoin(SystemTables.CrossLinks, _crosslinksJoinAlias, JoinType.LeftOuter);

			crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, Fields.CrossLinks.LinkID, OperationType.Equal, _linkGroupId);
			crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, Fields.CrossLinks.SlaveGroupID, OperationType.Equal, GroupIdCore);

			crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, Fields.CrossLinks.MasterID, OperationType.Equal, _masterGroupId);

			if (!digitalStructureAlias.IsNullOrEmpty())
			{
				crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, 
					Fields.CrossLinks.SlaveID, OperationType.Equal, digitalStructureAlias, "Ref_s_ContainerID");
			}
			else
			{
				crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, Fields.CrossLinks.SlaveID, OperationType.Equal, mainGroupAlias, SystemFields.ObjectId);
			}

			crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);

			crosslinksJoin.On.AddOneOfTerm(_crosslinksJoinAlias, Fields.CrossLinks.AddedClientViewID, new[] { 0, _referenceGateway.ClientViewId });

			// Links deleted in the current client view are hidden only when deleted objects are
			// not to be loaded.
			if (_loadSettings.Deleted == DeletedLoadSettings.NotLoad)
				crosslinksJoin.On.AddTerm(_crosslinksJoinAlias, Fields.CrossLinks.DeletedClientViewID, OperationType.NotEqual, _referenceGateway.ClientViewId);
		}
	}
}
