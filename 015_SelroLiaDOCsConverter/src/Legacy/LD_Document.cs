/*
 * Seeds the default mapping entries for the documents area. It registers a series of LegacyGroup
 * records and, behind guards, legacy parameter and legacy class entries; each entry pairs one GUID
 * with another and tags the pair with a SourceImport mode. All of the work is one override,
 * CreateDefaults, which runs as a straight sequence with no loops and no branching beyond the
 * Created checks. Groups are inserted unconditionally, and each group that parameters belong to is
 * inserted first so its returned PK can be passed to those parameters. Parameter entries are
 * written only while legacyParameters.Created is true, and class entries only while
 * legacyClasses.Created is true; both members come from the LegacyGroups base.
 */
using System;
using System.Security.Cryptography;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Derives from LegacyGroups, so Insert, legacyParameters and legacyClasses used below are
	/// inherited members. This class declares no fields and adds only two forwarding constructors
	/// and the CreateDefaults override.
	/// </summary>
	class LD_Document : LegacyGroups
	{
		/// <summary>
		/// Passes the DatabaseGateway straight to the LegacyGroups constructor with an empty body,
		/// so any connection state lives in the base.
		/// </summary>
		public LD_Document(DatabaseGateway database) : base(database)
		{ }

		/// <summary>
		/// Same as the other constructor but takes a DatabaseSession. The body is empty, so the
		/// choice of overload changes only what the base receives.
		/// </summary>
		public LD_Document(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
		{ }

		/// <summary>
		/// Writes the defaults as a fixed script. Within each section a LegacyGroup is inserted
		/// first, and the object Insert returns supplies PK to the parameter inserts after it;
		/// moving a parameter block above its group would leave the local unassigned and fail to
		/// compile. When both Created flags are false, only the LegacyGroup inserts run. The method
		/// reads nothing back and does no duplicate check of its own.
		/// </summary>
		public override void CreateDefaults()
		{
			// Root group for this section. SystemParameterGroups.Documents fills all three GUID
			// slots, the int is 0 and the mode is intoExisting. Its PK is the group reference for
			// every parameter in the next block, and it is inserted even when
			// legacyParameters.Created is false.
			LegacyGroup documentsLegacyGroup = Insert(new LegacyGroup(SystemParameterGroups.Documents,
				SystemParameterGroups.Documents, SystemParameterGroups.Documents, 0, SourceImport.intoExisting));

			// Twenty-nine parameter entries follow. All are in the SystemParameterGroups.Documents
			// group, with that same GUID in the fourth slot, documentsLegacyGroup.PK and both
			// trailing ints 0. Only the mode and the GUID pair vary: four entries use
			// intoExisting, one uses auto and the other twenty-four use skipAndHide. In
			// twenty-seven of them the second and third GUIDs are identical.
			if (legacyParameters.Created)
			{ // Classes

				// First intoExisting entry, with the same GUID in the second and third slots, as
				// most entries in this block have.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("B53FAB61-FB5E-4C5E-B3B2-A714A26A137B"),
					new Guid("B53FAB61-FB5E-4C5E-B3B2-A714A26A137B"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.intoExisting, 0, 0);

				// From here most entries use skipAndHide. Each call is independent and no later
				// statement refers to an earlier one, so changing a mode here affects only this
				// row.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC"),
					new Guid("4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("89C72DC2-5343-403D-A918-754B20AE2DF0"),
					new Guid("89C72DC2-5343-403D-A918-754B20AE2DF0"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("F50C8F68-2E3B-453C-BE84-0C50BCD06AEE"),
					new Guid("F50C8F68-2E3B-453C-BE84-0C50BCD06AEE"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				// The only call in the method that passes a ninth argument, true. It is also one
				// of just two entries in this block whose second and third GUIDs differ.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("B0D5239A-F5D8-4305-B711-7171A1441276"),
					new Guid("4A16DD8C-1F02-4459-BF98-E40369E9DD22"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0, true);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("346D6CD0-08BF-4CBA-A784-779BC29D54DE"),
					new Guid("346D6CD0-08BF-4CBA-A784-779BC29D54DE"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("93DECBE0-B1C8-4C44-9DB4-C47DED709262"),
					new Guid("93DECBE0-B1C8-4C44-9DB4-C47DED709262"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				// The only entry in the whole method with SourceImport.auto; every other call uses
				// intoExisting, skipAndHide or skip.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("DB93BFBB-5864-45C6-9357-EFDA2B840F58"),
					new Guid("DB93BFBB-5864-45C6-9357-EFDA2B840F58"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.auto, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("23C432CE-6381-44B6-97CB-6D4A451F3406"),
					new Guid("23C432CE-6381-44B6-97CB-6D4A451F3406"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("E12CB09C-FE19-4692-8899-876FF307563D"),
					new Guid("E12CB09C-FE19-4692-8899-876FF307563D"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("207EB562-30FC-49BE-BF54-B61CB5B2D12D"),
					new Guid("207EB562-30FC-49BE-BF54-B61CB5B2D12D"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				// Second of the four intoExisting entries in this block, with matching GUIDs like
				// the first.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("09C5FBDD-0B6D-4991-91B2-8677067F4E82"),
					new Guid("09C5FBDD-0B6D-4991-91B2-8677067F4E82"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.intoExisting, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("E1935518-C7EA-40C1-BFB9-97B9CC6362D9"),
					new Guid("E1935518-C7EA-40C1-BFB9-97B9CC6362D9"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("4465C8D9-614C-4655-BC91-C54611AEDFE1"),
					new Guid("4465C8D9-614C-4655-BC91-C54611AEDFE1"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("F15BA135-E62E-421E-BA8E-E8CBA5E02268"),
					new Guid("F15BA135-E62E-421E-BA8E-E8CBA5E02268"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("E441825F-71D7-4FC8-AC2F-B31297CC706C"),
					new Guid("E441825F-71D7-4FC8-AC2F-B31297CC706C"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("84EC78D9-87D2-4012-A251-2D1A8EF42945"),
					new Guid("84EC78D9-87D2-4012-A251-2D1A8EF42945"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2"),
					new Guid("7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("04E85CA1-66B3-42D5-BD0B-E9A213BE525B"),
					new Guid("04E85CA1-66B3-42D5-BD0B-E9A213BE525B"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				// The other entry in this block with different second and third GUIDs. Unlike the
				// first one, it keeps the usual eight arguments and uses intoExisting.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("8EFF44C2-447D-49AB-A3F4-946D24B855AA"),
					new Guid("9EDA1479-C00D-4D28-BD8E-0D592C873303"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.intoExisting, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("1FEA4106-25B6-4290-8C32-C5F1CD8C375A"),
					new Guid("1FEA4106-25B6-4290-8C32-C5F1CD8C375A"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				// Last intoExisting entry of the block; every call after it, down to the end of
				// the block, uses skipAndHide.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("823C3A69-D4EF-49FB-AC03-F34FB0C11D63"),
					new Guid("823C3A69-D4EF-49FB-AC03-F34FB0C11D63"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.intoExisting, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("4FB2A305-D3BB-4659-BE59-4B1E6F15873A"),
					new Guid("4FB2A305-D3BB-4659-BE59-4B1E6F15873A"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("AFD09046-4F0E-4AE8-A413-64622982CA00"),
					new Guid("AFD09046-4F0E-4AE8-A413-64622982CA00"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("A9A09027-7EBF-4260-A98B-CA25FCFBB0D7"),
					new Guid("A9A09027-7EBF-4260-A98B-CA25FCFBB0D7"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("1E593E5F-0502-42BF-B522-B97D60242013"),
					new Guid("1E593E5F-0502-42BF-B522-B97D60242013"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("F13D28DE-210C-469F-9E65-10DF3CF044A9"),
					new Guid("F13D28DE-210C-469F-9E65-10DF3CF044A9"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("9D86DE9D-EE00-470A-926C-41010C09638F"),
					new Guid("9D86DE9D-EE00-470A-926C-41010C09638F"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);

				// Closing entry of the block. New parameter rows for the root group belong inside
				// this if, so they share its Created guard and documentsLegacyGroup.PK.
				legacyParameters.Insert(SystemParameterGroups.Documents,
					new Guid("2DD2EFE9-0318-44C8-AC56-B00E8B14E035"),
					new Guid("2DD2EFE9-0318-44C8-AC56-B00E8B14E035"),
					SystemParameterGroups.Documents, documentsLegacyGroup.PK, SourceImport.skipAndHide, 0, 0);
			}

			// Class entries are gated separately by legacyClasses.Created, so they can be written
			// while the parameter blocks are skipped, or the other way round. The call shape
			// differs from legacyParameters.Insert: no group PK is passed. The last argument is an
			// int; across the thirty-eight entries its values are all distinct, range from 1 to
			// 10000 and are not written in ascending order.
			if (legacyClasses.Created)
			{ // Segments
				// Shared third GUID for the five class entries whose trailing ints are 100, 200,
				// 201, 202 and 204. Holding it in a local keeps those entries on one value when it
				// is edited.
				Guid stampFile = new Guid("22392821-E70D-4235-8F4B-EDF210779F28");
				// Shared third GUID for the four class entries whose trailing ints are 2, 11, 1001
				// and 1002.
				Guid documentDateSource = new Guid("D4CAA669-E807-42CB-8679-09F933D8683E");

				// Trailing int 1. Its third GUID is repeated as a literal in the entry with
				// trailing int 3, so editing one literal without the other would split the pair.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("4876D7AC-8EAE-45F5-9136-2BA0613755C7"),
					new Guid("7C41C277-41F1-44D9-BF0E-056D930CBB14"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 1);

				// Entry with trailing int 2, using documentDateSource. The other three users of
				// that local come after the 606 entry, so they are easy to miss when scanning for
				// it.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("2D468413-E121-4537-B135-E1CFDFA41968"),
					documentDateSource,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 2);

				// Entry with trailing int 3, sharing its literal third GUID with the entry for 1;
				// the next entry jumps to 10.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("2C821A27-9A21-4F2E-8B6A-C7364720F169"),
					new Guid("7C41C277-41F1-44D9-BF0E-056D930CBB14"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 3);

				// Entry with trailing int 10. The entry for 11 is not next to it but comes later,
				// after the 606 entry.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("F2F52E0C-546D-4B02-BFDA-9F39D1EA8C3B"),
					new Guid("F4A65A70-580A-4404-A7F9-C24B2C7DD2BD"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 10);

				// First stampFile entry. The following entries for 101, 104 and 105 share one
				// literal third GUID among themselves.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("011B761B-20F6-4E2B-946C-6127ABCC3CB8"),
					stampFile,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 100);

				// Entries 101, 104 and 105 share one literal third GUID, while 102 and 103 each
				// have their own.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("ABCCB813-A4C2-4742-93F5-40E811624744"),
					new Guid("DD2CB8E8-48FA-4241-8CAB-AAC3D83034A7"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 101);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("47797731-8561-4D3B-AA35-D5DAC64D41B3"),
					new Guid("D6324424-A39E-4112-A207-7E96A1971852"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 102);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("CE299EB0-4382-4D76-BBC5-386E45961356"),
					new Guid("023AB6DB-B1AA-491F-A106-D791322EA764"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 103);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("D8F204B5-EE69-416E-A413-A283DCADF22C"),
					new Guid("DD2CB8E8-48FA-4241-8CAB-AAC3D83034A7"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 104);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("5CF67504-3BDB-4A7C-96CD-F9D9C18E35B8"),
					new Guid("DD2CB8E8-48FA-4241-8CAB-AAC3D83034A7"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 105);

				// Entries 200, 201 and 202 repeat stampFile, and 204 uses it again; 203 and 206
				// share a different literal third GUID.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("3E2D685E-20AC-4DAD-B9E1-9828834B98E9"),
					stampFile,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 200);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("EE8A6BF0-43A3-4B8C-B5ED-D31D7D44E81F"),
					stampFile,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 201);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("076C69FB-CFBA-45D9-BCE5-A1BEC538AA6B"),
					stampFile,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 202);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("74FFCAB3-E309-488A-B49A-6EA935F20244"),
					new Guid("11D2FB6F-BAA7-401C-BBD9-7F3222F5C5E8"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 203);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("179AE52D-CC5A-4BED-81A5-4DD702300C1A"),
					stampFile,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 204);

				// Entry 205 is the only value in the 200 range whose third GUID is not shared with
				// any other class entry.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("5C5E4BE5-0372-4950-B7B1-A675D230BD6F"),
					new Guid("D1510810-BA4F-4A34-96A6-58D4A6E39674"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 205);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("86891F8C-77CF-4D18-9014-9CC99C6A4828"),
					new Guid("11D2FB6F-BAA7-401C-BBD9-7F3222F5C5E8"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 206);

				// From 300 to 606, each intoExisting entry has a third GUID used nowhere else in
				// the method.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("34E6396C-233A-4C3F-BB97-8175096C189E"),
					new Guid("13B7E4F2-C0E4-481A-A55D-E6C81157B4F4"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 300);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("37CE1354-6958-4CCE-B51A-AF40493CEA31"),
					new Guid("8AD12D22-0DFC-4090-A2D5-894B86ED565A"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 301);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("66D009CE-681D-41C5-B176-DAA1A125B925"),
					new Guid("9745B167-0E66-43C2-91C0-899A0149B19E"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 400);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("A2C6047D-B966-43F3-B3BA-C360299E81B2"),
					new Guid("CFF289AD-FA9B-44D8-864E-AEEBCA63B952"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 402);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("32E80EEF-72D7-4A4E-BB4D-FDAE9B833C52"),
					new Guid("8DB6F280-66B8-4ED2-A82B-2AD6E8D27175"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 500);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("568BFED2-386B-48A6-815C-C2C064547232"),
					new Guid("582DAD76-1B07-4C4B-B97D-CC89B0149AA6"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 605);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("27E14295-6FB3-4B1C-90FD-FDB95C95FD89"),
					new Guid("B06B4EE9-36CE-441C-856B-12A6A11311EA"),
					SystemParameterGroups.Documents, SourceImport.intoExisting, 606);

				// Entry 11 is written out of numeric order, after 606, and reuses
				// documentDateSource.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("9B51F766-E10D-4F5A-9CD0-7A9C3FAEF79E"),
					documentDateSource,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 11);

				// First skip entry. Apart from 1001 and 1002, the entries from here on use
				// SourceImport.skip and repeat one GUID in both slots; there are eleven skip
				// entries in total.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("B6A76B16-C8F6-4879-879E-15176B339E58"),
					new Guid("B6A76B16-C8F6-4879-879E-15176B339E58"),
					SystemParameterGroups.Documents, SourceImport.skip, 12);

				// The 1001 and 1002 entries sit among the skip entries but use intoExisting and
				// reuse documentDateSource.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("DDD9272C-A1DD-4FD5-A6F9-F5E8550876B0"),
					documentDateSource,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 1001);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("4B013038-D015-42D8-8841-62108DCE22FB"),
					documentDateSource,
					SystemParameterGroups.Documents, SourceImport.intoExisting, 1002);

				// The skip entries continue in no numeric order: 700, 900, 601 to 603, 403, 401,
				// 58, 59 and finally 10000.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("AD56F317-ED34-4056-BEC3-8A078AD8A6A4"),
					new Guid("AD56F317-ED34-4056-BEC3-8A078AD8A6A4"),
					SystemParameterGroups.Documents, SourceImport.skip, 700);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("DD1B82D7-7454-4520-B2D2-A44E2A733A8A"),
					new Guid("DD1B82D7-7454-4520-B2D2-A44E2A733A8A"),
					SystemParameterGroups.Documents, SourceImport.skip, 900);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("8AB5DED7-0499-46F5-B8EA-2E3160C8B291"),
					new Guid("8AB5DED7-0499-46F5-B8EA-2E3160C8B291"),
					SystemParameterGroups.Documents, SourceImport.skip, 601);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("0352F37F-D9FD-4CD2-9F55-00E5D8DC8064"),
					new Guid("0352F37F-D9FD-4CD2-9F55-00E5D8DC8064"),
					SystemParameterGroups.Documents, SourceImport.skip, 602);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("16AC080B-E75E-480D-9597-82661201270F"),
					new Guid("16AC080B-E75E-480D-9597-82661201270F"),
					SystemParameterGroups.Documents, SourceImport.skip, 603);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("117975F2-07CB-4F51-A193-2E8F81651BC7"),
					new Guid("117975F2-07CB-4F51-A193-2E8F81651BC7"),
					SystemParameterGroups.Documents, SourceImport.skip, 403);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("B002FC4C-021F-4D8A-A70C-F95D5458E681"),
					new Guid("B002FC4C-021F-4D8A-A70C-F95D5458E681"),
					SystemParameterGroups.Documents, SourceImport.skip, 401);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("23E704B7-0838-428B-BEC4-DC47B0F4D9AA"),
					new Guid("23E704B7-0838-428B-BEC4-DC47B0F4D9AA"),
					SystemParameterGroups.Documents, SourceImport.skip, 58);

				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("F42B5D73-FB55-409D-8F83-8BFCCE2C2703"),
					new Guid("F42B5D73-FB55-409D-8F83-8BFCCE2C2703"),
					SystemParameterGroups.Documents, SourceImport.skip, 59);

				// Largest trailing int in the method and the last class entry. A new class entry
				// goes inside this if so it shares the legacyClasses.Created guard.
				legacyClasses.Insert(SystemParameterGroups.Documents,
					new Guid("1276A3A2-3E1A-4998-AEE8-2C15D706A117"),
					new Guid("1276A3A2-3E1A-4998-AEE8-2C15D706A117"),
					SystemParameterGroups.Documents, SourceImport.skip, 10000);
			}

			// DocMainParams

			LegacyGroup docMainParams = Insert(new LegacyGroup(OldGroupsGuid.DocMainParams,
				SystemParameterGroups.Documents, SystemParameterGroups.Documents, 0, SourceImport.intoExisting));

			// Twenty-two DocMainParams parameters tied to docMainParams.PK. The first five,
			// Margins through StampWorkPlaceFont, have 1 as the seventh argument. Margins puts
			// SystemParameterGroups.Documents in the fourth slot; the next four put other GUIDs
			// there, one of which is shared by three entries. From StampWorkPlaceSort on, the
			// fourth slot is OldGroupsGuid.DocMainParams itself, the seventh argument is 0 and the
			// second and third GUIDs match. StampVerLine also has matching GUIDs but keeps 1. Ten
			// entries use intoExisting and twelve use skipAndHide.
			if (legacyParameters.Created)
			{
				// Margins
				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("2C30F1FA-7933-42A2-BA10-E0547080C144"),
					new Guid("7E115F38-F446-40CE-8301-9B211E6CE5FD"),
					SystemParameterGroups.Documents, docMainParams.PK, SourceImport.intoExisting, 1, 0);

				// StampHorLine1

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("FF5BBC2C-E6AB-4A96-A3BA-E0BC2B2D1004"),
					new Guid("B8992281-A2C3-42DC-81AC-884F252BD062"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					docMainParams.PK, SourceImport.intoExisting, 1, 0);

				// StampHorLine2

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("AACA846E-EDF2-41D7-B753-DE804DB86682"),
					new Guid("793938DA-C7F0-4242-9520-421F93EE0B4A"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					docMainParams.PK, SourceImport.intoExisting, 1, 0);

				// StampVerLine,

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("C4AC92FE-9376-40E0-995A-4DB757DC93F3"),
					new Guid("C4AC92FE-9376-40E0-995A-4DB757DC93F3"),
					new Guid("1B8A89F5-2240-44EC-A1EB-01B0870043A7"),
					docMainParams.PK, SourceImport.intoExisting, 1, 0);

				// StampWorkPlaceFont

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("CA24025C-5537-4038-A474-96F2337C7D6C"),
					new Guid("24994C9C-743A-4705-AC50-9926759FF271"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					docMainParams.PK, SourceImport.intoExisting, 1, 0);

				// StampWorkPlaceSort

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("36B22E67-58A6-460F-A89F-F125759BF6A6"),
					new Guid("36B22E67-58A6-460F-A89F-F125759BF6A6"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// StampPaperFormat

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("CE10C6E3-01AC-48F6-977F-39D4F562C524"),
					new Guid("CE10C6E3-01AC-48F6-977F-39D4F562C524"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.intoExisting, 0, 0);

				// StampFormParam

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("8DEF9DF7-C238-4031-81CF-E79FDBC87CFC"),
					new Guid("8DEF9DF7-C238-4031-81CF-E79FDBC87CFC"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.intoExisting, 0, 0);

				// LineHatchKind

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9"),
					new Guid("B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.intoExisting, 0, 0);

				// AnsiLatRate

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48"),
					new Guid("3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.intoExisting, 0, 0);

				// ScaleCopyConv

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("696218F5-0686-4B7E-80E6-2BAF3C0BAE8A"),
					new Guid("696218F5-0686-4B7E-80E6-2BAF3C0BAE8A"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// FormatPartNum

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("1421AE4C-BA66-4620-8EC7-225194D49EDF"),
					new Guid("1421AE4C-BA66-4620-8EC7-225194D49EDF"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// TypePartnumInf

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("BF92FB0D-8489-49A4-B18C-31222FE6C4CF"),
					new Guid("BF92FB0D-8489-49A4-B18C-31222FE6C4CF"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// PartnumLayout

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("AF75AC6C-21B0-4ABC-9A17-1943997472CE"),
					new Guid("AF75AC6C-21B0-4ABC-9A17-1943997472CE"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.intoExisting, 0, 0);

				// EraseSourMtrl

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("D298FB8C-2442-436E-946D-8B298AB22AAB"),
					new Guid("D298FB8C-2442-436E-946D-8B298AB22AAB"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// DocumentInsertTx

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("57237DFC-D192-4E2F-8E09-F8C1CDBECB93"),
					new Guid("57237DFC-D192-4E2F-8E09-F8C1CDBECB93"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// DocumentAddTxBefore

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("DD88DC39-9B23-4025-85A7-8B841D8F2965"),
					new Guid("DD88DC39-9B23-4025-85A7-8B841D8F2965"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// DocumentAddTxAfter

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("AFEA49A1-29A8-4935-9715-C5DFD6AF2654"),
					new Guid("AFEA49A1-29A8-4935-9715-C5DFD6AF2654"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// Default_Documents_Class

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("640DE927-E7A0-461D-9B56-A348E012C9E5"),
					new Guid("640DE927-E7A0-461D-9B56-A348E012C9E5"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// Default_Documents_State

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("1445CE57-A60A-475C-9566-FB5CE54DB433"),
					new Guid("1445CE57-A60A-475C-9566-FB5CE54DB433"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// Default_Drawings_Class

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("2FF6D95A-B457-484A-808D-A7C1191A83D5"),
					new Guid("2FF6D95A-B457-484A-808D-A7C1191A83D5"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);

				// Default_Drawings_State

				legacyParameters.Insert(OldGroupsGuid.DocMainParams,
					new Guid("0107ED7F-7089-4298-9CA4-AA47B7916D25"),
					new Guid("0107ED7F-7089-4298-9CA4-AA47B7916D25"),
					OldGroupsGuid.DocMainParams,
					docMainParams.PK, SourceImport.skipAndHide, 0, 0);
			}

			// Папка "Штампы окон Документы" (входит в "Параметры программы \ Документы \ Штампы")
			LegacyGroup documentsStampsWindowsDocuments = Insert(new LegacyGroup(
				new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
				new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"), SystemParameterGroups.Documents,
				0, SourceImport.intoExisting));

			// Nine parameters for the group inserted just above. That group's first GUID is
			// repeated here as a literal instead of being read from
			// documentsStampsWindowsDocuments, so the two must be kept in step by hand. Font,
			// Type, Graphics and PrimaryQuery use intoExisting, differing GUIDs and 1; the last
			// five use skipAndHide, matching GUIDs and 0. The group created inside this block
			// takes Graphics' second GUID for both of its first two slots. Unlike every other
			// group in the method, it is written only when legacyParameters.Created is true.
			if (legacyParameters.Created)
			{
				// Font
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("4F18ABBE-A407-46AA-968F-ED5B3726FC2A"),
					new Guid("9781595E-7C37-42CB-8033-A9E192E7106B"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.intoExisting, 1, 0);

				// Type
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("E6C9AD76-25BB-4ED7-99A5-F0621D8236A3"),
					new Guid("BCCB1D82-8916-4EED-B392-04FCDAF944A1"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.intoExisting, 1, 0);

				// Graphics

				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("DC41ACEE-4941-4B0D-9716-454BF887529A"),
					new Guid("690AA86A-D116-44BD-9AB1-88A32EE009C9"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.intoExisting, 1, 0);

				// Папка "Графика" (входит в "Штампы окон Документы" \ Параметры программы \ Документы \ Штампы")
				Insert(new LegacyGroup(
					new Guid("DC41ACEE-4941-4B0D-9716-454BF887529A"),
					new Guid("DC41ACEE-4941-4B0D-9716-454BF887529A"),
					SystemParameterGroups.Documents, 0, SourceImport.intoExisting));

				// PrimaryQuery
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("58C00440-6D3C-42B3-A9AC-E0B1D8BF3A15"),
					new Guid("55DEF47D-9963-4881-B26B-CC4F43D64D83"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.intoExisting, 1, 0);

				// UseHeightAdjustment

				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("4B59CBC4-D4B8-4081-8870-41738BD3481E"),
					new Guid("4B59CBC4-D4B8-4081-8870-41738BD3481E"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.skipAndHide, 0, 0);

				// LeftOffset

				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("DA288BF7-C9B8-4462-8A74-CBD41E935F10"),
					new Guid("DA288BF7-C9B8-4462-8A74-CBD41E935F10"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.skipAndHide, 0, 0);

				// TopOffset

				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("ECAD18DA-F9FC-480D-BC3C-8E3A08294560"),
					new Guid("ECAD18DA-F9FC-480D-BC3C-8E3A08294560"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.skipAndHide, 0, 0);

				// AllowEdit

				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("F2B636DC-627A-43A1-A7B9-D401548FAF20"),
					new Guid("F2B636DC-627A-43A1-A7B9-D401548FAF20"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.skipAndHide, 0, 0);

				// Итоги

				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"),
					new Guid("DE7F484C-9D3D-426C-BB66-F3B23382416B"),
					new Guid("DE7F484C-9D3D-426C-BB66-F3B23382416B"),
					new Guid("AA5A9C14-85B8-45A5-8FB9-BE72286FB4DB"),
					documentsStampsWindowsDocuments.PK, SourceImport.skipAndHide, 0, 0);
			}

			// Штампы \ Конструкторская информация документа Параметры формата
			LegacyGroup stampDocumentsPaperParameters = Insert(new LegacyGroup(
				OldGroupsGuid.DocPaperPars,
				new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
				SystemParameterGroups.Documents, 0, SourceImport.intoExisting));

			// Ten DocPaperPars parameters, all intoExisting. Each puts in the fourth slot the same
			// literal GUID that the group above takes as its second GUID. SheetFormat is the only
			// one with matching GUIDs and 0 as the seventh argument; the nine after it have
			// differing GUIDs and 1.
			if (legacyParameters.Created)
			{
				// SheetFormat

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("263FCF30-5B74-4774-A191-5A9C5930D17B"),
					new Guid("263FCF30-5B74-4774-A191-5A9C5930D17B"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 0, 0);

				// Ориентация листа

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("61FD2302-0A04-42CF-AD5A-D87BB620B096"),
					new Guid("3444EDDF-C5AF-470E-88C3-5DBBC7AF0FDE"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// MarkStyle

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("45E363D4-25D8-4B54-9F34-21D052E0EFDA"),
					new Guid("5A04FA08-6374-4B8F-96B8-AC9D9EA983AE"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// MultipageArrange

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("55433B4D-309B-41FB-9BD7-6A86B0248932"),
					new Guid("FA9AA4F8-32D0-4743-AE64-48812863C45E"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// EnableHeading

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("BB32F2AD-01FB-41CA-8D3E-4E06D9A671CB"),
					new Guid("F499CD2E-AE1D-4525-AB84-DC9F48F2513D"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// MarkHide

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("9A22BB9A-6D1A-4692-9200-1C8281AA5853"),
					new Guid("56D15D44-CDAE-42BA-BCC0-53E8B54B53FE"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// SizeFillPaper

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("6D95744E-CE40-45C0-9E1A-16F2D0687E71"),
					new Guid("DD8A20C8-68E3-42EB-95FA-63F3FA03E87E"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// InfoContents

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("0A5AD756-3304-4AE5-BD29-AC522D80B0B2"),
					new Guid("9C08124B-E43D-4264-87E3-52D94E0A0E8A"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// DivisionZoneMode

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("A3ABF8A3-E5EF-4F61-BB46-4A63308DDF90"),
					new Guid("4C486F4E-335E-4149-884C-1A1176B58C4D"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);

				// AutoScaling

				legacyParameters.Insert(OldGroupsGuid.DocPaperPars,
					new Guid("ACF1F165-8882-4054-87A1-50EF791FE3BC"),
					new Guid("B668796E-8331-4999-B91B-760A6D370FBD"),
					new Guid("71B173DA-2EFB-4DDC-B624-F96810A0AA10"),
					stampDocumentsPaperParameters.PK, SourceImport.intoExisting, 1, 0);
			}

			// Папка \ Штампы \ Чертежная информация (вхдит в "Штампы \ Конструкторская информация документа Параметры формата")
			Insert(new LegacyGroup(
				new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"),
				new Guid("1B8A89F5-2240-44EC-A1EB-01B0870043A7"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// StampWorkPlaceFont NOT USED

			Insert(new LegacyGroup(
				new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"),
				new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// StampWorkPlaceSort NOT USED

			Insert(new LegacyGroup(
				new Guid("FCCD066B-3BEF-4752-AECF-EBC36CC03ED2"),
				new Guid("FCCD066B-3BEF-4752-AECF-EBC36CC03ED2"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Штампы \ Офисная информация документа (документ, файл) Параметры контроля

			Insert(new LegacyGroup(
				OldGroupsGuid.DocOfficeParams,
				OldGroupsGuid.DocOfficeParams,
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Параметры штампа Содержание документа (документ, файл)

			Insert(new LegacyGroup(
				new Guid("87D48913-C311-4758-9E8C-355E706594DD"),
				new Guid("87D48913-C311-4758-9E8C-355E706594DD"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Штампы \ Срок действия подлинника

			Insert(new LegacyGroup(
				OldGroupsGuid.DocOriginalValidity, //ID = 001000000256
				OldGroupsGuid.DocOriginalValidity,
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Штампы \ Обозначение - Дополнительная информация. Срок действия подлинника

			Insert(new LegacyGroup(
				new Guid("A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87"),
				new Guid("A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// DocSmallAdd NOT USED

			Insert(new LegacyGroup(
				new Guid("CE250408-D034-4E9F-8FCF-3797986A1970"),
				new Guid("CE250408-D034-4E9F-8FCF-3797986A1970"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Штампы \ Подписи \ Ширина Дополнительная информация. Срок действия подлинника

			Insert(new LegacyGroup(
				OldGroupsGuid.DocSignatures,
				OldGroupsGuid.DocSignatures,
				SystemParameterGroups.Documents,
				0, SourceImport.intoExisting));

			// NormKontrolEnabled NOT USED

			Insert(new LegacyGroup(
				new Guid("ADB3FF78-53E3-4679-8E6B-6E02412524FD"),
				new Guid("ADB3FF78-53E3-4679-8E6B-6E02412524FD"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// NormKontrolZone1

			Insert(new LegacyGroup(
				new Guid("4E933B00-40CB-48FB-A523-A5C41B5A916C"),
				new Guid("4E933B00-40CB-48FB-A523-A5C41B5A916C"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// NormKontrolZone2

			Insert(new LegacyGroup(
				new Guid("A002D3D8-83D1-4020-92CA-06D4C21B8DF7"),
				new Guid("A002D3D8-83D1-4020-92CA-06D4C21B8DF7"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// NormKontrolZone3

			Insert(new LegacyGroup(
				new Guid("6CE910D4-463A-42A6-A565-25D97A6EDE1B"),
				new Guid("6CE910D4-463A-42A6-A565-25D97A6EDE1B"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// TitleZone

			Insert(new LegacyGroup(
				new Guid("B7FDAB91-830E-44A3-BC08-790FD2D548AD"),
				new Guid("B7FDAB91-830E-44A3-BC08-790FD2D548AD"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// InsertSignQuery

			Insert(new LegacyGroup(
				new Guid("23AEB3A6-10F3-4DE9-902E-002B99F095C2"),
				new Guid("23AEB3A6-10F3-4DE9-902E-002B99F095C2"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// ApprovalZone1

			Insert(new LegacyGroup(
				new Guid("022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED"),
				new Guid("022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// ApprovalZone2

			Insert(new LegacyGroup(
				new Guid("F33C27B9-9D08-4B66-A090-CEF9C0F8248C"),
				new Guid("F33C27B9-9D08-4B66-A090-CEF9C0F8248C"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// ApprovalZone3

			Insert(new LegacyGroup(
				new Guid("D3438B2C-0B4A-4641-A02A-65A3C89B21A2"),
				new Guid("D3438B2C-0B4A-4641-A02A-65A3C89B21A2"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// ApprovalZone4

			Insert(new LegacyGroup(
				new Guid("D2D1C36F-2401-4FC1-B87A-C8AD14A21465"),
				new Guid("D2D1C36F-2401-4FC1-B87A-C8AD14A21465"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// ApprovalZone5

			Insert(new LegacyGroup(
				new Guid("B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541"),
				new Guid("B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// StampWorkPlaceZone2

			Insert(new LegacyGroup(
				new Guid("D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774"),
				new Guid("D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// PartnumZone

			Insert(new LegacyGroup(
				new Guid("AE6F60F2-F527-42F2-91B6-B446379D95CD"),
				new Guid("AE6F60F2-F527-42F2-91B6-B446379D95CD"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// PrimaryQuery

			Insert(new LegacyGroup(
				new Guid("1A4B2E83-7081-4863-BBC8-2D090CCBA1FA"),
				new Guid("1A4B2E83-7081-4863-BBC8-2D090CCBA1FA"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Штампы \ Реквизиты

			Insert(new LegacyGroup(
				OldGroupsGuid.GetDocLog,
				OldGroupsGuid.GetDocLog,
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Штампы \ Допустимые значения реквизитов

			Insert(new LegacyGroup(
				new Guid("DC050A0C-D87F-418A-A77C-9C0788D1F846"),
				new Guid("DC050A0C-D87F-418A-A77C-9C0788D1F846"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// The groups from here to the end have no parameters in this method. Each repeats one
			// GUID in both of its first two slots and uses skipAndHide. The returned LegacyGroup
			// is discarded, since no PK is needed.
			Insert(new LegacyGroup(
				new Guid("EA82CB9D-BC78-464C-A8FF-D07A49D10E45"),
				new Guid("EA82CB9D-BC78-464C-A8FF-D07A49D10E45"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("26D9870B-B5D6-4E12-B27F-344EE5E81A92"),
				new Guid("26D9870B-B5D6-4E12-B27F-344EE5E81A92"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("B7FFD283-1A98-4060-90BE-43DE6580C3D8"),
				new Guid("B7FFD283-1A98-4060-90BE-43DE6580C3D8"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("00F3709A-DCBA-4168-8241-E5CF44FE0576"),
				new Guid("00F3709A-DCBA-4168-8241-E5CF44FE0576"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("1E3357ED-DFCB-4700-9708-948B6726A03D"),
				new Guid("1E3357ED-DFCB-4700-9708-948B6726A03D"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("A03AB411-3577-4C46-AE62-3C082E944047"),
				new Guid("A03AB411-3577-4C46-AE62-3C082E944047"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("C9E74923-837E-420A-BA86-C4F2E828FCD8"),
				new Guid("C9E74923-837E-420A-BA86-C4F2E828FCD8"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			Insert(new LegacyGroup(
				new Guid("87469AEE-F0B1-4C40-A9B9-22DC676B7482"),
				new Guid("87469AEE-F0B1-4C40-A9B9-22DC676B7482"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// The only group in this closing run that is named through OldGroupsGuid rather than a
			// literal GUID.
			Insert(new LegacyGroup(
				OldGroupsGuid.MessageInfo,
				OldGroupsGuid.MessageInfo,
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));

			// Last insert of CreateDefaults. The method returns nothing, and no statement after
			// this point uses the groups it inserted.
			Insert(new LegacyGroup(
				new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"),
				new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"),
				SystemParameterGroups.Documents,
				0, SourceImport.skipAndHide));
		}
	}
}
