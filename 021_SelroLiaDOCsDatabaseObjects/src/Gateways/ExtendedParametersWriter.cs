/*
 * Writes extended parameter definitions to the database through queries built by
 * ExtendedParametersWriterQueries. Insert stores the generated id on the passed info. Delete runs
 * inside one database session that also marks ParameterInfoCache and rebuilds group views before
 * committing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;

#endregion

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Класс, содержащий функции для изменения расширенных параметров в таблицах базе данных
	/// </summary>
	internal static class ExtendedParametersWriter
	{
		#region Параметры

		#region Информация о параметрах

		internal static void InsertParameterInfo(IParametersGateway parametersGateway, ExtendedParameterInfo parameterInfo)
		{
			var query = ExtendedParametersWriterQueries.BuildInsertParameterInfoQuery(parametersGateway, parameterInfo);
			// The query's integer result becomes the new id. A result below 1 is raised as
			// ObjectNotUnique, and the key still holds that result when the exception is thrown.
			parameterInfo.Key.Id = query.ExecuteInt();

			if (parameterInfo.Key.Id < 1)
			{
				throw Fault.Build(FaultType.ObjectNotUnique);
			}
		}

        internal static void UpdateParameterInfo(IParametersGateway parametersGateway, ExtendedParameterInfo parameterInfo, ExtendedParameterInfo existingParameter)
		{
			var query = ExtendedParametersWriterQueries.BuildUpdateParameterInfoQuery(parametersGateway, parameterInfo, existingParameter);
			query.ExecuteNonQuery();
		}

		internal static void DeleteParameterInfo(IParametersGateway parametersGateway, List<ParameterGroup> groups, ExtendedParameterInfo parameterInfo)
		{
			Batch batch = ExtendedParametersWriterQueries.BuildDeleteParameterInfoBatch(parametersGateway, groups, parameterInfo);

			// The batch, cache marking and view rebuild share one session, and Commit is reached
			// only when every step succeeds.
			using (DatabaseSession dbSession = new DatabaseSession(batch.Database))
			{
				batch.Execute("DeleteParameterInfo");

				// The cache is marked before the views are rebuilt for the groups' ids, with this
				// parameter's id passed as the deleted one.
				ParameterInfoCache.MarkParameterAsDeleted(parameterInfo);

				List<Int32> groupsIds = groups.Select(group => group.Key.Id).ToList();

				ParameterAliasesOptimizeQueries.BuildGroupsViewsBatches(parametersGateway.Gateway, groupsIds, parameterInfo, deletedParameterId: parameterInfo.Key.Id).Execute();

				dbSession.Commit();
			}
		}

		#endregion

		#endregion
	}
}
