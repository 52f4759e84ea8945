/*
 * Registers one group with four parameters and one class for legacy conversion. CreateDefaults
 * inserts the group, passes its PK into each parameter row, and writes parameter and class rows
 * only when legacyParameters.Created or legacyClasses.Created is set.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	using SelroLia.DOCs.Model.Structure;

	internal class TechnologicalProcessingKinds : LegacyGroups
	{
		//Класс идентификаторов и других параметров групп техпроцессов
		public TechnologicalProcessingKinds(SelroLia.DOCs.Database.DatabaseGateway database) : base(database)
		{
		}

		public TechnologicalProcessingKinds(SelroLia.DOCs.Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		public override void CreateDefaults()
		{
			// The returned Group is used only for its PK, which ties each parameter row below to
			// this group.
			LegacyGroups.LegacyGroup Group = Insert(new LegacyGroups.LegacyGroup(
				new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"), //дл
				new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"), //Новый /
				new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"), //Старый
				0,
				SourceImport.intoExisting
				));

			if (legacyParameters.Created)
			{
				legacyParameters.Insert(//Имя
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					new Guid("013055AC-3683-451C-969C-C951DA9FD6D3"),
					new Guid("013055AC-3683-451C-969C-C951DA9FD6D3"),
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					Group.PK, SourceImport.auto, 0, 0);

				// Guid parsing ignores letter case, so ToLower on the literal yields the same
				// value as the second argument; the second and third GUIDs are equal in all four
				// rows.
				legacyParameters.Insert(//Тип (Н)
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					new Guid("F36634C9-C5E0-4821-9B26-1F170B1B9B7F"),
					new Guid("F36634C9-C5E0-4821-9B26-1F170B1B9B7F".ToLower()),
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Внешний код
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					new Guid("D7ABF8DF-6C69-4E98-8330-246A66B1A771"),
					new Guid("D7ABF8DF-6C69-4E98-8330-246A66B1A771".ToLower()),
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Комментарий
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					new Guid("652770AC-D934-4AB1-BF1B-D9D106929CE3"),
					new Guid("652770AC-D934-4AB1-BF1B-D9D106929CE3".ToLower()),
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),
					Group.PK, SourceImport.auto, 0, 0);
			}

			if (legacyClasses.Created)
			{
				// Only one class row is written, with sequence number 1. Here the old class GUID
				// is the group GUID itself rather than one of the three old class GUIDs shared by
				// the other groups.
				legacyClasses.Insert(
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),//группа, к которой привязывается класс
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),//старый идентификатор класса
					new Guid("a5b0ab50-c1b5-4e4a-84e4-dc01e12b5fa5"),//Базовый класс Техпроцессы
					new Guid("FDAD2725-B568-428A-B04D-08EB86ED80AC"),//Группа, созданная таблицей, в которой лежат данные класса
					SourceImport.intoExisting,
					1
					);
			}
		}
	}
}
