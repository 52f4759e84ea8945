/*
 * Seeds the legacy-mapping rows for one group. CreateDefaults first inserts a group record whose
 * three GUIDs are the same value. It then uses the PK returned by that insert to add nine
 * parameter rows to legacyParameters and three class rows to legacyClasses, both inherited from
 * LegacyGroups. Parameter rows and class rows are each written only when their own collection
 * reports Created, while the group row is inserted in every case.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	using SelroLia.DOCs.Model.Structure;

	/// <summary>
	/// Both constructors pass straight to LegacyGroups, so whether a gateway or a session is
	/// supplied makes no difference inside CreateDefaults.
	/// </summary>
	internal class LD_TechnologicalOperations : LegacyGroups
	{
		//Класс идентификаторов и других параметров групп заготовок
		public LD_TechnologicalOperations(SelroLia.DOCs.Database.DatabaseGateway database) : base(database)
		{
		}

		public LD_TechnologicalOperations(SelroLia.DOCs.Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		/// <summary>
		/// The group must be inserted before any parameter row, because every parameter call passes
		/// Group.PK taken from it.
		/// </summary>
		public override void CreateDefaults()
		{
			// This GUID is repeated as the first three arguments here and again as the first and
			// fourth argument of every parameter and class row below, so changing it means
			// changing all of them together.
			LegacyGroups.LegacyGroup Group = Insert(new LegacyGroups.LegacyGroup(
				new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"), //дл
				new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"), //Новый /
				new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"), //Старый
				0,
				SourceImport.intoExisting
				));

			// When legacyParameters.Created is false, none of the nine parameter rows are added,
			// although the group row above already exists.
			if (legacyParameters.Created)
			{
				// Every parameter row passes one GUID twice in the second and third positions and
				// ends with 0, 0; only that GUID and the import mode vary.
				legacyParameters.Insert(//Имя
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("75C0E4C1-1B4F-43BB-A55F-815A1B524B4D"),
					new Guid("75C0E4C1-1B4F-43BB-A55F-815A1B524B4D"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Тип (Н)
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("F088D6FD-4385-4513-B124-54CEF791363D"),
					new Guid("F088D6FD-4385-4513-B124-54CEF791363D"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);

				// Внешний код and Оборудование use skipAndHide; the other seven rows use auto.
				legacyParameters.Insert(//Внешний код
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("D38D1354-642F-43E0-B08E-70CF0C3EACF4"),
					new Guid("D38D1354-642F-43E0-B08E-70CF0C3EACF4"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(//Комментарий
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("F7A3702B-BFD8-4020-AC0B-CF9B2A56B4B5"),
					new Guid("F7A3702B-BFD8-4020-AC0B-CF9B2A56B4B5"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Наименование (Л)
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("833C5F3C-DEE8-4747-B2A5-7920E9C562B5"),
					new Guid("833C5F3C-DEE8-4747-B2A5-7920E9C562B5"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Обозначение
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("9D9209E0-40D3-460D-9EB7-6352F793306D"),
					new Guid("9D9209E0-40D3-460D-9EB7-6352F793306D"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Оборудование
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("0D3C85A2-4C13-4000-9E35-A2776F67CEA8"),
					new Guid("0D3C85A2-4C13-4000-9E35-A2776F67CEA8"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(//Профессия
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("DF93C996-7572-4227-A5B6-8BB2A09C40D3"),
					new Guid("DF93C996-7572-4227-A5B6-8BB2A09C40D3"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Цех
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					new Guid("947C0D23-F084-4DE1-BBEC-F1373BD09BA0"),
					new Guid("947C0D23-F084-4DE1-BBEC-F1373BD09BA0"),
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),
					Group.PK, SourceImport.auto, 0, 0);
			}

			// Class rows are gated separately from parameter rows, so either set can be written
			// without the other.
			if (legacyClasses.Created)
			{
				// Each class row takes the group GUID, an old class GUID, a base class GUID, the
				// group GUID again, intoExisting and a sequence number of 1, 2 or 3. The same
				// three old class GUIDs are also used by TechnologicalProcessingModes,
				// TechnologicalRoughness and TechnologicalStepTemplates.
				legacyClasses.Insert(
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),//группа, к которой привязывается класс
					new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"),//старый идентификатор класса
					new Guid("07db85ca-5d1b-4fdd-9623-83f0963e0635"),//Базовый класс Техгология
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					1
					);

				legacyClasses.Insert(
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),//группа, к которой привязывается класс
					new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"),//старый идентификатор класса
					new Guid("07db85ca-5d1b-4fdd-9623-83f0963e0635"),//Базовый класс Техгология
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					2
					);

				// The third row maps to a different base class GUID from the first two, which
				// share one.
				legacyClasses.Insert(
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),//группа, к которой привязывается класс
					new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"),//старый идентификатор класса
					new Guid("549ab5e3-68e0-4d69-aeb8-1f361bbe5328"),//Базовый класс Техгология
					new Guid("7F4BE921-CA17-405B-B62B-8DB3CFA5FF49"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					3
					);
			}
		}
	}
}
