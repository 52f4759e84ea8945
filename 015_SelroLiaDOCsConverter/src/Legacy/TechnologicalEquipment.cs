/*
 * Seeds the legacy mapping rows for one old group and the subgroups attached to it. CreateDefaults
 * inserts each group through the inherited Insert and keeps the returned LegacyGroup. It then adds
 * parameter rows that carry that group's PK while legacyParameters.Created is true, and class rows
 * while legacyClasses.Created is true. The pattern repeats for five groups in turn. Every row
 * carries its own SourceImport mode (intoExisting, auto or skipAndHide). A group must be inserted
 * before its parameter rows because they read its PK, so each group insert has to stay ahead of
 * its block.
 */
using System;

using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Declares no fields of its own. The Insert that stores a group, and the legacyParameters and
	/// legacyClasses objects with their Created flags, all come from LegacyGroups. The only
	/// overridden member is CreateDefaults.
	/// </summary>
	class TechnologicalEquipment : LegacyGroups
	{
		/// <summary>
		/// Both constructors pass their single argument straight to LegacyGroups and do nothing
		/// else. One takes a gateway and the other a session, for whichever handle the caller
		/// holds.
		/// </summary>
		public TechnologicalEquipment( DatabaseGateway database ) : base( database )
		{
		}

		public TechnologicalEquipment( DatabaseSession DestinationDatabaseSession ) : base( DestinationDatabaseSession )
		{
		}

		/// <summary>
		/// Group rows are inserted whatever the Created flags say; only parameter and class rows
		/// are gated. So with both flags false this still calls Insert five times. Each parameter
		/// block uses the PK of the group inserted just above it, which fixes the order of the
		/// statements.
		/// </summary>
		public override void CreateDefaults()
		{
			// The top group is keyed on OldGroupsGuid.TechnologicalEquipment and uses 904FC7DA-...
			// in both GUID slots. The same value appears as the fourth argument of every parameter
			// and class row in the next two blocks and as the third argument of every later group
			// in this method, so changing it means changing all of them.
			LegacyGroup Equipment = Insert( new LegacyGroup( OldGroupsGuid.TechnologicalEquipment, new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), 0, SourceImport.intoExisting ) );
			// Each row passes Equipment.PK, so the Insert above must already have run. Where the
			// second and third GUIDs are equal, as in this AFF0E0A4 row, the row keeps one
			// identifier on both sides. Where they differ, as in the next row, it pairs two
			// different GUIDs.
			if( legacyParameters.Created )
			{
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "AFF0E0A4-78D9-4301-AD42-0EA4173EC2CE" ), new Guid( "AFF0E0A4-78D9-4301-AD42-0EA4173EC2CE" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );

				// A row whose two GUIDs differ, with mode auto. Most rows in this method that pair
				// different GUIDs use auto, but BEBB12C6 and 685AF5C4 below do so with
				// intoExisting, so the mode cannot be inferred from whether the GUIDs match.
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "F0603536-EAE8-455F-BE85-4EFA973DC764" ), new Guid( "82042c52-5aef-4183-bdb7-2fdd5e69efdc" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "CDE5CE65-6745-4822-B98A-05C6A1F737E9" ), new Guid( "CDE5CE65-6745-4822-B98A-05C6A1F737E9" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.auto, 0, 0 );
				// 9A05B6F2-... is mapped here as a parameter of the top group with intoExisting.
				// The same GUID is also the key of the ListOfProcessingEquipment group created
				// below with skipAndHide, so one value fills both roles.
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );

				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "4CC97D97-AB61-45B2-8823-5A5CC3B704A7" ), new Guid( "634da015-61bd-43d8-a770-8e1cbcc08e4b" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "BEBB12C6-16CB-48AB-8590-30818316B74B" ), new Guid( "e83a491e-611e-4895-8dd5-c100c1a40a1e" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );

				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "685AF5C4-1B12-441E-AF51-A54E963F5AB0" ), new Guid( "0a082280-7740-4bac-bd16-c03e993703ea" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );

				// From here each parameter keeps the same GUID on both sides and the rows differ
				// only in mode: three skipAndHide rows, then four intoExisting rows.
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "1956211C-35C3-4A0E-A52F-7DC9DB6C009D" ), new Guid( "1956211C-35C3-4A0E-A52F-7DC9DB6C009D" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "029CFCCB-CA7B-4D7D-B0F1-07445E3773BD" ), new Guid( "029CFCCB-CA7B-4D7D-B0F1-07445E3773BD" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "1FB22BB3-B97F-4E88-A6C2-518AF8D53CC8" ), new Guid( "1FB22BB3-B97F-4E88-A6C2-518AF8D53CC8" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "4A36C2C5-CE71-4335-9A9B-3006BA9922B2" ), new Guid( "4A36C2C5-CE71-4335-9A9B-3006BA9922B2" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "FC7FC03F-8311-415F-8CA5-79ECA980A658" ), new Guid( "FC7FC03F-8311-415F-8CA5-79ECA980A658" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "23B8C980-5A03-41A4-ABEC-F453135DBE59" ), new Guid( "23B8C980-5A03-41A4-ABEC-F453135DBE59" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "DA562F63-609F-4911-B343-7EE71EEECAF2" ), new Guid( "DA562F63-609F-4911-B343-7EE71EEECAF2" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), Equipment.PK, SourceImport.intoExisting, 0, 0 );
			}
			// Unlike parameter rows, class rows receive no group PK. They are tied to the group
			// only through 904FC7DA-... in the fourth position, and they end with one integer
			// instead of two.
			if( legacyClasses.Created )
			{
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "5DC9C6C0-42E4-4D93-A36B-13641771C57C" ), new Guid( "57bac832-301a-4b9c-b5bd-188efadef320" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 0 );

				// Two different source class GUIDs, 8C34B00D and 41CA5DDE, map onto the same
				// target a0468938, both with a final value of 0. TechnologicalInstructions maps
				// the same two source GUIDs onto a different shared target.
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "8C34B00D-D26B-4F7D-88AB-4E4A07595669" ), new Guid( "a0468938-0e70-414d-b6f3-db40244d1d30" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 0 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "41CA5DDE-4B17-4144-B12F-447EACEFD7E8" ), new Guid( "a0468938-0e70-414d-b6f3-db40244d1d30" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 0 );

				// DB56E2F3 is a third source mapped onto a0468938. From this row on, the last
				// argument takes a new value on each row, rising from 1 here to 10 on the final
				// class row.
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "DB56E2F3-8BED-4254-BB69-DE9735945DF7" ), new Guid( "a0468938-0e70-414d-b6f3-db40244d1d30" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 1 );
				
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "E353ABF2-A3D6-4AA5-8391-EA7BAB07F411" ), new Guid( "722a4733-3819-41f5-a1be-67f8dd3f91e7" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 2 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "F9BBBDB7-9747-4F85-9EE4-BEE51DEA6E4E" ), new Guid( "900d23f2-ae0d-4c49-a0d9-742b5cd6d462" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 3 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "2D873A28-BED4-4AAB-A4D8-9EA6183068BF" ), new Guid( "cbdce63b-c91a-4f28-97c4-36f50e1c265c" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 4 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "776DB485-A38D-4277-9190-A1AD25B74A70" ), new Guid( "43c7c3c3-95bf-4934-9032-4a6c7a27bb2f" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 5 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "F0531AE0-5B20-4B19-8DCC-1BFB146E3F44" ), new Guid( "05573d4f-955a-4925-8ab8-9621d8b2e747" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 6 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "96389F6A-03A2-41B4-91E5-7FB181169BF1" ), new Guid( "a3de31c9-4b00-4209-b69f-9061fd4fdcc2" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 7 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "28D41063-9725-4427-84EE-B7C6590FB69F" ), new Guid( "60a1c24d-35bd-41d0-be45-a2fbdcc41bd6" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 8 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "62391368-99F3-4283-B395-1CEB2CC3FC1C" ), new Guid( "2a90d021-1aa0-4cd6-9dc4-723ef05eddb4" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 9 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalEquipment, new Guid( "BA867E78-6613-4786-A3B8-BF5304C5E733" ), new Guid( "b2de4e76-9ef4-4021-a0b9-e7b3e6a72f4f" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), SourceImport.auto, 10 );
			}

			// The first two GUID slots both hold 9A05B6F2 and the third holds 904FC7DA. The
			// group's skipAndHide mode is repeated on each of its seven parameter rows.
			LegacyGroup ListOfProcessingEquipment = Insert( new LegacyGroup( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), 0, SourceImport.skipAndHide ) );
			// Each row repeats 9A05B6F2 in the first and fourth positions and passes
			// ListOfProcessingEquipment.PK, not Equipment.PK. That is what ties these rows to this
			// group rather than to the top one.
			if( legacyParameters.Created )
			{
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "3E62054F-C55D-42CA-A13B-9137A8FC1401" ), new Guid( "3E62054F-C55D-42CA-A13B-9137A8FC1401" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "7DBD5BD4-F586-425C-A0B6-F67AE37084EC" ), new Guid( "7DBD5BD4-F586-425C-A0B6-F67AE37084EC" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "2A860A11-9BDB-4AE8-A97F-6C1956870B35" ), new Guid( "2A860A11-9BDB-4AE8-A97F-6C1956870B35" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "41047AF5-1BE4-4E05-9A17-A9F461289E56" ), new Guid( "41047AF5-1BE4-4E05-9A17-A9F461289E56" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "26B51B66-0361-4F50-8E22-B703AEBD7681" ), new Guid( "26B51B66-0361-4F50-8E22-B703AEBD7681" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "855A2157-1D7B-475C-A557-5777B4E7EE68" ), new Guid( "855A2157-1D7B-475C-A557-5777B4E7EE68" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), new Guid( "53BC3509-15F6-43A9-A52C-7BF4F8043B77" ), new Guid( "53BC3509-15F6-43A9-A52C-7BF4F8043B77" ), new Guid( "9A05B6F2-5AF3-4848-AB53-C27E00BCE8EA" ), ListOfProcessingEquipment.PK, SourceImport.skipAndHide, 0, 0 );
			}

			// From here each group has different GUIDs in its first two slots, B06D2B0C and
			// 32DE83B6 in this case. Its parameter rows pass the first as their first argument and
			// the second as their fourth, so the pair must be edited together.
			LegacyGroup NormalizedTime = Insert( new LegacyGroup( new Guid( "B06D2B0C-AEE5-4C18-9F87-15A6E4DA67FE" ), new Guid( "32DE83B6-352A-409A-A745-01EE727E1AD6" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), 0, SourceImport.intoExisting ) );
			// Two intoExisting rows that keep their GUIDs unchanged, then one auto row that pairs
			// 86FE7060 with a different GUID. All three pass NormalizedTime.PK.
			if( legacyParameters.Created )
			{
				legacyParameters.Insert( new Guid( "B06D2B0C-AEE5-4C18-9F87-15A6E4DA67FE" ), new Guid( "6FB22F8D-2289-4AD2-AF22-D17060677128" ), new Guid( "6FB22F8D-2289-4AD2-AF22-D17060677128" ), new Guid( "32DE83B6-352A-409A-A745-01EE727E1AD6" ), NormalizedTime.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( new Guid( "B06D2B0C-AEE5-4C18-9F87-15A6E4DA67FE" ), new Guid( "BA32C6B2-B6FE-44DD-9A1D-F1F209CEA436" ), new Guid( "BA32C6B2-B6FE-44DD-9A1D-F1F209CEA436" ), new Guid( "32DE83B6-352A-409A-A745-01EE727E1AD6" ), NormalizedTime.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( new Guid( "B06D2B0C-AEE5-4C18-9F87-15A6E4DA67FE" ), new Guid( "86FE7060-A136-41FB-AD60-8ABAFA7C2366" ), new Guid( "2053648f-9d5b-4f8c-b333-7ce338cfb0b4" ), new Guid( "32DE83B6-352A-409A-A745-01EE727E1AD6" ), NormalizedTime.PK, SourceImport.auto, 0, 0 );
			}

			//Инструкция по нормированию
			LegacyGroup NormativeInstruction = Insert( new LegacyGroup( new Guid( "DE8F4830-8B47-4C62-8F1F-FD5D3C73B3CF" ), new Guid( "DC873D75-DA35-4242-AD84-11A203BE40CD" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), 0, SourceImport.intoExisting ) );
			// Same shape as the block above: two intoExisting rows with matching GUIDs, then one
			// auto row mapping B58EF2FB to a different GUID. Each row passes
			// NormativeInstruction.PK and DC873D75, the group's second GUID.
			if( legacyParameters.Created )
			{
				legacyParameters.Insert( new Guid( "DE8F4830-8B47-4C62-8F1F-FD5D3C73B3CF" ), new Guid( "E70B109E-506F-4A6B-97D0-A39C38E850C6" ), new Guid( "E70B109E-506F-4A6B-97D0-A39C38E850C6" ), new Guid( "DC873D75-DA35-4242-AD84-11A203BE40CD" ), NormativeInstruction.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( new Guid( "DE8F4830-8B47-4C62-8F1F-FD5D3C73B3CF" ), new Guid( "F658AEA1-6DFE-4E5E-8F38-72CC61EE00BE" ), new Guid( "F658AEA1-6DFE-4E5E-8F38-72CC61EE00BE" ), new Guid( "DC873D75-DA35-4242-AD84-11A203BE40CD" ), NormativeInstruction.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( new Guid( "DE8F4830-8B47-4C62-8F1F-FD5D3C73B3CF" ), new Guid( "B58EF2FB-C746-42D9-853C-8283EBF93E5F" ), new Guid( "87d41366-46e3-4ff2-9ef6-d39c1dc5df1a" ), new Guid( "DC873D75-DA35-4242-AD84-11A203BE40CD" ), NormativeInstruction.PK, SourceImport.auto, 0, 0 );
			}

			//Оборудование для сбора статистики
			LegacyGroup EquipmentForStatistics = Insert( new LegacyGroup( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), new Guid( "904FC7DA-77DF-4763-94B9-1ADA11AAFA4A" ), 0, SourceImport.intoExisting ) );
			// Five skipAndHide rows with matching GUIDs come first, then five auto rows that each
			// pair a source GUID with a different one. All ten pass EquipmentForStatistics.PK and
			// d1797a2c in the fourth position. Guid parsing ignores letter case, so this lowercase
			// spelling equals the group's second GUID.
			if( legacyParameters.Created )
			{
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "D695D61D-8355-4E3C-B81D-2468C9C74A6F" ), new Guid( "D695D61D-8355-4E3C-B81D-2468C9C74A6F" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "5EA935F2-7243-4CFE-9742-0DAF4C8F6BB3" ), new Guid( "5EA935F2-7243-4CFE-9742-0DAF4C8F6BB3" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "B035A0A1-C375-4639-A9AC-1A32B5F04C36" ), new Guid( "B035A0A1-C375-4639-A9AC-1A32B5F04C36" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "09E5ECA8-55A0-4F94-ACCF-915BF3E7A45F" ), new Guid( "09E5ECA8-55A0-4F94-ACCF-915BF3E7A45F" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.skipAndHide, 0, 0 );

				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "FB2CB403-67CB-4581-8BCB-74CED6B3D872" ), new Guid( "FB2CB403-67CB-4581-8BCB-74CED6B3D872" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.skipAndHide, 0, 0 );

				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "20B1FB55-528D-426E-ADA8-84FF27263EEC" ), new Guid( "f999118a-6ce9-4859-ae2c-e2f06a427ad0" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "0F571A82-7401-4AE6-BCCC-052BCC2F4C52" ), new Guid( "cc543291-fc38-44be-8a51-93249ed2b18c" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "9EA5524E-F501-4072-88BB-3FCFFA80B578" ), new Guid( "55a38b81-a7f0-4554-9084-0f2a24c320e3" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "F93E2312-C15E-4451-B53A-748937DC2C05" ), new Guid( "bbab3518-7ee8-44c9-b09c-ebe048a14659" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.auto, 0, 0 );

				legacyParameters.Insert( new Guid( "E823DCCA-0D47-4B0C-8510-82F232CD6A9A" ), new Guid( "164038FC-F5C9-447B-B8A1-91450E85FAC4" ), new Guid( "881a3f1a-ab5a-40bd-86dc-eda94a8f7e39" ), new Guid( "d1797a2c-5ced-48c4-bf83-44c492a2fa72" ), EquipmentForStatistics.PK, SourceImport.auto, 0, 0 );
			}
		}
	}
}
