/*
 * Fills the UnitGuid column of the parameters table from the Units table. It matches the UnitID
 * column against each unit's ObjectId and writes that unit's ObjectGuid. Run first checks that the
 * Units system table and both parameter columns exist, and returns silently if any is missing. It
 * then builds one update that uses the Units table as its FROM source.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Действие, переносяшее данные из идентификатора единицы измерения в поле единицы из таблицы единиц измерения в объектах. 
	/// </summary>
	public class ConvertUnitIdToUnitGuidAction : SetupAction
	{
		/// <summary>
		/// Запускает действие.
		/// </summary>
		/// <param name="session">Сессия БД.</param>
		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;

			var parametersTableName = SystemTable.Parameters.EnumToString();
			var unitsTableName = "Units";
			// Despite its name, unitIdFieldName holds the UnitGuid column of the parameters table,
			// which is the target of the update.
			var unitIdFieldName = Fields.Parameters.UnitGuid.EnumToString();
			var unitFieldName = SelroLia.DOCs.Common.SystemFields.ObjectGuid.EnumToString();
			var unitIdFieldNameInUnits = SelroLia.DOCs.Common.SystemFields.ObjectId.EnumToString();
			if (!TableExistsQuery.TableExists(unitsTableName, database, RDBMSItemType.IsSystemTable))
				return;
			// Without the UnitID column there is no source data, so the action exits without
			// changes.
			if (FieldExistsQuery.GetExistingFieldName(parametersTableName, "UnitID", database) == null)
				return;
			if (FieldExistsQuery.GetExistingFieldName(parametersTableName, unitIdFieldName, database) == null)
				return;

			var parametersTable = database.GetTableName(parametersTableName);
			var unitsTable = database.GetTableName(unitsTableName);
			var parametersUnitIdField = database.GetFieldName(parametersTable, "UnitID");
			var unitsUnitIdField = database.GetFieldName(unitsTable, unitIdFieldNameInUnits);

			var updateQuery = UpdateQueryBuilder.Create(parametersTable, database);
			updateQuery.FromTable = unitsTable;
			// Rows with UnitID 0 are skipped, and rows whose UnitID matches no unit are not
			// updated. For example, UnitID 7 takes the ObjectGuid of the unit whose ObjectId is 7.
			updateQuery.SetFieldValue(database.GetFieldName(unitIdFieldName), database.GetFieldName(unitFieldName))
				.WithTerm(parametersUnitIdField, "<>", 0)
				.WithTerm(parametersUnitIdField, "=", unitsUnitIdField);
			updateQuery.ExecuteNonQuery();
		}

		/// <summary>
		/// Возвращает значение, определяющее, видимо ли действие в списке.
		/// </summary>
		public override bool Visible => false;
	}
}
