/*
 * Removes duplicate entries from parameter value lists in the database. One routine finds rows
 * that share parameter, value text and name, and deletes every copy except the highest-ordered one
 * with the same icon. Another runs targeted clean-ups on three fixed parameters looked up by GUID,
 * and each of them returns quietly when its parameter is absent. Value columns are compared as
 * text. After rows are removed, the list order of each touched parameter is rebuilt with
 * NormalizeListValueOrdersQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries.ParameterListValues;
using SelroLia.DOCs.ServerResources.Strings;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для удаления дублей в списках значений параметров.
	/// </summary>
	public class DeleteDoubleParameterListValuesAction : SetupAction
	{
		#region Методы

		private void DeleteDoubleParameterListValuesOracle(DatabaseSession session)
		{
			var database = session.Database;

			var valueField = Field(ParameterListValues.Value);
			// Value is turned into text before grouping and comparing: on Oracle it is extracted
			// from the blob, on other servers it is cast to string. The same expression is reused
			// in the GROUP BY and in every later WHERE.
			var value = Database.DatabaseServer == DatabaseServerType.Oracle
				? SysFunc.GetTextFromBlob(valueField)
				: SysFunc.CastToString(valueField);

			var duplicatesQuery = SelectQueryBuilder.Create(SystemTables.ParameterListValues, database)
				.AddField(ParameterListValues.ParameterID)
				.AddField(value)
				.AddField(ParameterListValues.Name)
				.AddGroup(ParameterListValues.ParameterID)
				.AddGroup(value)
				.AddGroup(ParameterListValues.Name);

			// HAVING COUNT(1) > 1 keeps only combinations that occur more than once; for example,
			// three rows with parameter 5, value A and name B yield a single result row.
			duplicatesQuery.Having.AddTerm(SysFunc.Count("1"), ">", "1");

			// All duplicate keys are read into memory, and the reader is disposed before any
			// delete statement runs.
			var dublicates = new List<(int id, UpdatedParameterListValue value)>();
			using (var reader = duplicatesQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					var listValue = new UpdatedParameterListValue
					{
						Value = reader.GetString(1),
						Name = reader.GetString(2),
					};

					dublicates.Add((reader.GetInt32(0), listValue));
				}
			}

			// Two aliases on the same table: st is the row that stays and dt is the row being
			// deleted.
			var to = Field("st");
			var delFrom = Field("dt");

			// A NULL icon is replaced with an empty blob on both sides, so two rows without icons
			// compare as equal.
			var toBlobIsEmptyExpr = SysFunc.IsNull(Field(to, ParameterListValues.Icon), "EMPTY_BLOB()");
			var delFromBlobIsEmptyExpr = SysFunc.IsNull(Field(delFrom, ParameterListValues.Icon), "EMPTY_BLOB()");

			foreach (var pair in dublicates)
			{
				var subQuery = SelectQueryBuilder.Create(SystemTables.ParameterListValues, to, database)
					.AddField("1");

				subQuery.Where.AddTerm(ParameterListValues.ParameterID, "=", pair.id);
				subQuery.Where.AddTerm(value, OperationType.Equal, database.Escape(pair.value.Value));
				subQuery.Where.AddTerm(ParameterListValues.Name, "=", database.Escape(pair.value.Name));
				subQuery.Where.AddTerm(SysFunc.TextBlobCompare(toBlobIsEmptyExpr, delFromBlobIsEmptyExpr), OperationType.Equal, 0);
				// A row is deleted only when a copy with an equal icon and a higher Order exists,
				// so the highest-ordered copy survives. With Orders 1, 3 and 7 and equal icons,
				// rows 1 and 3 go and 7 stays; a copy whose icon differs from every higher one is
				// kept.
				subQuery.Where.AddTerm(to, ParameterListValues.Order, ">", delFrom, ParameterListValues.Order);

				var deleteQuery = DeleteQueryBuilder.Create(SystemTables.ParameterListValues, database);
				deleteQuery.TableAlias = delFrom;
				deleteQuery.Where.AddTerm(ParameterListValues.ParameterID, "=", pair.id);
				deleteQuery.Where.AddTerm(value, OperationType.Equal, database.Escape(pair.value.Value));
				deleteQuery.Where.AddTerm(ParameterListValues.Name, "=", database.Escape(pair.value.Name));

				deleteQuery.Where.AddOneOfExistsTerm(subQuery);

				deleteQuery.ExecuteNonQuery();
			}

			// Deletions leave gaps in Order, so the order of each affected parameter is rebuilt
			// afterwards.
			NormalizeListValueOrder(database, dublicates);
		}

		/// <summary>
		/// Distinct runs the normalizing query once per parameter, even if that parameter had
		/// several duplicate groups; an empty list issues no queries.
		/// </summary>
		private static void NormalizeListValueOrder(DatabaseGateway database, List<(int id, UpdatedParameterListValue value)> parameterListvalues)
		{
			foreach (var parameterId in parameterListvalues.Select(x => x.id).Distinct())
			{
				new NormalizeListValueOrdersQuery("ParameterListValues", parameterId, database).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs the three fixed-parameter clean-ups in this order; each looks up its own parameter
		/// and does nothing if it is missing.
		/// </summary>
		private void ProcessAppIntegrationSettingsParameter(DatabaseSession session)
		{
			FixDOCsParameterType(session);
			FixApplicationParameterType(session);
			FixLinkDirectionParameterType(session);
		}

		private void FixDOCsParameterType(DatabaseSession session)
		{
			// Если параметра "Тип CAD-системы" не создано, ничего не делаем
			Guid guid = Guid.Parse("84735c16-1d51-4d9f-9059-f5e218793814");
			int defParameterId = GetParameterIdByGuid(session, guid);
			if (defParameterId < 0)
				return;

			// Получаем список значений параметра
			var valueField = Field(ParameterListValues.Value);
			string value = Database.DatabaseServer == DatabaseServerType.Oracle
				? SysFunc.GetTextFromBlob(valueField)
				: SysFunc.CastToString(valueField);

			var database = session.Database;

			// Reads Guid, Value and Icon for this parameter's rows whose value text is 0, 1 or 2.
			var selectFullDublicatesQuery = SelectQueryBuilder.Create(SystemTables.ParameterListValues, database)
				.AddFields(ParameterListValues.Guid, ParameterListValues.Value, ParameterListValues.Icon)
				.WithTerm(ParameterListValues.ParameterID, "=", defParameterId)
				.WithOneOfTerm(value, new[] { "0", "1", "2" });

			var dubList = new List<(Guid id, ParameterListValue value)>();
			using (var reader = selectFullDublicatesQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					// IsDBNull keeps a missing icon as null, which the grouping below relies on to
					// tell iconless rows apart.
					var val = new ParameterListValue
					{
						Value = reader.GetString(1),
						Icon = reader.IsDBNull(2) ? null : (byte[])reader.GetValue(2)
					};

					dubList.Add((reader.GetGuid(0), val));
				}
			}

			// Получаем список полных дубликатов без картинок
			var byGuids = new List<Guid>();
			// Only value groups with several rows and at least one icon lose rows: every iconless
			// row in such a group is queued for deletion, while a group where no row has an icon
			// is left untouched. For example, value 1 with three rows, one of them with an icon,
			// loses the other two.
			var byValue = dubList.GroupBy(v => v.value.Value);
			foreach (var grouping in byValue)
			{
				if (grouping.Count() > 1)
				{
					// Набор с одинаковыми значениями, в котором есть хоть одна картинка
					if (grouping.Count(v => v.value.Icon != null) > 0)
					{
						// все записи без картинок в такой группе это дубликаты
						byGuids.AddRange(grouping.Where(v => v.value.Icon == null).Select(v => v.id));
					}
				}
			}

			// Удаляем полные дубликаты без картинок
			var deleteQuery = DeleteQueryBuilder.Create(SystemTables.ParameterListValues, database)
				.WithTerm(ParameterListValues.ParameterID, "=", defParameterId)
				.WithOneOfTerm(ParameterListValues.Guid, byGuids);
			deleteQuery.ExecuteNonQuery();

			// После удаления дублей пересобираем порядок всех значений параметра
			if (dubList.Any())
				new NormalizeListValueOrdersQuery("ParameterListValues", defParameterId, database).ExecuteNonQuery();
		}

		private void FixApplicationParameterType(DatabaseSession session)
		{
			Guid guid = Guid.Parse("7e90d10b-9143-46fa-978d-6857db9779d5");
			int defParameterId = GetParameterIdByGuid(session, guid);
			if (defParameterId < 0)
				return;

			var valueField = Field(ParameterListValues.Value);
			string value = Database.DatabaseServer == DatabaseServerType.Oracle
				? SysFunc.GetTextFromBlob(valueField)
				: SysFunc.CastToString(valueField);

			var database = session.Database;

			// Groups this parameter's rows by value text, keeping values with more than one row
			// together with the smallest Order of each.
			var qyeryDublicate = SelectQueryBuilder.Create(SystemTables.ParameterListValues, database)
				.AddField(value)
				.WithTerm(ParameterListValues.ParameterID, "=", defParameterId).AddGroup(value)
				.AddField(SysFunc.Min(database.Naming.GetFieldName(ParameterListValues.Order)));

			qyeryDublicate.Having.AddTerm(SysFunc.Count("1"), ">", "1");

			var pairs = new List<(string value, int order)>();
			using (var reader = qyeryDublicate.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column 0 is the value text and column 1 is the minimum Order for that value.
					pairs.Add((reader.GetString(0), reader.GetInt32(1)));
				}
			}

			foreach (var pair in pairs)
			{
				// For each duplicated value, only the single row at that minimum Order is deleted,
				// and only if its Name matches the already quoted literal ' '. For example, value
				// X at Orders 2 and 5 loses the row at 2 when that row has this name.
				DeleteQueryBuilder.Create(SystemTables.ParameterListValues, database)
					.WithTerm(ParameterListValues.ParameterID, "=", defParameterId)
					.WithTerm(ParameterListValues.Name, "=", "' '")
					.WithTerm(value, "=", database.Escape(pair.value))
					.WithTerm(ParameterListValues.Order, "=", pair.order)
					.ExecuteNonQuery();
			}

			// После удаления дублей пересобираем порядок всех значений параметра
			if (pairs.Any())
				new NormalizeListValueOrdersQuery("ParameterListValues", defParameterId, database).ExecuteNonQuery();
		}

		private void FixLinkDirectionParameterType(DatabaseSession session)
		{
			Guid guid = Guid.Parse("8C00A82A-A49F-4F29-97B8-C3140BA2840E");
			int defParameterId = GetParameterIdByGuid(session, guid);
			if (defParameterId < 0)
				return;

			var valueField = Field(ParameterListValues.Value);
			string value = Database.DatabaseServer == DatabaseServerType.Oracle
				? SysFunc.GetTextFromBlob(valueField)
				: SysFunc.CastToString(valueField);

			var database = session.Database;

			// Same duplicate search by value text as above, but it returns only the values.
			var qyeryDublicate = SelectQueryBuilder.Create(SystemTables.ParameterListValues, database)
				.AddField(value)
				.WithTerm(ParameterListValues.ParameterID, "=", defParameterId).AddGroup(value);

			qyeryDublicate.Having.AddTerm(SysFunc.Count("1"), ">", "1");

			var duplicateNames = qyeryDublicate.ExecuteList<string>();

			foreach (var duplicateValue in duplicateNames)
			{
				string name;
				// Each known value is paired with the name of its entry. Any other value reaches
				// continue, which moves on to the next value without deleting anything.
				switch (duplicateValue)
				{
					case "2":
						name = "Из CAD";
						break;
					case "1":
						name = "Из DOCs";
						break;
					case "0":
						name = "В обе стороны";
						break;
					default:
						continue;
				}

				// Deletes every row of the parameter that has both this value and this name; rows
				// with the same value but a different name survive.
				var deleteQuery = DeleteQueryBuilder.Create(SystemTables.ParameterListValues, database)
					.WithTerm(ParameterListValues.ParameterID, "=", defParameterId)
					.WithTerm(ParameterListValues.Name, "=", database.Escape(name))
					.WithTerm(value, "=", database.Escape(duplicateValue));

				// For value 0, one row, identified by a fixed GUID, is excluded from the delete so
				// that it remains.
				if (duplicateValue == "0")
				{
					deleteQuery.WithTerm(ParameterListValues.Guid, "!=", database.Escape(Guid.Parse("ed87ac4a-632d-4629-a40b-a4ab4f8f9786")));
				}

				deleteQuery.ExecuteNonQuery();
			}

			// После удаления дублей пересобираем порядок всех значений параметра
			if (duplicateNames.Any())
				new NormalizeListValueOrdersQuery("ParameterListValues", defParameterId, database).ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the primary key of the Parameters row with the given GUID, as produced by
		/// ExecuteInt(false); callers read a negative result as "parameter not found".
		/// </summary>
		private static int GetParameterIdByGuid(DatabaseSession session, Guid guid)
		{
			var database = session.Database;

			var query = SelectQueryBuilder.Create(SystemTables.Parameters, database)
				.AddField(Parameters.PK);
			query.Where.AddTerm(Parameters.Guid, "=", query.Escape(guid));

			return query.ExecuteInt(false);
		}
		
		#endregion

		public override string ActionComment
		{
			get { return Strings.Texts.DeleteDoubleParameterListValuesAction; }
		}
	}
}
