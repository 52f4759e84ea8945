namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	using SelroLia.DOCs.Model.Structure;

	/// <summary>
	/// Describes how the step templates group maps into the destination database. This is the only
	/// group here that imports every parameter intoExisting rather than auto.
	/// </summary>
	internal class TechnologicalStepTemplates : LegacyGroups
	{
		//Класс идентификаторов и других параметров групп техпроцессов
		public TechnologicalStepTemplates(SelroLia.DOCs.Database.DatabaseGateway database) : base(database)
		{
		}

		public TechnologicalStepTemplates(SelroLia.DOCs.Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		/// <summary>
		/// The group must be inserted before its parameters because they take Group.PK from it.
		/// </summary>
		public override void CreateDefaults()
		{
			LegacyGroups.LegacyGroup Group = Insert(new LegacyGroups.LegacyGroup(
				new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"), //дл
				new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"), //Новый /
				new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"), //Старый
				0,
				SourceImport.intoExisting
				));

			if (legacyParameters.Created)
			{
				// With intoExisting, each parameter uses a new id equal to its old one, so it is
				// expected to match a parameter of that id.
				legacyParameters.Insert(//Наименование
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					new Guid("77D475E0-4E64-469A-8FCB-320D8D3547A3"),
					new Guid("77D475E0-4E64-469A-8FCB-320D8D3547A3"),
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					Group.PK, SourceImport.intoExisting, 0, 0);

				// The lowercase literal parses to the same Guid as the uppercase old id.
				legacyParameters.Insert(//Код
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					new Guid("D885CBEE-A6E5-4709-8B42-4928B8C5853A"),
					new Guid("d885cbee-a6e5-4709-8b42-4928b8c5853a"),
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					Group.PK, SourceImport.intoExisting, 0, 0);

				legacyParameters.Insert(//Комментарий
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					new Guid("585EA551-6D33-4EE7-963B-3E8C0804C476"),
					new Guid("585EA551-6D33-4EE7-963B-3E8C0804C476"),
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					Group.PK, SourceImport.intoExisting, 0, 0);

				legacyParameters.Insert(//Изображение
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					new Guid("E18B9D94-6C55-425D-AB35-F62874676A0F"),
					new Guid("E18B9D94-6C55-425D-AB35-F62874676A0F"),
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					Group.PK, SourceImport.intoExisting, 0, 0);

				// ToLower does not affect Guid parsing, so the old and new ids here are identical.
				legacyParameters.Insert(//Обозначение
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					new Guid("B0E5E6EB-6BF5-4C76-A243-1B4078E9943C"),
					new Guid("B0E5E6EB-6BF5-4C76-A243-1B4078E9943C".ToLower()),
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					Group.PK, SourceImport.intoExisting, 0, 0);

				legacyParameters.Insert(//Деталь
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					new Guid("6342AF72-450F-43DC-9004-BD3311993AA0"),
					new Guid("6342AF72-450F-43DC-9004-BD3311993AA0".ToLower()),
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),
					Group.PK, SourceImport.intoExisting, 0, 0);
			}

			// The three old class ids are mapped intoExisting onto three different new base
			// classes, with ordinals 1 to 3 in the same order as the other groups.
			if (legacyClasses.Created)
			{
				legacyClasses.Insert(
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),//группа, к которой привязывается класс
					new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"),//старый идентификатор класса
					new Guid("506d84e5-766d-4bf9-aa52-34e2f8a2fc6b"),//Базовый класс Eed стандарты предприятия - шаблоны переходов
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					1
					);

				legacyClasses.Insert(
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),//группа, к которой привязывается класс
					new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"),//старый идентификатор класса
					new Guid("d012eb5d-a7df-497b-b220-0c02b42614bb"),//Базовый класс Техпроцессы -Переходы - Шаблоны переходов
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					2
					);

				legacyClasses.Insert(
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),//группа, к которой привязывается класс
					new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"),//старый идентификатор класса
					new Guid("a741a4b8-fb7c-4abf-9e58-490ae557cd30"),//Базовый класс Техпроцессы -Переходы - Шаблоны переходов
					new Guid("59CEB1AE-8BE7-47F5-9CEA-3F43518F121D"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					3
					);
			}
		}
	}
}
