namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	using SelroLia.DOCs.Model.Structure;

	/// <summary>
	/// Describes how the surface roughness group maps into the destination database. It has five
	/// parameters and three classes.
	/// </summary>
	internal class TechnologicalRoughness : LegacyGroups
	{
		//Класс идентификаторов и других параметров групп техпроцессов
		public TechnologicalRoughness(SelroLia.DOCs.Database.DatabaseGateway database) : base(database)
		{
		}

		public TechnologicalRoughness(SelroLia.DOCs.Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		/// <summary>
		/// The group is inserted before its parameters because they reference Group.PK.
		/// </summary>
		public override void CreateDefaults()
		{
			LegacyGroups.LegacyGroup Group = Insert(new LegacyGroups.LegacyGroup(
				new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"), //дл
				new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"), //Новый /
				new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"), //Старый
				0,
				SourceImport.intoExisting
				));

			if (legacyParameters.Created)
			{
				legacyParameters.Insert(//Класс шероховатости
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					new Guid("B99BD64C-F3C5-46F7-9096-A3A1355B3B60"),
					new Guid("B99BD64C-F3C5-46F7-9096-A3A1355B3B60"),
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					Group.PK, SourceImport.auto, 0, 0);

				// Relative roughness changes its id, with the new value taking a different Guid
				// from the old one.
				legacyParameters.Insert(//Относительная шероховатость
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					new Guid("19B1C4B4-74FE-4887-815D-39BBFE6A4471"),
					new Guid("48fe9b40-ebec-4381-999a-823e6ffa5bcd"),
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					Group.PK, SourceImport.auto, 0, 0);

				// Roughness is also remapped to a different new id. The other parameters keep
				// their own ids.
				legacyParameters.Insert(//Шероховатость
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					new Guid("66478D49-DDEE-48F7-B2B6-022C908384AE"),
					new Guid("6abea5ba-307a-4425-8541-543a24f7b32c"),
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Максимальная шероховатость
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					new Guid("88145833-8191-4DB1-8278-6D6BED26F89F"),
					new Guid("88145833-8191-4DB1-8278-6D6BED26F89F"),
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Комментарий
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					new Guid("21967B56-70AC-40BC-9DB2-350E581786CE"),
					new Guid("21967B56-70AC-40BC-9DB2-350E581786CE"),
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),
					Group.PK, SourceImport.auto, 0, 0);
			}

			// The same three old class ids used by the other groups appear here, each mapped to
			// its own new class with SourceImport.auto. The ordinals 1 to 3 follow the same order
			// as in the other groups.
			if (legacyClasses.Created)
			{
				legacyClasses.Insert(
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),//группа, к которой привязывается класс
					new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"),//старый идентификатор класса
					new Guid("978c6da0-eceb-475a-9a3e-610beef857b5"),//Базовый класс
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.auto,
					1
					);

				legacyClasses.Insert(
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),//группа, к которой привязывается класс
					new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"),//старый идентификатор класса
					new Guid("0fa0984c-5ff0-4159-840e-76e7611b763c"),//Базовый класс
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.auto,
					2
					);

				legacyClasses.Insert(
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),//группа, к которой привязывается класс
					new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"),//старый идентификатор класса
					new Guid("a0f616f7-9b0f-4c52-8af8-a093cb1b6593"),//Базовый класс
					new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.auto,
					3
					);
			}
		}
	}
}
