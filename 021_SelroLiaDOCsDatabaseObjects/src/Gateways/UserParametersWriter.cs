/*
 * Fills insert or update query builders with the values of a parameter group's user parameters,
 * either for one record or for a batch of objects. Both paths drop extended, calculated and
 * non-normal parameters. Update imports that run in merge, replace or switched mode without
 * versions and dates also drop parameters that the import context reports as not updated under
 * object append mode. A supplied value is escaped; during import, a null for a non-nullable
 * parameter is replaced by the database default, and on insert date-time parameters with no
 * supplied value get the default too. The batch path resolves field names once from the first
 * object and reuses them for every object through two private helpers.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Configuration;
using AppendModeOverride = SelroLia.DOCs.DatabaseObjects.Import.AppendModeOverride;
using System;
using System.Collections.Generic;
using System.Linq;
using ParameterActivityStatus = SelroLia.DOCs.Model.Structure.ParameterActivityStatus;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Заполнение запросов на изменение записей значениями пользовательских параметров.
	/// </summary>
	internal static class UserParametersWriter
	{
		/// <summary>
		/// Заполнение запроса на изменение записи значениями пользовательских параметров.
		/// </summary>
		/// <param name="gateway">Шлюз.</param>
		/// <param name="query">Запрос на изменение записи.</param>
		/// <param name="group">Группа пользовательских параметров.</param>
		/// <param name="parameters">Список значений пользовательских параметров.</param>
		/// <param name="creationDate">Дата создания записи.</param>
		/// <param name="importContext">Контекст заполнения с режимом импорта.</param>
		/// <returns>Были заполнены значения пользовательских параметров.</returns>
		public static bool SetFieldValues(
			Gateway gateway,
			FieldValuesQueryBuilder query,
			ParameterGroup group,
			List<Parameter> parameters,
			DateTime? creationDate,
			ImportContext importContext)
		{
			var database = gateway.Database;

			var isCryptoSupported = gateway.EncryptionSupported;
			var isInsert = query is InsertQueryBuilder;
			// On an update every listed parameter is written, including null values; on an insert
			// a null is written only when the query has MultipleOptions, otherwise that field is
			// left out.
			var anySet = !isInsert || query.MultipleOptions != null;
			// An insert counts as having fields from the start, so every insert returns true,
			// while an update returns true only once at least one field was assigned.
			var hasFields = isInsert;

			// The authenticator of this query drives the hashing of encrypted fields below;
			// without encryption support or an ICryptoReadQuery that hashing step does not run.
			var createQuery = isCryptoSupported ? query as ICryptoReadQuery : null;

			// Built as a delegate so the creation date is escaped only when a default value
			// actually asks for it; without a creation date TryParseDefaultValue receives null.
			Func<string> getDateOffsetValue = null;
			if (creationDate.HasValue)
				getDateOffsetValue = () => query.Escape(creationDate.Value).Value;

			foreach (var parameterInfo in group.Parameters.FindAll(parameter => !parameter.IsExtended))
			{
				if (isCryptoSupported && parameterInfo.Encrypted)
				{
					// Encrypted parameters whose certificate cannot be opened, or is read-only,
					// are left out of the query for this record.
					var certificate = DatabaseGatewayCertificates.GetOpenedCertificate(parameterInfo.CertificateGuid, database);
					if (certificate == null || certificate.IsReadOnly())
						continue;
				}

				if (parameterInfo.EditType == ParameterEditType.Calculated ||
					parameterInfo.ActivityStatus != ParameterActivityStatus.Normal)
				{
					continue;
				}

				// True only for updates in an import that does not send versions and dates and
				// whose mode is merge, replace or switched; the batch overload computes the
				// negation of this together with the append-mode check.
				var mu = !isInsert &&
				         importContext != null &&
				         !importContext.SendVersionAndDates &&
				         (importContext.ModeSwitched != 0 ||
				          importContext.Mode == ImportMode.Merge ||
				          importContext.Mode == ImportMode.Replace);

				if (mu && importContext.IsAppendMode(AppendModeOverride.Objects) && !importContext.IsObjectUpdated(parameterInfo.Key.Guid))
					continue;

				// Заполнение значений параметров.
				var parameter = parameters.Find(p => p.ParameterId == parameterInfo.Key.Id);

				// A parameter missing from the list is written only as a date-time default on
				// insert; with Value null, an update writes null while an insert without
				// MultipleOptions skips the field.
				if (parameter != null && (parameter.Value != null || anySet))
				{
					EscapedValue escaped;
					// If no default can be parsed, the field is skipped instead of being written
					// as null.
					if (importContext != null && parameter.Value == null && !parameterInfo.Nullable)
					{
						// Пытаемся подставить значение по умолчанию.
						if (!database.TryParseDefaultValue(parameterInfo, getDateOffsetValue, out escaped))
							continue;
					}
					else
					{
						escaped = query.Escape(parameter.Value, parameterInfo, true, false, false);
					}

					if (isCryptoSupported && parameterInfo.Encrypted && createQuery != null)
					{
						// The escaped text is replaced by the stored encrypted form computed with
						// the authenticator of this query, while the source value is kept.
						var hash = database.GetEncryptionFieldValue(parameterInfo.FieldName, parameterInfo, createQuery.Authenticator, escaped.Value);
						escaped = EscapedValue.Create(escaped.SourceValue, hash);
					}

					query.SetFieldValue(parameterInfo, escaped);
					hasFields = true;
				}
				else
				{
					// Для полей даты при добавлении записи подставляем значение по умолчанию.
					if (isInsert && ParameterTypeInfo.IsDateTime(parameterInfo.ParameterType) && database.TryParseDefaultValue(parameterInfo, getDateOffsetValue, out var dateEscaped))
					{
						// Default dates go through the same encryption step as supplied values.
						if (isCryptoSupported && parameterInfo.Encrypted && createQuery != null)
						{
							var hash = database.GetEncryptionFieldValue(parameterInfo.FieldName, parameterInfo, createQuery.Authenticator, dateEscaped.Value);
							dateEscaped = EscapedValue.Create(dateEscaped.SourceValue, hash);
						}
						query.SetFieldValue(parameterInfo, dateEscaped);
						hasFields = true;
					}
				}
			}

			return hasFields;
		}

		/// <summary>
		/// Заполнение запроса на изменение записей значениями пользовательских параметров.
		/// </summary>
		/// <typeparam name="TObject">Тип заполняемых объектов.</typeparam>
		/// <param name="gateway">Шлюз.</param>
		/// <param name="query">Запрос на изменение записей.</param>
		/// <param name="group">Описание пользовательских параметров.</param>
		/// <param name="objects">Заполняемые объекты.</param>
		/// <param name="getParameters">Функция для получения пользовательских параметров объекта.</param>
		/// <param name="getCreationDate">Функция для получения даты создания объекта.</param>
		/// <param name="importContext">Контекст заполнения с режимом импорта.</param>
		public static void SetFieldValues<TObject>(
			Gateway gateway,
			FieldValuesQueryBuilder query,
			ParameterGroup group,
			IEnumerable<TObject> objects,
			Func<TObject, List<Parameter>> getParameters,
			Func<TObject, DateTime> getCreationDate,
			ImportContext importContext)
		{
			var database = gateway.Database;

			var isInsert = query is InsertQueryBuilder;

			var notUseObjectsAppendMode = isInsert || importContext == null || importContext.SendVersionAndDates ||
			                              !(importContext.ModeSwitched != 0 ||
			                                importContext.Mode == ImportMode.Merge ||
			                                importContext.Mode == ImportMode.Replace)
			                              || !importContext.IsAppendMode(AppendModeOverride.Objects);

			// The first object acts as a template: its parameter ids decide which fields the whole
			// batch writes. A later object that lacks one of those ids gets no value for that
			// field, and any ids it has beyond them are ignored. An empty sequence of
			// reference-type objects throws.
			var example = objects.FirstOrDefault();
			if (example == null)
				throw new ArgumentException("objects empty");
			var parameters = getParameters(example);

			// Maps a parameter id to its resolved field name and description, so the per-object
			// loop needs no name lookup; Add throws if two filtered parameters share an id.
			var threadSafeParameterInfos = new Dictionary<int, (string, ParameterInfo)>(parameters.Count);
			var dateTimeParameterInfos = new List<(string, ParameterInfo)>();

			// Uses the same filters as the single-record overload, but IsObjectUpdated is
			// consulted only when object append mode applies; the query runs once, in the loop
			// below.
			var filteredParameterInfos = group.Parameters.Where(
				p => 
					!p.IsExtended &&
					p.EditType != ParameterEditType.Calculated &&	
					p.ActivityStatus == ParameterActivityStatus.Normal &&
					(notUseObjectsAppendMode || importContext.IsObjectUpdated(p.Key.Guid)));
			
			foreach (var parameterInfo in filteredParameterInfos)
			{
				var parameterId = parameterInfo.Key.Id;

				var exampleParameter = parameters.Find(p => p.ParameterId == parameterId);
				if (exampleParameter != null)
				{
					threadSafeParameterInfos.Add(
						parameterId,
						(gateway.Field(parameterInfo), parameterInfo));
				}
				else
				{
					// Parameters absent from the template are kept only as date-time defaults for
					// inserts, matching the single-record overload.
					if (!isInsert || !ParameterTypeInfo.IsDateTime(parameterInfo.ParameterType))
						continue;

					dateTimeParameterInfos.Add((gateway.Field(parameterInfo), parameterInfo));
				}
			}

			var hasDataParameters = threadSafeParameterInfos.Count > 0;
			var hasDateTimePararameters = dateTimeParameterInfos.Count > 0;

			// With nothing to write, the objects are not enumerated a second time.
			if (!hasDataParameters && !hasDateTimePararameters)
				return;

			// Заполнение значений параметров.
			foreach (var obj in objects)
			{
				var parameters2 = getParameters(obj);
				// Created per object so that each default date uses that object's own creation
				// date.
				Func<string> getDateOffsetValue = null;
				if (getCreationDate != null)
					getDateOffsetValue = () => query.Escape(getCreationDate(obj)).Value;

				if (hasDataParameters)
				{
					FillDataParameters(database, query, parameters2, threadSafeParameterInfos, importContext, getDateOffsetValue);
				}

				if (hasDateTimePararameters)
				{
					FillDateTimeParameters(database, query, dateTimeParameterInfos, getDateOffsetValue);
				}
			}
		}

		private static void FillDataParameters(DatabaseGateway database,
			FieldValuesQueryBuilder query,
			List<Parameter> parameters,
			Dictionary<int, (string, ParameterInfo)> threadSafeParameterInfos,
			ImportContext importContext,
			Func<string> getDateOffsetValue)
		{
			// The server type is read once per object and decides the two extra escaping flags
			// below.
			var threadSafeDatabaseServer = database.DatabaseServer;
			var isSybase = threadSafeDatabaseServer == DatabaseServerType.Sybase;
			var isMsSQL = threadSafeDatabaseServer == DatabaseServerType.SqlServer;

			foreach (var parameter in parameters)
			{
				// Parameters that were filtered out or missing from the template object are
				// skipped here.
				if (!threadSafeParameterInfos.TryGetValue(parameter.ParameterId, out var tuple))
					continue;

				var (fieldName, parameterInfo) = tuple;

				EscapedValue escaped;
				var paramTypeId = parameterInfo.ParameterType;
				// During import a null for a non-nullable parameter becomes the database default,
				// and the parameter is skipped if none can be parsed.
				if (parameter.Value == null && importContext != null && !parameterInfo.Nullable)
				{
					// Пытаемся подставить значение по умолчанию.
					if (!database.TryParseDefaultValue(parameterInfo, getDateOffsetValue, out escaped))
						continue;
				}
				else
				{
					var isExtDate = paramTypeId == ParameterTypeId.DateTimeWithOffset;
					var isBinary = ParameterTypeInfo.IsBinary(paramTypeId);
					// For example, on Sybase a DateTimeWithOffset passes true for both flags, and
					// a binary on Sybase or SQL Server passes true only for the last. A
					// DateTimeWithOffset on SQL Server passes false for both.
					var isSybaseBin = isSybase && (isExtDate || isBinary) || (isMsSQL && isBinary);

					escaped = query.Escape(parameter.Value, parameterInfo, true, isSybase && isExtDate, isSybaseBin);
				}

				// The field name comes from the map built once for the batch.
				query.SetFieldValue(fieldName, escaped, paramTypeId);
			}
		}

		private static void FillDateTimeParameters(DatabaseGateway database,
			FieldValuesQueryBuilder query,
			List<(string, ParameterInfo)> dateTimeParameterInfos,
			Func<string> getDateOffsetValue)
		{
			// Each date-time field without a template value gets the default for the current
			// object; if the default cannot be parsed, that field stays unset for the object.
			foreach (var (fieldName, parameterInfo) in dateTimeParameterInfos)
			{
				if (database.TryParseDefaultValue(parameterInfo, getDateOffsetValue, out var escaped))
					query.SetFieldValue(fieldName, escaped, parameterInfo.ParameterType);
			}
		}
	}
}
