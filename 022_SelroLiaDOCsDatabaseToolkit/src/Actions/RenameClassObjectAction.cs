/*
 * Sets the Name of the Classes row whose Guid equals the given class id to the new name. If no row
 * has that Guid, the update changes nothing.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System;
	using Database;
	using Database.ChangingData;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using SystemTables = DatabaseObjects.SystemTables;

	public class RenameClassObjectAction : SetupAction
	{
		private Guid _classId;
		private string _newName;

		public RenameClassObjectAction(Guid classId, string newName)
		{
			_classId = classId;
			_newName = newName;
		}

		#region Overrides of SetupAction(составление файла установок)

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			var updateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.Classes, Database);
			// Both the name and the Guid pass through the builder's Escape, so they are written as
			// literals for the current database.
			updateQueryBuilder
				.SetFieldValue(Classes.Name, updateQueryBuilder.Escape(_newName))
				.Where.AddTerm(Classes.Guid, "=", updateQueryBuilder.Escape(_classId));

			updateQueryBuilder.ExecuteNonQuery(false);
		}

		/// <summary>
		/// Видимость действия.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		#endregion
	}
}
