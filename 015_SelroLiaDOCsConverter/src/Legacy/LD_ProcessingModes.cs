/*
 * Seeds the technological processing modes legacy group. CreateDefaults first inserts the group
 * under OldGroupsGuid.TechnologicalProcessingModes. It then adds seven parameter rows if
 * legacyParameters.Created is true, and three class rows if legacyClasses.Created is true. The two
 * checks are independent, so either set can be written without the other. The constructors only
 * forward their gateway or session to LegacyGroups.
 */
using System;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
	class LD_ProcessingModes : LegacyGroups
	{
		public LD_ProcessingModes(DatabaseGateway database) : base(database)
		{
		}

		public LD_ProcessingModes(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
		{
		}

		public override void CreateDefaults()
		{
			// The group itself is inserted with SourceImport.auto, while every parameter and class
			// row below uses SourceImport.intoExisting. TECH_PROCESS.PK from this call links the
			// parameter rows to the group.
			LegacyGroup TECH_PROCESS = Insert(new LegacyGroup(OldGroupsGuid.TechnologicalProcessingModes, OldGroupsGuid.TechnologicalProcessingModes, OldGroupsGuid.TechnologicalProcessingModes, 0, SourceImport.auto));
			if (legacyParameters.Created)
			{				
				// Each parameter row repeats one Guid as its second and third argument, and the
				// group Guid as its first and fourth. The two trailing zeros are the same in all
				// seven rows.
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("6FBE31D3-9CBC-4809-8703-2DBEC82F6155"), new Guid("6FBE31D3-9CBC-4809-8703-2DBEC82F6155"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("5E09BA74-88B7-48B9-AC38-5C2E6020F5BD"), new Guid("5E09BA74-88B7-48B9-AC38-5C2E6020F5BD"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("A46A7DD1-3F94-433B-BA85-A44A7E5F9136"), new Guid("A46A7DD1-3F94-433B-BA85-A44A7E5F9136"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("5ED05239-A463-4D83-8D94-10C76DB13316"), new Guid("5ED05239-A463-4D83-8D94-10C76DB13316"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("FD9674C6-956A-4035-BFD0-7D1413A355C2"), new Guid("FD9674C6-956A-4035-BFD0-7D1413A355C2"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("DB348F36-4460-4262-A5B7-061E2DC39D16"), new Guid("DB348F36-4460-4262-A5B7-061E2DC39D16"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("3BE7FC2C-9EBF-46A4-A7EA-CC5F73ACEC0C"), new Guid("3BE7FC2C-9EBF-46A4-A7EA-CC5F73ACEC0C"), OldGroupsGuid.TechnologicalProcessingModes, TECH_PROCESS.PK, SourceImport.intoExisting, 0, 0);
			}

			if (legacyClasses.Created)
			{
				// Class rows take two different Guids and no group PK, and their last argument
				// counts 1, 2, 3 in call order. The same three second-argument Guids appear in
				// LD_Professions, paired there with different third Guids.
				legacyClasses.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("56FEDAB6-9B89-405F-B65B-65AE35E0AF56"), OldGroupsGuid.TechnologicalProcessingModes, SourceImport.intoExisting, 1);
				legacyClasses.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), new Guid("CEC74777-802B-4D87-833A-72BFA4A3FA01"), OldGroupsGuid.TechnologicalProcessingModes, SourceImport.intoExisting, 2);
				legacyClasses.Insert(OldGroupsGuid.TechnologicalProcessingModes, new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("6840B08D-9FDD-439D-91ED-911435B4D573"), OldGroupsGuid.TechnologicalProcessingModes, SourceImport.intoExisting, 3);				
			}
		}
	}
}
