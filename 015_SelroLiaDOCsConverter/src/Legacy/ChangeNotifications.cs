/*
 * Seeds the legacy mapping tables for change notices by overriding CreateDefaults from
 * LegacyGroups. It inserts three groups. Each group's parameter rows hang off the PK returned by
 * the group insert just above them. A single set of class rows is tied to the first group's key.
 * Two further groups marked SourceImport.skip are registered last. Group inserts always run, while
 * parameter and class rows are written only when the inherited legacyParameters or legacyClasses
 * member reports Created.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	   using System;
	
	using SelroLia.Common;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Converter;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Converter.OldDatabaseMetods;
	
	/// <summary>
	/// Holds no state of its own; it relies on the inherited Insert method and the legacyParameters
	/// and legacyClasses members of LegacyGroups, and only overrides CreateDefaults.
	/// </summary>
	internal class ChangeNotifications : LegacyGroups
	{
		/// <summary>
		/// Both constructors forward their argument unchanged to the matching base constructor, so
		/// the class can be built from either a DatabaseGateway or a DatabaseSession.
		/// </summary>
		public ChangeNotifications(DatabaseGateway database)
			: base(database)
		{
		}
		
		public ChangeNotifications(DatabaseSession DestinationDatabaseSession)
			: base(DestinationDatabaseSession)
		{
		}
		
		#region Реализация LegacyGroups
		
		/// <summary>
		/// Runs a fixed sequence of inserts with no branching beyond the Created checks; calling it
		/// twice repeats every insert.
		/// </summary>
		public override void CreateDefaults()
		{
			// SystemParameterGroups.ModificationNotices fills both the second and third
			// constructor arguments; the returned PK links the parameter rows below, so this
			// insert must stay ahead of them.
			LegacyGroup changingCardGroup = Insert(new LegacyGroup(OldGroupsGuid.ChangingNotice,
				SystemParameterGroups.ModificationNotices, SystemParameterGroups.ModificationNotices, 0));
			
			// If legacyParameters does not report Created, the group above is still inserted but
			// gets no parameter mappings.
			if (legacyParameters.Created)
			{
				// Each call passes the legacy group key, two parameter GUIDs, the target group,
				// the parent PK, the import mode and 0; in this row both GUIDs are the same value.
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("698365B2-A173-4348-ADEB-2AFCFFF1EAC7"), new Guid("698365B2-A173-4348-ADEB-2AFCFFF1EAC7"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("02A0A05D-5D87-4581-ABD0-B42857CEA6D0"), new Guid("02A0A05D-5D87-4581-ABD0-B42857CEA6D0"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("1A709AE1-E3E9-4845-996F-7AE7EC8580A1"), new Guid("1A709AE1-E3E9-4845-996F-7AE7EC8580A1"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				// From here the two GUIDs differ, so the first identifier is paired with a
				// separate second identifier instead of being reused.
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("C53E31A9-F248-4AF8-BD76-9DF90CDCB9E8"), new Guid("5AC37AB1-5723-479C-8757-0ADC21884FA4"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("9D9EA69B-DA69-4777-81B6-EE4B49F73893"), new Guid("B03C9129-7AC3-46F5-BF7D-FDD88EF1FF9A"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("DCBAA44D-A9BD-457C-8E13-D888FBB90B05"), new Guid("7EE36A71-A877-4327-87CC-C1D34C92D9E4"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("1371CD2C-7373-4C16-81F6-A028DB27BCCA"), new Guid("FAB79790-F88C-416F-BC5D-BC520EB89101"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("CCC877CD-C606-48CF-A79B-389C13493306"), new Guid("94E9F388-479A-4380-A756-F5DB9D9A044D"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("32BC83D7-6C6A-41F6-8298-28D2800976AA"), new Guid("4B606404-35D2-4107-AF48-D45FB9A618DC"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("54387286-971A-462A-B268-09A1C0EC17DC"), new Guid("5E76131A-B23D-4604-B9C6-D63371DA7937"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("D9A3C2E7-C14D-4A4C-8487-D2930B17C118"), new Guid("648E75FE-EF0F-4BC3-9EED-592B19ECE4DF"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("5F74C78B-5422-45FF-B2B0-6E33821799E1"), new Guid("9F770141-4DAB-4187-AB9F-89B4EAA270C1"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("36C9C04B-3A83-44ED-9E07-4E03BDA9D816"), new Guid("36C9C04B-3A83-44ED-9E07-4E03BDA9D816"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("2DC4656C-47A9-4671-8BBD-50B4E045AA30"), new Guid("2DC4656C-47A9-4671-8BBD-50B4E045AA30"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("9F369C45-3DEA-4234-BB79-E00E623CF377"), new Guid("9F369C45-3DEA-4234-BB79-E00E623CF377"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("598D9914-28D7-47E0-B26D-A07878543C8B"), new Guid("598D9914-28D7-47E0-B26D-A07878543C8B"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
				// This row pairs an upper-case first GUID with a lower-case second one; Guid
				// parsing ignores letter case, so only the value matters.
				legacyParameters.Insert(OldGroupsGuid.ChangingNotice,
					new Guid("87D10676-13AB-44D3-ABBE-192842313743"), new Guid("23e8a06a-238a-4ca2-a210-1109a866c8ec"), 
					SystemParameterGroups.ModificationNotices, changingCardGroup.PK, SourceImport.intoExisting, 0);
			}
			// Class rows are gated separately and carry no group PK, only the ChangingNotice key
			// and ModificationNotices; their last argument runs 1 to 5 across the five rows, while
			// every parameter row passes 0.
			if (legacyClasses.Created)
			{
				legacyClasses.Insert(OldGroupsGuid.ChangingNotice, new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid(" D740B152-0D2F-47D9-906F-D9CAAF838CD8"), SystemParameterGroups.ModificationNotices, SourceImport.intoExisting, 1);
				legacyClasses.Insert(OldGroupsGuid.ChangingNotice, new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), new Guid("842E4407-1DB9-49B0-8106-8655F9EFE838"), SystemParameterGroups.ModificationNotices, SourceImport.intoExisting, 2);
				legacyClasses.Insert(OldGroupsGuid.ChangingNotice, new Guid("F718A7BC-6BEB-41DB-9E02-BCDC35FAF3CA"), new Guid("BF7BF96C-614B-4897-82D1-E755F34BAFC9"), SystemParameterGroups.ModificationNotices, SourceImport.intoExisting, 3);
				legacyClasses.Insert(OldGroupsGuid.ChangingNotice, new Guid("DAD1F669-785B-40A2-ABE0-C582A62D4C2B"), new Guid("4C6B82F3-D738-4093-A6D4-B1C831515124"), SystemParameterGroups.ModificationNotices, SourceImport.intoExisting, 4);
				legacyClasses.Insert(OldGroupsGuid.ChangingNotice, new Guid("341BD6B0-D3D0-4667-BE9D-D03891B9B52C"), new Guid("E15820E4-EA8B-4740-9EF5-49AF440B3305"), SystemParameterGroups.ModificationNotices, SourceImport.intoExisting, 5);
			}
			// The GUID literal given as the second argument is repeated in every parameter row
			// below, so changing it here means changing all four of those rows too.
			LegacyGroup dBGroup = Insert(new LegacyGroup(OldGroupsGuid.NFCRegTable_New, new Guid("6ff6c470-9073-4a4d-ab17-f19c2755aef0"),
				SystemParameterGroups.ModificationNotices, 0));
			
			if (legacyParameters.Created)
			{
				// Same gating as the first block, now keyed by NFCRegTable_New and linked through
				// dBGroup.PK.
				legacyParameters.Insert(OldGroupsGuid.NFCRegTable_New,
					new Guid("8D6E8281-E4C7-43D6-A52B-25055B8F124C"), new Guid("8D6E8281-E4C7-43D6-A52B-25055B8F124C"), 
					new Guid("6ff6c470-9073-4a4d-ab17-f19c2755aef0"), dBGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.NFCRegTable_New,
					new Guid("801EC622-0CFB-4B07-91A0-EC9D619B6699"), new Guid("801EC622-0CFB-4B07-91A0-EC9D619B6699"), 
					new Guid("6ff6c470-9073-4a4d-ab17-f19c2755aef0"), dBGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.NFCRegTable_New,
					new Guid("DACDE9FD-7FBE-4678-9F2D-3FC194A52FF9"), new Guid("DACDE9FD-7FBE-4678-9F2D-3FC194A52FF9"),
					new Guid("6ff6c470-9073-4a4d-ab17-f19c2755aef0"), dBGroup.PK, SourceImport.intoExisting, 0);
				// Only this last row of the block maps to a different second GUID.
				legacyParameters.Insert(OldGroupsGuid.NFCRegTable_New,
					new Guid("43F7765E-45EA-4481-B6AE-091AB1C39F6F"), new Guid("ef2391d2-5942-493a-a860-dd1aa33b4190"),
					new Guid("6ff6c470-9073-4a4d-ab17-f19c2755aef0"), dBGroup.PK, SourceImport.intoExisting, 0);
			}
			// Same pattern as the previous group, with its own GUID literal repeated in the four
			// rows below and linkTableGroup.PK as their parent key; all four rows pair each GUID
			// with itself.
			LegacyGroup linkTableGroup = Insert(new LegacyGroup(OldGroupsGuid.NFCRegLinkTable, new Guid("0c61d695-2337-433b-a5ad-6d288e29ca36"),
				SystemParameterGroups.ModificationNotices, 0));
			
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(OldGroupsGuid.NFCRegLinkTable,
					new Guid("EC08D5B1-4E80-43AF-96C1-798AFD6D6AC1"), new Guid("EC08D5B1-4E80-43AF-96C1-798AFD6D6AC1"), 
					new Guid("0c61d695-2337-433b-a5ad-6d288e29ca36"), linkTableGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.NFCRegLinkTable,
					new Guid("A6EFA133-5384-44BC-9ABB-D60F33EA8716"), new Guid("A6EFA133-5384-44BC-9ABB-D60F33EA8716"), 
					new Guid("0c61d695-2337-433b-a5ad-6d288e29ca36"), linkTableGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.NFCRegLinkTable,
					new Guid("0B346B10-E28A-47B0-8056-4320BAC6C74B"), new Guid("0B346B10-E28A-47B0-8056-4320BAC6C74B"), 
					new Guid("0c61d695-2337-433b-a5ad-6d288e29ca36"), linkTableGroup.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(OldGroupsGuid.NFCRegLinkTable,
					new Guid("7CCE9D40-EF15-4A42-9BF1-708A1A2865BB"), new Guid("7CCE9D40-EF15-4A42-9BF1-708A1A2865BB"),
					new Guid("0c61d695-2337-433b-a5ad-6d288e29ca36"), linkTableGroup.PK, SourceImport.intoExisting, 0);
			}
            // The returned groups are discarded and no rows follow them; both pass
            // OldGroupsGuid.Accounts_CRM in third position and SourceImport.skip, whereas the rows
            // above use intoExisting.
            Insert(new LegacyGroup(new Guid("24E43872-BEB4-471B-A874-F4E197A61D08"), new Guid("24E43872-BEB4-471B-A874-F4E197A61D08"),
				OldGroupsGuid.Accounts_CRM, 0, SourceImport.skip));
			
			// Same form as the previous insert, with one GUID used for both of its first two
			// arguments.
			Insert(new LegacyGroup(new Guid("D65CA24B-F3E3-43B5-9970-774F19EA00C7"), new Guid("D65CA24B-F3E3-43B5-9970-774F19EA00C7"),
				OldGroupsGuid.Accounts_CRM, 0, SourceImport.skip));
		}
		#endregion Реализация LegacyGroups
	}
}
