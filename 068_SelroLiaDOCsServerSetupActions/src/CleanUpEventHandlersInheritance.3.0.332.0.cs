/*
 * Removes duplicate rows from the EventHandlersInheritance table by moving HandlerInheritance
 * values out of range and back. A distinct copy of each row is inserted with its value pushed away
 * from zero by one more than the largest absolute value. The original rows, whose absolute values
 * all fall below that bound, are then deleted, and an update pulls each remaining value back by
 * the same amount. The three statements must run in this order, because the delete relies on the
 * shifted copies lying at or beyond the bound.
 */
using System.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class CleanUpEventHandlersInheritance : SetupAction
	{
		// Columns of the older EventHandlersInheritance table this step converts.
		private const string _fieldId = "Id";
		private const string _fieldHandlerInheritance = "HandlerInheritance";
		private const string _fieldHandlerId = "HandlerId";

		protected override void Run(DatabaseSession session)
		{
			using (new DatabaseSession(Database))
			{
				// Holds the ABS(HandlerInheritance) expression, not the Id column; it is used for
				// both the maximum and the delete filter.
				string idFieldName = Database
					.SystemFunctions
					.Abs(Field(_fieldHandlerInheritance));

				string inheritanceFieldName = Field(_fieldHandlerInheritance);

				// One more than the largest value of the absolute-value field, so every shifted
				// value lands at or beyond this bound. Example: a read of 7 gives 8, and 3 becomes
				// 11.
				int currentMaxEventId = SelectQueryBuilder.Create(
						SystemTables.EventHandlersInheritance, Database)
					.AddField($"MAX({idFieldName})")
					.ExecuteInt() + 1;

				// 1. Прибавляем максимальный id события.

				InsertSelectQueryBuilder query = InsertSelectQueryBuilder.Create(
						SystemTables.EventHandlersInheritance, Database)
					.AddInsertField(Field(_fieldId))
					.AddInsertField(inheritanceFieldName)
					.AddInsertField(Field(_fieldHandlerId));

				// The insert takes its rows from this select over the same table, and Distinct
				// makes identical Id, HandlerInheritance and HandlerId rows yield a single copy.
				SelectQueryBuilder selectQuery = query.Select;

				selectQuery
					.Distinct(true)
					.AddField(_fieldId)
					.AddCaseField(BuildCaseField(selectQuery, currentMaxEventId, true))
					.AddField(_fieldHandlerId);

				query.ExecuteNonQuery(isolationLevel: IsolationLevel.Unspecified);

				// 2. Удаляем все события, коды которых меньше максимального кода

				DeleteQueryBuilder
					.Create(SystemTables.EventHandlersInheritance, Database)
					.WithTerm(idFieldName, OperationType.LessThan, currentMaxEventId)
					.ExecuteNonQuery(isolationLevel: IsolationLevel.Unspecified);

				// 3. Вычитаем максимальный id события.

				UpdateQueryBuilder updateQuery = UpdateQueryBuilder
					.Create(SystemTables.EventHandlersInheritance, Database);

				// Positive copies have the bound subtracted and negative ones have it added, which
				// restores each original value; with bound 8, 11 returns to 3 and -13 to -5.
				updateQuery
					.SetFieldValue(inheritanceFieldName, BuildCaseField(updateQuery, currentMaxEventId, false))
					.ExecuteNonQuery(isolationLevel: IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Values above zero move by sign1, and all others, zero included, move by sign2, so adding
		/// pushes values away from zero and subtracting pulls them back. With bound 8, 0 becomes
		/// -8, survives the delete because its absolute value is not below 8, and returns to 0.
		/// </summary>
		private static CaseField BuildCaseField(QueryBuilder query, int maxAbsEventId, bool adding)
		{
			char sign1;
			char sign2;
			if (adding)
			{
				sign1 = '+';
				sign2 = '-';
			}
			else
			{
				sign1 = '-';
				sign2 = '+';
			}

			string fieldName = query.Field(_fieldHandlerInheritance);
			return CaseFieldBuilder.BuildTemplate(query)
				.WhenField(fieldName, OperationType.GreaterThan.GetOperation(), 0)
				.Then($"{fieldName}{sign1}{maxAbsEventId}")
				.Else($"{fieldName}{sign2}{maxAbsEventId}");
		}
	}
}
