/*
 * Seeds the legacy mapping for the group keyed by OldGroupsGuid.TechnologicalInstructions,
 * following the same steps as TechnologicalEquipment but with a single group. CreateDefaults
 * inserts that group with 9E67A0C7-... in both GUID slots and keeps the result for its PK. If
 * legacyParameters.Created is true, it adds ten parameter rows carrying that PK. If
 * legacyClasses.Created is true, it adds three class rows.
 */
using System;

using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Conditions;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// A subclass of LegacyGroups with no state of its own. Both constructors only forward their
	/// argument to the base class.
	/// </summary>
	class TechnologicalInstructions : LegacyGroups
	{
		public TechnologicalInstructions( DatabaseGateway database ) : base( database )
		{
		}

		public TechnologicalInstructions( DatabaseSession DestinationDatabaseSession ) : base( DestinationDatabaseSession )
		{
		}

		/// <summary>
		/// The group insert runs unconditionally and comes first, because every parameter row below
		/// reads ListOfTheTechnologicalInstructions.PK.
		/// </summary>
		public override void CreateDefaults()
		{
			LegacyGroup ListOfTheTechnologicalInstructions = Insert( new LegacyGroup( OldGroupsGuid.TechnologicalInstructions, new Guid( "9E67A0C7-B01B-459B-AB82-5D978557B099" ), new Guid( "9E67A0C7-B01B-459B-AB82-5D978557B099" ), 0, SourceImport.intoExisting ) );
			if( legacyParameters.Created )
			{
				// The fourth argument on these rows is OldGroupsGuid.TechnologicalInstructions,
				// not the group's second GUID 9E67A0C7; only the class rows below pass 9E67A0C7
				// there. This first row keeps the same GUID on both sides and uses auto.
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "E90EC647-1DF6-431F-B4DD-13BFBF680CE8" ), new Guid( "E90EC647-1DF6-431F-B4DD-13BFBF680CE8" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.auto, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "4D5ACED9-2796-4DC1-AC1D-24D7BA6503DF" ), new Guid( "4D5ACED9-2796-4DC1-AC1D-24D7BA6503DF" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.skipAndHide, 0, 0 );

				// The intoExisting rows mix both kinds of pair. BFCF5514, 26DA0E32, 2BDF3462 and
				// 086D8EC7 map to different GUIDs, while the rest keep their own. No differing
				// pair here uses auto.
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "BFCF5514-FD13-4FC4-85B4-B7D074ACC7E0" ), new Guid( "75a3b21f-673c-4e83-ae29-00533c2ac570" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.intoExisting, 0, 0 );

				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "5F29232C-E218-46C7-9DA2-80D4362992C7" ), new Guid( "5F29232C-E218-46C7-9DA2-80D4362992C7" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "26DA0E32-CE19-4623-A25E-95A30248C7E5" ), new Guid( "e705e9f2-4c56-43f5-be1f-008edc123208" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "925850A6-FABF-447E-BCD7-FF354614132C" ), new Guid( "925850A6-FABF-447E-BCD7-FF354614132C" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "2BDF3462-C409-40FB-A0F0-623AF8724ED2" ), new Guid( "d0653d5c-1ce6-4bb4-87cc-554462cf296e" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.intoExisting, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "086D8EC7-A8B4-4363-B7D1-83D99B4621F4" ), new Guid( "08bd815d-659c-4948-9620-921e82bba650" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.intoExisting, 0, 0 );

				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "B0445EF0-0BEB-4112-BC42-701FCEAEE45E" ), new Guid( "B0445EF0-0BEB-4112-BC42-701FCEAEE45E" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.skipAndHide, 0, 0 );
				legacyParameters.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "F4831099-24BA-4E64-B7BB-751FB263F1D9" ), new Guid( "F4831099-24BA-4E64-B7BB-751FB263F1D9" ), OldGroupsGuid.TechnologicalInstructions
										, ListOfTheTechnologicalInstructions.PK, SourceImport.skipAndHide, 0, 0 );
			}
			if( legacyClasses.Created )
			{
				// The same three source class GUIDs as in TechnologicalEquipment are reused with
				// different targets. Here 8C34B00D and 41CA5DDE again share one target, and the
				// final integers run 1, 2, 3 with no row at 0.
				legacyClasses.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "5DC9C6C0-42E4-4D93-A36B-13641771C57C" ), new Guid( "03511ad5-4c6b-4403-ba46-eb2d96b3e56a" ), new Guid( "9E67A0C7-B01B-459B-AB82-5D978557B099" ), SourceImport.auto, 1 );

				legacyClasses.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "8C34B00D-D26B-4F7D-88AB-4E4A07595669" ), new Guid( "93f5f6e2-d546-4df6-b85c-04d8b990dc30" ), new Guid( "9E67A0C7-B01B-459B-AB82-5D978557B099" ), SourceImport.auto, 2 );
				legacyClasses.Insert( OldGroupsGuid.TechnologicalInstructions, new Guid( "41CA5DDE-4B17-4144-B12F-447EACEFD7E8" ), new Guid( "93f5f6e2-d546-4df6-b85c-04d8b990dc30" ), new Guid( "9E67A0C7-B01B-459B-AB82-5D978557B099" ), SourceImport.auto, 3 );
			}
		}
	}
}
