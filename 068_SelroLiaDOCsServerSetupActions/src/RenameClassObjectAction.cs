using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Переименовывает объект класса.
	/// </summary>
	public class RenameClassObjectAction : SetupAction
	{
		private readonly Guid _classId;
		private readonly string _newName;

		/// <summary>
		/// Создает новый экземпляр класса <see cref="RenameClassObjectAction"/>.
		/// </summary>
		/// <param name="classId"> Идентификатор объекта класса. </param>
		/// <param name="newName"> Новое имя объекта класса. </param>
		public RenameClassObjectAction(Guid classId, string newName)
		{
			_classId = classId;
			_newName = newName;
		}

		protected override void Run(DatabaseSession session)
		{
			// Only rows whose Id equals the given class id are renamed; an unknown id updates
			// nothing and raises no error.
			var updateQuery = UpdateQueryBuilder.Create(SystemTables.Classes, Database);
			updateQuery
				.SetFieldValue(Classes.Name, updateQuery.Escape(_newName))
				.Where.AddTerm(Classes.PK, "=", updateQuery.Escape(_classId));

			updateQuery.ExecuteNonQuery();
			// The cache is cleared after the update so later steps do not read the old class name
			// from it.
			GroupClassesCache.Clear();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.Calendar2010;
	}
}
