/*
 * Seeds the legacy-group catalogue with a fixed set of firmware-key groups and their parameter and
 * class rows. A single override, CreateDefaults, inserts seven LegacyGroup records through the
 * inherited Insert, and passes the primary keys returned for the first two along to their
 * parameter rows. Parameter rows go through the inherited legacyParameters member and class rows
 * through legacyClasses. Each kind is written only when that member's Created flag is set, and
 * class rows also need the parameter flag. Order matters: each group is inserted before its
 * parameters so that its PK exists to pass along.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	using System;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.DatabaseObjects.Classes;
	using SelroLia.DOCs.Converter.OldDatabaseMetods;

	/// <summary>
	/// The class keeps no state of its own. Everything it writes goes through members inherited
	/// from LegacyGroups, and the rows it produces are fixed by the literals in CreateDefaults.
	/// </summary>
	internal class FirmwareKeys_CRM:LegacyGroups
	{
		/// <summary>
		/// Both constructors only forward to the base class, so the two ways of building this
		/// seeder differ only in what the base does with a DatabaseGateway versus a
		/// DatabaseSession. Nothing else is set here.
		/// </summary>
		public FirmwareKeys_CRM( DatabaseGateway database ) : base( database ) { }
		public FirmwareKeys_CRM( DatabaseSession DestinationDatabaseSession ) : base( DestinationDatabaseSession ) { }

		/// <summary>
		/// Writes the defaults in a fixed order. First comes the root group with its 39 parameters
		/// and one class, then the FirmwareProducts_CRM group with 6 parameters and one class, then
		/// five bare groups. Nothing is read back except the PK of the first two groups, and the
		/// method returns nothing, so callers see the result only in the database. Calling it twice
		/// runs every insert again, since the code here makes no check for rows already present.
		/// </summary>
		public override void CreateDefaults()
		{
			// The same OldGroupsGuid.FirmwareKeys_CRM value fills the first three Guid arguments.
			// It is also the third argument of every other group in this method, so all seven
			// groups share it in that position. The returned group is kept because its PK is
			// needed below.
			LegacyGroup rootGroup = Insert( new LegacyGroup( OldGroupsGuid.FirmwareKeys_CRM, OldGroupsGuid.FirmwareKeys_CRM, OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
			// The parameter block depends on the legacyParameters Created flag. When it is false,
			// none of the 39 rows below are written and the class insert nested inside is skipped
			// too, but the group inserted above stays.
			if( legacyParameters.Created )
			{
				// Each parameter row repeats one Guid in its second and third argument and names
				// FirmwareKeys_CRM both first and fourth. It links to the group through
				// rootGroup.PK and ends with SourceImport.auto and two zeros. The 39 rows of this
				// list differ only in that repeated Guid, so adding a parameter means copying a
				// line and changing the Guid in both places.
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "A43A87D6-C2E1-45C6-A313-554593D776E3" ), new Guid( "A43A87D6-C2E1-45C6-A313-554593D776E3" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "58349DA0-B453-4304-AAA6-6EFE4CB6C397" ), new Guid( "58349DA0-B453-4304-AAA6-6EFE4CB6C397" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "4E5BA200-32AA-4A9D-9364-B4524BEBFEA3" ), new Guid( "4E5BA200-32AA-4A9D-9364-B4524BEBFEA3" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "F7830F48-87F1-44C3-9056-5E9ED3B16A54" ), new Guid( "F7830F48-87F1-44C3-9056-5E9ED3B16A54" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "740458B2-8064-4140-A6F9-44F8183236D1" ), new Guid( "740458B2-8064-4140-A6F9-44F8183236D1" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "265FF670-EEEC-4423-8C8C-E13FA6550A1E" ), new Guid( "265FF670-EEEC-4423-8C8C-E13FA6550A1E" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "280A1005-5926-4C27-9E22-F5A062814A95" ), new Guid( "280A1005-5926-4C27-9E22-F5A062814A95" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "0DB66A0F-D333-482F-842E-027A8B2C3259" ), new Guid( "0DB66A0F-D333-482F-842E-027A8B2C3259" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "DC0B0E1C-C6DB-4A38-A83E-93D2EF717039" ), new Guid( "DC0B0E1C-C6DB-4A38-A83E-93D2EF717039" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "78F7EF27-C638-48CF-B770-3273E103EB74" ), new Guid( "78F7EF27-C638-48CF-B770-3273E103EB74" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "720D0A09-E2C1-4B4C-BF15-D29FC5A59B31" ), new Guid( "720D0A09-E2C1-4B4C-BF15-D29FC5A59B31" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "A565ACE7-BA51-4536-AF51-382300A20A14" ), new Guid( "A565ACE7-BA51-4536-AF51-382300A20A14" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "DFA39515-1F2F-4BD4-842C-04CFD3D321B9" ), new Guid( "DFA39515-1F2F-4BD4-842C-04CFD3D321B9" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "3F084FCF-CE8F-431D-9A3D-8B5CCC1010BB" ), new Guid( "3F084FCF-CE8F-431D-9A3D-8B5CCC1010BB" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "CD8DA565-855D-4B43-9493-88BE3912D4B3" ), new Guid( "CD8DA565-855D-4B43-9493-88BE3912D4B3" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "2F85CF74-6BF1-4386-B0E9-664A6C4702B1" ), new Guid( "2F85CF74-6BF1-4386-B0E9-664A6C4702B1" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "74119E9E-7508-4268-8E28-A67EE976A89E" ), new Guid( "74119E9E-7508-4268-8E28-A67EE976A89E" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "BFD9E122-D101-41B4-AFFC-0D08CDA26EB3" ), new Guid( "BFD9E122-D101-41B4-AFFC-0D08CDA26EB3" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "8F24BA5C-6348-4772-922A-8FBD74675D55" ), new Guid( "8F24BA5C-6348-4772-922A-8FBD74675D55" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "01104294-3B20-4714-B8AE-9A08695C5BEF" ), new Guid( "01104294-3B20-4714-B8AE-9A08695C5BEF" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "86AD288F-AF57-463E-B69D-AD2245C8165C" ), new Guid( "86AD288F-AF57-463E-B69D-AD2245C8165C" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "DFEB43C0-4940-48DD-8559-30B8E3A068B9" ), new Guid( "DFEB43C0-4940-48DD-8559-30B8E3A068B9" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "1D2E0901-1FFF-4388-A264-C825F4BFDA97" ), new Guid( "1D2E0901-1FFF-4388-A264-C825F4BFDA97" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "8EC9658D-8B3E-487A-B0B4-A9C6C51E5633" ), new Guid( "8EC9658D-8B3E-487A-B0B4-A9C6C51E5633" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "075C0382-8551-48A5-82CD-9629111B876D" ), new Guid( "075C0382-8551-48A5-82CD-9629111B876D" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "9D619B14-7A0A-4C68-AB95-D42226884081" ), new Guid( "9D619B14-7A0A-4C68-AB95-D42226884081" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "B868B9F9-0C49-40FD-80FD-855F85959741" ), new Guid( "B868B9F9-0C49-40FD-80FD-855F85959741" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "0B090226-35E2-49CD-8F8B-6F6C519F7A9B" ), new Guid( "0B090226-35E2-49CD-8F8B-6F6C519F7A9B" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "FE9E0F6E-C707-47B7-9DC0-2712F0E34823" ), new Guid( "FE9E0F6E-C707-47B7-9DC0-2712F0E34823" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "F75D6F68-C86D-4B49-B0C1-AA03770DFAC5" ), new Guid( "F75D6F68-C86D-4B49-B0C1-AA03770DFAC5" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "9F9D6788-03C0-4C01-9B60-E816A9724ED1" ), new Guid( "9F9D6788-03C0-4C01-9B60-E816A9724ED1" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "DFCFFC3D-EA15-4692-914D-ABD14A510670" ), new Guid( "DFCFFC3D-EA15-4692-914D-ABD14A510670" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "C2677013-47A6-4E07-AF47-9A1333099431" ), new Guid( "C2677013-47A6-4E07-AF47-9A1333099431" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "9B39E465-A2CA-4AA9-BED6-B8E7A54BA4ED" ), new Guid( "9B39E465-A2CA-4AA9-BED6-B8E7A54BA4ED" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "C8C53976-976B-474B-A452-B9B9C0EC1A60" ), new Guid( "C8C53976-976B-474B-A452-B9B9C0EC1A60" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "B5BD6DE8-2554-4F3F-8090-851F04B4AB29" ), new Guid( "B5BD6DE8-2554-4F3F-8090-851F04B4AB29" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "A8276408-96E3-4EB9-8DAA-E337713CAD69" ), new Guid( "A8276408-96E3-4EB9-8DAA-E337713CAD69" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "14CFE8BD-96B3-41F8-BED2-275A79899D4B" ), new Guid( "14CFE8BD-96B3-41F8-BED2-275A79899D4B" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareKeys_CRM, new Guid( "04638FC8-642F-456F-BCB9-1EA4ADEB9AE4" ), new Guid( "04638FC8-642F-456F-BCB9-1EA4ADEB9AE4" ), OldGroupsGuid.FirmwareKeys_CRM, rootGroup.PK, SourceImport.auto, 0, 0 );
				// Because it is nested, the class row is written only when both legacyParameters
				// and legacyClasses report Created. If classes are created but parameters are not,
				// this insert never runs.
				if( legacyClasses.Created )
				{
					// The class row takes the group Guid in its first, second and fourth argument
					// and a separate literal Guid in the third. It ends with SourceImport.auto and
					// a single zero, one argument fewer than a parameter row.
					legacyClasses.Insert( OldGroupsGuid.FirmwareKeys_CRM, OldGroupsGuid.FirmwareKeys_CRM, new Guid( "3ac6988f-00ae-4d84-934d-2bcc7b572af2" ), OldGroupsGuid.FirmwareKeys_CRM, SourceImport.auto, 0 );
				}
			}
			// In the second group, its own Guid fills the first two arguments while the third is
			// FirmwareKeys_CRM, the same value the root group carries there. Its PK is kept in
			// rootGroup1 for the parameters below; swapping rootGroup and rootGroup1 would attach
			// rows to the wrong group.
			LegacyGroup rootGroup1 = Insert( new LegacyGroup( OldGroupsGuid.FirmwareProducts_CRM, OldGroupsGuid.FirmwareProducts_CRM, OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
			// The Created check is repeated rather than shared with the block above, so the same
			// rule applies separately to this group's rows.
			if( legacyParameters.Created )
			{
				// These six rows are built like those of the root group, but they name
				// FirmwareProducts_CRM in the first and fourth argument and pass rootGroup1.PK.
				legacyParameters.Insert( OldGroupsGuid.FirmwareProducts_CRM, new Guid( "71A76572-60DC-4591-ABE8-0DBCFE0F12CE" ), new Guid( "71A76572-60DC-4591-ABE8-0DBCFE0F12CE" ), OldGroupsGuid.FirmwareProducts_CRM, rootGroup1.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareProducts_CRM, new Guid( "9ABC17D6-439E-48DE-B75D-4A8A7F960031" ), new Guid( "9ABC17D6-439E-48DE-B75D-4A8A7F960031" ), OldGroupsGuid.FirmwareProducts_CRM, rootGroup1.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareProducts_CRM, new Guid( "050FB99F-753E-4141-83EE-56FF2991F789" ), new Guid( "050FB99F-753E-4141-83EE-56FF2991F789" ), OldGroupsGuid.FirmwareProducts_CRM, rootGroup1.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareProducts_CRM, new Guid( "B29EC1EA-48B7-443D-84F2-990EB6D96D45" ), new Guid( "B29EC1EA-48B7-443D-84F2-990EB6D96D45" ), OldGroupsGuid.FirmwareProducts_CRM, rootGroup1.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareProducts_CRM, new Guid( "141C4C81-A3F9-4656-8A45-C2F80E14DA04" ), new Guid( "141C4C81-A3F9-4656-8A45-C2F80E14DA04" ), OldGroupsGuid.FirmwareProducts_CRM, rootGroup1.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.FirmwareProducts_CRM, new Guid( "507242FB-88E9-4B85-94F6-9A68222A1706" ), new Guid( "507242FB-88E9-4B85-94F6-9A68222A1706" ), OldGroupsGuid.FirmwareProducts_CRM, rootGroup1.PK, SourceImport.auto, 0, 0 );
				if( legacyClasses.Created )
				{
					// This row has the same shape as the root group's class row, with its own
					// third Guid. Like that one, it is reached only when both flags are set.
					legacyClasses.Insert( OldGroupsGuid.FirmwareProducts_CRM, OldGroupsGuid.FirmwareProducts_CRM, new Guid( "ed7fcd75-fa75-4e92-8100-269f3f427f60" ), OldGroupsGuid.FirmwareProducts_CRM, SourceImport.auto, 0 );
				}
			}
			// The last five groups are inserted unconditionally, without parameters or classes.
			// Each repeats its own literal Guid in the first two arguments and carries
			// FirmwareKeys_CRM third, like the two groups above. Their return values are discarded
			// because nothing here refers to them later.
			Insert( new LegacyGroup( new Guid( "9DD390A3-CB2C-4832-BF9B-81BD3F6E9005" ), new Guid( "9DD390A3-CB2C-4832-BF9B-81BD3F6E9005" ), OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
			Insert( new LegacyGroup( new Guid( "D3865F72-CFB8-4211-BB41-766D1990357D" ), new Guid( "D3865F72-CFB8-4211-BB41-766D1990357D" ), OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
			Insert( new LegacyGroup( new Guid( "289EACFC-1D86-4751-B52C-1CD495FB33B8" ), new Guid( "289EACFC-1D86-4751-B52C-1CD495FB33B8" ), OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
			Insert( new LegacyGroup( new Guid( "D879F1D4-0347-4EF5-B987-2E1A6BB41329" ), new Guid( "D879F1D4-0347-4EF5-B987-2E1A6BB41329" ), OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
			Insert( new LegacyGroup( new Guid( "A640D33A-EC32-4FB1-B1C1-E6102A4063B1" ), new Guid( "A640D33A-EC32-4FB1-B1C1-E6102A4063B1" ), OldGroupsGuid.FirmwareKeys_CRM, 0, SourceImport.auto ) );
		}
	}
}
