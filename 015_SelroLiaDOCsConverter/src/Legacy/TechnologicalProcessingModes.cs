/*
 * Registers the legacy mapping for the group keyed by OldGroupsGuid.TechnologicalProcessingModes.
 * The group row is inserted first, its PK is passed to seven parameter rows, and three class rows
 * follow. Parameter and class rows each depend on their own Created flag. Every row refers to the
 * group through that constant rather than a literal GUID, so the mapping follows whatever value
 * the constant holds.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	using SelroLia.DOCs.Converter.OldDatabaseMetods;
	using SelroLia.DOCs.Model.Structure;

	/// <summary>
	/// Класс идентификаторов и других параметров групп техпроцессов
	/// </summary>
	internal class TechnologicalProcessingModes : LegacyGroups
	{
		public TechnologicalProcessingModes(SelroLia.DOCs.Database.DatabaseGateway database) : base(database)
		{
		}

		public TechnologicalProcessingModes(SelroLia.DOCs.Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		public override void CreateDefaults()
		{
			// The identifier comes from OldGroupsGuid, so this group's identity is defined outside
			// this class, unlike the literal GUIDs used by its sibling groups.
			LegacyGroups.LegacyGroup Group = Insert(new LegacyGroups.LegacyGroup(
				OldGroupsGuid.TechnologicalProcessingModes, //дл
				OldGroupsGuid.TechnologicalProcessingModes, //Новый /
				OldGroupsGuid.TechnologicalProcessingModes, //Старый
				0,
				SourceImport.intoExisting
				));

			// Each parameter row here imports with SourceImport.auto and passes 0, 0 as its last
			// two arguments.
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(//Имя
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("6FBE31D3-9CBC-4809-8703-2DBEC82F6155"),
					new Guid("6FBE31D3-9CBC-4809-8703-2DBEC82F6155"),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Тип (Н)
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("5E09BA74-88B7-48B9-AC38-5C2E6020F5BD"),
					new Guid("5E09BA74-88B7-48B9-AC38-5C2E6020F5BD"),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Внешний код
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("A46A7DD1-3F94-433B-BA85-A44A7E5F9136"),
					new Guid("A46A7DD1-3F94-433B-BA85-A44A7E5F9136"),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);

				// ToLower leaves the parsed Guid unchanged, because Guid parsing is
				// case-insensitive.
				legacyParameters.Insert(//Наименование (Л)
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("5ED05239-A463-4D83-8D94-10C76DB13316"),
					new Guid("5ED05239-A463-4D83-8D94-10C76DB13316".ToLower()),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Обозначение
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("FD9674C6-956A-4035-BFD0-7D1413A355C2"),
					new Guid("FD9674C6-956A-4035-BFD0-7D1413A355C2".ToLower()),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);

				// In this row and in Применяемость, the third GUID differs from the second, while
				// in the first five rows the two are equal.
				legacyParameters.Insert(//Комментарий
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("DB348F36-4460-4262-A5B7-061E2DC39D16"),
					new Guid("1B29C2D8-DAF6-46EE-85E6-AB86F11B242A"),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(//Применяемость
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("3BE7FC2C-9EBF-46A4-A7EA-CC5F73ACEC0C"),
					new Guid("09539f73-b75d-476c-a663-dbe14ad6b4b3"),
					OldGroupsGuid.TechnologicalProcessingModes,
					Group.PK, SourceImport.auto, 0, 0);
			}

			if (legacyClasses.Created)
			{
				// Class rows use SourceImport.auto, whereas the group row above uses intoExisting.
				// The sequence numbers run 1, 2, 3, and the old class GUIDs match those in
				// LD_TechnologicalOperations, TechnologicalRoughness and
				// TechnologicalStepTemplates.
				legacyClasses.Insert(
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"),//старый идентификатор класса
					new Guid("56fedab6-9b89-405f-b65b-65ae35e0af56"),//Базовый класс
					OldGroupsGuid.TechnologicalProcessingModes,
					SourceImport.auto,
					1);

				legacyClasses.Insert(
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"),//старый идентификатор класса
					new Guid("cec74777-802b-4d87-833a-72bfa4a3fa01"),//Базовый класс
					OldGroupsGuid.TechnologicalProcessingModes,
					SourceImport.auto,
					2);

				legacyClasses.Insert(
					OldGroupsGuid.TechnologicalProcessingModes,
					new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"),//старый идентификатор класса
					new Guid("6840b08d-9fdd-439d-91ed-911435b4d573"),//Базовый класс
					OldGroupsGuid.TechnologicalProcessingModes,
					SourceImport.auto,
					3);
			}
		}
	}
}
