/*
 * Seeds a fixed set of mapping rows for the Actions_CRM group. CreateDefaults first inserts one
 * root LegacyGroup and keeps the object it gets back, because the parameter rows need that
 * object's PK. It then adds parameter rows, and separately class rows, each block only when its
 * collection's Created flag is true. Last, it adds eleven more groups that name the root by its
 * Guid rather than by PK. Insert, legacyParameters and legacyClasses are not declared here, so
 * they come from LegacyGroups, and the call order inside CreateDefaults is what ties the rows
 * together.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	using SelroLia.DOCs.Converter.OldDatabaseMetods;
	using SelroLia.DOCs.Database;

	/// <summary>
	/// Holds no state of its own; every row it writes goes through members inherited from
	/// LegacyGroups.
	/// </summary>
	internal class Actions : LegacyGroups
	{
		/// <summary>
		/// Both constructors only forward to the base, so the class can work from either a
		/// DatabaseGateway or a DatabaseSession, whichever the caller supplies.
		/// </summary>
		public Actions( DatabaseGateway database ) : base( database ) { }
		public Actions( DatabaseSession DestinationDatabaseSession ) : base( DestinationDatabaseSession ) { }

		/// <summary>
		/// Runs as one straight sequence with no lookups of existing rows in this method, so
		/// calling it a second time repeats every Insert call. What a repeat does is decided by
		/// Insert and the collections, not here.
		/// </summary>
		public override void CreateDefaults()
		{
			// The two Guid literals differ only in letter case, and Guid parsing ignores case, so
			// both hold the same value. That value is also the third Guid of every class row and
			// every later group. The returned object is kept for its PK, so this insert must stay
			// ahead of the parameter block.
			LegacyGroup groupWorkFlow = Insert( new LegacyGroup(
				  OldGroupsGuid.Actions_CRM
				, new Guid( "423839f0-4705-4252-b8c1-011a938ef21f" )
				, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
				, 0
				, SourceImport.auto ) );

			// When this flag is false the whole block is skipped, and groupWorkFlow is then used
			// for nothing further.
			if ( legacyParameters.Created )
			{
				// This is the only parameter row whose fourth argument is the root group's Guid
				// rather than OldGroupsGuid.Actions_CRM. Like every row in this block, it also
				// carries groupWorkFlow.PK, which links it to the group inserted above.
				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "86C86079-2C18-4AEA-AB9C-2B5FB32F2164" )
					, new Guid( "86C86079-2C18-4AEA-AB9C-2B5FB32F2164" )
					, new Guid( "423839f0-4705-4252-b8c1-011a938ef21f" )
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "8DBF1B7B-91E6-4D05-958A-A6E73235F05A" )
					, new Guid( "8DBF1B7B-91E6-4D05-958A-A6E73235F05A" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "5B776D33-3B2A-4E19-9466-D2AB42F84465" )
					, new Guid( "5B776D33-3B2A-4E19-9466-D2AB42F84465" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "83C3DE3A-A2E7-4065-8D49-0DA95D927983" )
					, new Guid( "83C3DE3A-A2E7-4065-8D49-0DA95D927983" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "1C97DA5D-9841-47E2-861F-286C1792028E" )
					, new Guid( "1C97DA5D-9841-47E2-861F-286C1792028E" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "D0EDE437-4A54-4099-8607-79CD45CC91D0" )
					, new Guid( "D0EDE437-4A54-4099-8607-79CD45CC91D0" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "029A87A1-4C4C-4AD8-9D28-8D29CF5EE5FB" )
					, new Guid( "029A87A1-4C4C-4AD8-9D28-8D29CF5EE5FB" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "6926D195-6250-411A-8B37-FEFD902531E9" )
					, new Guid( "6926D195-6250-411A-8B37-FEFD902531E9" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				// The two Guid arguments differ here and in eight of the nine rows that follow.
				// The exception among those nine is the row passing 4CD64B4F twice. Every other
				// parameter row repeats one Guid in both places.
				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "E244E37E-96AC-4FAF-9E8B-630D9FC7B206" )
					, new Guid( "60c0c791-4721-4851-b077-3c1434bf5289" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "5CAA1EF8-33A3-4064-8CE0-DB9F677F0435" )
					, new Guid( "52e04040-6437-4d0c-955b-4c17c1d40113" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "414968F8-2F05-4BB2-8B6D-3C5AA8E79335" )
					, new Guid( "7ad137a2-5c6f-4044-9c52-ede6049ff1c9" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "BAED5D92-805B-4A97-9179-27D19F4CFC1D" )
					, new Guid( "d2118f5f-66fa-41ec-b967-1d271ac3f99e" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "97A2576A-A54F-4608-85E5-024BE53402AE" )
					, new Guid( "1aacae3e-8be2-4317-9f9c-c1f83aaaa641" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "ED6FFA4D-3F43-4A4A-9548-2E2F875A65B4" )
					, new Guid( "8271c357-bb6a-40ae-a846-d0c2f2060fda" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "4CD64B4F-0719-4483-A58B-E220A010B608" )
					, new Guid( "4CD64B4F-0719-4483-A58B-E220A010B608" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "E124A20B-80DD-43E2-A375-82DBD5F7678B" )
					, new Guid( "ca75ff17-04ac-4232-8856-3c99f4fb7a23" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "CED2B130-3296-4639-9BA1-F41486427B5B" )
					, new Guid( "376b44df-497d-416a-bd7f-f98fd7e9a28e" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "31581A26-5E87-4991-A140-7829C7AB1C2B" )
					, new Guid( "26ec7703-6cb7-43f9-a36a-58c6fefa1b53" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "E0017B4B-E31D-48DE-B80F-934278E9123F" )
					, new Guid( "E0017B4B-E31D-48DE-B80F-934278E9123F" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "0C0454BF-AE63-4A74-BD08-F934A5DAB441" )
					, new Guid( "0C0454BF-AE63-4A74-BD08-F934A5DAB441" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );

				// This is the only row that uses SourceImport.skip and the only one that sets
				// skipSpecific to true. The other calls leave that named argument out, so they get
				// its declared default.
				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "89F4CB8D-1507-4BDC-AC38-98DC61583A66" )
					, new Guid( "89F4CB8D-1507-4BDC-AC38-98DC61583A66" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.skip, skipSpecific: true );

				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "344BB62E-8C5A-4DD3-95C1-399E3D7EF005" )
					, new Guid( "344BB62E-8C5A-4DD3-95C1-399E3D7EF005" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.auto );


				// This is the last parameter row and the only one that uses
				// SourceImport.intoExisting. Every other row in the block uses auto, except the
				// skip row above.
				legacyParameters.Insert(
					  OldGroupsGuid.Actions_CRM
					, new Guid( "77901D7E-43EA-46FA-8F78-8EB9AC2CA595" )
					, new Guid( "77901D7E-43EA-46FA-8F78-8EB9AC2CA595" )
					, OldGroupsGuid.Actions_CRM
					, groupWorkFlow.PK
					, SourceImport.intoExisting );
			}

			// This flag is checked separately from legacyParameters, so class rows can be added
			// when parameter rows are not, and the reverse.
			if ( legacyClasses.Created )
			{
				// Class rows take no PK; they name the root group only by its Guid. Their last
				// argument runs 4, 5, 6, 7 in insertion order across the four rows.
				legacyClasses.Insert(
					OldGroupsGuid.Actions_CRM
					, new Guid( "D29589B5-FB6A-449D-B1F3-0D7F12018874" )
					, new Guid( "D29589B5-FB6A-449D-B1F3-0D7F12018874" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, SourceImport.auto
					, 4 );

				legacyClasses.Insert(
					OldGroupsGuid.Actions_CRM
					, new Guid( "6C3397D3-D298-4D5A-AECC-D4FC0223F516" )
					, new Guid( "6C3397D3-D298-4D5A-AECC-D4FC0223F516" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, SourceImport.auto
					, 5 );

				legacyClasses.Insert(
					OldGroupsGuid.Actions_CRM
					, new Guid( "F5E1D168-67AD-4B57-B8D9-9F3932119C2D" )
					, new Guid( "F5E1D168-67AD-4B57-B8D9-9F3932119C2D" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, SourceImport.auto
					, 6 );

				legacyClasses.Insert(
					OldGroupsGuid.Actions_CRM
					, new Guid( "BDC9E1BF-0B2A-4188-9AA6-1A05182247F5" )
					, new Guid( "BDC9E1BF-0B2A-4188-9AA6-1A05182247F5" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, SourceImport.auto
					, 7 );
			}

			// These eleven groups are inserted whatever either Created flag says, and always after
			// the root. Each names the root's Guid in its third argument and passes 0 and
			// SourceImport.auto, like the root. Insert's return value is discarded for every one
			// of them.
			Insert( new LegacyGroup(
					  new Guid( "3B49D67D-A3E4-4472-8EE0-61F84D08EEC2" )
					, new Guid( "3B49D67D-A3E4-4472-8EE0-61F84D08EEC2" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "145415C3-7405-4C0A-A234-B90D08E78AA6" )
					, new Guid( "145415C3-7405-4C0A-A234-B90D08E78AA6" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			// In this row and the next, the first two Guids differ. The other groups in this run
			// repeat one Guid in both places.
			Insert( new LegacyGroup(
					  new Guid( "C9A4C756-9F71-4960-A82F-304BF2DF9D67" )
					, new Guid( "2EE55E61-8748-4342-9E74-08EFA69E8619" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "6157C718-0BA3-4704-AF1A-ED002121F199" )
					, new Guid( "5CAB304C-50B6-4435-AFDD-2C98CCFA8899" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "D6F1C719-195E-4CB6-8344-5AA4E20AF83D" )
					, new Guid( "D6F1C719-195E-4CB6-8344-5AA4E20AF83D" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "CA615DBC-EEE6-40F8-B2E7-4043229E7562" )
					, new Guid( "CA615DBC-EEE6-40F8-B2E7-4043229E7562" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "05CBA6BD-B449-4101-8FCA-554CE3FA5A2F" )
					, new Guid( "05CBA6BD-B449-4101-8FCA-554CE3FA5A2F" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			// The second Guid here equals both Guids of the group just above it. As a result, two
			// groups carry the same value in the second position.
			Insert( new LegacyGroup(
					  new Guid( "7964887B-8049-423B-85AC-97766E71DDE2" )
					, new Guid( "05CBA6BD-B449-4101-8FCA-554CE3FA5A2F" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "07141D8B-BF88-4F4E-9510-5452F703969E" )
					, new Guid( "07141D8B-BF88-4F4E-9510-5452F703969E" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "C71F4F16-F8A2-4A60-BBD8-1084CD179587" )
					, new Guid( "C71F4F16-F8A2-4A60-BBD8-1084CD179587" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );

			Insert( new LegacyGroup(
					  new Guid( "ED521519-F745-4D68-A6DB-4514790F107F" )
					, new Guid( "ED521519-F745-4D68-A6DB-4514790F107F" )
					, new Guid( "423839F0-4705-4252-B8C1-011A938EF21F" )
					, 0
					, SourceImport.auto ) );
		}
	}
}
