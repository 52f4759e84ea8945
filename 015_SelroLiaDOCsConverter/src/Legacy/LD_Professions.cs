/*
 * Seeds the professions legacy group in the same steps as LD_Posts and LD_ProcessingModes, but
 * writes its group Guid as a literal instead of an OldGroupsGuid member. CreateDefaults inserts
 * the group, then adds six parameter rows if legacyParameters.Created is true and three class rows
 * if legacyClasses.Created is true. Both constructors only forward to LegacyGroups.
 */
using System;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
	class LD_Professions : LegacyGroups
	{
		public LD_Professions(DatabaseGateway database) : base(database)
		{

		}
		public LD_Professions(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
		{
		}
		public override void CreateDefaults()
		{
			// Every row in this method uses SourceImport.auto, the group included. PROFESSIONS.PK
			// must exist before the parameter block reads it. Changing the literal group Guid
			// means changing it in every call below, where it repeats as the first and fourth
			// argument.
			LegacyGroup PROFESSIONS = Insert(new LegacyGroup(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), 0, SourceImport.auto));
			if (legacyParameters.Created)
			{
				// Each parameter row passes the same Guid as its second and third argument, and
				// zero for both trailing values.
				legacyParameters.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("9CEDC0FC-A60B-47DA-8CB1-0D80009F75E3"), new Guid("9CEDC0FC-A60B-47DA-8CB1-0D80009F75E3"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), PROFESSIONS.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("5C7001EF-9BE6-4358-A42D-72E2F463205C"), new Guid("5C7001EF-9BE6-4358-A42D-72E2F463205C"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), PROFESSIONS.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("04D2DBBF-F53F-4015-9F8A-82E849AB6E57"), new Guid("04D2DBBF-F53F-4015-9F8A-82E849AB6E57"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), PROFESSIONS.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("BFBECF42-37E0-4CC7-86F1-E2652A32E4F5"), new Guid("BFBECF42-37E0-4CC7-86F1-E2652A32E4F5"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), PROFESSIONS.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("67E1A8AF-E3AF-4971-A0C3-930ED52EBDCC"), new Guid("67E1A8AF-E3AF-4971-A0C3-930ED52EBDCC"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), PROFESSIONS.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("9D2D76C8-9DEA-4670-86DB-F34AC1F3903B"), new Guid("9D2D76C8-9DEA-4670-86DB-F34AC1F3903B"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), PROFESSIONS.PK, SourceImport.auto, 0, 0);
			}

			if (legacyClasses.Created)
			{
				// The second-argument Guids and the 1, 2, 3 ordering match the class rows in
				// LD_ProcessingModes. Only the group Guids, the third Guid and the SourceImport
				// value differ.
				legacyClasses.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("A4731A90-BA80-4508-A37C-FBA942075DCD"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), SourceImport.auto, 1);
				legacyClasses.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), new Guid("C0313A13-010B-46AD-BC9C-7B8F5C15D002"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), SourceImport.auto, 2);
				legacyClasses.Insert(new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("E16379D1-3805-4220-B404-0E4F008A91E9"), new Guid("AF24CBA8-F57F-4464-9906-857B50253318"), SourceImport.auto, 3);
			}
		}
	}
}
