/*
 * Finds ReferenceLink parameter groups whose ValuesId equals their ChildId. It loads those groups
 * together with the groups their ValuesId points to. For each link group whose table exists, and
 * whose master group was loaded and has an existing table, it deletes link rows whose ParentGuid
 * or ChildGuid is absent from the master table's Guid column.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Убирает ошибиочные ссылки (ParentId = ChildId)
	/// </summary>
	public class ClearErrorLinksToItself : SetupAction
	{
		public ClearErrorLinksToItself()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			// The last term passes a field name as the right-hand side, so it compares two columns
			// rather than a column to a literal.
			SelectQueryBuilder parameterGroupsSelect = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.AddFields<ParameterGroups>(ParameterGroups.PK, ParameterGroups.ValuesId)
				.WithTerm<ParameterGroups>(ParameterGroups.GroupType, "=", (int)ParameterGroupType.ReferenceLink)
				.WithTerm(Database.GetFieldName(ParameterGroups.ValuesId), "=", Database.GetFieldName(ParameterGroups.ChildId));

			List<int> ids = new List<int>();

			using (DbDataReader reader = parameterGroupsSelect.ExecuteReader())
			{
				while (reader.Read())
				{
					// Both the link group's PK and its ValuesId are collected, so the referenced
					// groups are loaded too and can be found by MasterGroupId below.
					ids.Add(reader.GetInt32(0));
					ids.Add(reader.GetInt32(1));
				}
			}

			// Distinct avoids asking for the same group twice when several links share a
			// referenced group.
			var parametersDictionary = new ParameterGroupsGateway(Database, DefaultSession)
				.GetParameterGroups(ids.Distinct(), false, true)
				.ToDictionary(g => g.Key.Id);

			foreach (var parameter in parametersDictionary.Values)
			{
				ParameterGroup refGroup;

				// Groups whose type, tables or master group don't check out are skipped rather
				// than failing the action.
				if (parameter.GroupType != ParameterGroupType.ReferenceLink
					|| !TableExistsQuery.TableExists(parameter.TableName, Database)
					|| !parametersDictionary.TryGetValue(parameter.MasterGroupId, out refGroup)
					|| !TableExistsQuery.TableExists(refGroup.TableName, Database)
				)
					continue;

				var links = SelectQueryBuilder.Create(refGroup, Database);
				// Distinct keeps the NOT IN list to one entry per Guid.
				links.Distinct = true;
				links.AddField<SystemFields>(SystemFields.Guid);

				var delete = DeleteQueryBuilder.Create(parameter, Database);
				// OR makes a row go when either end is missing. For example, a row with a valid
				// ParentGuid but an unknown ChildGuid is deleted.
				delete.Where.LogicalOperator = LogicalOperatorType.Or;
				delete.Where.AddOneOfTerm<LinkSystemFields>(LinkSystemFields.ParentGuid, links).Not = true;
				delete.Where.AddOneOfTerm<LinkSystemFields>(LinkSystemFields.ChildGuid, links).Not = true;

				delete.ExecuteNonQuery();
			}
		}

		public override bool Visible { get { return false; } }
	}
}
