/*
 * Deletes EventHandlers rows that belong to parameter groups with the given GUIDs, matched through
 * a subselect of their PKs. When EventType is set, only handlers of that type are deleted.
 */
using System;
using System.Data.Common;

using NLog;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ClearGroupEventHandlersAction : SetupAction
	{
		public ClearGroupEventHandlersAction(params Guid[] groupGuids)
		{
			_groupGuids = groupGuids;
		}

		protected override void Run(DatabaseSession session)
		{
			// Null or empty GUID input makes the action a no-op, rather than running an IN over an
			// empty list.
			if (_groupGuids == null || _groupGuids.Length == 0)
				return;

			var parameterGroupIdsSelect = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.AddField<Fields.ParameterGroups>(Fields.ParameterGroups.PK)
				.WithOneOfTerm(Fields.ParameterGroups.Guid, _groupGuids);

			DeleteQueryBuilder.Create(SystemTables.EventHandlers, Database)
				.WithOneOfTerm(Fields.EventHandlers.GroupID, parameterGroupIdsSelect)
				.WithTermIf(EventType != null, Fields.EventHandlers.Type, "=", () => (int)EventType)
				.ExecuteNonQuery();
		}

		Guid[] _groupGuids { get; set; }

		/// <summary>
		/// Set after construction to narrow the deletion to one event type.
		/// </summary>
		public EventType? EventType { get; set; }

		public override bool Visible { get { return false; } }
	}
}
