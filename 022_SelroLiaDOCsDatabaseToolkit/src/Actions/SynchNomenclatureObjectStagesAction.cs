/*
 * Copies the Stage value of product objects into the matching nomenclature records. Run first
 * makes sure the nomenclature group supports stages. It then selects every linked class group
 * whose ParentGroupId is 1 and which has a user table, and builds one UPDATE per such table. Only
 * after the reader is closed does it run each update and trace the affected row count. It returns
 * early when no nomenclature group exists and throws when the linked-objects group is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Синхронизирует значения параметра "Стадия" объектов-изделий со значениями этого параметра в номенклатуре.
	/// </summary>
	public class SynchNomenclatureObjectStagesAction : SetupAction
	{
		public SynchNomenclatureObjectStagesAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsContext = new ParameterGroupsGateway(session.Database, DefaultSession);
			SelroLia.DOCs.Data.ParameterGroup nomenclatureGroup = parameterGroupsContext.GetParameterGroup(SystemParameterGroups.Nomenclature, false, true);
			if (nomenclatureGroup == null)
				return;

			SelroLia.DOCs.Data.ParameterGroup linkedObjectsGroup = parameterGroupsContext.GetParameterGroup(new Guid("DE0FD52A-FDE1-4729-89C8-C812911D2C54"), false, true);
			if (linkedObjectsGroup == null)
				throw new NullReferenceException("linkedObjects");

			// Stage support is switched on while the reference is deactivated, then the reference
			// is reactivated. The group is reloaded after each change so that later key and flag
			// reads see the saved state.
			if (!nomenclatureGroup.SupportsStages)
			{
				parameterGroupsContext.SetReferenceActivityStatus(((SelroLia.DOCs.Data.PrimaryKey)nomenclatureGroup.Key).Id, false);
				nomenclatureGroup = parameterGroupsContext.GetParameterGroup(SystemParameterGroups.Nomenclature, false, true);
				nomenclatureGroup.SupportsStages = true;
				parameterGroupsContext.SaveParameterGroup(nomenclatureGroup, default(int?), default(int?), null);
				parameterGroupsContext.SetReferenceActivityStatus(((SelroLia.DOCs.Data.PrimaryKey)nomenclatureGroup.Key).Id, true);
				nomenclatureGroup = parameterGroupsContext.GetParameterGroup(SystemParameterGroups.Nomenclature, false, true);
			}

			// Starting from the classes of the nomenclature reference, each linked class is found
			// through the class's TableId. Its parameter group is found through the linked class's
			// ReferenceId, and Distinct keeps one row per group.
			SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.Classes, "c", Database);
			selectQuery.Distinct = true;
			selectQuery.AddJoin(SystemTables.Classes, "linkedClass", JoinType.LeftOuter, false).On.AddTerm("linkedClass", Classes.ID, "=", "c", Classes.TableId);
			selectQuery.AddJoin(SystemTables.ParameterGroups, "linkedClassGroup", JoinType.LeftOuter, false).On.AddTerm("linkedClassGroup", ParameterGroups.PK, "=", "linkedClass", Classes.ReferenceId);
			selectQuery.AddField("linkedClassGroup", ParameterGroups.PK);
			selectQuery.AddField("linkedClassGroup", ParameterGroups.UniversalName);
			selectQuery.Where.AddTerm("c", Classes.ReferenceId, "=", ((SelroLia.DOCs.Data.PrimaryKey)nomenclatureGroup.Key).Id);
			// Отсекает системные группы, которые не находятся под #Объектами.
			selectQuery.Where.AddTerm("linkedClassGroup", ParameterGroups.ParentGroupId, "=", 1);
			// С существованием этой таблицы проблем вроде как не возникает, но всё же лучше проверять.
			selectQuery.Where.AddTerm(string.Format("OBJECT_ID({0}, 'U')", selectQuery.Field("linkedClassGroup", ParameterGroups.UniversalName)), "IS NOT", "NULL");

			// Updates are collected first and executed after the reader is disposed, so none runs
			// while the reader is still open.
			List<UpdateQueryBuilder> queriesList = new List<UpdateQueryBuilder>();

			using (var reader = selectQuery.ExecuteReader())
				while (reader.Read())
				{
					string linkedObjectGroupTableName = reader.GetString(1); // [ParameterGroups].[UniversalName]

					UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(nomenclatureGroup, session.Database);
					// The product table is aliased ref and is the source of the Stage value
					// written into the nomenclature table.
					updateQuery.FromTable = updateQuery.Table(linkedObjectGroupTableName, "ref");
					updateQuery.SetFieldValue(SystemFields.Stage, updateQuery.Field("ref", SystemFields.Stage));

					// Столбец SystemFields.Stage присутствует каждой таблицы объекта изделия, но у номенклатуры он может отсутствовать,
					// в таком случае в запросе будет попытка обновить несуществующий столбец

					Join crossLinksJoin = updateQuery.AddJoin(updateQuery.Table(SystemTables.CrossLinks, "c"), JoinType.LeftOuter, "");
					// The cross-link row is matched on four values: nomenclature as first object,
					// the linked-objects group, the product group id from column 0 as link index,
					// and the product row as second object.
					crossLinksJoin.On.AddTerm("c", CrossLinks.FirstObjectID, "=", ((SelroLia.DOCs.Data.PrimaryKey)nomenclatureGroup.Key).Id);
					crossLinksJoin.On.AddTerm("c", CrossLinks.LinkedObjectId, "=", ((SelroLia.DOCs.Data.PrimaryKey)linkedObjectsGroup.Key).Id);
					crossLinksJoin.On.AddTerm("c", CrossLinks.LinkIndex, "=", reader.GetInt32(0)); // [ParameterGroups].[Id]
					crossLinksJoin.On.AddTerm("c", CrossLinks.SecondObjectId, "=", "ref", SystemFields.Id);

					// Rows are restricted by comparing the product table's Id with the matched
					// cross-link's MasterObjectId.
					updateQuery.Where.AddTerm(updateQuery.Table(linkedObjectGroupTableName), SystemFields.Id, "=", "c", CrossLinks.MasterObjectId);
					queriesList.Add(updateQuery);
				}

			// Выводим результат выполнения.
			if (queriesList.Count > 0)
			{
				Trace.WriteLine("--- Синхронизация стадий в номенклатуре ---");
				foreach (UpdateQueryBuilder query in queriesList)
				{
					int result = query.ExecuteNonQuery();
					Trace.WriteLine(string.Format("Таблица {0}: {1} объекта(ов)", query.FromTable, result));
				}
			}
		}


		public override bool Visible { get { return false; } }
	}
}
