/*
 * Switches Date and DateTime parameters whose SQL type is DATE to the DateTimeWithOffset SQL type,
 * then converts the stored values. Run first collects the distinct group IDs of the affected
 * parameters, because the update that follows changes SqlType and those rows would no longer
 * match. It then reloads those groups and rewrites each date column through GetDateTimeOffset.
 * Finally it deactivates each Normal master group once and reactivates it after all groups are
 * done.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.SqLite;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RegenerateDateTimeParameters : SetupAction
	{
		public RegenerateDateTimeParameters()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			// Both the select and the update filter parameters by this set of types.
			var replaceParameterTypes = new[]
			{
				(int)ParameterTypeId.DateTime,
				(int)ParameterTypeId.Date,
				(int)ParameterTypeId.DateTime
			};

			var selectQuery = SelectQueryBuilder.Create(SystemTables.Parameters, Database)
				.AddField(Parameters.GroupID)
				.WithOneOfTerm(Parameters.Type, replaceParameterTypes)
				.WithTerm(Parameters.FieldName, "<>", Database.Escape(string.Empty))
				.WithTerm(Database.Naming.GetFieldName("SqlType"), "=", (int)ParameterTypeId.Date); // Обрабатываем только те параметры, тип данных которых DATE

			selectQuery.Distinct = true;

			var ids = new List<int>();

			using (var reader = selectQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					ids.Add(reader.GetInt32(0));
				}
			}

			// Must run after the select: once SqlType changes, the same filter no longer finds
			// these parameters.
			UpdateQueryBuilder.Create(SystemTables.Parameters, Database)
				.SetFieldValue("SqlType", (int)ParameterTypeId.DateTimeWithOffset)
				.WithOneOfTerm(Parameters.Type, replaceParameterTypes)
				.WithTerm(Parameters.FieldName, "<>", Database.Escape(string.Empty))
				.WithTerm(Database.Naming.GetFieldName("SqlType"), "=", (int)ParameterTypeId.Date)
				.ExecuteNonQuery();

			// The cache is cleared right after the SqlType update and before the groups are
			// loaded.
			ParameterGroupCache.Clear();
			var groupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			ParameterGroupCollection groups = groupsGateway.GetParameterGroups(ids.Distinct(), true, true, true, false);

			// Помечаем мастер-группы на неактивации, чтобы перегенерировать их view
			var masterGroupsId = new HashSet<int>();

			foreach (ParameterGroup group in groups)
			{
				// A group whose table is missing is logged and skipped, and its master group is
				// not deactivated on its behalf.
				if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
				{
					DatabaseAction.ActionLogger.Warn(Log.LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(RegenerateDateTimeParameters)));
					continue;
				}

				foreach (ParameterInfo parameter in group.Parameters)
				{
					switch (parameter.ParameterType)
					{
						case ParameterTypeId.DateTime:
						case ParameterTypeId.Date:
							{
								UpdateQueryBuilder update = UpdateQueryBuilder.Create(group, Database);
								update.CheckFieldExistence = parameter.FieldName;
								// Each column value becomes GetDateTimeOffset applied to the
								// parameter type, six zeros and the column's current value.
								update.SetFieldValue(parameter, update.Func(Functions.GetDateTimeOffset, (int)parameter.ParameterType, 0, 0, 0, 0, 0, 0, update.Field(parameter))); // нужно приведение типов
								update.ExecuteNonQuery();
							}

							break;
					}
				}

				ParameterGroup master = groupsGateway.GetMasterGroup(group);

				// A master is deactivated only if its status is Normal, and only once; the set
				// prevents repeated deactivation when several groups share one master.
				if (master != null && !masterGroupsId.Contains(master.Key.Id) && master.ActivityStatus == GroupActivityStatus.Normal)
				{
					groupsGateway.SetReferenceActivityStatus(master.Key.Id, false, null);
					masterGroupsId.Add(master.Key.Id);
				}
			}

			// Reactivation waits until every group has been converted, so each master stays
			// inactive while the data it depends on changes.
			foreach (int id in masterGroupsId)
			{
				groupsGateway.SetReferenceActivityStatus(id, true, null);
			}
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return Texts.RegenerateDateTimeParameters; }
		}
	}
}
