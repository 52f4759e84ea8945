/*
 * Seeds the default legacy records for the Nomenclature parameter group from hard-coded Guid
 * tables. CreateDefaults makes one pass: it inserts a group record through the inherited Insert
 * and keeps the LegacyGroup that comes back. It then passes that group's PK to each parameter
 * record placed under it through legacyParameters. Object classes go through legacyClasses and
 * take no group PK. Group inserts always run, while each parameter block runs only when
 * legacyParameters.Created is true and the class block only when legacyClasses.Created is true.
 * Every record, whether group, parameter or class, carries a SourceImport mode chosen per entry.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Declares no fields of its own. All state it touches (legacyParameters, legacyClasses and the
	/// groups reached through Insert) comes from LegacyGroups, and its whole job is filling those
	/// with the Nomenclature defaults.
	/// </summary>
	class LD_Nomenclature : LegacyGroups
	{
		/// <summary>
		/// Passes the DatabaseGateway straight to the LegacyGroups constructor. The body is empty,
		/// so any setup on construction happens in the base.
		/// </summary>
		public LD_Nomenclature(DatabaseGateway database)
			: base(database) { }

		/// <summary>
		/// Same as the other constructor, but forwards a DatabaseSession. The two constructors
		/// differ only in the type handed to the base.
		/// </summary>
		public LD_Nomenclature(DatabaseSession DestinationDatabaseSession)
			: base(DestinationDatabaseSession) { }

		/// <summary>
		/// Runs top to bottom in a fixed order: the Documents-keyed group and its parameters, then
		/// the DocMainParams-keyed group and its parameters, then the object classes, then the
		/// remaining groups. Among those remaining groups, three (DocDML, ArrayConstantsParams,
		/// ArrayCommonParams) get parameter blocks and the rest get none. Each group that owns
		/// parameters is inserted before them, because its PK is read from the object Insert
		/// returns.
		/// </summary>
		public override void CreateDefaults()
		{
		#region Параметры Nomenclature
			// Group arguments are two leading Guids, the Nomenclature group, the integer 0 (passed
			// by every group in this method) and a SourceImport mode. Here the second Guid is
			// Nomenclature rather than a repeat of the first, unlike most groups below. The result
			// is kept as DocMainParams because every row of the next block passes
			// DocMainParams.PK.
			LegacyGroup DocMainParams = Insert(new LegacyGroup(SystemParameterGroups.Documents, SystemParameterGroups.Nomenclature, SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting));
			// Parameter rows are written only when legacyParameters reports Created. If it does
			// not, the group above is still inserted but gets no parameters. The same flag guards
			// each later parameter block.
			if (legacyParameters.Created)
			{
				// Each legacyParameters.Insert takes the owning group's first Guid (Documents
				// here, matching the group above), a first and a second parameter Guid, a group
				// Guid (Nomenclature in the first two blocks), the owning group's PK, the
				// SourceImport mode, two integers and, on some rows, a trailing true. In this
				// block the two parameter Guids are equal on every row except two.
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("09C5FBDD-0B6D-4991-91B2-8677067F4E82"), new Guid("09C5FBDD-0B6D-4991-91B2-8677067F4E82"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.intoExisting, 0, 0);
				// The only row in the file marked SourceImport.auto. The rows on either side of it
				// use intoExisting.
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("DB93BFBB-5864-45C6-9357-EFDA2B840F58"), new Guid("DB93BFBB-5864-45C6-9357-EFDA2B840F58"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("B53FAB61-FB5E-4C5E-B3B2-A714A26A137B"), new Guid("B53FAB61-FB5E-4C5E-B3B2-A714A26A137B"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.intoExisting, 0, 0);
				// Every row from here through the one before the last in this block is
				// skipAndHide, with both integers 0.
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC"), new Guid("4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("F50C8F68-2E3B-453C-BE84-0C50BCD06AEE"), new Guid("F50C8F68-2E3B-453C-BE84-0C50BCD06AEE"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				// One of the two rows in this block whose parameter Guids differ. It still uses
				// skipAndHide and has no trailing true, so a differing pair does not by itself
				// bring the extra argument.
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("B0D5239A-F5D8-4305-B711-7171A1441276"), new Guid("DAB2C5D2-2063-4018-BA88-ABE038F52557"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("346D6CD0-08BF-4CBA-A784-779BC29D54DE"), new Guid("346D6CD0-08BF-4CBA-A784-779BC29D54DE"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("93DECBE0-B1C8-4C44-9DB4-C47DED709262"), new Guid("93DECBE0-B1C8-4C44-9DB4-C47DED709262"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("23C432CE-6381-44B6-97CB-6D4A451F3406"), new Guid("23C432CE-6381-44B6-97CB-6D4A451F3406"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("E12CB09C-FE19-4692-8899-876FF307563D"), new Guid("E12CB09C-FE19-4692-8899-876FF307563D"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("207EB562-30FC-49BE-BF54-B61CB5B2D12D"), new Guid("207EB562-30FC-49BE-BF54-B61CB5B2D12D"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("E1935518-C7EA-40C1-BFB9-97B9CC6362D9"), new Guid("E1935518-C7EA-40C1-BFB9-97B9CC6362D9"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("4465C8D9-614C-4655-BC91-C54611AEDFE1"), new Guid("4465C8D9-614C-4655-BC91-C54611AEDFE1"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("F15BA135-E62E-421E-BA8E-E8CBA5E02268"), new Guid("F15BA135-E62E-421E-BA8E-E8CBA5E02268"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("E441825F-71D7-4FC8-AC2F-B31297CC706C"), new Guid("E441825F-71D7-4FC8-AC2F-B31297CC706C"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("84EC78D9-87D2-4012-A251-2D1A8EF42945"), new Guid("84EC78D9-87D2-4012-A251-2D1A8EF42945"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2"), new Guid("7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("04E85CA1-66B3-42D5-BD0B-E9A213BE525B"), new Guid("04E85CA1-66B3-42D5-BD0B-E9A213BE525B"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("8EFF44C2-447D-49AB-A3F4-946D24B855AA"), new Guid("8EFF44C2-447D-49AB-A3F4-946D24B855AA"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("1FEA4106-25B6-4290-8C32-C5F1CD8C375A"), new Guid("1FEA4106-25B6-4290-8C32-C5F1CD8C375A"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("823C3A69-D4EF-49FB-AC03-F34FB0C11D63"), new Guid("823C3A69-D4EF-49FB-AC03-F34FB0C11D63"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("4FB2A305-D3BB-4659-BE59-4B1E6F15873A"), new Guid("4FB2A305-D3BB-4659-BE59-4B1E6F15873A"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("AFD09046-4F0E-4AE8-A413-64622982CA00"), new Guid("AFD09046-4F0E-4AE8-A413-64622982CA00"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("A9A09027-7EBF-4260-A98B-CA25FCFBB0D7"), new Guid("A9A09027-7EBF-4260-A98B-CA25FCFBB0D7"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("1E593E5F-0502-42BF-B522-B97D60242013"), new Guid("1E593E5F-0502-42BF-B522-B97D60242013"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("F13D28DE-210C-469F-9E65-10DF3CF044A9"), new Guid("F13D28DE-210C-469F-9E65-10DF3CF044A9"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("9D86DE9D-EE00-470A-926C-41010C09638F"), new Guid("9D86DE9D-EE00-470A-926C-41010C09638F"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("2DD2EFE9-0318-44C8-AC56-B00E8B14E035"), new Guid("2DD2EFE9-0318-44C8-AC56-B00E8B14E035"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.skipAndHide, 0, 0);
				// Closing row of the Documents block. It is the only one here with differing
				// Guids, first integer 1 and the trailing true together. Across the file, the
				// trailing true appears only on rows whose two parameter Guids differ, though not
				// every such row carries it.
				legacyParameters.Insert(SystemParameterGroups.Documents, new Guid("89C72DC2-5343-403D-A918-754B20AE2DF0"), new Guid("3F5FC6C8-D1BF-4C3D-B7FF-F3E636603818"), SystemParameterGroups.Nomenclature, DocMainParams.PK, SourceImport.intoExisting, 1, 0, true);
			}

			// Group keyed by OldGroupsGuid.DocMainParams in both leading Guids. Its returned
			// object is held in DocOfficeParams, and the rows below pass DocOfficeParams.PK while
			// also naming OldGroupsGuid.DocMainParams as their first argument.
			LegacyGroup DocOfficeParams = Insert(new LegacyGroup(OldGroupsGuid.DocMainParams, OldGroupsGuid.DocMainParams, SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting));
			// Same Created guard as the first block. When it is false, the group above exists
			// without any of the rows below.
			if (legacyParameters.Created)
			{
				// The first ten rows of this block pair two different Guids and set the first
				// integer to 1. The rest repeat one Guid twice and set it to 0. No row in this
				// block carries the trailing true.
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("2C30F1FA-7933-42A2-BA10-E0547080C144"), new Guid("45E0D244-55F3-4091-869C-FCF0BB643765"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("FF5BBC2C-E6AB-4A96-A3BA-E0BC2B2D1004"), new Guid("AE35E329-15B4-4281-AD2B-0E8659AD2BFB"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("36B22E67-58A6-460F-A89F-F125759BF6A6"), new Guid("9AF27F28-70CF-4CA3-942F-8A9859F48987"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("AACA846E-EDF2-41D7-B753-DE804DB86682"), new Guid("31595A21-C0D2-4A94-9459-243F57196C40"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("C4AC92FE-9376-40E0-995A-4DB757DC93F3"), new Guid("AA7CBD6B-5CD1-45D6-BD84-9B86718EB759"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("57237DFC-D192-4E2F-8E09-F8C1CDBECB93"), new Guid("C2FD9563-B002-4463-A466-EF5BCA9E0C48"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				// This row and the next share the first parameter Guid DD88DC39… but pass
				// different second Guids. That one first Guid is therefore inserted twice under
				// the same group.
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("DD88DC39-9B23-4025-85A7-8B841D8F2965"), new Guid("E7EA4451-16B0-4DCA-9B09-D96963E1C1E4"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("DD88DC39-9B23-4025-85A7-8B841D8F2965"), new Guid("3BADFA37-4910-4519-B4B1-C872071A0D16"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("CA24025C-5537-4038-A474-96F2337C7D6C"), new Guid("AA759006-AC81-451A-8E1E-57D370D32BC8"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("0107ED7F-7089-4298-9CA4-AA47B7916D25"), new Guid("765C9466-034E-45E7-9AE1-42B206D4884E"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 1, 0);
				// From here to the end of the block both Guids repeat and the first integer is 0.
				// The opening rows of this stretch use intoExisting.
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("CE10C6E3-01AC-48F6-977F-39D4F562C524"), new Guid("CE10C6E3-01AC-48F6-977F-39D4F562C524"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("8DEF9DF7-C238-4031-81CF-E79FDBC87CFC"), new Guid("8DEF9DF7-C238-4031-81CF-E79FDBC87CFC"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9"), new Guid("B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48"), new Guid("3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 0, 0);
				// skipAndHide starts here. AF75AC6C… below is the only intoExisting row after this
				// point in the block.
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("696218F5-0686-4B7E-80E6-2BAF3C0BAE8A"), new Guid("696218F5-0686-4B7E-80E6-2BAF3C0BAE8A"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("1421AE4C-BA66-4620-8EC7-225194D49EDF"), new Guid("1421AE4C-BA66-4620-8EC7-225194D49EDF"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("BF92FB0D-8489-49A4-B18C-31222FE6C4CF"), new Guid("BF92FB0D-8489-49A4-B18C-31222FE6C4CF"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("AF75AC6C-21B0-4ABC-9A17-1943997472CE"), new Guid("AF75AC6C-21B0-4ABC-9A17-1943997472CE"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("D298FB8C-2442-436E-946D-8B298AB22AAB"), new Guid("D298FB8C-2442-436E-946D-8B298AB22AAB"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("AFEA49A1-29A8-4935-9715-C5DFD6AF2654"), new Guid("AFEA49A1-29A8-4935-9715-C5DFD6AF2654"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("640DE927-E7A0-461D-9B56-A348E012C9E5"), new Guid("640DE927-E7A0-461D-9B56-A348E012C9E5"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("1445CE57-A60A-475C-9566-FB5CE54DB433"), new Guid("1445CE57-A60A-475C-9566-FB5CE54DB433"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("2FF6D95A-B457-484A-808D-A7C1191A83D5"), new Guid("2FF6D95A-B457-484A-808D-A7C1191A83D5"), SystemParameterGroups.Nomenclature, DocOfficeParams.PK, SourceImport.skipAndHide, 0, 0);
			}
		#endregion

		#region Классы объектов
			// Class rows depend on legacyClasses.Created, a flag separate from the
			// legacyParameters one. Either table can receive its rows while the other does not.
			if (legacyClasses.Created)
			{
				// Local Guid reused as the second Guid of four class rows below, those whose last
				// integers are 100, 200, 10 and 202.
				Guid DocBase = new Guid("89C8D633-B936-426D-AC09-1E2C9D438CB3");
				// legacyClasses.Insert takes the group Guid (Documents on every class row), a
				// first and a second class Guid, Nomenclature, the SourceImport mode and one
				// integer. Unlike parameter rows, it receives no group PK. The second Guid
				// 08309A17… recurs two rows down, so several first Guids can share one second
				// Guid.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("4876D7AC-8EAE-45F5-9136-2BA0613755C7"), new Guid("08309A17-4BEE-47A5-B3C7-57A1850D55EA"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 1);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("2D468413-E121-4537-B135-E1CFDFA41968"), new Guid("E886CF7E-03B9-4CBB-9C4A-BDE510AAE0BB"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 2);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("2C821A27-9A21-4F2E-8B6A-C7364720F169"), new Guid("08309A17-4BEE-47A5-B3C7-57A1850D55EA"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 3);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("F2F52E0C-546D-4B02-BFDA-9F39D1EA8C3B"), new Guid("90E1F6AF-8C63-4CD5-BF4B-21C3F7A824EA"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 10);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("9B51F766-E10D-4F5A-9CD0-7A9C3FAEF79E"), new Guid("E886CF7E-03B9-4CBB-9C4A-BDE510AAE0BB"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 10);
				// new Guid parses hex case-insensitively, so the lowercase literals here and
				// further down yield the same values as uppercase ones would.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("B6A76B16-C8F6-4879-879E-15176B339E58"), new Guid("f7f45e16-ceba-4d26-a9af-f099a2e2fca6"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 12);
				// First appearance of SourceImport.skip. In this file it is used only on class
				// rows (five of them), never on parameters or groups.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("23E704B7-0838-428B-BEC4-DC47B0F4D9AA"), new Guid("F4EA6212-4DCD-47D2-BB34-277497CE25D1"), SystemParameterGroups.Nomenclature, SourceImport.skip, 58);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("F42B5D73-FB55-409D-8F83-8BFCCE2C2703"), new Guid("AB17C213-3AE1-4D82-931E-34EB9BABC178"), SystemParameterGroups.Nomenclature, SourceImport.skip, 59);
				// The last integers mostly climb (1, 2, 3, 10, 10, 12, 58, 59, 100 and on), but
				// they are neither unique nor strictly ordered. The value 10 occurs on four rows,
				// including the DocBase row right after 200 and the skip row right after 605.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("011B761B-20F6-4E2B-946C-6127ABCC3CB8"), DocBase, SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 100);
				// 1CEE5551… and 00542618… alternate as second Guids across the rows with last
				// integers 101 to 105. Each is shared by two rows, while 3ac93dc0… between them
				// appears once.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("ABCCB813-A4C2-4742-93F5-40E811624744"), new Guid("1CEE5551-3A68-45DE-9F33-2B4AFDBF4A5C"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 101);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("47797731-8561-4D3B-AA35-D5DAC64D41B3"), new Guid("00542618-0248-435b-b308-928cb7131655"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 102);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("CE299EB0-4382-4D76-BBC5-386E45961356"), new Guid("3ac93dc0-8551-43a9-8f20-202d0967a340"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 103);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("D8F204B5-EE69-416E-A413-A283DCADF22C"), new Guid("1CEE5551-3A68-45DE-9F33-2B4AFDBF4A5C"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 104);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("5CF67504-3BDB-4A7C-96CD-F9D9C18E35B8"), new Guid("00542618-0248-435b-b308-928cb7131655"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 105);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("3E2D685E-20AC-4DAD-B9E1-9828834B98E9"), DocBase, SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 200);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("EE8A6BF0-43A3-4B8C-B5ED-D31D7D44E81F"), DocBase, SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 10);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("076C69FB-CFBA-45D9-BCE5-A1BEC538AA6B"), DocBase, SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 202);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("74FFCAB3-E309-488A-B49A-6EA935F20244"), new Guid("7FA98498-C39C-44FC-BCAA-699B387F7F46"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 203);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("179AE52D-CC5A-4BED-81A5-4DD702300C1A"), new Guid("7061D48B-3550-40F2-9AFD-D2729CDA476A"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 204);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("5C5E4BE5-0372-4950-B7B1-A675D230BD6F"), new Guid("62FE5C3F-AA31-4624-9820-7E58B8A21B74"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 205);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("86891F8C-77CF-4D18-9014-9CC99C6A4828"), new Guid("F50DF957-B532-480F-8777-F5CB00D541B5"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 206);
				// The rows with last integers 300 through 500 each have their own second Guid, and
				// all are intoExisting.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("34E6396C-233A-4C3F-BB97-8175096C189E"), new Guid("A84D7E28-E49A-4AC4-86A0-DAF9A7201CB8"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 300);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("37CE1354-6958-4CCE-B51A-AF40493CEA31"), new Guid("53DAFF6B-0035-4AA5-B69C-38770203BBE5"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 301);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("66D009CE-681D-41C5-B176-DAA1A125B925"), new Guid("F46383C2-F0CE-4B4C-9F0D-EC0F2132FC5C"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 400);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("B002FC4C-021F-4D8A-A70C-F95D5458E681"), new Guid("4108CFC2-0A97-46D2-8595-1AEDED503585"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 401);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("A2C6047D-B966-43F3-B3BA-C360299E81B2"), new Guid("A8C08ABC-9F8E-4401-AEEE-6E180E802F12"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 402);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("117975F2-07CB-4F51-A193-2E8F81651BC7"), new Guid("9D65C69E-5A53-46DF-B63A-BDCF8DEC5795"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 403);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("32E80EEF-72D7-4A4E-BB4D-FDAE9B833C52"), new Guid("9D23CBAF-C4E9-480B-B0DD-E047C77C7B4E"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 500);
				// Three skipAndHide rows (601, 602, 603) share the second Guid EEC81485…. The 605
				// row after them is intoExisting with a second Guid of its own.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("8AB5DED7-0499-46F5-B8EA-2E3160C8B291"), new Guid("EEC81485-314E-424B-B4F4-647FFA7F4B8E"), SystemParameterGroups.Nomenclature, SourceImport.skipAndHide, 601);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("0352F37F-D9FD-4CD2-9F55-00E5D8DC8064"), new Guid("EEC81485-314E-424B-B4F4-647FFA7F4B8E"), SystemParameterGroups.Nomenclature, SourceImport.skipAndHide, 602);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("16AC080B-E75E-480D-9597-82661201270F"), new Guid("EEC81485-314E-424B-B4F4-647FFA7F4B8E"), SystemParameterGroups.Nomenclature, SourceImport.skipAndHide, 603);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("568BFED2-386B-48A6-815C-C2C064547232"), new Guid("87078AF0-D5A1-433A-AFBA-0AAEAB7271B5"), SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 605);
				// Three skip rows, with last integers 10, 1001 and 1002, share the second Guid
				// F283ADD7…. The 10 here repeats a value already used above.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("27E14295-6FB3-4B1C-90FD-FDB95C95FD89"), new Guid("F283ADD7-5E07-4F61-B787-C7FABAE6B2D6"), SystemParameterGroups.Nomenclature, SourceImport.skip, 10);
				// The class rows whose two Guids are equal (700, 900 and 10000) are all
				// skipAndHide. The skipAndHide rows 601 to 603 instead have differing Guids.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("AD56F317-ED34-4056-BEC3-8A078AD8A6A4"), new Guid("AD56F317-ED34-4056-BEC3-8A078AD8A6A4"), SystemParameterGroups.Nomenclature, SourceImport.skipAndHide, 700);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("DD1B82D7-7454-4520-B2D2-A44E2A733A8A"), new Guid("DD1B82D7-7454-4520-B2D2-A44E2A733A8A"), SystemParameterGroups.Nomenclature, SourceImport.skipAndHide, 900);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("DDD9272C-A1DD-4FD5-A6F9-F5E8550876B0"), new Guid("F283ADD7-5E07-4F61-B787-C7FABAE6B2D6"), SystemParameterGroups.Nomenclature, SourceImport.skip, 1001);
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("4B013038-D015-42D8-8841-62108DCE22FB"), new Guid("F283ADD7-5E07-4F61-B787-C7FABAE6B2D6"), SystemParameterGroups.Nomenclature, SourceImport.skip, 1002);
				// Last class row and the largest last integer in the table, 10000.
				legacyClasses.Insert(SystemParameterGroups.Documents, new Guid("1276A3A2-3E1A-4998-AEE8-2C15D706A117"), new Guid("1276A3A2-3E1A-4998-AEE8-2C15D706A117"), SystemParameterGroups.Nomenclature, SourceImport.skipAndHide, 10000);
			}
		#endregion

			// Group for OldGroupsGuid.DocOfficeParams, set to skipAndHide. Its returned object is
			// discarded since no parameters are registered under it. It sits outside any Created
			// check, so it is inserted whatever the flags say.
			Insert(new LegacyGroup(OldGroupsGuid.DocOfficeParams, OldGroupsGuid.DocOfficeParams, SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));

			// DocDML group keyed by a literal Guid rather than an OldGroupsGuid or
			// SystemParameterGroups member. The same literal is repeated in the group's two
			// leading arguments and in the first and fourth argument of each row below, so those
			// rows name this group by value as well as through DocDML.PK.
			LegacyGroup DocDML = Insert(new LegacyGroup(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting));
			if (legacyParameters.Created)
			{
				// Unlike the first two blocks, the fourth argument here is this group's own Guid,
				// not SystemParameterGroups.Nomenclature, even though the group itself was built
				// with Nomenclature. The first four rows repeat one Guid, with both integers 0.
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("80789D62-CF6F-404B-AAF1-BA259A55474A"), new Guid("80789D62-CF6F-404B-AAF1-BA259A55474A"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("18C4CCBB-CA47-46E4-85AB-6F477BA9E954"), new Guid("18C4CCBB-CA47-46E4-85AB-6F477BA9E954"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("90B13008-8B8E-461D-9B95-B18205E02586"), new Guid("90B13008-8B8E-461D-9B95-B18205E02586"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("47E7F7E9-20A3-44FC-8AD3-2FC000534C92"), new Guid("47E7F7E9-20A3-44FC-8AD3-2FC000534C92"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0);
				// The last three rows pair differing Guids and each add the trailing true. All
				// seven rows of this block are intoExisting.
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("B071F09D-61BB-4838-85E7-29A358930812"), new Guid("CE785C4A-64DF-4E37-9BD8-731BF9D92E0B"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0, true);
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("434D8FCC-0305-413C-900D-978122C3C765"), new Guid("E9F83D59-6E92-4250-8C1C-E7F0A3E18D60"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0, true);
				legacyParameters.Insert(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("EB491E51-4400-44F7-BE01-474E6F73E876"), new Guid("68DFC7D9-8B8F-42F4-A89A-53F08BBFA74D"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), DocDML.PK, SourceImport.intoExisting, 0, 0, true);
			}

			// ArrayConstantsParams group, built like DocDML. Its literal Guid is repeated in the
			// group and as the first and fourth argument of every row in the block below.
			LegacyGroup ArrayConstantsParams = Insert(new LegacyGroup(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting));
			if (legacyParameters.Created)
			{
				// The only row built as an explicit LegacyParameters.LegacyParameter and passed to
				// InsertOrUpdate instead of Insert. It is also the only use of
				// SourceImport.convertToList. Its eight constructor arguments follow the same
				// order as the first eight Insert arguments, and no trailing true is given.
				legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("DC41ACEE-4941-4B0D-9716-454BF887529A"), new Guid("7e2425f7-15ea-4921-be03-b60db93fbe28"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.convertToList, 0, 0));
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("4F18ABBE-A407-46AA-968F-ED5B3726FC2A"), new Guid("C78C83B3-40E0-47CF-B426-AA52F5BD4BF8"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0, true);
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("F2B636DC-627A-43A1-A7B9-D401548FAF20"), new Guid("1367DDA9-7850-4C15-B123-636AB692034C"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0, true);
				// Differing Guids but no trailing true, unlike the rows around it. True only ever
				// comes with differing Guids, but differing Guids do not always come with true.
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("DE7F484C-9D3D-426C-BB66-F3B23382416B"), new Guid("AB34EF56-6C68-4E23-A532-DEAD399B2F2E"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0);
				// The one skipAndHide row of this block. Its Guid is repeated and it has no
				// trailing true.
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("E6C9AD76-25BB-4ED7-99A5-F0621D8236A3"), new Guid("E6C9AD76-25BB-4ED7-99A5-F0621D8236A3"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("58C00440-6D3C-42B3-A9AC-E0B1D8BF3A15"), new Guid("A3D509DE-A28F-4719-936B-FB2DA0CA72CE"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0, true);
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("4B59CBC4-D4B8-4081-8870-41738BD3481E"), new Guid("205B60D4-747A-4B7E-8B90-B743692A9D5A"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0, true);
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("DA288BF7-C9B8-4462-8A74-CBD41E935F10"), new Guid("D3BBA5E3-FD6F-4706-BB14-8C3EB8F2FD8B"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0, true);
				legacyParameters.Insert(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("ECAD18DA-F9FC-480D-BC3C-8E3A08294560"), new Guid("0FD87EEB-A305-44BB-AF51-7F7EFDD9DDD2"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), ArrayConstantsParams.PK, SourceImport.intoExisting, 0, 0, true);
			}

			// ArrayCommonParams group, again keyed by a literal Guid that the rows below repeat as
			// their first and fourth argument.
			LegacyGroup ArrayCommonParams = Insert(new LegacyGroup(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting));
			if (legacyParameters.Created)
			{
				// Four of the five rows in this block are skipAndHide with a repeated Guid. The
				// exception, two rows down, is intoExisting, has differing Guids and sets the
				// first integer to 1.
				legacyParameters.Insert(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("9033B991-B038-41F0-8558-A14002B7B4CC"), new Guid("9033B991-B038-41F0-8558-A14002B7B4CC"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), ArrayCommonParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("4AC5667F-89F0-41D8-87D8-2856BBE7785D"), new Guid("4AC5667F-89F0-41D8-87D8-2856BBE7785D"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), ArrayCommonParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("9ACAF4D7-9C68-4E52-816E-5D17050AAC03"), new Guid("9ACAF4D7-9C68-4E52-816E-5D17050AAC03"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), ArrayCommonParams.PK, SourceImport.skipAndHide, 0, 0);
				legacyParameters.Insert(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("E04EFE17-30A4-4E5E-8ED3-B569AA1118E6"), new Guid("07E8794B-37FC-4B9A-8072-DA8BDBCB62C0"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), ArrayCommonParams.PK, SourceImport.intoExisting, 1, 0);
				legacyParameters.Insert(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("AFC1D4B4-CB58-4354-B28E-C4020B032F05"), new Guid("AFC1D4B4-CB58-4354-B28E-C4020B032F05"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), ArrayCommonParams.PK, SourceImport.skipAndHide, 0, 0);
			}

		#region Прочие схемы
			// The remaining groups get no parameter rows, and their returned objects are not kept.
			// Like every group insert in this method, they run regardless of the Created flags.
			// Most repeat one literal Guid in both leading arguments and use skipAndHide.
			Insert(new LegacyGroup(new Guid("87D48913-C311-4758-9E8C-355E706594DD"), new Guid("87D48913-C311-4758-9E8C-355E706594DD"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			// OldGroupsGuid.DocVariant is the only group in this run whose second Guid differs
			// from its first; it passes SystemParameterGroups.Documents instead.
			Insert(new LegacyGroup(OldGroupsGuid.DocVariant, SystemParameterGroups.Documents, SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87"), new Guid("A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("CE250408-D034-4E9F-8FCF-3797986A1970"), new Guid("CE250408-D034-4E9F-8FCF-3797986A1970"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			// DocPaperPars, DocSignatures, GetDocLog, DocVariant and MessageInfo are the
			// OldGroupsGuid members used in this run. Each except DocVariant repeats its Guid the
			// way the literal ones do.
			Insert(new LegacyGroup(OldGroupsGuid.DocPaperPars, OldGroupsGuid.DocPaperPars, SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			// OldGroupsGuid.DocSignatures is the only group in this run set to intoExisting; all
			// the others use skipAndHide.
			Insert(new LegacyGroup(OldGroupsGuid.DocSignatures, OldGroupsGuid.DocSignatures, SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting));
			Insert(new LegacyGroup(new Guid("ADB3FF78-53E3-4679-8E6B-6E02412524FD"), new Guid("ADB3FF78-53E3-4679-8E6B-6E02412524FD"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("4E933B00-40CB-48FB-A523-A5C41B5A916C"), new Guid("4E933B00-40CB-48FB-A523-A5C41B5A916C"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("A002D3D8-83D1-4020-92CA-06D4C21B8DF7"), new Guid("A002D3D8-83D1-4020-92CA-06D4C21B8DF7"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("6CE910D4-463A-42A6-A565-25D97A6EDE1B"), new Guid("6CE910D4-463A-42A6-A565-25D97A6EDE1B"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("B7FDAB91-830E-44A3-BC08-790FD2D548AD"), new Guid("B7FDAB91-830E-44A3-BC08-790FD2D548AD"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("23AEB3A6-10F3-4DE9-902E-002B99F095C2"), new Guid("23AEB3A6-10F3-4DE9-902E-002B99F095C2"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED"), new Guid("022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("F33C27B9-9D08-4B66-A090-CEF9C0F8248C"), new Guid("F33C27B9-9D08-4B66-A090-CEF9C0F8248C"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("D3438B2C-0B4A-4641-A02A-65A3C89B21A2"), new Guid("D3438B2C-0B4A-4641-A02A-65A3C89B21A2"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("D2D1C36F-2401-4FC1-B87A-C8AD14A21465"), new Guid("D2D1C36F-2401-4FC1-B87A-C8AD14A21465"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541"), new Guid("B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774"), new Guid("D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("AE6F60F2-F527-42F2-91B6-B446379D95CD"), new Guid("AE6F60F2-F527-42F2-91B6-B446379D95CD"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("FCCD066B-3BEF-4752-AECF-EBC36CC03ED2"), new Guid("FCCD066B-3BEF-4752-AECF-EBC36CC03ED2"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("1A4B2E83-7081-4863-BBC8-2D090CCBA1FA"), new Guid("1A4B2E83-7081-4863-BBC8-2D090CCBA1FA"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			// GetDocLog is handled exactly like the literal-Guid groups around it: same Guid
			// twice, Nomenclature, 0 and skipAndHide.
			Insert(new LegacyGroup(OldGroupsGuid.GetDocLog, OldGroupsGuid.GetDocLog, SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("DC050A0C-D87F-418A-A77C-9C0788D1F846"), new Guid("DC050A0C-D87F-418A-A77C-9C0788D1F846"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("EA82CB9D-BC78-464C-A8FF-D07A49D10E45"), new Guid("EA82CB9D-BC78-464C-A8FF-D07A49D10E45"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("26D9870B-B5D6-4E12-B27F-344EE5E81A92"), new Guid("26D9870B-B5D6-4E12-B27F-344EE5E81A92"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("B7FFD283-1A98-4060-90BE-43DE6580C3D8"), new Guid("B7FFD283-1A98-4060-90BE-43DE6580C3D8"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("00F3709A-DCBA-4168-8241-E5CF44FE0576"), new Guid("00F3709A-DCBA-4168-8241-E5CF44FE0576"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("1E3357ED-DFCB-4700-9708-948B6726A03D"), new Guid("1E3357ED-DFCB-4700-9708-948B6726A03D"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("A03AB411-3577-4C46-AE62-3C082E944047"), new Guid("A03AB411-3577-4C46-AE62-3C082E944047"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("C9E74923-837E-420A-BA86-C4F2E828FCD8"), new Guid("C9E74923-837E-420A-BA86-C4F2E828FCD8"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(new Guid("87469AEE-F0B1-4C40-A9B9-22DC676B7482"), new Guid("87469AEE-F0B1-4C40-A9B9-22DC676B7482"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			Insert(new LegacyGroup(OldGroupsGuid.MessageInfo, OldGroupsGuid.MessageInfo, SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
			// Final insert of CreateDefaults. The method returns nothing, so callers get no count
			// or status of what was written.
			Insert(new LegacyGroup(new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"), new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"), SystemParameterGroups.Nomenclature, 0, SourceImport.skipAndHide));
		#endregion
		}
	}
}
