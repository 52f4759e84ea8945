/*
 * Seeds a fixed tree of legacy groups for the Interests_CRM area and attaches parameter rows to
 * some of them, all keyed by hard-coded Guids. CreateDefaults first inserts a root group whose
 * three Guid slots all hold OldGroupsGuid.Interests_CRM. It then inserts ten more groups, each
 * carrying that same Guid in its third slot. For six of the eleven groups, the PK of the
 * LegacyGroup returned by Insert is passed into 79 legacyParameters.Insert rows in total, and one
 * legacyClasses row is added for the root. Parameter and class rows are written only while the
 * corresponding Created flag is true, while the groups themselves are inserted unconditionally.
 */
using System;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Only CreateDefaults is overridden here; all storage goes through the Insert method and the
	/// legacyParameters and legacyClasses members this class uses but does not declare.
	/// </summary>
	class Interests_CRM : LegacyGroups
	{
		/// <summary>
		/// Forwards a DatabaseGateway to the base constructor and adds nothing of its own, so all
		/// setup depends on LegacyGroups.
		/// </summary>
		public Interests_CRM(DatabaseGateway database) : base(database) { }
		/// <summary>
		/// Alternative entry that forwards a DatabaseSession to the base constructor instead of a
		/// gateway; the rest of the class behaves the same whichever overload built it.
		/// </summary>
		public Interests_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		/// <summary>
		/// Works in regions, one per group, each in the same order: insert the group, keep the
		/// returned LegacyGroup, then, if legacyParameters.Created is true, insert that group's
		/// parameter rows using its PK. Nothing here checks for rows that already exist, so what a
		/// repeated call does depends entirely on the Insert methods it calls.
		/// </summary>
		public override void CreateDefaults()
		{
			#region Родительская группа: Основные классы
			// The root group uses OldGroupsGuid.Interests_CRM in all three Guid slots, unlike
			// every later group, whose first two slots hold its own Guid and whose third holds
			// this root Guid. The returned object is kept because its PK is needed for the
			// parameter rows below.
			LegacyGroup Основные_классы = Insert(new LegacyGroup(OldGroupsGuid.Interests_CRM, OldGroupsGuid.Interests_CRM, OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			// Each region re-reads legacyParameters.Created instead of caching it once, so the
			// groups are inserted whether it is true or false, but their parameter rows are
			// skipped entirely when it is false.
			if (legacyParameters.Created)
			{
				//Вставка классов и справочников для Основные классы
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("417C06E2-2D06-4FB8-9500-AF72C548409E"), new Guid("417C06E2-2D06-4FB8-9500-AF72C548409E"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				// Every row in this region has the same shape: the group Guid in the first and
				// fourth slots, one parameter Guid repeated in the second and third slots, the
				// root's PK, SourceImport.auto and two zeros. A new row should copy that shape
				// exactly, with the parameter Guid typed identically in both slots.
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("C4CA311B-DA1E-4F89-97B3-7C2675530E0F"), new Guid("C4CA311B-DA1E-4F89-97B3-7C2675530E0F"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("D1316FCD-74CF-49C8-AE4F-BAB2BA1034E9"), new Guid("D1316FCD-74CF-49C8-AE4F-BAB2BA1034E9"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("150C689B-BD23-4E15-9237-6EDA48383334"), new Guid("150C689B-BD23-4E15-9237-6EDA48383334"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("4D4F4786-2EC6-4762-A664-45AA44934F7D"), new Guid("4D4F4786-2EC6-4762-A664-45AA44934F7D"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("3891A1F6-4961-4EF3-B25F-253A83D4EB58"), new Guid("3891A1F6-4961-4EF3-B25F-253A83D4EB58"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("79881867-DE45-4F93-A4BB-3A9F4D5B47E3"), new Guid("79881867-DE45-4F93-A4BB-3A9F4D5B47E3"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("90644D0A-21E7-4DC0-9DCD-F7A9C6ACE789"), new Guid("90644D0A-21E7-4DC0-9DCD-F7A9C6ACE789"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("69D9E9AD-74BA-44C6-85FB-CC1162526788"), new Guid("69D9E9AD-74BA-44C6-85FB-CC1162526788"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("7F73B061-D2D6-48D1-B94D-1D66EB5FDC9B"), new Guid("7F73B061-D2D6-48D1-B94D-1D66EB5FDC9B"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("CEBC712C-32B4-4A76-BBBF-53DB40FCD147"), new Guid("CEBC712C-32B4-4A76-BBBF-53DB40FCD147"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("35F4DBBA-3A40-4C7A-97C2-2802315FFAAD"), new Guid("35F4DBBA-3A40-4C7A-97C2-2802315FFAAD"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("645EE9AD-9343-452C-A926-E92C1C99CC49"), new Guid("645EE9AD-9343-452C-A926-E92C1C99CC49"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("05E8F5AE-218F-4081-99CE-E0321211DEA1"), new Guid("05E8F5AE-218F-4081-99CE-E0321211DEA1"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("6BD37126-E1E1-47DC-8FD2-C4232D71E249"), new Guid("6BD37126-E1E1-47DC-8FD2-C4232D71E249"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("5DDF4FEB-8351-436E-887F-84664769E9FF"), new Guid("5DDF4FEB-8351-436E-887F-84664769E9FF"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("181AC074-DE34-441E-BE31-E258895FE68D"), new Guid("181AC074-DE34-441E-BE31-E258895FE68D"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("CB8C5F4B-7F6E-4BD7-818D-AEB1EB9BBF4E"), new Guid("CB8C5F4B-7F6E-4BD7-818D-AEB1EB9BBF4E"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("E8BE4DC1-2105-4EAA-ACF6-C4A900C43BA8"), new Guid("E8BE4DC1-2105-4EAA-ACF6-C4A900C43BA8"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("DA20CE8C-07B2-4220-AB91-CECC95D80667"), new Guid("DA20CE8C-07B2-4220-AB91-CECC95D80667"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("A9C7BB3C-FCBF-4881-8367-ABB3D318545D"), new Guid("A9C7BB3C-FCBF-4881-8367-ABB3D318545D"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("826BC778-BD32-4945-A275-E296ECA9348B"), new Guid("826BC778-BD32-4945-A275-E296ECA9348B"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("8AEBC133-A62E-4609-91E9-BD5FE79E0AB5"), new Guid("8AEBC133-A62E-4609-91E9-BD5FE79E0AB5"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("CBE46D90-ED8E-446F-A874-586932CD69C4"), new Guid("CBE46D90-ED8E-446F-A874-586932CD69C4"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("4AFEBAB3-1C2A-4D32-BE31-B20C79F34AE7"), new Guid("4AFEBAB3-1C2A-4D32-BE31-B20C79F34AE7"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("C32EF13A-3828-4501-9C9B-403983035BC4"), new Guid("C32EF13A-3828-4501-9C9B-403983035BC4"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);
				// This is the twenty-seventh and last parameter row for the root group, making it
				// the largest set in the method ahead of the twenty rows of
				// Сервисный_внутренний_класс.
				legacyParameters.Insert(OldGroupsGuid.Interests_CRM, new Guid("372D52EB-BEEC-4181-98DD-A991AA2585C3"), new Guid("372D52EB-BEEC-4181-98DD-A991AA2585C3"), OldGroupsGuid.Interests_CRM, Основные_классы.PK, SourceImport.auto, 0, 0);

				//Вставка виртуальной секции справочников в Основные классы
				if (legacyClasses.Created)
				{
					// This is the only legacyClasses row the method writes. Because it sits inside
					// the legacyParameters.Created block, it is written only when both Created
					// flags are true. It carries the root Guid in three slots and a separate
					// literal Guid in the third, and unlike the parameter rows it takes no group
					// PK and only one trailing zero.
					legacyClasses.Insert(OldGroupsGuid.Interests_CRM, OldGroupsGuid.Interests_CRM, Guid.Parse("c6c8dddd-c6b1-44f0-ba1d-87b314d86805"), OldGroupsGuid.Interests_CRM, SourceImport.auto, 0);
				}
			}
			#endregion


			#region Родительская группа: Информация об интересах
			// This is the only child group whose own Guid comes from the OldGroupsGuid constants
			// rather than an inline literal. Its third slot is OldGroupsGuid.Interests_CRM,
			// matching every other child group.
			LegacyGroup Информация_об_интересах = Insert(new LegacyGroup(OldGroupsGuid.Information_Interest_CRM, OldGroupsGuid.Information_Interest_CRM, OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			// If Created is false, this group still exists but owns none of its nine parameter
			// rows, and no later region fills them in.
			if (legacyParameters.Created)
			{
				//Вставка классов и справочников для Информация об интересах
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("79A40C48-EE32-4FFB-90F0-BB871ADECDFF"), new Guid("79A40C48-EE32-4FFB-90F0-BB871ADECDFF"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				// The Information_Interest_CRM constant appears twice in every row here, in the
				// first and fourth slots. Any row added to this group should use the constant
				// rather than a copied literal so that all rows stay equal to the group's id.
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("283623CC-D591-484E-94AF-45828ABE8154"), new Guid("283623CC-D591-484E-94AF-45828ABE8154"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("55639631-795C-4A2B-B4DB-FCEA6244F409"), new Guid("55639631-795C-4A2B-B4DB-FCEA6244F409"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("F2824E7F-6D16-49E2-B320-E487AA03B3FB"), new Guid("F2824E7F-6D16-49E2-B320-E487AA03B3FB"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("699E3BA1-16D2-4760-8F7A-E8C622BCE413"), new Guid("699E3BA1-16D2-4760-8F7A-E8C622BCE413"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("2519F34B-944C-4A5A-867B-6750EC8D589C"), new Guid("2519F34B-944C-4A5A-867B-6750EC8D589C"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("04B72146-59BE-4EAF-8BB6-9E9449A1409A"), new Guid("04B72146-59BE-4EAF-8BB6-9E9449A1409A"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("7DEABEC9-853F-4AC4-BB5A-42BC14359F33"), new Guid("7DEABEC9-853F-4AC4-BB5A-42BC14359F33"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Information_Interest_CRM, new Guid("E7D07CCE-7DC7-4117-9AAC-93764A3C5D68"), new Guid("E7D07CCE-7DC7-4117-9AAC-93764A3C5D68"), OldGroupsGuid.Information_Interest_CRM, Информация_об_интересах.PK, SourceImport.auto, 0, 0);
			}
			#endregion


			#region Родительская группа: Обмен c SelroLia CAD
			// From here on, each group's Guid is an inline literal that is repeated in both id
			// slots and in two slots of each of its parameter rows. Changing this group's Guid
			// means editing every occurrence within the region so that they all still match.
			LegacyGroup Обмен_c_SelroLia_CAD = Insert(new LegacyGroup(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			// Ten parameter rows follow for this group, and this is the only region that mixes
			// SourceImport values.
			if (legacyParameters.Created)
			{
				//Вставка классов и справочников для Обмен c SelroLia CAD
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("61F58602-7364-4F7C-ACB4-A904D75AC9D2"), new Guid("61F58602-7364-4F7C-ACB4-A904D75AC9D2"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
				// The first four rows here use SourceImport.auto like the rest of the method, and
				// the order of the auto and skip rows is kept exactly as listed.
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("55F64194-B676-4093-84EB-503C65A24BD5"), new Guid("55F64194-B676-4093-84EB-503C65A24BD5"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("3899B41C-C471-4B7E-829C-6212BBEE1E7F"), new Guid("3899B41C-C471-4B7E-829C-6212BBEE1E7F"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("D1633B5F-7DA1-47A7-9E12-2F8ADDE58206"), new Guid("D1633B5F-7DA1-47A7-9E12-2F8ADDE58206"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
				// This row and the two after it pass SourceImport.skip where every other parameter
				// row in the method passes SourceImport.auto. These are the only three rows with
				// that value, so the rest of the method offers no precedent for how skip rows are
				// handled.
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("7B43CBB1-AD7C-4F86-B6AC-49F7766E8202"), new Guid("7B43CBB1-AD7C-4F86-B6AC-49F7766E8202"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.skip, 0, 0);
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("9D61CC2B-F078-4D5A-BE24-970CFB4EB72E"), new Guid("9D61CC2B-F078-4D5A-BE24-970CFB4EB72E"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.skip, 0, 0);
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("BA088942-40D8-492A-BD8D-D2B446A19CBC"), new Guid("BA088942-40D8-492A-BD8D-D2B446A19CBC"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.skip, 0, 0);
				// The SourceImport value returns to auto for the last three rows of this group, so
				// the skip setting does not carry forward to later rows in the region.
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("0BC25246-C92C-4487-AB45-FFBCF5CECE81"), new Guid("0BC25246-C92C-4487-AB45-FFBCF5CECE81"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("9BF81B9E-90EE-4373-813F-C8701D557634"), new Guid("9BF81B9E-90EE-4373-813F-C8701D557634"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), new Guid("178ACFB3-A78B-47A4-87E3-8F380CB3DC00"), new Guid("178ACFB3-A78B-47A4-87E3-8F380CB3DC00"), new Guid("1FEB6E2D-0840-443C-8325-F7D583C943A9"), Обмен_c_SelroLia_CAD.PK, SourceImport.auto, 0, 0);
			}
			#endregion


			#region Родительская группа: Участники КП и проектов
			// This is a child group with its own literal Guid. The PK of the returned LegacyGroup
			// ties each of the eleven rows below to it.
			LegacyGroup Участники_КП_и_проектов = Insert(new LegacyGroup(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			// The same Created guard as in the earlier regions applies here, so when it is false
			// this group is left with no parameter rows.
			if (legacyParameters.Created)
			{
				//Вставка классов и справочников для Участники КП и проектов
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("E3C08964-3B23-4AD1-BEE3-11A7985E43BA"), new Guid("E3C08964-3B23-4AD1-BEE3-11A7985E43BA"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				// All eleven rows in this region use SourceImport.auto and two zeros. Only the
				// Guid in the second and third slots varies from one row to the next.
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("7A4CC01A-F4B4-4792-9FB3-3DB964E6BE6C"), new Guid("7A4CC01A-F4B4-4792-9FB3-3DB964E6BE6C"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("56E94C8E-93D5-4D49-9455-085CE525D597"), new Guid("56E94C8E-93D5-4D49-9455-085CE525D597"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("AB39EF2D-FDCE-4C61-8157-A60E1FB66F26"), new Guid("AB39EF2D-FDCE-4C61-8157-A60E1FB66F26"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("93EEFAD5-1955-4117-8F4C-889D56C44287"), new Guid("93EEFAD5-1955-4117-8F4C-889D56C44287"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("12EFCD6A-353D-4368-835A-A38F059D2CC7"), new Guid("12EFCD6A-353D-4368-835A-A38F059D2CC7"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("02AA42C9-4F17-4E4C-AF37-4A4A352839E6"), new Guid("02AA42C9-4F17-4E4C-AF37-4A4A352839E6"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("EB8E1664-4601-4668-8702-794218F4F7B7"), new Guid("EB8E1664-4601-4668-8702-794218F4F7B7"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("4269B1D5-E5E8-4635-BCE8-E9127576AA31"), new Guid("4269B1D5-E5E8-4635-BCE8-E9127576AA31"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("A7344F99-36E8-42C8-B0EB-4FB5276FC02B"), new Guid("A7344F99-36E8-42C8-B0EB-4FB5276FC02B"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), new Guid("B0AC6EB1-52BB-4058-A4EA-8C1E40EB1DAD"), new Guid("B0AC6EB1-52BB-4058-A4EA-8C1E40EB1DAD"), new Guid("218EFF85-0543-4734-B15F-0607F21F6DCF"), Участники_КП_и_проектов.PK, SourceImport.auto, 0, 0);
			}
			#endregion


			#region Родительская группа: Сервисный внутренний класс
			// This child group carries twenty parameter rows, the second-largest set after the
			// root group.
			LegacyGroup Сервисный_внутренний_класс = Insert(new LegacyGroup(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			// This guard checks the same legacyParameters.Created flag as the earlier regions. If
			// it is false, none of the twenty rows below are written, but the group inserted above
			// remains.
			if (legacyParameters.Created)
			{
				//Вставка классов и справочников для Сервисный внутренний класс
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("3E72B6A4-8095-45EE-8C35-6B1C61E75E65"), new Guid("3E72B6A4-8095-45EE-8C35-6B1C61E75E65"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				// Each row repeats one parameter Guid in the second and third slots. A row whose
				// two copies differ would break the pattern that every other row in the method
				// follows.
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("6692207D-E203-46E5-B391-59A4ABDFE92F"), new Guid("6692207D-E203-46E5-B391-59A4ABDFE92F"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("58DD906A-4083-4746-A129-DE212D1093DA"), new Guid("58DD906A-4083-4746-A129-DE212D1093DA"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("7188B8D1-16CE-4508-90F3-0D7BB761EDAF"), new Guid("7188B8D1-16CE-4508-90F3-0D7BB761EDAF"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("64AA7926-2F91-4940-8CCD-A69728C09E02"), new Guid("64AA7926-2F91-4940-8CCD-A69728C09E02"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("271A2996-E6CA-4FF3-974F-4B464BE5913E"), new Guid("271A2996-E6CA-4FF3-974F-4B464BE5913E"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("1709AEBA-78E4-407C-A39B-8D708E008F0E"), new Guid("1709AEBA-78E4-407C-A39B-8D708E008F0E"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("3197F6D2-56C3-4341-88A5-E43ABE1D3989"), new Guid("3197F6D2-56C3-4341-88A5-E43ABE1D3989"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("6E684851-5FF7-4AAE-8D4F-D82AC8EFDC1F"), new Guid("6E684851-5FF7-4AAE-8D4F-D82AC8EFDC1F"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("CCB5B85E-4B51-4269-ADE6-FF8A193BCC72"), new Guid("CCB5B85E-4B51-4269-ADE6-FF8A193BCC72"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("E9A0DE4B-F880-48B2-B9F0-A72015EA5A80"), new Guid("E9A0DE4B-F880-48B2-B9F0-A72015EA5A80"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("2DF8B92D-599F-4D92-A03F-56E756FC25BE"), new Guid("2DF8B92D-599F-4D92-A03F-56E756FC25BE"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("9CF8B2FE-4A4B-48BA-B92E-D0DBEA14B13D"), new Guid("9CF8B2FE-4A4B-48BA-B92E-D0DBEA14B13D"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("C2EEF7CF-CBEB-45F3-A97F-5099C0B3FB31"), new Guid("C2EEF7CF-CBEB-45F3-A97F-5099C0B3FB31"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("41D6D49C-298C-4265-AACC-1E2C48CAEE00"), new Guid("41D6D49C-298C-4265-AACC-1E2C48CAEE00"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("31554031-6A87-485F-8849-75AE8622C767"), new Guid("31554031-6A87-485F-8849-75AE8622C767"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("28349322-92E6-4847-81D2-661E6E04ACA1"), new Guid("28349322-92E6-4847-81D2-661E6E04ACA1"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("B2BDA1E1-8203-4FE8-AA81-B489A60541D5"), new Guid("B2BDA1E1-8203-4FE8-AA81-B489A60541D5"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("F6F941A1-5066-4569-AA55-3CC1BB913057"), new Guid("F6F941A1-5066-4569-AA55-3CC1BB913057"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), new Guid("C7DD08F8-055F-4FCE-BB17-70375E6B5D54"), new Guid("C7DD08F8-055F-4FCE-BB17-70375E6B5D54"), new Guid("E272C295-E89F-4171-B3A3-AAF3F069E349"), Сервисный_внутренний_класс.PK, SourceImport.auto, 0, 0);
			}
			#endregion


			#region Родительская группа: Заявки
			// This group gets no parameter rows, so Insert's return value is discarded. Code that
			// later needs this group's PK would have to keep the result in a variable, as the
			// other regions do.
			Insert(new LegacyGroup(new Guid("2B4ED1CA-5B53-447C-AC18-AEB55B6356EC"), new Guid("2B4ED1CA-5B53-447C-AC18-AEB55B6356EC"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			#endregion


			#region Родительская группа: Бланки документов
			// Like the previous region, this inserts a bare group under the root Guid with no
			// parameters and no use of the returned PK.
			Insert(new LegacyGroup(new Guid("7DF47C63-98B1-4BEF-A1A4-78A463EC4CBC"), new Guid("7DF47C63-98B1-4BEF-A1A4-78A463EC4CBC"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			#endregion


			#region Родительская группа: Шаблоны писем
			// This is another group inserted with no parameter rows, carrying the root Guid in its
			// third slot and SourceImport.auto.
			Insert(new LegacyGroup(new Guid("F8D03150-D43C-4016-842B-A6B19C2AF3F6"), new Guid("F8D03150-D43C-4016-842B-A6B19C2AF3F6"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			#endregion


			#region Родительская группа: Шаблоны бланков
			// This is the fourth consecutive group inserted without parameters. Its insertion does
			// not depend on any Created flag.
			Insert(new LegacyGroup(new Guid("0B180D36-D114-4C0A-8FBD-74D853BE6290"), new Guid("0B180D36-D114-4C0A-8FBD-74D853BE6290"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			#endregion


			#region Родительская группа: Данные копилки
			// This group keeps the returned LegacyGroup because it has the smallest parameter set
			// in the method: two rows.
			LegacyGroup Данные_копилки = Insert(new LegacyGroup(new Guid("16B7C5AD-0986-4D0B-B7A0-93133BBD1216"), new Guid("16B7C5AD-0986-4D0B-B7A0-93133BBD1216"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			// When the Created flag is false, this region, like every other one, leaves its group
			// in place with no rows attached.
			if (legacyParameters.Created)
			{
				//Вставка классов и справочников для Данные копилки
				legacyParameters.Insert(new Guid("16B7C5AD-0986-4D0B-B7A0-93133BBD1216"), new Guid("1F5CBB78-F419-4324-BAB9-7C2A087B615E"), new Guid("1F5CBB78-F419-4324-BAB9-7C2A087B615E"), new Guid("16B7C5AD-0986-4D0B-B7A0-93133BBD1216"), Данные_копилки.PK, SourceImport.auto, 0, 0);
				// This is the second and last row for this group. It has the same shape as the row
				// above, with the group Guid in the first and fourth slots and a single parameter
				// Guid in both middle slots.
				legacyParameters.Insert(new Guid("16B7C5AD-0986-4D0B-B7A0-93133BBD1216"), new Guid("7AE9A0A3-AC02-4D14-B0E5-59EFD55196F4"), new Guid("7AE9A0A3-AC02-4D14-B0E5-59EFD55196F4"), new Guid("16B7C5AD-0986-4D0B-B7A0-93133BBD1216"), Данные_копилки.PK, SourceImport.auto, 0, 0);
			}
			#endregion


			#region Родительская группа: Задачи в CRM
			// This is the last of the eleven groups and the fifth with no parameter rows. After
			// this call the method ends without any further check or return value.
			Insert(new LegacyGroup(new Guid("720F1010-66F8-4E28-948D-6A3C1C4D4B70"), new Guid("720F1010-66F8-4E28-948D-6A3C1C4D4B70"), OldGroupsGuid.Interests_CRM, 0, SourceImport.auto));
			#endregion


		}
	}
}
