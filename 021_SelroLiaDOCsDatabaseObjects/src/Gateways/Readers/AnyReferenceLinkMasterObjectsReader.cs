/*
 * Lists objects of a group that are masters of one given slave object through one given link. It
 * extends the ListReader select query with an inner join on CrossLinks, filtered by the
 * constructor's link and slave ids and by change and client view columns.
 */
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.ChangingData;
using System.Linq.Expressions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public class AnyReferenceLinkMasterObjectsReader : ListReader
	{
		/// <summary>
		/// Link and slave object that every returned master must be cross-linked to; fixed for the
		/// reader's lifetime.
		/// </summary>
		private readonly int _linkId;
		private readonly int _slaveGroupId;
		private readonly int _slaveId;

		public AnyReferenceLinkMasterObjectsReader(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, SessionContext sessionContext)
			: base(groupId, settings, sessionContext)
		{
			_linkId = linkId;
			_slaveGroupId = slaveGroupId;
			_slaveId = slaveId;
		}

		protected override void OnBuildSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups)
		{
			base.OnBuildSelectQuery(query, mainGroup, groups);

			// An inner join, so only master objects with a matching cross link are returned.
			var crossLinksJoin = query.AddJoin(SystemTables.CrossLinks, "cl", JoinType.Inner);
			crossLinksJoin.On.AddTerm("cl", Fields.CrossLinks.LinkID, "=", _linkId);
			crossLinksJoin.On.AddTerm("cl", Fields.CrossLinks.SlaveGroupID, "=", _slaveGroupId);
			crossLinksJoin.On.AddTerm("cl", Fields.CrossLinks.SlaveID, "=", _slaveId);
			// Ties each cross link to the selected row: its MasterID must equal the main group's
			// object id.
			crossLinksJoin.On.AddTerm("cl", Fields.CrossLinks.MasterID, "=", Alias(mainGroup), SystemFields.ObjectId);
			crossLinksJoin.On.AddTerm("cl", Fields.CrossLinks.DeleteChangeListID, "=", 0);
			// A link added under another client view is excluded; an AddedClientViewID of 0 or the
			// current view passes.
			crossLinksJoin.On.AddOneOfTerm("cl", Fields.CrossLinks.AddedClientViewID, new int[] { 0, ClientViewId });
			// When deleted objects are not loaded, links deleted in the current view are dropped
			// too; otherwise they still match.
			if (Settings.LoadDeleted == DeletedLoadSettings.NotLoad)
				crossLinksJoin.On.AddTerm("cl", Fields.CrossLinks.DeletedClientViewID, "<>", ClientViewId);
		}
	}
}
