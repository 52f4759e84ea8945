/*
 * Adds rows to ClassMasters with one INSERT ... SELECT statement, built and run from Run on the
 * given session. Classes is read twice: "slave", limited in the WHERE to two fixed ids, and
 * "master", joined only on its id being one of two other fixed ids. Each slave row therefore pairs
 * with each matching master, up to four pairs. A join to ClassMasters "cm" on slave.System and
 * master.Id, plus the cm.Slave IS NULL test, drops pairs that already have a row. Visible returns
 * false.
 */
using System;
using SelroLia.DOCs.Data.Classes;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateTechnology2010ClassesAction : SetupAction
	{
		public UpdateTechnology2010ClassesAction()
		{

        }

        protected override void Run(DatabaseSession session)
        {
			InsertSelectQueryBuilder insertQueryBuilder = InsertSelectQueryBuilder.Create(Table(SystemTables.ClassMasters), Table(SystemTables.Classes, "slave"), Database);

            var masterTableSelect = insertQueryBuilder.Select.AddJoin(SystemTables.Classes, "master", JoinType.Left, false);
            masterTableSelect.On.AddOneOfTerm(
                "master",
                Classes.Id,
                new Guid[] {
					new Guid("3899f303-8004-4f01-a8a0-93a082e1cd8e"),
					new Guid("8e0760ec-8522-49eb-896d-1b3c406c8acb")
                });

            // Matches existing ClassMasters rows on the same pair that the insert writes below:
            // Slave from slave.System and Master from master.Id.
            var classMastersTableSelect = insertQueryBuilder.Select.AddJoin(
                SystemTables.ClassMasters, "cm", JoinType.RightExclude, false);
            classMastersTableSelect.On.AddTerm("cm", ClassMasters.Slave, "=", "slave", Classes.System);
            classMastersTableSelect.On.AddTerm("cm", ClassMasters.Master, "=", "master", Classes.Id);

            // The cast makes the call use the object-valued overload of AddTerm.
            insertQueryBuilder.Where.AddTerm(
                    "cm", ClassMasters.Slave, "IS", (object)"NULL");

            insertQueryBuilder.Where.AddOneOfTerm(
                    "slave",
                    Classes.Id,
                    new Guid[]{
						new Guid("d248d630-dfa6-4ecc-8be1-e3fb3e5b6423"),
						new Guid("b5b0f65d-2040-4a32-866a-bb7f30fe17cf")
					});
 
            insertQueryBuilder.SetFieldValue(ClassMasters.Slave, Field("slave", Classes.System));
            insertQueryBuilder.SetFieldValue(ClassMasters.Master, Field("master", Classes.Id));

            insertQueryBuilder.ExecuteNonQuery(false);
        }

		public override bool Visible
		{
			get
			{
				return false;
			}
		}
	}
}
