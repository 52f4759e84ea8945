/*
 * Copies user start and end dates from two ordinary parameters of the options set group into its
 * system activity date fields. Run first reads Guid, start and end for all rows into a list and
 * closes the reader. It then calls CopyToSystemParameters once per collected row to update the row
 * with that Guid. Run returns without changes when the group is missing, lacks activity date
 * support, or lacks either date parameter.
 */
using System;
using System.Data;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertUserParametersDateAction : SetupAction
	{
		private static readonly Guid _userStartDateField = new Guid("03d940ce-da5d-433f-ab1a-2e0efbc27fb2");

		private static readonly Guid _userEndDateField = new Guid("44f021a6-556c-4bf8-9055-858ec3773bc2");

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			var optionsSetGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.OptionsSet, true, true, true, true);

			// The null-conditional comparison sends a missing group and a group without activity
			// dates to the same early return.
			if (optionsSetGroup?.SupportsActivityDates != true)
			{
				return;
			}

			ParameterInfo startDateParameter = optionsSetGroup.Parameters.Find(_userStartDateField);
			ParameterInfo endDateParameter = optionsSetGroup.Parameters.Find(_userEndDateField);
			if ((startDateParameter == null) || (endDateParameter == null))
			{
				return;
			}

			var userParameters = new System.Collections.Generic.List<(Guid UserGuid, DateTime? StartDate, DateTime? EndDate)>();

			var selectQuery = SelectQueryBuilder.Create(optionsSetGroup, Database)
				.AddField<SystemFields>(SystemFields.Guid)
				.AddField(startDateParameter)
				.AddField(endDateParameter);
			using (var reader = selectQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column indices 0, 1 and 2 follow the order of the AddField calls above.
					var userGuid = reader.GetGuid(0);
					var isStartDateNotNull = !reader.IsDBNull(1);
					var isEndDateNotNull = !reader.IsDBNull(2);
					DateTime? startDate = isStartDateNotNull ? reader.GetDateTime(1) : null;
					DateTime? endDate = isEndDateNotNull ? reader.GetDateTime(2) : null;
					userParameters.Add((userGuid, startDate, endDate));
				}
			}
			
			// Updates start only after the reader is disposed, so no update is issued while the
			// result set is still open.
			foreach (var userParameter in userParameters)
			{
				CopyToSystemParameters(userParameter.UserGuid, userParameter.StartDate, userParameter.EndDate, optionsSetGroup);
			}
		}

		/// <summary>
		/// Both dates are always written, so a date read as null is passed to Escape as null rather
		/// than skipped; one UPDATE runs per collected Guid.
		/// </summary>
		private void CopyToSystemParameters(Guid objectGuid, DateTime? startDateValue, DateTime? endDateValue, ParameterGroup reference)
		{
			var updateQuery = UpdateQueryBuilder.Create(reference, Database);
			updateQuery
				.SetFieldValue(SystemFields.ActivityStartDate, updateQuery.Escape(startDateValue, ParameterTypeId.DateTime, true))
				.SetFieldValue(SystemFields.ActivityEndDate, updateQuery.Escape(endDateValue, ParameterTypeId.DateTime, true))
				.WithTerm(SystemFields.Guid, OperationType.Equal, updateQuery.Escape(objectGuid));
			updateQuery.ExecuteNonQuery();
		}
	}
}
