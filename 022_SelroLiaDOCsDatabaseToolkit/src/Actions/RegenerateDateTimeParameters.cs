/*
 * Turns calculated date/time parameters that have a non-empty expression into default-value
 * parameters, then rewrites the stored values of the affected groups. Group ids are collected
 * first, the parameter rows are updated, and the group cache is cleared. Then each affected
 * group's DateTime and Time columns are rewritten through GetDateTimeOffset. Master groups found
 * with status Disabled get SetReferenceActivityStatus false during the pass and true at the end.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System.Collections.Generic;
	using System.Linq;
	using Data;
	using Database;
	using Database.ChangingData;
	using Database.Select;
	using Database.Terms;
	using DatabaseObjects.Cache;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using DatabaseObjects.Gateways;
	using SystemTables = DatabaseObjects.SystemTables;

	public class RegenerateDateTimeParameters : SetupAction
	{
		public RegenerateDateTimeParameters() { }

		protected override void Run(DatabaseSession session)
		{
			// DateTimeOffset parameters are selected and have their calculation type changed, but
			// their values are not rewritten below.
			var dateTimeParameterTypes = new[] { (int)ParameterTypeId.DateTime, (int)ParameterTypeId.DateTimeOffset, (int)ParameterTypeId.Time };

			var parameterGroups = SelectQueryBuilder.Create(SystemTables.Parameters, Database)
				.AddField(DatabaseObjects.Fields.Parameters.GroupId)
				.WithOneOfTerm(Parameters.ParameterTypeId, dateTimeParameterTypes)
				.WithTerm(Parameters.ExpressionString, "<>", Database.Escape(string.Empty))
				.WithTerm(Parameters.ParameterCalculationType, "=", (int) ParameterCalculationType.Calculated);

			// Yields one id per group, even when a group has several matching parameters.
			parameterGroups.Distinct = true;

			var groupIds = new List<int>();

			using (var dr = parameterGroups.ExecuteReader())
			{
				while (dr.Read()) groupIds.Add(dr.GetInt32(0));
			}

			// Uses the same filter as the select above, so it must run after the group ids are
			// read: it changes the calculation type that filter matches on.
			UpdateQueryBuilder.Create(SystemTables.Parameters, Database)
				.SetFieldValue(Parameters.ParameterCalculationType, (int) ParameterCalculationType.DefaultValue)
				.WithOneOfTerm(Parameters.ParameterTypeId, dateTimeParameterTypes)
				.WithTerm(Parameters.ExpressionString, "<>", Database.Escape(string.Empty))
				.WithTerm(Parameters.ParameterCalculationType, "=", (int) ParameterCalculationType.Calculated)
				.ExecuteNonQuery(false);

			// Cleared so the groups loaded next reflect the updated parameter rows rather than
			// cached copies.
			ParameterGroupCache.Clear();

			{
				var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
				var groups = parameterGroupsGateway.GetParameterGroups(groupIds.Distinct(), true, true);

				// Групповые, которые необходимо отредактировать
				var disabledReferenceIdList = new HashSet<int>();
				foreach (ParameterGroup group in groups)
				{
					foreach (ParameterInfo parameter in group.Parameters)
					{
						switch (parameter.ParameterType)
						{
							case ParameterTypeId.DateTime:
							case ParameterTypeId.Time:
								var updateQuery = UpdateQueryBuilder.Create(group, Database);
								updateQuery.CheckFieldExistance = parameter.FieldName;
								updateQuery
									.SetFieldValue(parameter,
										updateQuery.Func(DatabaseObjects.Functions.GetDateTimeOffset, (int) parameter.ParameterType, 0, 0, 0, 0, 0, 0,
											updateQuery.Field(parameter)))
									.ExecuteNonQuery(false);
								break;
						}
					}

					var masterGroup = parameterGroupsGateway.GetMasterGroup(group);
					// The set ensures each master group is switched off at most once, even when
					// several of its groups are processed.
					if (masterGroup != null && !disabledReferenceIdList.Contains(masterGroup.Key.Id) && masterGroup.ActivityStatus == GroupActivityStatus.Disabled)
					{
						// Делаем недоступным
						parameterGroupsGateway.SetReferenceActivityStatus(masterGroup.Key.Id, false);
						disabledReferenceIdList.Add(masterGroup.Key.Id);
					}
				}

				// Reactivation runs only after every group has been rewritten.
				foreach (int id in disabledReferenceIdList) parameterGroupsGateway.SetReferenceActivityStatus(id, true);
			}
		}

		public override bool Visible
		{
			get { return false; }
		}
	}
}
