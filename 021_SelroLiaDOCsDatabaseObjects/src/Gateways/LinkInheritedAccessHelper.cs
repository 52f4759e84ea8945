/*
 * Keeps the xAccessRights table in step with link definitions and link data; each row there
 * records access that one object passes to another across a link. Decision methods read a link
 * group's CheckAccess direction bits (FromAtoB, FromBtoA or both) to choose which side is the
 * access source, and to decide whether rows may be created or must be removed. Query builders turn
 * those decisions into INSERT, UPDATE and DELETE statements; callers either add them to a Batch or
 * execute them. UpdateLinkInheritedAccesses rebuilds one table's rows inside a single session in a
 * fixed order: purge rows of vanished links, delete the table's inherited rows, insert-select per
 * link forward and/or reverse, commit, then clear AccessCache. Parameter groups are looked up
 * through a per-call dictionary so each id is loaded at most once.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.NLog.Extensions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using DataTable = System.Data.DataTable;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using global::NLog;
	using SelroLia.DOCs.Database.Caches;

	/// <summary>
	/// Static and stateless apart from the readonly singletons below; every database-touching
	/// method receives its DatabaseGateway explicitly and keeps nothing between calls.
	/// </summary>
	public static class LinkInheritedAccessHelper
	{
		/// <summary>
		/// Shared singleton that answers whether a table has a given column, so OwnerID is only
		/// selected where it exists.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
		private static readonly global::NLog.Logger _logger = ServerLoggers.xRefHelpersLogger.Logger;
		/// <summary>
		/// Read once when the type is initialised, so later changes to the server logger switch do
		/// not reach nlogParameterGroup; the other Trace calls in this class test only NLog's own
		/// level.
		/// </summary>
		private static readonly bool _loggerEnabled = ServerLoggers.xRefHelpersLogger.Enabled;

		internal static bool experimentalShowRealRights = true;

		/// <summary>
		/// Writes one trace line describing a group. Each field falls back to "null" when group is
		/// null, so any argument can be passed. Both the switch and the Trace level must be on,
		/// which keeps the formatting cost away when tracing is off.
		/// </summary>
		public static void nlogParameterGroup(SelroLia.DOCs.Data.ParameterGroup group, string groupVariableName, string methodName)
		{
			if (!_loggerEnabled) return;

			if (!_logger.IsTraceEnabled) return;

			_logger.Trace("[{0}]: {1}.Caption = '{2}', TableName = '{3}', Key.Id = {4}, CheckAccess = '{5}', ActivityStatus = '{6}', AuthorAccessGroupId = '{7}', DoubleDirectionLink = '{8}', LinkType = '{9}'", methodName, groupVariableName,
				group != null ? group.Caption : "null",
				group != null ? group.TableName : "null",
				group != null ? group.Key.Id.ToString() : "null",
				group != null ? group.CheckAccess.ToString() : "null",
				group != null ? group.ActivityStatus.ToString() : "null",
				group != null ? group.AuthorAccessGroupId.ToString() : "null",
				group != null ? group.DoubleDirectionLink.ToString() : "null",
				group != null ? group.LinkType.ToString() : "null");
		}

		#region Algorithm

		/// <summary>
		/// Builds a DataTable shaped after the SystemTypes.SqlServer.xRefsIntArrayTable type: the
		/// table is named after the type and has one Int32 column named after its value member. A
		/// null sequence still yields the table with its column and no rows.
		/// </summary>
		public static DataTable CreateXrefsIntArrayTable(IEnumerable<int> values)
		{
			DataTable result = new DataTable(typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name);
			result.Columns.Add(SystemTypes.SqlServer.xRefsIntArrayTable.value.EnumToString(), typeof(Int32));

			if (values != null)
			{
				// Distinct drops repeats and keeps first-seen order, e.g. {3, 1, 3} gives rows 3
				// and 1.
				foreach (Int32 value in values.Distinct())
					result.Rows.Add(value);
			}

			return result;
		}

		/// <summary>
		/// Picks the group that acts as access source. Only the two direction bits are compared, so
		/// other CheckAccess bits never change the answer: both bits set keeps masterGroup,
		/// FromBtoA alone swaps sides and returns slaveGroup, FromAtoB alone or neither keeps
		/// masterGroup. Example: only FromBtoA, master A, slave B gives B. A null link returns
		/// null.
		/// </summary>
		public static ParameterGroup GetMasterGroup(ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			if (linkGroup == null)
				return null;

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA))
				return masterGroup;

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == AccessInheritanceType.FromBtoA)
				return slaveGroup;

			return masterGroup;
		}

		/// <summary>
		/// Mirror of GetMasterGroup: for a non-null link the two methods always return opposite
		/// arguments, so together they form the ordered (source, target) pair, e.g. FromBtoA alone
		/// with master A, slave B gives A here.
		/// </summary>
		public static ParameterGroup GetSlaveGroup(ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			if (linkGroup == null)
				return null;

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA))
				return slaveGroup;

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == AccessInheritanceType.FromBtoA)
				return masterGroup;

			return slaveGroup;
		}

		/// <summary>
		/// Same direction rule as GetMasterGroup but reads the ids from the link itself; a null
		/// link yields 0, which the query builders treat as "not set".
		/// </summary>
		public static Int32 GetMasterGroupID(ParameterGroup linkGroup)
		{
			if (linkGroup == null)
				return 0;

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA))
				return linkGroup.GetMasterGroupId();

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == AccessInheritanceType.FromBtoA)
				return linkGroup.GetSlaveGroupId();

			return linkGroup.GetMasterGroupId();
		}

		/// <summary>
		/// Mirror of GetMasterGroupID, returning the target side's id under the same direction
		/// rule.
		/// </summary>
		public static Int32 GetSlaveGroupID(ParameterGroup linkGroup)
		{
			if (linkGroup == null)
				return 0;

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA))
				return linkGroup.GetSlaveGroupId();

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == AccessInheritanceType.FromBtoA)
				return linkGroup.GetMasterGroupId();

			return linkGroup.GetSlaveGroupId();
		}

		/// <summary>
		/// Decides whether the link passes access out of the given group. Null or non-Normal
		/// activity on either group gives false. A self-link needs only CheckAccess other than
		/// Disabled. Both bits: always true. FromAtoB alone: true only when masterGroup is the
		/// link's master. FromBtoA alone: true only when it is not, i.e. the caller passed the
		/// slave side. Example: link 10 to 20 with FromBtoA, masterGroup 20 gives true, 10 gives
		/// false.
		/// </summary>
		public static Boolean SupportsLinkedAccesses(ParameterGroup linkGroup, ParameterGroup masterGroup)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("[SupportsLinkedAccesses]");

			nlogParameterGroup(linkGroup, "linkGroup", "SupportsLinkedAccesses");
			nlogParameterGroup(masterGroup, "masterGroup", "SupportsLinkedAccesses");

			if (linkGroup == null || masterGroup == null)
			{
				_logger.Trace("[SupportsLinkedAccesses]: result = false, (linkGroup == null) = '{0}', (masterGroup == null) = '{1}'", linkGroup == null, masterGroup == null);
				return false;
			}

			if (linkGroup.ActivityStatus != GroupActivityStatus.Normal || masterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				_logger.Trace("[SupportsLinkedAccesses]: result = false, linkGroup.ActivityStatus = '{0}', masterGroup.ActivityStatus = '{1}'", linkGroup.ActivityStatus, masterGroup.ActivityStatus);
				return false;
			}

			Boolean result;

			// Checked before direction because when both ends are the same table the direction
			// bits cannot tell the sides apart.
			if (linkGroup.MasterGroupId == linkGroup.SlaveGroupId)
			{
				result = linkGroup.CheckAccess != AccessInheritanceType.Disabled;

				_logger.Trace("[SupportsLinkedAccesses]: result = {0}, linkGroup.MasterGroupId == linkGroup.SlaveGroupId = {1}, linkGroup.CheckAccess = '{2}'",
					result, linkGroup.MasterGroupId, linkGroup.CheckAccess);

				return result;
			}

			if ((linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA))
			{
				_logger.Trace("[SupportsLinkedAccesses]: result = true, linkGroup.CheckAccess == AccessInheritanceType.BiDirectional");

				return true;
			}

			// Reached only when the two bits are not both set, so this branch means FromAtoB
			// alone.
			if ((linkGroup.CheckAccess & AccessInheritanceType.FromAtoB) == AccessInheritanceType.FromAtoB)
			{
				result = linkGroup.MasterGroupId == masterGroup.Key.Id;

				_logger.Trace("[SupportsLinkedAccesses]: result = {0}, linkGroup.CheckAccess == AccessInheritanceType.FromAtoB, linkGroup.MasterGroupId = '{1}', masterGroup.Key.Id = '{2}'",
					result, linkGroup.MasterGroupId, masterGroup.Key.Id);

				return result;
			}

			if ((linkGroup.CheckAccess & AccessInheritanceType.FromBtoA) == AccessInheritanceType.FromBtoA)
			{
				result = linkGroup.MasterGroupId != masterGroup.Key.Id;

				_logger.Trace("[SupportsLinkedAccesses]: result = {0}, linkGroup.CheckAccess == AccessInheritanceType.FromBtoA, linkGroup.MasterGroupId = '{1}', masterGroup.Key.Id = '{2}'",
					result, linkGroup.MasterGroupId, masterGroup.Key.Id);

				return result;
			}

			// Reached only when neither direction bit is set; the answer then depends solely on
			// CheckAccess not being Disabled.
			Boolean resultMain = linkGroup.CheckAccess != AccessInheritanceType.Disabled;

			_logger.Trace("[SupportsLinkedAccesses]: resultMain = {0}, linkGroup.CheckAccess = '{1}'", resultMain, linkGroup.CheckAccess);

			return resultMain;
		}

		/// <summary>
		/// Decides whether inherited rows may be created for a link. Link, master and slave must
		/// all exist and be Normal. AnyReference links only need master access enabled and
		/// SupportsLinkedAccesses. Otherwise the source and target are resolved by direction; the
		/// source must have access enabled and pass SupportsLinkedAccesses from its own side, and
		/// the target's CheckAccess must not be Disabled.
		/// </summary>
		public static Boolean CanCreateLink(ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("[CanCreateLink]");

			nlogParameterGroup(linkGroup, "linkGroup", "CanCreateLink");
			nlogParameterGroup(masterGroup, "masterGroup", "CanCreateLink");
			nlogParameterGroup(slaveGroup, "slaveGroup", "CanCreateLink");

			if (linkGroup == null || masterGroup == null)
			{
				_logger.Trace("[CanCreateLink]: result = false, (linkGroup == null) = '{0}', (masterGroup == null) = '{1}'", linkGroup == null, masterGroup == null);
				return false;
			}

			if (linkGroup.ActivityStatus != GroupActivityStatus.Normal || masterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				_logger.Trace("[CanCreateLink]: result = false, linkGroup.ActivityStatus = '{0}', masterGroup.ActivityStatus = '{1}'", linkGroup.ActivityStatus, masterGroup.ActivityStatus);
				return false;
			}

			// The slave is checked only after the link and master checks pass, so its null case is
			// logged only then.
			if (slaveGroup == null)
			{
				_logger.Trace("[CanCreateLink]: result = false, (slaveGroup == null) = 'true'");
				return false;
			}

			if (slaveGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				_logger.Trace("[CanCreateLink]: result = false, slaveGroup.ActivityStatus = '{0}'", slaveGroup.ActivityStatus);
				return false;
			}

			if (linkGroup.LinkType == LinkType.AnyReference)
			{
				Boolean result = masterGroup.IsAccessEnabled() && SupportsLinkedAccesses(linkGroup, masterGroup);

				_logger.Trace("[CanCreateLink]: result = {0}, masterGroup.CheckAccess = '{1}'", result, masterGroup.CheckAccess);

				return masterGroup.IsAccessEnabled() && SupportsLinkedAccesses(linkGroup, masterGroup);
			}

			// For FromBtoA alone these swap, so accessMasterGroup is slaveGroup and
			// accessSlaveGroup is masterGroup.
			ParameterGroup accessMasterGroup = GetMasterGroup(linkGroup, masterGroup, slaveGroup);
			ParameterGroup accessSlaveGroup = GetSlaveGroup(linkGroup, masterGroup, slaveGroup);

			nlogParameterGroup(accessMasterGroup, "accessMasterGroup", "CanCreateLink");
			nlogParameterGroup(accessSlaveGroup, "accessSlaveGroup", "CanCreateLink");

			// Reference comparison: true exactly when GetMasterGroup returned slaveGroup, i.e.
			// only FromBtoA is set and the two groups are distinct objects.
			Boolean isReverse = masterGroup != accessMasterGroup;

			_logger.Trace("[CanCreateLink]: isReverse = {0}", isReverse);

			// In the reverse case SupportsLinkedAccesses receives the slave side, which with
			// FromBtoA returns true because the link's MasterGroupId differs from that group's id;
			// the same call with masterGroup would return false.
			Boolean resultMainDM = !isReverse ? masterGroup.IsAccessEnabled() && SupportsLinkedAccesses(linkGroup, masterGroup) && (slaveGroup != null) && slaveGroup.CheckAccess != AccessInheritanceType.Disabled
				: accessMasterGroup.IsAccessEnabled() && SupportsLinkedAccesses(linkGroup, accessMasterGroup) && (accessSlaveGroup != null) && accessSlaveGroup.CheckAccess != AccessInheritanceType.Disabled;

			_logger.Trace("[CanCreateLink]: resultMain = {0}", resultMainDM);

			return resultMainDM;
		}

		/// <summary>
		/// Decides whether a link's inherited rows must be cleared while rebuilding table
		/// referenceID. It answers true when anything switches access off (master access disabled,
		/// link Disabled, slave missing or Disabled) or when referenceID is either end of the link;
		/// e.g. a link 5 to 7 is always cleared when rebuilding 5 or 7. Activity status is not
		/// consulted here.
		/// </summary>
		public static Boolean CanRemoveLink(Int32 referenceID, ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("[CanRemoveLink]: referenceID = '{0}'", referenceID);

			nlogParameterGroup(linkGroup, "linkGroup", "CanRemoveLink");
			nlogParameterGroup(masterGroup, "masterGroup", "CanRemoveLink");
			nlogParameterGroup(slaveGroup, "slaveGroup", "CanRemoveLink");

			if (linkGroup == null || masterGroup == null)
			{
				_logger.Trace("[CanRemoveLink]: result = false, (linkGroup == null) = '{0}', (masterGroup == null) = '{1}'", linkGroup == null, masterGroup == null);
				return false;
			}

			// AnyReference links carry no fixed slave group, so the slave is not examined on this
			// path.
			if (linkGroup.LinkType == LinkType.AnyReference)
			{
				Boolean result = linkGroup == null || masterGroup.IsAccessDisabled() || linkGroup.CheckAccess == AccessInheritanceType.Disabled ||
					linkGroup.SlaveGroupId == referenceID || linkGroup.MasterGroupId == referenceID;

				_logger.Trace("[CanRemoveLink]: result = '{0}', linkGroup.LinkType = '{1}', masterGroup.CheckAccess = '{2}', linkGroup.CheckAccess = '{3}', referenceID = '{4}'," +
					" linkGroup.MasterGroupId = '{5}', linkGroup.SlaveGroupId = '{6}'",
					result, linkGroup.LinkType, masterGroup.CheckAccess, linkGroup.CheckAccess, referenceID, linkGroup.MasterGroupId, linkGroup.SlaveGroupId);

				return result;
			}

			// slaveGroup == null is evaluated first, so slaveGroup.CheckAccess is never read on a
			// null slave.
			Boolean resultMain = slaveGroup == null || masterGroup.IsAccessDisabled() || linkGroup.CheckAccess == AccessInheritanceType.Disabled ||
				slaveGroup.CheckAccess == AccessInheritanceType.Disabled || linkGroup.SlaveGroupId == referenceID || linkGroup.MasterGroupId == referenceID;

			_logger.Trace("[CanRemoveLink]: resultMain = '{0}', linkGroup.LinkType = '{1}', masterGroup.CheckAccess = '{2}', slaveGroup.CheckAccess = '{3}', referenceID = '{4}'," +
				" linkGroup.MasterGroupId = '{5}', linkGroup.SlaveGroupId = '{6}'",
				resultMain, linkGroup.LinkType, masterGroup.CheckAccess, slaveGroup != null ? slaveGroup.CheckAccess.ToString() : "null", referenceID, linkGroup.MasterGroupId, linkGroup.SlaveGroupId);

			return resultMain;
		}
		#endregion

		#region Algorithm.Database

		/// <summary>
		/// Operator text for equality, looked up once and reused by every Where term below.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();

		/// <summary>
		/// Answers from the shared ParameterGroupsGateway.ReferencesWithLinkAccesses set of table
		/// ids, loading it on first use. Null or non-table groups return false without triggering
		/// that load.
		/// </summary>
		public static Boolean HasReferenceAccessRightsLinks(DatabaseGateway database, ParameterGroup group)
		{
			if (group == null || !group.IsTable)
				return false;

			if (ParameterGroupsGateway.ReferencesWithLinkAccesses == null)
				ParameterGroupsGateway.ReloadReferencesWithLinks(database);

			return ParameterGroupsGateway.ReferencesWithLinkAccesses.Contains(group.Key.Id);
		}

		/// <summary>
		/// Lists distinct table ids that receive access through a link: for each Link group with a
		/// defined LinkType and a direction bit set, it selects SlaveGroupID when FromAtoB is set,
		/// else MasterGroupID when FromBtoA is set. Since CASE takes its first matching branch, a
		/// link 10 to 20 with both bits yields only 20. Runs on a cloned gateway in its own
		/// session, ended in finally even when the query throws.
		/// </summary>
		public static List<Int32> GetReferencesWithAccessRightsLinks(DatabaseGateway database)
		{
			using (DatabaseGateway queryDatabase = database.Clone())
			{
				try
				{
					queryDatabase.BeginSession();

					var queryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, queryDatabase);
					queryBuilder.Distinct = true;

					// Placeholders: {0} CheckAccess column, {1} SlaveGroupID, {2} MasterGroupID,
					// {3} FromAtoB value, {4} FromBtoA value. The BitAnd form is chosen for
					// MSAccessJet servers, the & operator form for every other server.
					String caseTemplate =
						"(CASE WHEN BitAnd({0}, {3}) = {3} THEN {1} WHEN BitAnd({0}, {4}) = {4} THEN {2} ELSE NULL END)";

					String iifTemplate =
						"(CASE WHEN {0} & {3} = {3} THEN {1} WHEN {0} & {4} = {4} THEN {2} ELSE NULL END)";

					// Jet filter expression: the CheckAccess column masked with both direction
					// bits, compared below against Disabled.
					String whereWithoutIif = String.Format
					(
						"BitAnd({0}, {1})",
						queryBuilder.Field(Fields.ParameterGroups.CheckAccess), (Int32) (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)
					);

					String parameterGroupIdExpression = String.Format
					(
						database.DatabaseServer != DatabaseServerType.MSAccessJet ? iifTemplate : caseTemplate,
						queryBuilder.Field(Fields.ParameterGroups.CheckAccess),
						queryBuilder.Field(Fields.ParameterGroups.SlaveGroupID), queryBuilder.Field(Fields.ParameterGroups.MasterGroupID),
						(Int32) AccessInheritanceType.FromAtoB, (Int32) AccessInheritanceType.FromBtoA
					);

					// The CASE expression becomes the single selected column, with empty prefix
					// and alias, so ExecuteList reads it as the only value per row.
					queryBuilder.AddField(queryDatabase.Naming.GetFieldName(String.Empty, parameterGroupIdExpression, String.Empty));
					queryBuilder.Where.AddTerm(Fields.ParameterGroups.Type, _equal, queryBuilder.Escape((Int32) ParameterGroupType.Link));
					queryBuilder.Where.AddTerm(Fields.ParameterGroups.LinkType, "<>", queryBuilder.Escape((Int32) LinkType.Undefined));

					if (database.DatabaseServer == DatabaseServerType.MSAccessJet)
					{
						queryBuilder.Where.AddTerm(whereWithoutIif, "<>",
							queryBuilder.Escape((Int32) AccessInheritanceType.Disabled));
					}
					else
					{
						// For non-Jet servers the mask is folded into the operator text, so the
						// term reads as CheckAccess & mask <> Disabled.
						queryBuilder.Where.AddTerm(Fields.ParameterGroups.CheckAccess,
							String.Format(" & {0} <> ", (Int32) (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)),
							queryBuilder.Escape((Int32) AccessInheritanceType.Disabled));
					}

					return queryBuilder.ExecuteList<Int32>();
				}
				finally
				{
					queryDatabase.EndSession();
				}
			}
		}

		/// <summary>
		/// Returns those objectIDs whose rows in the reference table have a maximum EditionNumber
		/// of 1, i.e. objects that have only their first edition. Grouping by SystemRecordID with
		/// HAVING MAX(EditionNumber) = 1 does this. Example: ids {4, 9}, object 4 has editions 1
		/// and 2, object 9 only 1, result [9]. Ids absent from the table are not returned.
		/// </summary>
		public static List<Int32> FindSingleVersionedObjects(DatabaseGateway database, Int32 referenceID, IReadOnlyCollection<Int32> objectIDs)
		{
			List<Int32> result = new List<Int32>();

			// Bad or empty input, and below an unknown table, yield an empty list rather than
			// null.
			if (database == null || referenceID == 0 || objectIDs == null || objectIDs.Count == 0)
				return result;

			ParameterGroupsGateway tableGateway = new ParameterGroupsGateway(database, null);

			ParameterGroup referenceGroup = tableGateway.GetParameterGroup(referenceID, true);

			if (referenceGroup == null)
				return result;

			var queryBuilder = SelectQueryBuilder.Create(referenceGroup, database);

			queryBuilder.AddField(SystemFields.SystemRecordID);

			// A single id uses plain equality instead of a one-element IN list.
			if (objectIDs.Count == 1)
				queryBuilder.Where.AddTerm(SystemFields.SystemRecordID, _equal, objectIDs.First());
			else
				queryBuilder.Where.AddOneOfTerm(SystemFields.SystemRecordID, objectIDs);

			queryBuilder.AddGroup(SystemFields.SystemRecordID);

			queryBuilder.Having.AddTerm(database.SystemFunctions.Max(database.Naming.GetFieldName(SystemFields.EditionNumber)), _equal, 1);

			using (DbDataReader reader = queryBuilder.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column 0 is the only selected field, SystemRecordID.
					Int32 objectID = reader.GetInt32(0);
					result.Add(objectID);
				}
			}

			return result;
		}
		#endregion

		#region Gateway.Database
		#region queries для TMainObjectGateway
		/// <summary>
		/// Добавляет в пакетный запрос запросы на вставку значений в служебную таблицу xAccessRights
		/// для каждой ссылки с учетом её направленности
		/// </summary>
		/// <param name="batch"> пакетный запрос </param>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="links"> ссылки </param>
		/// <param name="needReverse"> прямой или двунаправленный запрос INSERT </param>
		public static Int32 BatchAddInsertLinksQuery(Batch batch, DatabaseGateway database,
			IList<SimpleLink> links, Boolean needReverse = false)
		{
			// Missing inputs or no links add nothing and report 0.
			if (batch == null || database == null || links == null || links.Count == 0)
			{
				_logger.Trace("[BatchAddInsertLinksQuery]: result = 0 (source data)");
				return 0;
			}

			Int32 result = 0;

			// Per-call cache so links sharing a LinkID load their group only once; refsOnly false
			// lets GetParameterGroup return Link groups.
			Dictionary<Int32, ParameterGroup> parameterGroups = new Dictionary<Int32, ParameterGroup>();

			foreach (SimpleLink link in links)
			{
				// An unknown LinkID yields null, for which BatchAddInsertLinkQuery adds nothing
				// and returns 0.
				ParameterGroup groupOfLink = GetParameterGroup(database, link.LinkID, parameterGroups, false);

				// The total counts queries, not links; a bidirectional link with needReverse can
				// contribute two.
				result += BatchAddInsertLinkQuery(batch, database,
					groupOfLink, link.MasterID, link.SlaveID, link.MasterGroupID, link.SlaveGroupID, needReverse);
			}

			_logger.Trace("[BatchAddInsertLinksQuery]: result.Count = '{0}'", result);

			return result;
		}

		/// <summary>
		/// Добавляет в пакетный запрос запросы на вставку значений в служебную таблицу xAccessRights
		/// с учетом объекта и направленности ссылки
		/// </summary>
		/// <param name="batch"> пакетный запрос </param>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="linkGroup"> группа ссылки</param>
		/// <param name="masterId"> Идентификатор объекта</param>
		/// <param name="slaveId"> Идентификатор связываемого объекта</param>
		/// <param name="masterGroupID"> Идентификатор группы объекта</param>
		/// <param name="slaveGroupID"> Идентификатор группы связываемого объекта</param>
		/// <param name="needReverse"> прямой или двунаправленный запрос INSERT </param>
		public static Int32 BatchAddInsertLinkQuery(Batch batch, DatabaseGateway database,
			ParameterGroup linkGroup, Int32 masterId, Int32 slaveId, Int32 masterGroupID = 0, Int32 slaveGroupID = 0, Boolean needReverse = false)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("[BatchAddInsertLinkQuery]");
			nlogParameterGroup(linkGroup, "linkGroup", "BatchAddInsertLinkQuery");
			_logger.Trace("[BatchAddInsertLinkQuery]: database = '{0}', masterId = '{1}', slaveId = '{2}', masterGroupID = '{3}', slaveGroupID = '{4}', needReverse = '{5}'", database != null ? database.DatabaseName : "null", masterId, slaveId, masterGroupID, slaveGroupID, needReverse);

			// Nothing is added and 0 is returned when the batch, database or link is missing.
			if (batch == null || database == null || linkGroup == null)
			{
				_logger.Trace("[BatchAddInsertLinkQuery]: result = 0 (source data)");
				return 0;
			}

			// True whenever FromBtoA is set, including bidirectional links; for those the reverse
			// call inside xPrepareInsertLinkQuery still covers the other direction.
			Boolean backward = (linkGroup.CheckAccess & (AccessInheritanceType.FromBtoA)) == AccessInheritanceType.FromBtoA;

			// Reverse rows are only ever requested for bidirectional links; for one-direction
			// links the caller's needReverse is dropped.
			needReverse = needReverse && (linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA);

			// Zero group ids are filled from the link definition before any swap.
			if (masterGroupID == 0)
				masterGroupID = linkGroup.GetMasterGroupId();

			if (slaveGroupID == 0)
				slaveGroupID = linkGroup.GetSlaveGroupId();

			_logger.Trace("[PrepareInsertLinkQuery]: masterGroupID = '{0}', slaveGroupID = '{1}'", masterGroupID, slaveGroupID);

			// Swapping for backward links means xPrepareInsertLinkQuery always receives (source,
			// target). Example: FromBtoA alone, master object 1 in group 10, slave object 2 in
			// group 20 gives masterId 2, slaveId 1, groups 20 and 10.
			Batch tempBatch = xPrepareInsertLinkQuery(database, linkGroup,
				!backward ? masterId : slaveId, !backward ? slaveId : masterId,
				!backward ? masterGroupID : slaveGroupID, !backward ? slaveGroupID : masterGroupID, needReverse);

			// A null batch means there was nothing to insert: unsupported link, unresolved group
			// or disabled access.
			if (tempBatch != null)
				batch.AddBatch(tempBatch);

			_logger.Trace("[PrepareInsertLinkQuery]: result.Count = '{0}'", tempBatch != null ? tempBatch.Count.ToString() : "null");

			if (tempBatch == null)
				return 0;
			return tempBatch.Count;
		}

		/// <summary>
		/// Builds SELECT DISTINCT of the given xAccessRights column for non-zero values that have
		/// no ParameterGroups row: the left outer join on PK plus PK IS NULL keeps only ids of
		/// groups that no longer exist. Used as an IN subquery.
		/// </summary>
		private static SelectQueryBuilder xSelectInvalidLinks<TEnum>(DatabaseGateway database, TEnum fieldName)
			where TEnum : Enum
		{
			var queryBuilderSelect = SelectQueryBuilder.Create(SystemTables.xAccessRights, database);
			queryBuilderSelect.Distinct = true;

			queryBuilderSelect.AddField(fieldName);
			queryBuilderSelect.AddJoin(SystemTables.ParameterGroups, "PG", JoinType.LeftOuter, false)
				.On.AddTerm(fieldName, "=", queryBuilderSelect.Field(Fields.ParameterGroups.PK));

			queryBuilderSelect.Where.AddTerm(fieldName, "<>", queryBuilderSelect.Escape(0));
			queryBuilderSelect.WhenIsNull(Fields.ParameterGroups.PK, LogicalOperatorType.And);

			return queryBuilderSelect;
		}

		/// <summary>
		/// Готовит запрос для очистки устаревших ссылок в служебной таблице xAccessRights
		/// (ссылки, которых нет в таблице ParameterGroups)
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		public static Query PreparePurgeInvalidLinksQuery(DatabaseGateway database)
		{
			// Null only for a null database. Deletes xAccessRights rows whose LinkTypeID or LinkID
			// refers to a group missing from ParameterGroups; the two subqueries are OR'ed, so
			// either stale column is enough.
			if (database == null)
				return null;
			
			var query = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database).DeleteWithRowLock();

			var terms = query.Where.AddBlock(LogicalOperatorType.Or);
			
			// Удаляем записи с линками LinkTypeID устаревших ссылок
			terms.AddOneOfTerm(Fields.xAccessRights.LinkTypeID, xSelectInvalidLinks(database, Fields.xAccessRights.LinkTypeID));

			// Удаляем записи с линками LinkID устаревших ссылок
			terms.AddOneOfTerm(Fields.xAccessRights.LinkID, xSelectInvalidLinks(database, Fields.xAccessRights.LinkID));

			return query;
		}
		
		/// <summary>
		/// Готовит запрос для обновления id правила доступа у многих объектов ссылки в служебной таблице xAccessRights
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор таблицы </param>
		/// <param name="xObjectIDs"> id объектов </param>
		/// <param name="xAccessObjectID"> id устанавливаемых прав длоступа </param>
		public static Query xPrepareUpdateAccessObjectQuery(DatabaseGateway database
			, Int32 referenceID, IReadOnlyCollection<Int32> xObjectIDs
			, Int32 xAccessObjectID)
		{
			// Sets one xAccessObjectID on every LinkedObjects row whose source table is
			// referenceID and whose source object is listed. Returns null for a null database,
			// zero referenceID or an empty list; xObjectIDs itself must not be null because its
			// Count is read.
			if (database == null || referenceID == 0 || xObjectIDs.Count == 0)
				return null;

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database).UpdateWithRowLock();

			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) (AccessTypeID.LinkedObjects));
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, _equal, referenceID);
			query.Where.AddOneOfTerm(Fields.xAccessRights.xObjectID, xObjectIDs);

			query.SetFieldValue(Fields.xAccessRights.xAccessObjectID, xAccessObjectID);

			return query;
		}

		/// <summary>
		/// Multi-row variant: xObjectIDs and accessObjectIDs are supplied as per-field value lists,
		/// with xObjectID named as the field that matches value rows to table rows, so the two
		/// collections are expected to line up position by position. Empty lists are not rejected
		/// here, and xObjectIDs must not be null because its Count sizes the options.
		/// </summary>
		public static Query xPrepareUpdateAccessObjectQuery(DatabaseGateway database
			, Int32 referenceID, IReadOnlyCollection<Int32> xObjectIDs
			, IReadOnlyCollection<Int32> accessObjectIDs)
		{
			if (database == null || referenceID == 0)
				return null;

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database).UpdateWithRowLock();

			query.UseMultipleOptions(xObjectIDs.Count);
			// The target table is aliased "s" and the supplied value set "u", so the Where terms
			// below are qualified with "s".
			query.TableAlias = database.Naming.GetAlias("s");
			query.MultipleOptions.DataTableAlias = "u";
			query.MultipleOptions.AddUpdateOnField(Fields.xAccessRights.xObjectID);

			query.Where.AddTerm("s", Fields.xAccessRights.AccessTypeID, _equal, (Int32) (AccessTypeID.LinkedObjects));
			query.Where.AddTerm("s", Fields.xAccessRights.xReferenceID, _equal, referenceID);

			query.SetFieldValues(Fields.xAccessRights.xObjectID, xObjectIDs);
			query.SetFieldValues(Fields.xAccessRights.xAccessObjectID, accessObjectIDs);

			return query;
		}

		/// <summary>
		/// Готовит запрос для обновления id правила доступа у многих объектов ссылки в служебной таблице xAccessRights
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор таблицы </param>
		/// <param name="xObjectIDs"> id объектов </param>
		/// <param name="accessObjectID"> id устанавливаемых прав длоступа </param>
		public static Query xPrepareUpdateAccessObjectsQuery(DatabaseGateway database
			, Int32 referenceID, IReadOnlyCollection<Int32> xObjectIDs, Int32 accessObjectID)
		{
			// Builds the same statement as the single-value xPrepareUpdateAccessObjectQuery
			// overload, under the same null and empty checks.
			if (database == null || referenceID == 0 || xObjectIDs.Count == 0)
				return null;

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database).UpdateWithRowLock();

			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) (AccessTypeID.LinkedObjects));
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, _equal, referenceID);
			query.Where.AddOneOfTerm(Fields.xAccessRights.xObjectID, xObjectIDs);

			query.SetFieldValue(Fields.xAccessRights.xAccessObjectID, accessObjectID);

			return query;
		}

		/// <summary>
		/// Готовит запрос для обновления уже установленных прав доступа на ссылку в служебной таблице xAccessRights
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор таблицы ссылки </param>
		/// <param name="oldAccessObjectIDs">текущие идентификаторы прав доступа</param>
		/// <param name="newAccessObjectID"> новый идентификатор устанавливаемых прав доступа </param>
		public static Query xPrepareReplaceAccessObjectsQuery(DatabaseGateway database
			, Int32 referenceID, IReadOnlyCollection<Int32> oldAccessObjectIDs, Int32 newAccessObjectID)
		{
			// Rewrites access object ids: every LinkedObjects row of referenceID whose current
			// xAccessObjectID is listed gets the new one. Example: old {5, 6}, new 8 turns rows
			// holding 5 or 6 into 8 and leaves rows holding 7 alone. Returns null for an empty old
			// list.
			if (database == null || referenceID == 0 || oldAccessObjectIDs.Count == 0)
				return null;

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database)
				.UpdateWithRowLock()
				.WithTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) (AccessTypeID.LinkedObjects))
				.WithTerm(Fields.xAccessRights.xReferenceID, _equal, referenceID)
				.WithOneOfTerm(Fields.xAccessRights.xAccessObjectID, oldAccessObjectIDs);

			query.SetFieldValue(Fields.xAccessRights.xAccessObjectID, newAccessObjectID);

			return query;
		}

		/// <summary>
		/// Готовит запрос для удаления правила доступа для удаляемого объекта в служебной таблице xAccessRights
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор объекта таблицы</param>
		/// <param name="objectToPurge"> id объекта </param>
		/// <param name="check4SingleVersions"> удалять только для объектов с единственной версией </param>
		public static Query xPreparePurgeObjectQuery(DatabaseGateway database
			, Int32 referenceID, Int32 objectToPurge, Boolean check4SingleVersions = false)
			=> xPreparePurgeObjectsQuery(database, referenceID, new[] { objectToPurge }, check4SingleVersions);

		/// <summary>
		/// Готовит запрос для удаления правил доступа для удаляемых объектов в служебной таблице xAccessRights
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор объекта таблицы</param>
		/// <param name="objectsToPurge"> id объектов </param>
		/// <param name="check4SingleVersions"> удалять только для объектов с единственной версией </param>
		public static Query xPreparePurgeObjectsQuery(DatabaseGateway database
			, Int32 referenceID, IReadOnlyCollection<Int32> objectsToPurge, Boolean check4SingleVersions = false)
		{
			// The filter runs before the null checks; FindSingleVersionedObjects returns an empty
			// list for bad input, which then leads to null here. Objects with several editions are
			// dropped from the purge, so their rows stay.
			if (check4SingleVersions)
				objectsToPurge = FindSingleVersionedObjects(database, referenceID, objectsToPurge);

			if (database == null || referenceID == 0 || objectsToPurge == null || objectsToPurge.Count == 0)
				return null;

			string tableName = database.Naming.GetTableName(SystemTables.xAccessRights);
			
			var query = DeleteQueryBuilder.Create(tableName, database).DeleteWithRowLock();

			// Only LinkedObjects rows are removed, and the object may sit on either side: as
			// target (ReferenceID, ObjectID) or as source (xReferenceID, xObjectID); the OR block
			// covers both.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);

			var orBlock = query.Where.AddBlock(LogicalOperatorType.Or);
			
			var reverseBlock = orBlock.AddBlock();
			reverseBlock.AddTerm(tableName, Fields.xAccessRights.ReferenceID, _equal, referenceID);
			// A single object uses equality instead of an IN list, on both sides.
			if (objectsToPurge.Count == 1)
				reverseBlock.AddTerm(tableName, Fields.xAccessRights.ObjectID, _equal, objectsToPurge.First());
			else
				reverseBlock.AddOneOfTerm(tableName, Fields.xAccessRights.ObjectID, objectsToPurge);
			
			var directBlock = orBlock.AddBlock();
			directBlock.AddTerm(tableName, Fields.xAccessRights.xReferenceID, _equal, referenceID);
			if (objectsToPurge.Count == 1)
				directBlock.AddTerm(tableName, Fields.xAccessRights.xObjectID, _equal, objectsToPurge.First());
			else
				directBlock.AddOneOfTerm(tableName, Fields.xAccessRights.xObjectID, objectsToPurge);

			return query;
		}
		
		/// <summary>
		/// Готовит запрос для удаления правила доступа для удаляемых ссылки (ссылок) и таблицы (таблиц) в служебной таблице xAccessRights
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referencesID"> идентификаторы таблиц </param>
		/// <param name="linksID"> id ссылок </param>
		public static Query xPreparePurgeLinkQuery(DatabaseGateway database
			, IEnumerable<int> referencesID, IEnumerable<int> linksID)
		{
			// Both id lists must be non-null or null is returned. Every other branch here uses the
			// same xAccessRights table name for its terms.
			if (database == null || referencesID == null || linksID == null)
				return null;

			string tableName = database.Naming.GetTableName(SystemTables.xAccessRights);
			
			var query = DeleteQueryBuilder.Create(tableName, database).DeleteWithRowLock();

			// Object rights rows (extreme access) are matched by LinkID, while link-object rows are matched by
			// LinkTypeID. Each kind is checked against both reference columns.
			var accessTypeBlock = query.Where.AddBlock(LogicalOperatorType.Or);
			var extremeAccessBlock = accessTypeBlock.AddBlock();
			var linkObjectAccessBlock = accessTypeBlock.AddBlock();

			// Object rows additionally require the table on either side together with a listed
			// LinkID.
			extremeAccessBlock.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.Object);
			
			var orBlock = extremeAccessBlock.AddBlock(LogicalOperatorType.Or);
			var reverseBlock = orBlock.AddBlock();
			reverseBlock.AddOneOfTerm(tableName, Fields.xAccessRights.ReferenceID, referencesID);
			reverseBlock.AddOneOfTerm(tableName, Fields.xAccessRights.LinkID, linksID);
			var directBlock = orBlock.AddBlock();
			directBlock.AddOneOfTerm(tableName, Fields.xAccessRights.xReferenceID, referencesID);
			directBlock.AddOneOfTerm(tableName, Fields.xAccessRights.LinkID, linksID);

			// LinkedObjects rows follow the same two-sided pattern but match the listed ids
			// against LinkTypeID.
			linkObjectAccessBlock.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
			
			orBlock = linkObjectAccessBlock.AddBlock(LogicalOperatorType.Or);
			reverseBlock = orBlock.AddBlock();
			reverseBlock.AddOneOfTerm(tableName, Fields.xAccessRights.ReferenceID  , referencesID);
			reverseBlock.AddOneOfTerm(tableName, Fields.xAccessRights.LinkTypeID, linksID);
			directBlock = orBlock.AddBlock();
			directBlock.AddOneOfTerm(tableName, Fields.xAccessRights.xReferenceID, referencesID);
			directBlock.AddOneOfTerm(tableName, Fields.xAccessRights.LinkTypeID, linksID);

			return query;
		}

		/// <summary>
		/// Builds a batch whose INSERT adds a LinkedObjects row giving slaveId (in slaveGroupID)
		/// access inherited from masterId (in masterGroupID). The row carries the master object's
		/// ServiceData as xAccessObjectID and its OwnerID as xAuthorID. The INSERT is only built
		/// here; running the batch is up to the caller. Returns null when nothing is to be
		/// inserted. With addReverse it builds the opposite direction by one recursive call whose
		/// addReverse is false, so recursion stops there.
		/// </summary>
		public static Batch xPrepareInsertLinkQuery(DatabaseGateway database, ParameterGroup linkGroup,
			Int32 masterId, Int32 slaveId, Int32 masterGroupID = 0, Int32 slaveGroupID = 0, Boolean addReverse = false)
		{
			Batch result = null;

			_logger.Trace(Environment.NewLine);
			_logger.Trace("[xPrepareInsertLinkQuery]");
			nlogParameterGroup(linkGroup, "linkGroup", "xPrepareInsertLinkQuery");
			_logger.Trace("[xPrepareInsertLinkQuery]: database = '{0}', masterId = '{1}', slaveId = '{2}', masterGroupID = '{3}', slaveGroupID = '{4}', addReverse = '{5}'", database != null ? database.DatabaseName : "null", masterId, slaveId, masterGroupID, slaveGroupID, addReverse);

			if (database == null || linkGroup == null)
			{
				_logger.Trace("[xPrepareInsertLinkQuery]: result = null (database | linkGroup)");
				return result;
			}

			String tableName = database.Naming.GetTableName(SystemTables.xAccessRights);

			if (masterGroupID == 0)
				masterGroupID = linkGroup.GetMasterGroupId();

			if (slaveGroupID == 0)
				slaveGroupID = linkGroup.GetSlaveGroupId();

			_logger.Trace("[xPrepareInsertLinkQuery]: masterGroupID = '{0}', slaveGroupID = '{1}'", masterGroupID, slaveGroupID);

			Int32 xAuthorID = 0;
			Int32 xAccessObjectID = 0;
			Int32 xReferenceAuthorGroupID = 0;
			// canAdd lets a disabled master block only the forward row while the method still
			// reaches the reverse step.
			Boolean canAdd = true;

			// An unsupported link or an unresolved group id skips the forward row entirely, but
			// the reverse step below still runs.
			if (IsLinkSupported(linkGroup) && masterGroupID != 0 && slaveGroupID != 0)
			{
				var query = InsertQueryBuilder.Create(tableName, database);
				// The NOT EXISTS guard matches on AccessTypeID, LinkTypeID and both reference and
				// object ids; a row already present for the same pair blocks the insert even if
				// its xAccessObjectID differs.
				query.CheckNotExistsSelect = SelectQueryBuilder.Create(tableName, database).WithNoLock();
				query.CheckNotExistsSelect.AddField(Fields.xAccessRights.ReferenceID);
				query.CheckNotExistsSelect.Where.AddTerm(tableName, database.Naming.GetFieldName(Fields.xAccessRights.AccessTypeID), _equal, (Int32) AccessTypeID.LinkedObjects);
				query.CheckNotExistsSelect.Where.AddTerm(tableName, database.Naming.GetFieldName(Fields.xAccessRights.LinkTypeID), _equal, linkGroup.Key.Id);
				query.CheckNotExistsSelect.Where.AddTerm(tableName, database.Naming.GetFieldName(Fields.xAccessRights.xReferenceID), _equal, masterGroupID);
				query.CheckNotExistsSelect.Where.AddTerm(tableName, database.Naming.GetFieldName(Fields.xAccessRights.xObjectID), _equal, masterId);
				query.CheckNotExistsSelect.Where.AddTerm(tableName, database.Naming.GetFieldName(Fields.xAccessRights.ReferenceID), _equal, slaveGroupID);
				query.CheckNotExistsSelect.Where.AddTerm(tableName, database.Naming.GetFieldName(Fields.xAccessRights.ObjectID), _equal, slaveId);

				// The session covers the group lookup and the read of the master row, both of
				// which query the database.
				using (new DatabaseSession(database))
				{
					// A self-referencing group that is not a link is its own master, so no lookup
					// is needed.
					ParameterGroup masterGroup = linkGroup.MasterGroupId == linkGroup.SlaveGroupId && !linkGroup.IsLink
						? linkGroup
						: null;

					if (masterGroup == null)
					{
						ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(database, null);
						masterGroup = parameterGroupsGateway.GetParameterGroup(masterGroupID, true, true, true);
					}

					if (masterGroup == null)
					{
						_logger.Trace("[xPrepareInsertLinkQuery]: result = null (masterGroup = null)");
						return null;
					}

					// Disabled master access suppresses only the forward INSERT; the reverse step
					// below is still reached.
					if (masterGroup.IsAccessDisabled())
					{
						_logger.Trace("[xPrepareInsertLinkQuery]: canAdd = false (!masterGroup.CheckAccess)");
						canAdd = false;
					}
					// Если права доступа запрещены, то вообще запрос не делаем
					if (masterGroup.Key.Id == slaveGroupID && masterGroup.CheckAccess == AccessInheritanceType.Disabled)
					{
						_logger.Trace("[xPrepareInsertLinkQuery]: result = null (masterGroup.Key.Id = slaveGroupID & masterGroup.CheckAccess = AccessInheritanceType.Disabled)");
						return null;
					}
					SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(masterGroup, database);
					// One row is enough; a SystemRecordID can have several edition rows, and no
					// ordering decides which one is read.
					selectQuery.Top = 1;
					// Если на уровне владельцев ссылки задан признак авторизованного доступа,
					// получаем id владельца объекта
					if (masterGroup.SupportsOwner && _columnsCache.CheckColumnExists(database, masterGroup.TableName, SystemFields.OwnerID, true))
						selectQuery.AddField(SystemFields.OwnerID);

					// Получаем id правила доступа
					if (masterGroup.IsAccessEnabled())
						selectQuery.AddField(SystemFields.ServiceData);

					// Если на уровне владельцев ссылки задан признак согласования с вложением версий,
					// получаем id стадии объекта
					if (masterGroup.SupportsStages)
					{
						selectQuery.AddField(SystemFields.StageID);

						selectQuery.AddField(SystemFields.StatusID);
					}

					selectQuery.Where.AddTerm(SystemFields.SystemRecordID, _equal, masterId);

					// With no owner column, disabled access and no stages nothing is selected, the
					// query is skipped and the ids stay 0.
					if (selectQuery.FieldCount > 0)
					{
						using (DbDataReader reader = selectQuery.ExecuteReader())
						{
							if (reader.Read())
							{
								// The index advances under the same conditions the fields were
								// added, so ServiceData is read at 1 when OwnerID was selected and
								// at 0 otherwise.
								Int32 fieldIndex = 0;

								if (masterGroup.SupportsOwner && _columnsCache.CheckColumnExists(database, masterGroup.TableName, SystemFields.OwnerID, true))
									xAuthorID = reader.GetInt32(fieldIndex++);

								if (masterGroup.IsAccessEnabled())
									xAccessObjectID = reader.GetInt32(fieldIndex);
							}
						}
					}

					// Taken from the group definition whether or not an owner id was read.
					xReferenceAuthorGroupID = masterGroup.AuthorAccessGroupId;

					_logger.Trace("[xPrepareInsertLinkQuery]: xAccessObject = '{0}', xAuthorID = '{1}', xStageID = '{2}'", xAccessObjectID, xAuthorID);
				}

				// ReferenceID and ObjectID hold the receiving side, the x-prefixed columns the
				// source side; StageID is always written as 0.
				query.SetFieldValue(Fields.xAccessRights.AccessTypeID, (Int32) AccessTypeID.LinkedObjects);
				query.SetFieldValue(Fields.xAccessRights.ReferenceID, slaveGroupID);
				query.SetFieldValue(Fields.xAccessRights.ObjectID, slaveId);
				query.SetFieldValue(Fields.xAccessRights.LinkTypeID, linkGroup.Key.Id);
				query.SetFieldValue(Fields.xAccessRights.xReferenceID, masterGroupID);
				query.SetFieldValue(Fields.xAccessRights.xObjectID, masterId);
				query.SetFieldValue(Fields.xAccessRights.xAccessObjectID, xAccessObjectID);
				query.SetFieldValue(Fields.xAccessRights.xAuthorID, xAuthorID);
				query.SetFieldValue(Fields.xAccessRights.StageID, 0);

				query.SetFieldValue(Fields.xAccessRights.xReferenceAuthorGroupID, xReferenceAuthorGroupID);

				if (canAdd)
				{
					result = new Batch(database);
					result.AddQuery(query);

					_logger.Trace("[xPrepareInsertLinkQuery]: INSERT query added");
				}
			}

			if (addReverse)
			{
				_logger.Trace("[xPrepareInsertLinkQuery]: reverse INSERT query building ...");
				// The reverse batch is created even when the forward row was skipped; if it ends
				// up empty the result collapses to null, so callers see null whenever nothing is
				// to be inserted.
				result = result ?? new Batch(database);
				result.AddBatch(xPrepareInsertLinkQuery(database, linkGroup, slaveId, masterId, slaveGroupID, masterGroupID));
				_logger.Trace("[xPrepareInsertLinkQuery]: reverse INSERT query building DONE");

				if (result.IsEmpty)
					result = null;
			}

			_logger.Trace("[xPrepareInsertLinkQuery]: DONE (result.Count = '{0}')", result != null ? result.Count.ToString() : "null");

			return result;
		}

		/// <summary>
		/// Обновляет группу авторов в служебной таблице xAccessRights при привязке объекта к справочнику
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор таблицы </param>
		/// <param name="xReferenceAuthorGroupID"> id группы справочника, обновляемых в таблице xAccessRights </param>
		public static Query xPrepareUpdateAuthorGroupIDQuery(DatabaseGateway database, Int32 referenceID, Int32 xReferenceAuthorGroupID)
		{
			// Sets xReferenceAuthorGroupID on every LinkedObjects row whose source table is
			// referenceID; null for a null database or zero id.
			UpdateQueryBuilder query = null;

			if (database == null || referenceID == 0)
				return query;

			query = UpdateQueryBuilder.Create(SystemTables.xAccessRights, database).UpdateWithRowLock();

			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, _equal, referenceID);

			query.SetFieldValue(Fields.xAccessRights.xReferenceAuthorGroupID, xReferenceAuthorGroupID);

			return query;
		}
		
		/// <summary>
		/// Обновляет id стадии ссылок объекта в служебной таблице xAccessRights при привязке объекта к справочнику (1)
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор таблицы </param>
		/// <param name="xObjectID"> id объекта, обновляемых в таблице xAccessRights </param>
		/// <param name="stageID"> id стадии объекта, выставляемая в таблице xAccessRights </param>
		public static Query xPrepareUpdateStageQuery(DatabaseGateway database, Int32 referenceID, Int32 xObjectID, Int32 stageID)
		{
			// Sets StageID on LinkedObjects rows of one source object in table referenceID; any
			// zero argument or a null database returns null.
			UpdateQueryBuilder query = null;

			if (database == null || referenceID == 0 || xObjectID == 0)
				return query;

			query = UpdateQueryBuilder.Create(SystemTables.xAccessRights, database).UpdateWithRowLock();

			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, _equal, referenceID);
			query.Where.AddTerm(Fields.xAccessRights.xObjectID, _equal, xObjectID);

			query.SetFieldValue(Fields.xAccessRights.StageID, stageID);

			return query;
		}
		
		/// <summary>
		/// Обновляет id стадии ссылок объекта в служебной таблице xAccessRights при привязке объекта к справочнику (2)
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="referenceID"> идентификатор таблицы </param>
		/// <param name="xObjectIDs"> id объектов, обновляемых в таблице xAccessRights </param>
		/// <param name="stageID"> id стадии объекта, выставляемая в таблице xAccessRights </param>
		public static Query xPrepareUpdateStageQuery(DatabaseGateway database, Int32 referenceID, List<Int32> xObjectIDs, Int32 stageID)
		{
			UpdateQueryBuilder query = null;

			if (database == null || referenceID == 0 || xObjectIDs == null || xObjectIDs.Count == 0)
				return query;

			// A single object delegates to the scalar overload, which matches by equality instead
			// of IN.
			if (xObjectIDs.Count == 1)
				return xPrepareUpdateStageQuery(database, referenceID, xObjectIDs[0], stageID);

			query = UpdateQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database).UpdateWithRowLock();

			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, _equal, referenceID);
			query.Where.AddOneOfTerm(Fields.xAccessRights.xObjectID, xObjectIDs);

			query.SetFieldValue(Fields.xAccessRights.StageID, stageID);

			return query;
		}

		/// <summary>
		/// Для всех объектов ссылок в служебной таблице xAccessRights с удаляемой стадией, ставит stageID = 0
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="deletedStageID"> id удаляемой стадии </param>
		public static Query xPrepareDeleteStageQuery(DatabaseGateway database, Int32 deletedStageID)
		{
			// Resets StageID to 0, the value new rows are inserted with, on every LinkedObjects
			// row that points at the deleted stage.
			UpdateQueryBuilder query = null;

			if (database == null || deletedStageID == 0)
				return query;

			query = UpdateQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database).UpdateWithRowLock();

			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
			query.Where.AddTerm(Fields.xAccessRights.StageID, _equal, deletedStageID);

			query.SetFieldValue(Fields.xAccessRights.StageID, 0);

			return query;
		}
		#endregion

		#region queries для TSlaveGateway
		/// <summary>
		/// Готовит пакетный запрос для удаления значений из служебной таблицы xAccessRights
		/// для каждой ссылки с учетом её направленности
		/// </summary>
		/// <param name="batch"> пакетный запрос </param>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="links"> массив данных, с id ссылки, masterID и slaveId </param>
		public static Int32 BatchAddDeleteLinksQuery(Batch batch, DatabaseGateway database, IList<SimpleLink> links)
		{
			// Counts added queries, at most one per link. checkValues is passed as false, so zero
			// object ids widen the match instead of skipping the link.
			if (batch == null || database == null || links == null || links.Count == 0)
			{
				_logger.Trace("[BatchAddDeleteLinksQuery]: result = 0 (source data)");
				return 0;
			}

			Int32 result = 0;
			Dictionary<Int32, ParameterGroup> parameterGroups = new Dictionary<Int32, ParameterGroup>();

			foreach (SimpleLink link in links)
			{
				// An unknown LinkID gives null, for which xPrepareDeleteLinkQuery returns null and
				// the link is skipped.
				ParameterGroup linkGroup = GetParameterGroup(database, link.LinkID, parameterGroups, false);

				Query query = xPrepareDeleteLinkQuery(database, linkGroup, link.MasterID, link.SlaveID, false, link.MasterGroupID, link.SlaveGroupID);

				if (query != null)
				{
					++result;
					batch.AddQuery(query);
				}
			}

			_logger.Trace("[BatchAddDeleteLinksQuery]: result.Count = '{0}'", result);

			return result;
		}

		/// <summary>
		/// Готовит запрос для удаления значений из служебной таблицы xAccessRights
		/// согласно объекту и направленности ссылки
		/// </summary>
		/// <param name="database"> экземпляр gateway базы данных </param>
		/// <param name="linkGroup"> группа ссылки </param>
		/// <param name="masterId"> Идентификатор объекта</param>
		/// <param name="slaveId"> Идентификатор связываемого объекта</param>
		/// <param name="checkValues"> проверять заданность идентификаторов</param>
		/// <param name="masterGroupID"> Идентификатор группы объекта</param>
		/// <param name="slaveGroupID"> Идентификатор группы связываемого объекта</param>
		public static Query xPrepareDeleteLinkQuery(DatabaseGateway database
			, ParameterGroup linkGroup
			, Int32 masterId, Int32 slaveId
			, Boolean checkValues = true
			, Int32 masterGroupID = 0, Int32 slaveGroupID = 0)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("[xPrepareDeleteLinkQuery]");
			nlogParameterGroup(linkGroup, "linkGroup", "xPrepareDeleteLinkQuery");
			_logger.Trace("[xPrepareDeleteLinkQuery]: database = '{0}', masterId = '{1}', slaveId = '{2}', checkValues = '{3}'", database != null ? database.DatabaseName : "null", masterId, slaveId, checkValues);

			// A link with Key.Id 0 has no LinkTypeID to match, so no query is built.
			if (database == null || linkGroup == null || linkGroup.Key.Id == 0)
			{
				_logger.Trace("[xPrepareDeleteLinkQuery]: result = null (database | linkGroup)");
				return null;
			}

			// With checkValues both object ids are required; without it a zero id only drops that
			// term, widening the delete. Example: masterId 5, slaveId 0 removes every row from
			// object 5 through this link.
			if (checkValues)
			{
				if (masterId == 0 || slaveId == 0)
				{
					_logger.Trace("[xPrepareDeleteLinkQuery]: result = null (checkValues)");
					return null;
				}
			}

			if (masterGroupID == 0)
				masterGroupID = linkGroup.GetMasterGroupId();

			if (slaveGroupID == 0)
				slaveGroupID = linkGroup.GetSlaveGroupId();

			_logger.Trace("[xPrepareDeleteLinkQuery]: masterGroupID = {0}, slaveGroupID = {1}", masterGroupID, slaveGroupID);

			// Links without linked access get no delete and null is returned.
			if (IsLinkSupported(linkGroup))
			{
				if (checkValues)
				{
					if (masterGroupID == 0 || slaveGroupID == 0)
					{
						_logger.Trace("[xPrepareDeleteLinkQuery]: result = null (checkValues for supported link)");
						return null;
					}
				}

				Int32 linkAccessType = linkGroup.CheckAccess;
				Boolean backward = (linkAccessType & (AccessInheritanceType.FromBtoA)) == AccessInheritanceType.FromBtoA;

				var query = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database).DeleteWithRowLock();
				query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
				query.Where.AddTerm(Fields.xAccessRights.LinkTypeID, _equal, linkGroup.Key.Id);

				// Bidirectional rows exist in both orientations, so the OR matches rows stored
				// master to slave and rows stored slave to master.
				if ((linkAccessType & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA))
				{
					// Для двунаправленной ссылки удаляем записи в обоих направлениях
					var orBlock = query.Where.AddBlock(LogicalOperatorType.Or);

					var directBlock = orBlock.AddBlock();
					directBlock.AddTerm(Fields.xAccessRights.xReferenceID, _equal, masterGroupID);
					if (slaveGroupID != 0)
						directBlock.AddTerm(Fields.xAccessRights.ReferenceID, _equal, slaveGroupID);
					if (masterId != 0)
						directBlock.AddTerm(Fields.xAccessRights.xObjectID, _equal, masterId);
					if (slaveId != 0)
						directBlock.AddTerm(Fields.xAccessRights.ObjectID, _equal, slaveId);

					var reverseBlock = orBlock.AddBlock();
					reverseBlock.AddTerm(Fields.xAccessRights.xReferenceID, _equal, slaveGroupID);
					if (masterGroupID != 0)
						reverseBlock.AddTerm(Fields.xAccessRights.ReferenceID, _equal, masterGroupID);
					if (slaveId != 0)
						reverseBlock.AddTerm(Fields.xAccessRights.xObjectID, _equal, slaveId);
					if (masterId != 0)
						reverseBlock.AddTerm(Fields.xAccessRights.ObjectID, _equal, masterId);
				}
				else
				{
					// One-direction rows are matched in the orientation BatchAddInsertLinkQuery
					// wrote them: for FromBtoA alone the source columns take slaveGroupID and
					// slaveId.
					Int32 value = !backward ? masterGroupID : slaveGroupID;
					query.Where.AddTerm(Fields.xAccessRights.xReferenceID, _equal, value);

					value = !backward ? slaveGroupID : masterGroupID;
					if (value != 0)
						query.Where.AddTerm(Fields.xAccessRights.ReferenceID, _equal, value);

					value = !backward ? masterId : slaveId;
					if (value != 0)
						query.Where.AddTerm(Fields.xAccessRights.xObjectID, _equal, value);

					value = !backward ? slaveId : masterId;
					if (value != 0)
						query.Where.AddTerm(Fields.xAccessRights.ObjectID, _equal, value);
				}

				return query;
			}
			else
				_logger.Trace("[xPrepareDeleteLinkQuery]: result = null (link is not supported)");

			return null;
		}

		/// <summary>
		/// Same as xPrepareDeleteLinkQuery with checkValues false, so zero ids act as wildcards
		/// instead of aborting.
		/// </summary>
		public static Query xPrepareDeletePartialLinkQuery(DatabaseGateway database
			, ParameterGroup linkGroup
			, Int32 masterId, Int32 slaveId
			, Int32 masterGroupID = 0
			, Int32 slaveGroupID = 0)
			=> xPrepareDeleteLinkQuery(database, linkGroup, masterId, slaveId, false, masterGroupID, slaveGroupID);
		#endregion
		#endregion

		#region queries по-непосредственные
		// Подготавливаем SQL-запрос вставки правил доступа, наследуемых по всем ссылкам данного типа
		private static Query xPrepare_Create_xAccessRights(DatabaseGateway database
			, String linksTable, String linksTableAlias, String masterTableAlias
			, ParameterGroup linkGroup
			, ParameterGroup masterGroup
			, ParameterGroup slaveGroup
			, Boolean isReverse)
		{
			// Builds one INSERT ... SELECT that creates LinkedObjects rows for every live row of
			// the links table in one direction. Each row takes the source object's ServiceData
			// (via MAX) and optionally its owner, and an anti-join against xAccessRights skips
			// rows that already exist. Returns null for a null database or link, or when the
			// source group is null.
			_logger.Trace(Environment.NewLine);
			_logger.Trace("[xPrepare_Create_xAccessRights]");
			nlogParameterGroup(linkGroup, "linkGroup", "xPrepare_Create_xAccessRights");
			nlogParameterGroup(masterGroup, "masterGroup", "xPrepare_Create_xAccessRights");
			nlogParameterGroup(slaveGroup, "slaveGroup", "xPrepare_Create_xAccessRights");
			_logger.Trace("[xPrepare_Create_xAccessRights]: linksTable = '{0}', linksTableAlias = '{1}', masterTableAlias = '{2}'", linksTable, linksTableAlias, masterTableAlias);

			if (database == null || linkGroup == null)
			{
				_logger.Trace("[xPrepare_Create_xAccessRights]: result = null (source data)");
				return null;
			}

			ParameterGroup accessMaster;
			ParameterGroup accessSlave;

			// isReverse swaps roles so the slave group becomes the access source.
			if (isReverse)
			{
				accessMaster = slaveGroup;
				accessSlave = masterGroup;
			}
			else
			{
				accessMaster = masterGroup;
				accessSlave = slaveGroup;
			}

			// Only the source is null-checked; for non-AnyReference links accessSlave.Key.Id is
			// read below, so a slave group is needed, which CanCreateLink ensures in
			// UpdateLinkInheritedAccesses.
			if (accessMaster == null)
			{
				_logger.Trace("[xPrepare_Create_xAccessRights]: result = null (accessMaster = null)");
				return null;
			}

			var naming = database.Naming;

			var query = InsertSelectQueryBuilder.Create(naming.GetTableName(SystemTables.xAccessRights), naming.GetTableName(linksTable, linksTableAlias), database);

			// Линки, у которых объект был удален, не должны обрабатываться
			if (linkGroup.LinkType != LinkType.AnyReference)
				query.Select.Where.AddTerm(naming.GetFieldName(linksTableAlias), LinkSystemFields.DeletedChangelistID, _equal, 0);
			else
			{
				// AnyReference links share CrossLinks, so rows are limited to those whose
				// MasterGroupID is the source table and whose DeleteChangeListID is 0; dedicated
				// link tables instead filter on DeletedChangelistID = 0.
				query.Select.Where.AddTerm(naming.GetFieldName(linksTableAlias), Fields.CrossLinks.MasterGroupID, _equal, accessMaster.Key.Id);
				query.Select.Where.AddTerm(naming.GetFieldName(linksTableAlias), Fields.CrossLinks.DeleteChangeListID, _equal, 0);
			}

			// The OwnerID column check is made on linksTable.
			Boolean masterTableSupportsOwner = _columnsCache.CheckColumnExists(database, linksTable, SystemFields.OwnerID, true);

			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.AccessTypeID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.ReferenceID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.ObjectID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.xReferenceID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.xObjectID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.xAccessObjectID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.LinkTypeID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.xAuthorID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.xReferenceAuthorGroupID));
			query.AddInsertField(naming.GetFieldName(Fields.xAccessRights.StageID));

			// Literal LinkedObjects value, also reused in the anti-join terms below.
			String accessMasterReferenceIDFieldExpression = ((Int32) AccessTypeID.LinkedObjects).ToString();

			// Insert: AccessTypeID
			query.Select.AddField(naming.GetFieldName(String.Empty, accessMasterReferenceIDFieldExpression, Fields.xAccessRights.AccessTypeID.EnumToString()));

			String accessSlaveReferenceIDFieldExpression;

			// Fixed link tables know the receiving table, so it becomes a literal; AnyReference
			// rows read it per row from CrossLinks, swapped when isReverse.
			if (linkGroup.LinkType != LinkType.AnyReference)
				accessSlaveReferenceIDFieldExpression = accessSlave.Key.Id.ToString();
			else
				accessSlaveReferenceIDFieldExpression = isReverse
					? naming.GetFieldName(Fields.CrossLinks.MasterGroupID)
					: naming.GetFieldName(Fields.CrossLinks.SlaveGroupID);

			// Insert: ReferenceID
			query.Select.AddField(naming.GetFieldName(String.Empty, accessSlaveReferenceIDFieldExpression, Fields.xAccessRights.ReferenceID.EnumToString()));

			// On reverse the receiving object is the link's MasterID and the source object its
			// SlaveID.
			String accessSlaveObjectIDFieldExpression = isReverse
				? naming.GetFieldName(Fields.CrossLinks.MasterID)
				: naming.GetFieldName(Fields.CrossLinks.SlaveID);

			// Insert: ObjectID
			query.Select.AddField(naming.GetFieldName(linksTableAlias, accessSlaveObjectIDFieldExpression, Fields.xAccessRights.ObjectID.EnumToString()));

			String accessMasterReferenceIDField;

			if (linkGroup.LinkType != LinkType.AnyReference)
				accessMasterReferenceIDField = naming.GetFieldName(String.Empty, accessMaster.Key.Id.ToString());
			else
				accessMasterReferenceIDField = isReverse
					? naming.GetFieldName(Fields.CrossLinks.SlaveGroupID)
					: naming.GetFieldName(Fields.CrossLinks.MasterGroupID);

			// Insert: xReferenceID
			query.Select.AddField(naming.GetFieldName(String.Empty, accessMasterReferenceIDField, Fields.xAccessRights.xReferenceID.EnumToString()));

			String accessMasterObjectIDFieldExpression = isReverse
				? naming.GetFieldName(Fields.CrossLinks.SlaveID)
				: naming.GetFieldName(Fields.CrossLinks.MasterID);

			// Insert: xObjectID
			query.Select.AddField(naming.GetFieldName(linksTableAlias, accessMasterObjectIDFieldExpression, Fields.xAccessRights.xObjectID.EnumToString()));

			String accessMasterObjectIDField;

			// Insert: xAccessObjectID
			if (accessMaster.IsAccessEnabled())
			{
				// MAX(ISNULL(ServiceData, 0)) is needed because of the GROUP BY below and
				// collapses several joined master rows to the highest value.
				accessMasterObjectIDField = database.SystemFunctions.Max(
						database.SystemFunctions.IsNull(naming.GetFieldName(SystemFields.ServiceData), "0")
					);
			}
			else
				accessMasterObjectIDField = "0";

			query.Select.AddField(naming.GetFieldName(String.Empty, accessMasterObjectIDField, Fields.xAccessRights.xAccessObjectID.EnumToString()));

			String accessLinkIDField = linkGroup.Key.Id.ToString();

			// Insert: LinkTypeID
			query.Select.AddField(naming.GetFieldName(String.Empty, accessLinkIDField, Fields.xAccessRights.LinkTypeID.EnumToString()));

			String xAuthorIDField;
			String xReferenceAuthorGroupIDField;
			// Author columns are filled only when the source group has an author group above 0 and
			// the links table has OwnerID; otherwise both are 0.
			Boolean supportsAuthor = accessMaster.AuthorAccessGroupId > 0;

			// Entity setting AuthorGroupID
			if (supportsAuthor && masterTableSupportsOwner)
			{
				xAuthorIDField = database.SystemFunctions.IsNull(naming.GetFieldName(SystemFields.OwnerID), "0");
				xReferenceAuthorGroupIDField = accessMaster.AuthorAccessGroupId.ToString();
			}
			else
			{
				xAuthorIDField = "0";
				xReferenceAuthorGroupIDField = "0";
			}

			// Insert: xAuthorID, xReferenceAuthorGroupID
			query.Select.AddField(naming.GetFieldName(String.Empty, xAuthorIDField, Fields.xAccessRights.xAuthorID.EnumToString()));
			query.Select.AddField(naming.GetFieldName(String.Empty, xReferenceAuthorGroupIDField, Fields.xAccessRights.xReferenceAuthorGroupID.EnumToString()));

			String stageIDField = "0";

			// Insert: StageID
			query.Select.AddField(naming.GetFieldName(String.Empty, stageIDField, Fields.xAccessRights.StageID.EnumToString()));

			// Left join of the source table on the link's source object id, so link rows without a
			// matching source row still produce a row, with ServiceData becoming 0.
			query.Select.AddJoin(accessMaster, "masterTable", JoinType.LeftOuter)
							.On.AddTerm(linksTableAlias,
								!isReverse ? naming.GetFieldName(Fields.CrossLinks.MasterID) : naming.GetFieldName(Fields.CrossLinks.SlaveID),
								"=", masterTableAlias, naming.GetFieldName(SystemFields.SystemRecordID));

			// Исключаем уже существующие записи
			String accessRightsAlias = naming.GetAlias("ar");
			// Anti-join on the values being inserted; keeping only rows where the joined PK IS
			// NULL makes rerunning the statement add no duplicates. xAccessObjectID and
			// xReferenceAuthorGroupID are not among the join terms.
			TermBlock accessRightsJoinTerms = query.Select.AddJoin(SystemTables.xAccessRights, accessRightsAlias, JoinType.LeftOuter, false).On;
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.AccessTypeID), "=", accessMasterReferenceIDFieldExpression);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.ReferenceID), "=", accessSlaveReferenceIDFieldExpression);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.ObjectID), "=", accessSlaveObjectIDFieldExpression);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.xReferenceID), "=", accessMasterReferenceIDField);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.xObjectID), "=", accessMasterObjectIDFieldExpression);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.LinkTypeID), "=", accessLinkIDField);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.xAuthorID), "=", xAuthorIDField);
			accessRightsJoinTerms.AddTerm(naming.GetFieldName(accessRightsAlias, Fields.xAccessRights.StageID), "=", stageIDField);

			query.Select.Where.AddTerm(naming.GetFieldName(accessRightsAlias), Fields.xAccessRights.PrimaryKey, "IS", database.ValuesManager.NullValueString);

			// One inserted row per (receiving object, source object) pair, e.g. a link 1 to 2
			// joined to three edition rows of object 1 yields one row.
			query.Select.AddGroup(accessSlaveObjectIDFieldExpression).AddGroup(accessMasterObjectIDFieldExpression);

			_logger.Trace("[xPrepare_Create_xAccessRights]: DONE");

			return query;
		}
		#endregion

		/// <summary>
		/// Rebuilds the inherited rows of one table in a single session. Commit and the AccessCache
		/// clear run only after every link has been processed, so an exception on any step skips
		/// both.
		/// </summary>
		public static void UpdateLinkInheritedAccesses(DatabaseGateway database, Int32 referenceID)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("UpdateLinkInheritedAccesses");

			if (database == null || referenceID == 0) return;

			using (var session = new DatabaseSession(database, $"{nameof(UpdateLinkInheritedAccesses)} ({DateTime.UtcNow}, {Environment.CurrentManagedThreadId}", true, IsolationLevel.Unspecified))
			{
				// Unsupported servers leave inside the session without committing anything.
				if (!IsLinkInheritedAccessSupported(database)) return;

				var cache = new Dictionary<int, ParameterGroup>();

				ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, null);
				// The returned collection is cast to List<ParameterGroup> so Find and FindAll can
				// be used.
				var parameterGroupTree = (List<ParameterGroup>) gateway.GetParameterGroupTree(new GuidKey(referenceID, Guid.Empty), LoadChildParameterGroupsMode.All, true, true);

				// Подгрузим сначала (TableGroup + Все Дочерние Группы, Ссылки (+x2) из дочерних Групп на объекты) в кэш
				var referenceGroup = parameterGroupTree.Find(group => group.GroupType == ParameterGroupType.Table);
				// Seeding the cache with the table's own group means lookups of referenceID below
				// never reach the database; it may be null if the tree has no Table group.
				cache[referenceID] = referenceGroup;

				// Удаляем лишние ссылки
				PreparePurgeInvalidLinksQuery(database).ExecuteNonQuery(false, IsolationLevel.Unspecified);

				// Only links with some linked access are rebuilt, and they are cached so later
				// lookups by their id are served from memory.
				List<ParameterGroup> linkGroups = parameterGroupTree.FindAll(group => IsLinkSupported(group));

				linkGroups.ForEach(item => cache[item.Key.Id] = item);

				// Стираем все правила доступа, унаследованные ссылками справочника
				RemoveAccessesInheritedByAllReferenceLinks(database, referenceID);
				
				// В цикле добавляем right accesses для каждой ссылки
				for (Int32 i = 0; i < linkGroups.Count; i++)
				{
					var linkGroup = linkGroups[i];

					// Подоготавливаем необходимые данные
					String linksTable = linkGroup.LinkType != LinkType.AnyReference ? linkGroup.TableName : SystemTables.CrossLinks.EnumToString();
					// Master and slave are loaded in references-only mode and shared through the
					// cache across iterations.
					ParameterGroup master = GetParameterGroup(database, linkGroup.MasterGroupId, cache);
					ParameterGroup slave = GetParameterGroup(database, linkGroup.SlaveGroupId, cache);
					// Exactly one case holds: forward only, backward only, or both. Example:
					// FromBtoA alone makes backward true and runs only the reverse insert.
					Boolean biDirectional = (linkGroup.CheckAccess & (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA)) == (AccessInheritanceType.FromAtoB | AccessInheritanceType.FromBtoA);
					Boolean backward = !biDirectional && (linkGroup.CheckAccess & AccessInheritanceType.FromBtoA) == AccessInheritanceType.FromBtoA;

					if (CanCreateLink(linkGroup, master, slave))
					{
						String linksTableAlias = "linksTable", masterTableAlias = "masterTable";

						// Создаем прямой запрос вставки
						if (!backward || biDirectional)
						{
							Query query = xPrepare_Create_xAccessRights(database, linksTable, linksTableAlias, masterTableAlias
								, linkGroup, master, slave
								, false);

							// Long timeout, as one statement covers every row of the links table;
							// a null query, for a missing source group, is skipped.
							query?.ExecuteNonQuery(Timeouts.LongOperationTimeout, false, IsolationLevel.Unspecified);
						}

						// Если требуется обратное обновление, то создаем реверс запрос вставки
						if (backward || biDirectional)
						{
							Query query = xPrepare_Create_xAccessRights(database, linksTable, linksTableAlias, masterTableAlias
								, linkGroup, master, slave
								, true);

							query?.ExecuteNonQuery(Timeouts.LongOperationTimeout, false, IsolationLevel.Unspecified);
						}
					}
				}

				session.Commit();
				// Cleared after commit so later access checks see the rebuilt rows.
				AccessCache.Instance.ClearAccessRights();
			}
		}

		/// <summary>
		/// Clears the rows of every link in the table's tree that CanRemoveLink selects.
		/// checkAccess false includes links whose linked access has been switched off, so their
		/// leftover rows go too. Returns without action on unsupported servers.
		/// </summary>
		private static void RemoveAccessesInheritedByAllReferenceLinks(DatabaseGateway database, Int32 referenceID)
		{
			_logger.Trace(Environment.NewLine);
			_logger.Trace("RemoveAccessesInheritedByAllReferenceLinks");

			if (database == null || referenceID == 0 || !IsLinkInheritedAccessSupported(database))
				return;

			// Local cache, separate from the one UpdateLinkInheritedAccesses builds.
			Dictionary<Int32, ParameterGroup> cache = new Dictionary<Int32, ParameterGroup>();

			ParameterGroupsGateway tableGateway = new ParameterGroupsGateway(database, null);
			ParameterGroupCollection referenceParameterGroupsTree = tableGateway.GetParameterGroupTree(new GuidKey(referenceID, Guid.Empty), LoadChildParameterGroupsMode.All, true, true);

			List<ParameterGroup> alllinksGroups = new List<ParameterGroup>(referenceParameterGroupsTree.Count);

			for (Int32 i = 0; i < referenceParameterGroupsTree.Count; i++)
			{
				ParameterGroup group = referenceParameterGroupsTree[i];

				if (IsLinkSupported(group, false))
				{
					ParameterGroup masterGroup = GetParameterGroup(database, group.MasterGroupId, cache);
					ParameterGroup slaveGroup = GetParameterGroup(database, group.SlaveGroupId, cache);

					if (CanRemoveLink(referenceID, group, masterGroup, slaveGroup))
						alllinksGroups.Add(group);
				}
			}

			// Each link's delete is executed immediately, one statement per link.
			alllinksGroups.ForEach(linksGroup =>
			{
				RemoveAccessesInheritedByLink(database, linksGroup);
			});
		}

		/// <summary>
		/// Удаляет все правила доступа, унаследованные этой ссылкой.	
		/// </summary>
		/// <param name="database">База данных</param>
		/// <param name="linkGroup"> параметры ссылки правил доступа </param>
		private static void RemoveAccessesInheritedByLink(DatabaseGateway database, ParameterGroup linkGroup)
		{
			// Deletes all LinkedObjects rows of this link type between its two tables, whatever
			// the objects; non-link groups are ignored.
			if (database == null || linkGroup == null || !linkGroup.IsLink) return;

			Int32 masterGroupId = linkGroup.MasterGroupId;
			Int32 slaveGroupId = linkGroup.SlaveGroupId;
			Int32 linkId = linkGroup.Key.Id;

			var query = DeleteQueryBuilder.Create(database.Naming.GetTableName(SystemTables.xAccessRights), database).DeleteWithRowLock();
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, _equal, (Int32) AccessTypeID.LinkedObjects);
			query.Where.AddTerm(Fields.xAccessRights.LinkTypeID, _equal, linkId);

			// block1 matches rows stored master to slave; block2 holds the slave to master terms
			// and is added through AddBlockInversed. With slaveGroupId 0, block1 keeps only the
			// source term and block2 only the receiving term.
			var block = query.Where.AddBlock(LogicalOperatorType.Or);
			var block1 = block.AddBlock();
			var block2 = block.AddBlockInversed();
			block1.AddTerm(Fields.xAccessRights.xReferenceID, _equal, masterGroupId);
			if (slaveGroupId != 0)
			{
				block1.AddTerm(Fields.xAccessRights.ReferenceID, _equal, slaveGroupId);
				block2.AddTerm(Fields.xAccessRights.xReferenceID, _equal, slaveGroupId);
			}
			block2.AddTerm(Fields.xAccessRights.ReferenceID, _equal, masterGroupId);

			// CommandTimeout is set to six hours, 21600 seconds, for the duration of this using
			// block around the delete.
			using (new FixValue<Int32>(query.Database, "CommandTimeout", (Int32) TimeSpan.FromHours(6).TotalSeconds, true))
			{
				query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// True only for SqlServer databases that contain the xAccessRights table, checked through
		/// the shared table cache; null gives false.
		/// </summary>
		private static Boolean IsLinkInheritedAccessSupported(DatabaseGateway database)
		{
			if (database != null)
				if (database.DatabaseServer == DatabaseServerType.SqlServer || database.DatabaseServer == DatabaseServerType.SqlServer)
					return TableExistCache.Instance.CheckTableExists(database, SystemTables.xAccessRights);

			return false;
		}

		public static Boolean IsLinkSupported(ParameterGroup group, Boolean checkAccess = true)
		{
			// With checkAccess false only being a link matters; otherwise the CheckAccess value
			// must allow some linked access.
			Boolean result = group != null && group.IsLink && (checkAccess ? AccessRightsHelper.CheckAnyLinkedAccess(group.CheckAccess) : true);

			_logger.Trace(Environment.NewLine);
			nlogParameterGroup(group, "group", "IsLinkSupported");
			_logger.Trace($"{nameof(IsLinkSupported)}: result = '{result}'");

			return result;
		}

		/// <summary>
		/// Cache hits return first, even for a null database; zero returns null. refsOnly true
		/// loads the references-only tree and returns its Table group; false loads no children and
		/// also accepts a Link group, which is what LinkID lookups need.
		/// </summary>
		private static ParameterGroup GetParameterGroup(DatabaseGateway database
			, Int32 referenceID
			, Dictionary<Int32, ParameterGroup> cache = null
			, Boolean refsOnly = true)
		{
			if (referenceID == 0) return null;

			if (cache != null && cache.TryGetValue(referenceID, out var value))
				return value;

			if (database == null) return null;

			ParameterGroup result;
			var gateway = new ParameterGroupsGateway(database, null);

			var parameterGroupTree = gateway.GetParameterGroupTree(new GuidKey(referenceID, Guid.Empty)
						, refsOnly ? LoadChildParameterGroupsMode.ReferencesOnly : LoadChildParameterGroupsMode.None, true, true);

			result = refsOnly
				? parameterGroupTree.Find(group => group.GroupType == ParameterGroupType.Table)
				: parameterGroupTree.Find(group => group.GroupType == ParameterGroupType.Table || group.GroupType == ParameterGroupType.Link);

			// Добавляем в кэш, чтобы для следующих ссылок взять из кэша
			if (result != null && cache != null)
				cache[result.Key.Id] = result;
			
			return result;
		}
	}
}
