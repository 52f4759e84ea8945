/*
 * Registers, for the Materials category, a fixed table of legacy groups, classes and parameters
 * together with a SourceImport mode for each entry. CreateDefaults inserts a first group built
 * from the Documents system group. When the class store and then the parameter store report
 * Created, it adds class rows and parameter rows; every parameter row is tied to that group
 * through its PK. It then inserts a second group built from DocMainParams and adds another
 * parameter set under it. It ends with a run of groups that get no rows. Each row pairs two GUIDs,
 * often the same value twice, with one of the modes skipAndHide, intoExisting or auto.
 */
namespace SelroLia.DOCs.Converter.Legacy {
	
	//Класс для Материалы
	internal class LD_Materials : LegacyGroups {
		/// <summary>
		/// Passes the DatabaseGateway straight to the LegacyGroups base and sets nothing of its
		/// own. Everything CreateDefaults relies on later comes from the base: legacyClasses,
		/// legacyParameters and Insert.
		/// </summary>
		public LD_Materials( SelroLia.DOCs.Database.DatabaseGateway database ) : base( database ) { }
		/// <summary>
		/// Overload for an existing DatabaseSession. Like the gateway overload, it only forwards to
		/// the base, so both constructors leave the object in whatever state the base sets up.
		/// </summary>
		public LD_Materials( SelroLia.DOCs.Database.DatabaseSession DestinationDatabaseSession ) : base( DestinationDatabaseSession ) { }
		
		/// <summary>
		/// Runs as three phases in a fixed order: the Documents group with its class and parameter
		/// rows, then the DocMainParams group with its parameter rows, then a tail of bare groups.
		/// Results are produced only as side effects of the Insert calls, and nothing is returned.
		/// The local root is the single piece of state shared across the phases. Each parameter
		/// block reads root.PK, so a group must be inserted before the rows that name it.
		/// </summary>
		public override void CreateDefaults() {
			// The first group has Documents as its first argument and Materials as both the second
			// and third, with 0 and intoExisting. The returned group is kept in root because the
			// 29 parameter rows in the first Created block pass root.PK. Moving this call below
			// that block would leave root unassigned, and the code would not compile.
			LegacyGroup root = Insert( new LegacyGroup( SelroLia.DOCs.Common.SystemParameterGroups.Documents, SelroLia.DOCs.Common.SystemParameterGroups.Materials, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.intoExisting ) );
			
			// The class rows are added only when legacyClasses.Created is true. If it is false,
			// this whole block is skipped, but the root group above is still inserted. The
			// parameter block below is also checked on its own flag, so a missing class store does
			// not stop parameter rows.
			if( this.legacyClasses.Created ) {
				// The first eight class rows, down to the one ending in 204, pair two different
				// GUIDs. All 38 class rows in this block pass Documents first and Materials
				// fourth. Unlike the parameter rows, none of them takes a group PK, so their
				// placement in this method does not depend on root.
				legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "8AB5DED7-0499-46F5-B8EA-2E3160C8B291" ), new System.Guid( "204250AE-C810-4115-876D-C9EED32452EA" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 601 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "0352F37F-D9FD-4CD2-9F55-00E5D8DC8064" ), new System.Guid( "45256369-AE50-4D09-8812-8BBADB4601CB" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 602 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "16AC080B-E75E-480D-9597-82661201270F" ), new System.Guid( "80CDF3CA-C597-47C9-905E-4E27D398B1F4" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 603 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "011B761B-20F6-4E2B-946C-6127ABCC3CB8" ), new System.Guid( "C19B2555-8870-4BB4-B624-0F3C843B8293" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 100 ); //no_localize
// This row and the next three share the same second GUID but have four different first GUIDs, so
// four entries end on one value. Their trailing numbers are 200, 201, 202 and 204.
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "3E2D685E-20AC-4DAD-B9E1-9828834B98E9" ), new System.Guid( "9420639D-E926-4D60-ADBA-551EA64EB413" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 200 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "EE8A6BF0-43A3-4B8C-B5ED-D31D7D44E81F" ), new System.Guid( "9420639D-E926-4D60-ADBA-551EA64EB413" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 201 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "076C69FB-CFBA-45D9-BCE5-A1BEC538AA6B" ), new System.Guid( "9420639D-E926-4D60-ADBA-551EA64EB413" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 202 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "179AE52D-CC5A-4BED-81A5-4DD702300C1A" ), new System.Guid( "9420639D-E926-4D60-ADBA-551EA64EB413" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 204 ); //no_localize
// From here to the end of the block, every row passes the same GUID twice and uses skipAndHide.
// The one exception is the row with trailing number 12.
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "4876D7AC-8EAE-45F5-9136-2BA0613755C7" ), new System.Guid( "4876D7AC-8EAE-45F5-9136-2BA0613755C7" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 1 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "2D468413-E121-4537-B135-E1CFDFA41968" ), new System.Guid( "2D468413-E121-4537-B135-E1CFDFA41968" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 2 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "2C821A27-9A21-4F2E-8B6A-C7364720F169" ), new System.Guid( "2C821A27-9A21-4F2E-8B6A-C7364720F169" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 3 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "F2F52E0C-546D-4B02-BFDA-9F39D1EA8C3B" ), new System.Guid( "F2F52E0C-546D-4B02-BFDA-9F39D1EA8C3B" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 10 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "9B51F766-E10D-4F5A-9CD0-7A9C3FAEF79E" ), new System.Guid( "9B51F766-E10D-4F5A-9CD0-7A9C3FAEF79E" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 11 ); //no_localize
// This is the only class row with intoExisting and the only one after the first eight that pairs
// two different GUIDs. The second GUID is written in lower case. Guid parsing ignores letter case,
// so that has no effect on the value.
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "B6A76B16-C8F6-4879-879E-15176B339E58" ), new System.Guid( "6d7a9581-b378-4abf-a5aa-5a999a94e240" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.intoExisting, 12 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "23E704B7-0838-428B-BEC4-DC47B0F4D9AA" ), new System.Guid( "23E704B7-0838-428B-BEC4-DC47B0F4D9AA" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 58 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "F42B5D73-FB55-409D-8F83-8BFCCE2C2703" ), new System.Guid( "F42B5D73-FB55-409D-8F83-8BFCCE2C2703" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 59 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "ABCCB813-A4C2-4742-93F5-40E811624744" ), new System.Guid( "ABCCB813-A4C2-4742-93F5-40E811624744" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 101 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "47797731-8561-4D3B-AA35-D5DAC64D41B3" ), new System.Guid( "47797731-8561-4D3B-AA35-D5DAC64D41B3" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 102 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "CE299EB0-4382-4D76-BBC5-386E45961356" ), new System.Guid( "CE299EB0-4382-4D76-BBC5-386E45961356" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 103 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "D8F204B5-EE69-416E-A413-A283DCADF22C" ), new System.Guid( "D8F204B5-EE69-416E-A413-A283DCADF22C" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 104 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "5CF67504-3BDB-4A7C-96CD-F9D9C18E35B8" ), new System.Guid( "5CF67504-3BDB-4A7C-96CD-F9D9C18E35B8" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 105 ); //no_localize
// The trailing numbers in this block are not in ascending order. Here 203 comes after 105, and 200
// to 202 and 204 appeared near the top. Nothing in this method sorts or checks them; each one is
// passed through as written.
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "74FFCAB3-E309-488A-B49A-6EA935F20244" ), new System.Guid( "74FFCAB3-E309-488A-B49A-6EA935F20244" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 203 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "5C5E4BE5-0372-4950-B7B1-A675D230BD6F" ), new System.Guid( "5C5E4BE5-0372-4950-B7B1-A675D230BD6F" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 205 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "86891F8C-77CF-4D18-9014-9CC99C6A4828" ), new System.Guid( "86891F8C-77CF-4D18-9014-9CC99C6A4828" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 206 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "34E6396C-233A-4C3F-BB97-8175096C189E" ), new System.Guid( "34E6396C-233A-4C3F-BB97-8175096C189E" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 300 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "37CE1354-6958-4CCE-B51A-AF40493CEA31" ), new System.Guid( "37CE1354-6958-4CCE-B51A-AF40493CEA31" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 301 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "66D009CE-681D-41C5-B176-DAA1A125B925" ), new System.Guid( "66D009CE-681D-41C5-B176-DAA1A125B925" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 400 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "B002FC4C-021F-4D8A-A70C-F95D5458E681" ), new System.Guid( "B002FC4C-021F-4D8A-A70C-F95D5458E681" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 401 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "A2C6047D-B966-43F3-B3BA-C360299E81B2" ), new System.Guid( "A2C6047D-B966-43F3-B3BA-C360299E81B2" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 402 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "117975F2-07CB-4F51-A193-2E8F81651BC7" ), new System.Guid( "117975F2-07CB-4F51-A193-2E8F81651BC7" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 403 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "32E80EEF-72D7-4A4E-BB4D-FDAE9B833C52" ), new System.Guid( "32E80EEF-72D7-4A4E-BB4D-FDAE9B833C52" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 500 ); //no_localize
// The trailing numbers jump from 500 to 605 here. Together with 601 to 603 at the top of the
// block, the 600-range values are split between two places in the list.
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "568BFED2-386B-48A6-815C-C2C064547232" ), new System.Guid( "568BFED2-386B-48A6-815C-C2C064547232" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 605 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "27E14295-6FB3-4B1C-90FD-FDB95C95FD89" ), new System.Guid( "27E14295-6FB3-4B1C-90FD-FDB95C95FD89" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 606 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "AD56F317-ED34-4056-BEC3-8A078AD8A6A4" ), new System.Guid( "AD56F317-ED34-4056-BEC3-8A078AD8A6A4" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 700 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "DD1B82D7-7454-4520-B2D2-A44E2A733A8A" ), new System.Guid( "DD1B82D7-7454-4520-B2D2-A44E2A733A8A" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 900 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "DDD9272C-A1DD-4FD5-A6F9-F5E8550876B0" ), new System.Guid( "DDD9272C-A1DD-4FD5-A6F9-F5E8550876B0" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 1001 ); //no_localize
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "4B013038-D015-42D8-8841-62108DCE22FB" ), new System.Guid( "4B013038-D015-42D8-8841-62108DCE22FB" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 1002 ); //no_localize
// This is the last class row and carries 10000, the largest trailing number in the block. After
// it, control leaves the class block whether or not any rows were added.
legacyClasses.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "1276A3A2-3E1A-4998-AEE8-2C15D706A117" ), new System.Guid( "1276A3A2-3E1A-4998-AEE8-2C15D706A117" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, SourceImport.skipAndHide, 10000 ); //no_localize
			}
			
			// The parameter block has its own Created check, separate from the class check. Every
			// row here passes root.PK, which at this point is the PK of the Documents group
			// inserted first.
			if( this.legacyParameters.Created ) {
				// Each parameter row passes Documents, two GUIDs, Materials, root.PK, a mode and
				// two integers. In this block the integers are always 0, 0. intoExisting is used
				// by this row and the ones whose GUIDs start with 09C5, 8EFF and 823C; the rest
				// are skipAndHide, apart from one auto row.
				legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "B53FAB61-FB5E-4C5E-B3B2-A714A26A137B" ), new System.Guid( "B53FAB61-FB5E-4C5E-B3B2-A714A26A137B" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC" ), new System.Guid( "4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "89C72DC2-5343-403D-A918-754B20AE2DF0" ), new System.Guid( "89C72DC2-5343-403D-A918-754B20AE2DF0" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "F50C8F68-2E3B-453C-BE84-0C50BCD06AEE" ), new System.Guid( "F50C8F68-2E3B-453C-BE84-0C50BCD06AEE" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
// This is the only call in the method with a ninth argument, true, and it also pairs two different
// GUIDs. The other calls leave that argument out and still compile, so Insert must offer either an
// overload or an optional parameter for it.
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "B0D5239A-F5D8-4305-B711-7171A1441276" ), new System.Guid( "4A16DD8C-1F02-4459-BF98-E40369E9DD22" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0, true ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "346D6CD0-08BF-4CBA-A784-779BC29D54DE" ), new System.Guid( "346D6CD0-08BF-4CBA-A784-779BC29D54DE" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "93DECBE0-B1C8-4C44-9DB4-C47DED709262" ), new System.Guid( "93DECBE0-B1C8-4C44-9DB4-C47DED709262" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
// This is the only row in the method that uses SourceImport.auto instead of skipAndHide or
// intoExisting.
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "DB93BFBB-5864-45C6-9357-EFDA2B840F58" ), new System.Guid( "DB93BFBB-5864-45C6-9357-EFDA2B840F58" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.auto, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "23C432CE-6381-44B6-97CB-6D4A451F3406" ), new System.Guid( "23C432CE-6381-44B6-97CB-6D4A451F3406" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "E12CB09C-FE19-4692-8899-876FF307563D" ), new System.Guid( "E12CB09C-FE19-4692-8899-876FF307563D" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "207EB562-30FC-49BE-BF54-B61CB5B2D12D" ), new System.Guid( "207EB562-30FC-49BE-BF54-B61CB5B2D12D" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "09C5FBDD-0B6D-4991-91B2-8677067F4E82" ), new System.Guid( "09C5FBDD-0B6D-4991-91B2-8677067F4E82" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "E1935518-C7EA-40C1-BFB9-97B9CC6362D9" ), new System.Guid( "E1935518-C7EA-40C1-BFB9-97B9CC6362D9" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "4465C8D9-614C-4655-BC91-C54611AEDFE1" ), new System.Guid( "4465C8D9-614C-4655-BC91-C54611AEDFE1" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "F15BA135-E62E-421E-BA8E-E8CBA5E02268" ), new System.Guid( "F15BA135-E62E-421E-BA8E-E8CBA5E02268" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "E441825F-71D7-4FC8-AC2F-B31297CC706C" ), new System.Guid( "E441825F-71D7-4FC8-AC2F-B31297CC706C" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "84EC78D9-87D2-4012-A251-2D1A8EF42945" ), new System.Guid( "84EC78D9-87D2-4012-A251-2D1A8EF42945" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2" ), new System.Guid( "7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "04E85CA1-66B3-42D5-BD0B-E9A213BE525B" ), new System.Guid( "04E85CA1-66B3-42D5-BD0B-E9A213BE525B" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
// This is the second row in this block that pairs two different GUIDs, and unlike the earlier one
// it uses intoExisting with no extra flag.
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "8EFF44C2-447D-49AB-A3F4-946D24B855AA" ), new System.Guid( "9EDA1479-C00D-4D28-BD8E-0D592C873303" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "1FEA4106-25B6-4290-8C32-C5F1CD8C375A" ), new System.Guid( "1FEA4106-25B6-4290-8C32-C5F1CD8C375A" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "823C3A69-D4EF-49FB-AC03-F34FB0C11D63" ), new System.Guid( "823C3A69-D4EF-49FB-AC03-F34FB0C11D63" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "4FB2A305-D3BB-4659-BE59-4B1E6F15873A" ), new System.Guid( "4FB2A305-D3BB-4659-BE59-4B1E6F15873A" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "AFD09046-4F0E-4AE8-A413-64622982CA00" ), new System.Guid( "AFD09046-4F0E-4AE8-A413-64622982CA00" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "A9A09027-7EBF-4260-A98B-CA25FCFBB0D7" ), new System.Guid( "A9A09027-7EBF-4260-A98B-CA25FCFBB0D7" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "1E593E5F-0502-42BF-B522-B97D60242013" ), new System.Guid( "1E593E5F-0502-42BF-B522-B97D60242013" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "F13D28DE-210C-469F-9E65-10DF3CF044A9" ), new System.Guid( "F13D28DE-210C-469F-9E65-10DF3CF044A9" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "9D86DE9D-EE00-470A-926C-41010C09638F" ), new System.Guid( "9D86DE9D-EE00-470A-926C-41010C09638F" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
// This is the last of the 29 rows tied to the first group's PK. After this block, root is
// overwritten, so no later row can reach the first group through it.
legacyParameters.Insert( SelroLia.DOCs.Common.SystemParameterGroups.Documents, new System.Guid( "2DD2EFE9-0318-44C8-AC56-B00E8B14E035" ), new System.Guid( "2DD2EFE9-0318-44C8-AC56-B00E8B14E035" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
			}
			
			// root is reassigned to a group built from DocMainParams, with Materials as both its
			// second and third arguments and intoExisting. The second parameter block relies on
			// this assignment coming first. If the two were swapped, its 19 rows would be tied to
			// the Documents group instead.
			root = Insert( new LegacyGroup( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, SelroLia.DOCs.Common.SystemParameterGroups.Materials, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.intoExisting ) );
			
			// legacyParameters.Created is checked again here rather than reused from the earlier
			// block. The DocMainParams group above is therefore inserted even when no parameter
			// rows follow it.
			if( this.legacyParameters.Created ) {
				// This row and the next are the only parameter rows in the method with 1 as the
				// first trailing integer. Both pair two different GUIDs, the second written in
				// lower case, and both use intoExisting.
				legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "2C30F1FA-7933-42A2-BA10-E0547080C144" ), new System.Guid( "23cfeee6-57f3-4a1e-9cf0-9040fed0e90c" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 1, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "FF5BBC2C-E6AB-4A96-A3BA-E0BC2B2D1004" ), new System.Guid( "d0441280-01ea-43b5-8726-d2d02e4d996f" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 1, 0 ); //no_localize
// From here to the end of the block, both integers are 0 and each row passes the same GUID twice.
// intoExisting is used on the next four rows and on the row whose GUID starts with AF75; the
// others use skipAndHide.
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "36B22E67-58A6-460F-A89F-F125759BF6A6" ), new System.Guid( "36B22E67-58A6-460F-A89F-F125759BF6A6" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "CE10C6E3-01AC-48F6-977F-39D4F562C524" ), new System.Guid( "CE10C6E3-01AC-48F6-977F-39D4F562C524" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "8DEF9DF7-C238-4031-81CF-E79FDBC87CFC" ), new System.Guid( "8DEF9DF7-C238-4031-81CF-E79FDBC87CFC" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9" ), new System.Guid( "B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48" ), new System.Guid( "3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "696218F5-0686-4B7E-80E6-2BAF3C0BAE8A" ), new System.Guid( "696218F5-0686-4B7E-80E6-2BAF3C0BAE8A" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "1421AE4C-BA66-4620-8EC7-225194D49EDF" ), new System.Guid( "1421AE4C-BA66-4620-8EC7-225194D49EDF" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "BF92FB0D-8489-49A4-B18C-31222FE6C4CF" ), new System.Guid( "BF92FB0D-8489-49A4-B18C-31222FE6C4CF" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
// Sits among skipAndHide rows but uses intoExisting. It is the last intoExisting row of the second
// parameter block.
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "AF75AC6C-21B0-4ABC-9A17-1943997472CE" ), new System.Guid( "AF75AC6C-21B0-4ABC-9A17-1943997472CE" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.intoExisting, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "D298FB8C-2442-436E-946D-8B298AB22AAB" ), new System.Guid( "D298FB8C-2442-436E-946D-8B298AB22AAB" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "57237DFC-D192-4E2F-8E09-F8C1CDBECB93" ), new System.Guid( "57237DFC-D192-4E2F-8E09-F8C1CDBECB93" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "DD88DC39-9B23-4025-85A7-8B841D8F2965" ), new System.Guid( "DD88DC39-9B23-4025-85A7-8B841D8F2965" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "AFEA49A1-29A8-4935-9715-C5DFD6AF2654" ), new System.Guid( "AFEA49A1-29A8-4935-9715-C5DFD6AF2654" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "640DE927-E7A0-461D-9B56-A348E012C9E5" ), new System.Guid( "640DE927-E7A0-461D-9B56-A348E012C9E5" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "1445CE57-A60A-475C-9566-FB5CE54DB433" ), new System.Guid( "1445CE57-A60A-475C-9566-FB5CE54DB433" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "2FF6D95A-B457-484A-808D-A7C1191A83D5" ), new System.Guid( "2FF6D95A-B457-484A-808D-A7C1191A83D5" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
// This is the last of the 19 rows tied to the DocMainParams group through root.PK. root is not
// read again after this block.
legacyParameters.Insert( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocMainParams, new System.Guid( "0107ED7F-7089-4298-9CA4-AA47B7916D25" ), new System.Guid( "0107ED7F-7089-4298-9CA4-AA47B7916D25" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, root.PK, SourceImport.skipAndHide, 0, 0 ); //no_localize
			}
			
			// From here on, groups are inserted on their own and each Insert result is thrown
			// away, because no rows are attached to them. Every call passes 0 and, with one
			// exception, Materials as the third argument. Most pass the same GUID twice with
			// skipAndHide.
			Insert( new LegacyGroup( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocOfficeParams, SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocOfficeParams, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "1BFF6071-1C31-4265-8276-55237299C9F0" ), new System.Guid( "1BFF6071-1C31-4265-8276-55237299C9F0" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "531D3254-7F14-44B0-879C-C00EEFC0DBB2" ), new System.Guid( "531D3254-7F14-44B0-879C-C00EEFC0DBB2" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "87D48913-C311-4758-9E8C-355E706594DD" ), new System.Guid( "87D48913-C311-4758-9E8C-355E706594DD" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
// Documents is passed here as both the first and second argument with skipAndHide. The first group
// of the method used Documents with Materials as the second argument and intoExisting.
Insert( new LegacyGroup( SelroLia.DOCs.Common.SystemParameterGroups.Documents, SelroLia.DOCs.Common.SystemParameterGroups.Documents, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87" ), new System.Guid( "A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "41A54DE2-F6E0-48B8-A05C-B83ED4E62796" ), new System.Guid( "41A54DE2-F6E0-48B8-A05C-B83ED4E62796" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "CE250408-D034-4E9F-8FCF-3797986A1970" ), new System.Guid( "CE250408-D034-4E9F-8FCF-3797986A1970" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
// This is the only group in the method whose third argument is OfficeDocuments rather than
// Materials. It is also the only tail group whose second GUID differs from its first, and it uses
// intoExisting.
Insert( new LegacyGroup( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocPaperPars, new System.Guid( "71EF9003-2732-4AB3-9EAA-835413D48078" ), SelroLia.DOCs.Common.SystemParameterGroups.OfficeDocuments, 0, SourceImport.intoExisting ) );
// DocSignatures is passed twice with intoExisting. Together with the group before it, it is one of
// only two intoExisting groups in this tail.
Insert( new LegacyGroup( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocSignatures, SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocSignatures, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.intoExisting ) );
Insert( new LegacyGroup( new System.Guid( "ADB3FF78-53E3-4679-8E6B-6E02412524FD" ), new System.Guid( "ADB3FF78-53E3-4679-8E6B-6E02412524FD" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "4E933B00-40CB-48FB-A523-A5C41B5A916C" ), new System.Guid( "4E933B00-40CB-48FB-A523-A5C41B5A916C" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "A002D3D8-83D1-4020-92CA-06D4C21B8DF7" ), new System.Guid( "A002D3D8-83D1-4020-92CA-06D4C21B8DF7" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "6CE910D4-463A-42A6-A565-25D97A6EDE1B" ), new System.Guid( "6CE910D4-463A-42A6-A565-25D97A6EDE1B" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "B7FDAB91-830E-44A3-BC08-790FD2D548AD" ), new System.Guid( "B7FDAB91-830E-44A3-BC08-790FD2D548AD" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "23AEB3A6-10F3-4DE9-902E-002B99F095C2" ), new System.Guid( "23AEB3A6-10F3-4DE9-902E-002B99F095C2" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED" ), new System.Guid( "022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "F33C27B9-9D08-4B66-A090-CEF9C0F8248C" ), new System.Guid( "F33C27B9-9D08-4B66-A090-CEF9C0F8248C" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "D3438B2C-0B4A-4641-A02A-65A3C89B21A2" ), new System.Guid( "D3438B2C-0B4A-4641-A02A-65A3C89B21A2" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "D2D1C36F-2401-4FC1-B87A-C8AD14A21465" ), new System.Guid( "D2D1C36F-2401-4FC1-B87A-C8AD14A21465" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541" ), new System.Guid( "B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774" ), new System.Guid( "D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "AE6F60F2-F527-42F2-91B6-B446379D95CD" ), new System.Guid( "AE6F60F2-F527-42F2-91B6-B446379D95CD" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "FCCD066B-3BEF-4752-AECF-EBC36CC03ED2" ), new System.Guid( "FCCD066B-3BEF-4752-AECF-EBC36CC03ED2" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "1A4B2E83-7081-4863-BBC8-2D090CCBA1FA" ), new System.Guid( "1A4B2E83-7081-4863-BBC8-2D090CCBA1FA" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
// GetDocLog is a named constant among literal GUIDs. It is handled the same way as its neighbours:
// passed twice, with Materials, 0 and skipAndHide.
Insert( new LegacyGroup( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.GetDocLog, SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.GetDocLog, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "DC050A0C-D87F-418A-A77C-9C0788D1F846" ), new System.Guid( "DC050A0C-D87F-418A-A77C-9C0788D1F846" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "EA82CB9D-BC78-464C-A8FF-D07A49D10E45" ), new System.Guid( "EA82CB9D-BC78-464C-A8FF-D07A49D10E45" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "26D9870B-B5D6-4E12-B27F-344EE5E81A92" ), new System.Guid( "26D9870B-B5D6-4E12-B27F-344EE5E81A92" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "B7FFD283-1A98-4060-90BE-43DE6580C3D8" ), new System.Guid( "B7FFD283-1A98-4060-90BE-43DE6580C3D8" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "00F3709A-DCBA-4168-8241-E5CF44FE0576" ), new System.Guid( "00F3709A-DCBA-4168-8241-E5CF44FE0576" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "1E3357ED-DFCB-4700-9708-948B6726A03D" ), new System.Guid( "1E3357ED-DFCB-4700-9708-948B6726A03D" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "A03AB411-3577-4C46-AE62-3C082E944047" ), new System.Guid( "A03AB411-3577-4C46-AE62-3C082E944047" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "C9E74923-837E-420A-BA86-C4F2E828FCD8" ), new System.Guid( "C9E74923-837E-420A-BA86-C4F2E828FCD8" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
Insert( new LegacyGroup( new System.Guid( "87469AEE-F0B1-4C40-A9B9-22DC676B7482" ), new System.Guid( "87469AEE-F0B1-4C40-A9B9-22DC676B7482" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
// MessageInfo, another named constant, is registered the same way as the literal GUIDs around it,
// with skipAndHide.
Insert( new LegacyGroup( SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.MessageInfo, SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.MessageInfo, SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );
// This is the last group of the tail. After it, the method returns with nothing further to do,
// since all its work has been done through the preceding Insert calls.
Insert( new LegacyGroup( new System.Guid( "65897E1D-CFF8-48E5-9C64-0F4E9F580736" ), new System.Guid( "65897E1D-CFF8-48E5-9C64-0F4E9F580736" ), SelroLia.DOCs.Common.SystemParameterGroups.Materials, 0, SourceImport.skipAndHide ) );

		}
		
	}
	
}
