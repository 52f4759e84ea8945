using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие обновления классов 2010-ого техпроцесса.
	/// </summary>
	public class UpdateTechnology2010ClassesAction : SetupAction
	{
		/// <summary>
		/// Создает новый экземпляр класса обновления классов 2010-ого техпроцесса.
		/// </summary>
		public UpdateTechnology2010ClassesAction()
		{ }

		/// <summary>
		/// Выполнение обновления классов 2010-ого техпроцесса.
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			//Операция, переводящая устаревшие классы в современные
			var query = InsertSelectQueryBuilder.Create(Table(SystemTables.ClassMasters), Table(SystemTables.Classes, "slave"), Database);

			//FROM
			query.Select.AddJoin(SystemTables.Classes, "master", JoinType.LeftOuter, false).On
				.AddOneOfTerm("master", Classes.Guid, new[] { new Guid("3899f303-8004-4f01-a8a0-93a082e1cd8e"), new Guid("8e0760ec-8522-49eb-896d-1b3c406c8acb") });
			// This join finds any existing master link from the slave class to the master class.
			// The WHERE test on a null ClassID keeps only pairs that have no such link, so
			// no duplicate rows are inserted on a rerun.
			var joinClassMaster = query.Select.AddJoin(SystemTables.ClassMasters, "cm", JoinType.LeftOuter, false);
			joinClassMaster.On
				.AddTerm("cm", ClassMasters.ClassID, "=", "slave", Classes.PK);
			joinClassMaster.On
				.AddTerm("cm", ClassMasters.MasterClassGuid, "=", "master", Classes.Guid);

			//WHERE
			query.WhenIsNull("cm", ClassMasters.ClassID);
			// Every selected slave class is paired with every matching master class, so each pair
			// that is not yet linked gets its own row.
			query.Where
				.AddOneOfTerm("slave", Classes.Guid, new[] { new Guid("d248d630-dfa6-4ecc-8be1-e3fb3e5b6423"), new Guid("b5b0f65d-2040-4a32-866a-bb7f30fe17cf") });

			//SET
			query.SetFieldValue(ClassMasters.ClassID, Field("slave", Classes.PK));
			// MasterClassGuid holds the master class guid, while ClassID holds the slave
			// class identifier.
			query.SetFieldValue(ClassMasters.MasterClassGuid, Field("master", Classes.Guid));

			query.ExecuteNonQuery();
		}

		/// <summary>
		/// Видимость действия обновления классов 2010-ого техпроцесса.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Возвращает описание действия обновления классов 2010-ого техпроцесса.
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.UpdateTechnology2010ClassesAction; }
		}
	}
}
