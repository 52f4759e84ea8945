/*
 * Static helpers that let diagnostics code read from the database: running a select query into a
 * list of records, fetching parameters and parameter groups through gateways, and loading SQL text
 * embedded in the assembly. Each gateway helper opens its own lightweight administrator session,
 * builds a gateway on it, makes one call and disposes the session before returning, so callers
 * need no session of their own. Resource SQL is filled with format arguments when any are given,
 * then run through the gateway's preprocessor.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using ParameterInfo = SelroLia.DOCs.Data.ParameterInfo;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers
{
	internal static class DatabaseDiagnosticsHelper
	{
		/// <summary>
		/// Wraps each row as a QueryResultRecord by default, or as a DictionaryRecord when
		/// asDictionaryRecord is true. ToList reads every row inside both using blocks; a lazy
		/// sequence would be read only after the reader and session were disposed.
		/// </summary>
		internal static List<IQueryResultRecord> GetSelectQueryResultData(this Query query, bool asDictionaryRecord = false)
		{
			using (query.Database.CreateSession())
			using (DbDataReader reader = query.ExecuteReader())
				return reader.Cast<IDataRecord>().Select(x =>
				{
					if (!asDictionaryRecord)
						return (IQueryResultRecord)new QueryResultRecord(x);

					return new DictionaryRecord(x);
				}).ToList();
		}

		internal static ParameterInfo GetParameter(DatabaseGateway databaseGateway, System.Guid parameterGuid)
		{
			using (ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession())
			{
				return new ParametersGateway(databaseGateway, sessionData).GetParameter(parameterGuid);
			}
		}

		/// <summary>
		/// Parameters are always requested; checkEmptyTableName is passed to the gateway unchanged.
		/// </summary>
		internal static ParameterGroup GetParameterGroup(DatabaseGateway databaseGateway, System.Guid parameterGroupGuid, bool checkEmptyTableName = false)
		{
			using (ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession())
			{
				// The group with its parameters, read with the administrator's session.
				return new ParameterGroupsGateway(databaseGateway, sessionData).GetParameterGroup(parameterGroupGuid, parameters: true, checkEmptyTableName: checkEmptyTableName);
			}
		}

		/// <summary>
		/// Unlike the Guid overload, this passes no parameters or checkEmptyTableName flag.
		/// </summary>
		internal static ParameterGroup GetParameterGroup(this DatabaseGateway databaseGateway, int parameterGroupId)
		{
			using (ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession())
			{
				return new ParameterGroupsGateway(databaseGateway, sessionData).GetParameterGroup(parameterGroupId);
			}
		}

		internal static ParameterGroupCollection GetParameterGroups(DatabaseGateway databaseGateway, ParameterGroupType parameterGroupType)
		{
			using (ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession())
			{
				// Parameters are loaded here; the overload that takes several types does not ask
				// for them.
				return new ParameterGroupsGateway(databaseGateway, sessionData).GetParameterGroups(parameterGroupType, loadParameterDescriptions: true);
			}
		}

		internal static ParameterGroupCollection GetParameterGroups(DatabaseGateway databaseGateway, IEnumerable<ParameterGroupType> parameterGroupTypes)
		{
			using (ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession())
			{
				return new ParameterGroupsGateway(databaseGateway, sessionData).GetParameterGroups(parameterGroupTypes);
			}
		}

		internal static ParameterInfoCollection GetGroupParameters(DatabaseGateway databaseGateway, int parameterGroupId)
		{
			using (ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession())
			{
				return new ParametersGateway(databaseGateway, sessionData).GetGroupParameters(parameterGroupId);
			}
		}

		/// <summary>
		/// Example: a resource holding "SELECT * FROM {0}" with parameters ["X"] becomes "SELECT *
		/// FROM X" before preprocessing.
		/// </summary>
		internal static string GetResourceAsString(DatabaseGateway databaseGateway, string resourceName, params string[] parameters)
		{
			string result;
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			using (StreamReader streamReader = new StreamReader(stream))
				result = streamReader.ReadToEnd();

			// Format runs only when arguments are given, so literal braces in the SQL must be
			// doubled only in resources used with parameters.
			if (!parameters.IsNullOrEmpty())
				result = string.Format(result, parameters);

			// Preprocessing comes after formatting, so the substituted values are preprocessed as
			// well.
			return databaseGateway.Preprocessor.PreprocessSql(result);
		}
	}
}
