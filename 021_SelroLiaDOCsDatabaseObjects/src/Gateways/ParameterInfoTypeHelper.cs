/*
 * Classifies a parameter as standard, generated, extended or none, builds and reads parameter
 * column names, and lists the parameters tied to an encryption certificate. Both classification
 * lookups, by int id or by GuidKey, try the shared ParameterInfoCache first and only then open a
 * session and query the tables. Inside that session the calculation type is read first, and the
 * extended-parameter table is read only when that read gives no value. The private
 * BuildReadParameterInfoFieldQuery overloads stack on one another: a base single-field, top-one
 * select, then either an equality term on an int id or a key term on id and guid fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public static class ParameterInfoTypeHelper
	{
		/// <summary>
		/// Checks run in a fixed order: standard or system, generated, extended or aliased, the
		/// cached entry's own type, and finally the database. An id that matches more than one
		/// cache predicate gets the first matching category.
		/// </summary>
		internal static ParameterInfoType GetParameterInfoType(DatabaseGateway database, int id)
		{
			if (Cache.ParameterInfoCache.IsStandardOrSystemParameter(id))
			{
				return ParameterInfoType.Standard;
			}
			if (Cache.ParameterInfoCache.IsGeneratedParameter(id))
			{
				return ParameterInfoType.Generated;
			}
			if (Cache.ParameterInfoCache.IsExtendedOrAliasedParameter(id))
			{
				return ParameterInfoType.Extended;
			}
			ParameterInfo parameterInfo = Cache.ParameterInfoCache.Find(id);
			if (parameterInfo != null)
			{
				return parameterInfo.ParameterInfoType;
			}
			return ReadParameterTypeInfo(database, id);
		}

		/// <summary>
		/// Skips the category predicates and uses only a cached entry found by key.Id. With no
		/// entry the null-conditional yields null, and ?? falls back to the database read.
		/// </summary>
		internal static ParameterInfoType GetParameterInfoType(Gateway parametersGateway, GuidKey key)
		{
			ParameterInfo parameterInfo = Cache.ParameterInfoCache.Find(key.Id);
            return parameterInfo?.ParameterInfoType ?? ReadParameterTypeInfo(parametersGateway, key);
        }

		/// <summary>
		/// Reads the stored FieldName of the row whose PK equals parameterInfo.Key.Id, as a single
		/// scalar.
		/// </summary>
		internal static string ReadParameterInfoFieldName(DatabaseGateway database, ParameterInfo parameterInfo)
		{
			return SelectQueryBuilder.Create(SystemTables.Parameters, database)
				.AddField(Fields.Parameters.FieldName)
				.WithTerm(Fields.Parameters.PK, Data.Search.OperationType.Equal, parameterInfo.Key.Id)
				.ExecuteScalar<string>();
		}

		/// <summary>
		/// Starts from the prepared FieldName with no suffix, then retries with "_1", "_2" and so
		/// on while the name is occupied. For example, if the base name and "_1" are both taken,
		/// the result is the prepared name with "_2". The loop has no upper bound and ends at the
		/// first free name.
		/// </summary>
		internal static string GenerateParameterInfoFieldName(DatabaseGateway database, ParameterInfo parameterInfo, bool saveNewParameter, bool findAvailableColumnName)
		{
			string parameterFieldName = database.PrepareFieldName(parameterInfo.FieldName, null);
			int infixIndex = 0;
			while (database.NamePickup.IsColumnNameOccupied(parameterFieldName, parameterInfo, saveNewParameter, findAvailableColumnName))
			{
				infixIndex++;

				// When findAvailableColumnName is false, the first collision throws
				// ParameterInfoExistsError instead of trying a suffix.
				if (!findAvailableColumnName)
				{
					throw Fault.Build(FaultType.ParameterInfoExistsError);
				}
				parameterFieldName = database.PrepareFieldName(parameterInfo.FieldName, "_" + infixIndex);
			}

			return parameterFieldName;
		}

		private static ParameterInfoType ReadParameterTypeInfo(DatabaseGateway database, int id)
		{
			// Both reads share one session, and a value from the parameters table decides the
			// result before the extended table is consulted.
			using (database.CreateSession("ReadParameterTypeInfo", true, IsolationLevel.Unspecified))
			{
                ParameterCalculationType? calculationType = ReadParameterCalculationType(database, id);
                if (calculationType.HasValue)
                {
                    // Reached only when a row exists; ReadParameterCalculationType returns null
                    // for a negative result.
                    return (calculationType.Value == 0) ? ParameterInfoType.Standard : ParameterInfoType.Generated;
                }

                // Only a positive id counts as extended. Zero or a negative value falls through to
                // None.
                int extendedId = ReadExtendedParameterId(database, id);
				if (extendedId > 0)
				{
					return ParameterInfoType.Extended;
				}
			}
			return ParameterInfoType.None;
		}

		private static ParameterInfoType ReadParameterTypeInfo(Gateway parametersGateway, GuidKey key)
		{
            using (parametersGateway.Database.CreateSession("ReadParameterTypeInfo", true, IsolationLevel.Unspecified))
            {
                ParameterCalculationType? calculationType = ReadParameterCalculationType(parametersGateway, key);
                if (calculationType.HasValue)
                {
                    // Same mapping as the int-id path: calculation type 0 gives Standard, and any
                    // other non-negative value gives Generated.
                    return (calculationType.Value == 0) ? ParameterInfoType.Standard : ParameterInfoType.Generated;
                }

                int extendedId = ReadExtendedParameterId(parametersGateway, key);
                if (extendedId > 0)
                {
                    return ParameterInfoType.Extended;
                }
            }

            return ParameterInfoType.None;
        }

		/// <summary>
		/// Selects Fields.Parameters.PK filtered by that same column equal to id. A negative
		/// ExecuteInt result becomes null, and any other value is cast to ParameterCalculationType.
		/// </summary>
		private static ParameterCalculationType? ReadParameterCalculationType(DatabaseGateway database, int id)
		{
			int type = BuildReadParameterInfoFieldQuery(database, id, SystemTables.Parameters, Fields.Parameters.PK)
				.ExecuteInt();

			return type < 0 ? (ParameterCalculationType?)null : (ParameterCalculationType)type;
		}

		/// <summary>
		/// Selects the extended-parameter PK filtered by equality with id, limited to one row.
		/// </summary>
		private static int ReadExtendedParameterId(DatabaseGateway database, int id)
		{
			return BuildReadParameterInfoFieldQuery(database, id, ExtendedParameters.Tables.ExtendedParameters,
				ExtendedParameters.Fields.ExtendedParameters.PK).ExecuteInt();
		}
		
		/// <summary>
		/// Reads the CalculationType column from the parameters table, with the row located through
		/// AddKeyTerm on the PK and Guid fields.
		/// </summary>
		private static ParameterCalculationType? ReadParameterCalculationType(Gateway parametersGateway, GuidKey key)
		{
			int type = BuildReadParameterInfoFieldQuery(parametersGateway, key, SystemTables.Parameters,
					ExtendedParameters.Fields.ExtendedParameters.CalculationType, ExtendedParameters.Fields.ExtendedParameters.PK,
					ExtendedParameters.Fields.ExtendedParameters.Guid)
				.ExecuteInt();

			return type < 0 ? (ParameterCalculationType?)null : (ParameterCalculationType)type;
		}

		/// <summary>
		/// Selects the extended-parameter PK, located through the key's id and guid fields.
		/// </summary>
		private static int ReadExtendedParameterId(Gateway parametersGateway, GuidKey key)
		{
			return BuildReadParameterInfoFieldQuery(parametersGateway, key, ExtendedParameters.Tables.ExtendedParameters,
				ExtendedParameters.Fields.ExtendedParameters.PK, ExtendedParameters.Fields.ExtendedParameters.PK,
				ExtendedParameters.Fields.ExtendedParameters.Guid).ExecuteInt();
		}

		/// <summary>
		/// Table and field are passed as enum values, hence the struct, Enum constraints. SetTop(1)
		/// caps the result at one row.
		/// </summary>
		private static SelectQueryBuilder BuildReadParameterInfoFieldQuery<TEnum1, TEnum2>(DatabaseGateway database, TEnum1 tableName, TEnum2 fieldName)
			where TEnum1 : struct, Enum
			where TEnum2 : struct, Enum
		{
			return SelectQueryBuilder.Create(tableName, database)
				.AddField(fieldName)
				.SetTop(1);
		}

		/// <summary>
		/// The equality term is placed on the same field that is selected.
		/// </summary>
		private static SelectQueryBuilder BuildReadParameterInfoFieldQuery<TEnum1, TEnum2>(DatabaseGateway database, int id, TEnum1 tableName, TEnum2 fieldName)
			where TEnum1 : struct, Enum
			where TEnum2 : struct, Enum
		{
			return BuildReadParameterInfoFieldQuery(database, tableName, fieldName)
				.WithTerm(fieldName, OperationType.Equal, id);
		}

		/// <summary>
		/// The selected field and the fields used to match the key are given separately, so the
		/// selected column can differ from the lookup columns.
		/// </summary>
		private static SelectQueryBuilder BuildReadParameterInfoFieldQuery<TEnum1, TEnum2, TEnum3, TEnum4>(Gateway parametersGateway, GuidKey key, TEnum1 tableName, TEnum2 infoFieldName, TEnum3 idFieldName, TEnum4 guidFieldName)
			where TEnum1 : struct, Enum
			where TEnum2 : struct, Enum
			where TEnum3 : struct, Enum
			where TEnum4 : struct, Enum
		{
			SelectQueryBuilder queryBuilder = BuildReadParameterInfoFieldQuery(parametersGateway.Database, tableName, infoFieldName);
			queryBuilder.AddKeyTerm(key, idFieldName, guidFieldName);

			return queryBuilder;
		}

		/// <summary>
		/// Returns an empty list without querying when database is null or certificateGuid is
		/// Guid.Empty. Otherwise it left-joins parameters to their groups on GroupID, keeps rows
		/// whose CertificateGuid matches, and orders them by group type, group caption, then
		/// parameter caption.
		/// </summary>
		public static List<EncryptedParameterInfo> CertificateInUse(DatabaseGateway database, Guid certificateGuid)
		{
			if(database == null || certificateGuid.Equals(Guid.Empty))
			{
				return new List<EncryptedParameterInfo>();
			}
			
			List<EncryptedParameterInfo> parameters = new List<EncryptedParameterInfo>();
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Parameters, "PAR", database)
				.AddField("PG", Fields.ParameterGroups.PK)
				.AddField("PG", Fields.ParameterGroups.Type)
				.AddField("PG", Fields.ParameterGroups.Caption)
				.AddField("PG", Fields.ParameterGroups.TableName)
				.AddField("PAR", Fields.Parameters.PK)
				.AddField("PAR", Fields.Parameters.Caption)
				.AddField("PAR", Fields.Parameters.FieldName);
			query.AddJoin(SystemTables.ParameterGroups, "PG", JoinType.LeftOuter)
				.On.AddTermEquals("PG", Fields.ParameterGroups.PK, "PAR", Fields.Parameters.GroupID);
			query.AddOrder("PG", Fields.ParameterGroups.Type)
				.AddOrder("PG", Fields.ParameterGroups.Caption)
				.AddOrder("PAR", Fields.Parameters.Caption)
				.WithTerm("PAR", Fields.Parameters.CertificateGuid, OperationType.Equal, database.Escape(certificateGuid));

			// The UTC time and the managed thread id make the session name distinguish concurrent
			// calls.
			string sessionName = $"{nameof(CertificateInUse)} ({DateTime.UtcNow}, {Environment.CurrentManagedThreadId})";
			using (new DatabaseSession(database, sessionName, true))
			{
				using (var reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						// Columns are read by ordinal in AddField order: 0 group PK, 1 group type
						// cast to CommonParameterGroupType, 2 group caption, 3 group table name, 4
						// parameter PK, 5 parameter caption, 6 field name.
						var parameter = new EncryptedParameterInfo(
							reader.GetInt32(0),
                            (CommonParameterGroupType)reader.GetInt32(1),
							reader.GetString(2),
							reader.GetString(3),
							reader.GetInt32(4),
							reader.GetString(5),
							reader.GetString(6));
						parameters.Add(parameter);
					}

					// Returning inside both using blocks disposes the reader first and then the
					// session.
					return parameters;
				}
			}
		}
	}
}
