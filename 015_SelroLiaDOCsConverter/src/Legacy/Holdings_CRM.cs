/*
 * Seeds default legacy mapping records: a Holdings_CRM group, an Information_Holding_CRM group and
 * five single-key groups, all tied to OldGroupsGuid.Companies_CRM. CreateDefaults inserts a
 * LegacyGroup, keeps the instance that Insert returns, and passes its PK into each following
 * legacyParameters.Insert so those rows reference that group. Parameter rows are written only
 * while legacyParameters.Created is true. The single legacyClasses row is written only when
 * legacyClasses.Created is also true.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Database.DbSystems;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Adds only the CreateDefaults override; Insert, legacyParameters and legacyClasses are
	/// inherited rather than declared here.
	/// </summary>
	class Holdings_CRM : LegacyGroups
	{
		/// <summary>
		/// Both constructors pass their one argument to the matching base constructor and add no
		/// state of their own.
		/// </summary>
		public Holdings_CRM(DatabaseGateway database) : base(database) { }
		public Holdings_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		/// <summary>
		/// Order matters: each parameter block reads group.PK, so that block's group Insert must
		/// run first, and the variable must not be reassigned in between.
		/// </summary>
		public override void CreateDefaults()
		{
			// In the parameter rows below, the first argument repeats this group's first argument,
			// and the fourth argument repeats this group's second argument.
			LegacyGroup group = Insert(new LegacyGroup(OldGroupsGuid.Holdings_CRM, OldGroupsGuid.Companies_CRM, OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));

			// When Created is false, this whole block is skipped, including the class row nested
			// in it, but the group above has already been inserted.
			if (legacyParameters.Created)
			{
				// Each row pairs two GUIDs with group.PK. Only this first row uses the same GUID
				// twice. All rows but the last share SourceImport.auto and the trailing zeros.
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("C41A1855-6AD9-46E5-BD6A-05D0499BE614"), new Guid("C41A1855-6AD9-46E5-BD6A-05D0499BE614"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // Наименование
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("72DC240F-2DE9-4397-9C7A-90EDE1C11D80"), new Guid("e434c150-94e4-4cb6-a1de-9fc8b6408380"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // КПП
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("F1DA1916-478D-4647-8F3E-2079221C5192"), new Guid("d07969f6-561a-469a-af2a-3b16c7ca6702"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // ИНН
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("6304AD4C-F002-45ED-ABB0-1258B4DD1753"), new Guid("f4b5c005-162e-4dd6-a4cd-066ac11b0304"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // ОГРН
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("463D971B-3F59-499A-ADD8-DB4F948770F8"), new Guid("976d45a6-56cc-4217-a3d9-6f569fe6b7c8"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // ОКПО
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("DFD0E514-E822-441E-AC38-94ED83625D49"), new Guid("9EF6DBBA-A4C2-4EA5-BA91-3E470F11921A"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // ОКТМО
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("9219E042-0A22-4A81-A529-EA82A55F1BCF"), new Guid("F539683E-795A-4A84-8AF5-07E024530C3C"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // Класс
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("32A27828-AB9F-4F32-A9E6-CEE0F9EE8A6B"), new Guid("50BB30BA-89B1-4949-91CF-7958C407ED31"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // Состояние
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("5CD2C0A2-0393-48E3-8271-5D11598E3C9F"), new Guid("3B378920-CD58-442C-B078-CF565673E7E3"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // Описание
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("0DE35279-37DB-4BE1-8051-631A1B6E6B1C"), new Guid("7438868b-9c9f-49ed-aa6a-a31e5997c6bb"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // Перечень аккаунтов
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("8AB28968-3DF4-4174-901C-45F642DA008B"), new Guid("c874a3fa-92e7-4491-8358-3ba46335d568"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.auto, 0, 0);   // Номер
				// Unlike the eleven rows above, this row uses SourceImport.skip and passes an
				// extra true argument.
				legacyParameters.Insert(OldGroupsGuid.Holdings_CRM, new Guid("9278cbda-1446-4ee9-8148-49f487f7dda3"), new Guid("ED5CF11C-2BD7-43A7-9CE2-23CAF546987B"), OldGroupsGuid.Companies_CRM, group.PK, SourceImport.skip, 0, 0, true);   // Контрагент

				// Nested inside the parameters check, so this class row needs both Created flags
				// to be true. It uses Holdings_CRM for its first two arguments and takes no
				// group.PK.
				if (legacyClasses.Created)
                    legacyClasses.Insert(OldGroupsGuid.Holdings_CRM, OldGroupsGuid.Holdings_CRM, new Guid("77D23D5C-F38A-4FE7-90BC-9AE5B810B763"), OldGroupsGuid.Companies_CRM, SourceImport.auto, 0);   // Контрагент
			}


			// Reassigning group switches the PK used below. For example, if the first Insert
			// returned PK 1 and this one returns PK 2, the ten rows that follow carry 2, not 1.
			group = Insert(new LegacyGroup(OldGroupsGuid.Information_Holding_CRM, OldGroupsGuid.Information_CRM, OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));

			// Same gate as the first block, but without a legacyClasses row.
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("6196FC69-F90E-4B42-B93D-7D91EDDD4A25"), new Guid("6196FC69-F90E-4B42-B93D-7D91EDDD4A25"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // Наименование
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("DC8F4C2A-6995-4668-AF7E-CD906269E807"), new Guid("3615e880-9d9d-46cf-9f68-831e0ef354d2"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // КПП
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("09F25C06-8E05-46F3-B29E-E34FACD04CD0"), new Guid("5fa022b7-341a-4e37-8c9f-bfb3997c4206"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // ИНН
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("20B13CF5-89C3-478D-BB9D-9A4E2B139A92"), new Guid("366b0eda-245f-48be-9e94-5ef51ad2e164"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // ОГРН
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("9CF3BB37-122B-454C-965E-D16EE71E8F9A"), new Guid("7735b2ee-188c-44ae-a329-b99c84da009c"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // ОКПО
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("976033DE-FECF-4AB7-86F8-C056268899B4"), new Guid("97ef9b89-063b-4788-ae7d-11ef5543a4a5"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // ОКТМО
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("14426D8A-6989-42AC-BE8F-932966731B1D"), new Guid("0f4a1439-7f2c-495d-940a-bb41937b0c23"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // Класс
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("815D8BF9-3671-49F7-915D-15D105B4B0D8"), new Guid("20b7c2db-f55e-40ed-98ac-e89055522b24"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // Состояние
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("DB5B9B7B-8293-4CA7-AFF7-4FCB98C7DC1E"), new Guid("614e604f-7759-4988-88a4-84dd0e6df26b"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.auto, 0, 0);   // Описание
				// As in the first block, only the last row uses SourceImport.skip with the extra
				// true argument.
				legacyParameters.Insert(OldGroupsGuid.Information_Holding_CRM, new Guid("70789C75-A295-40F9-8683-8BC4F1108891"), new Guid("cc6ef24b-b499-4bac-9cff-35602b755ce5"), OldGroupsGuid.Information_CRM, group.PK, SourceImport.skip, 0, 0, true);   // Контрагент
			}


			// These five groups discard the Insert result and get no parameter rows. They are
			// inserted whatever either Created flag says. Two of them repeat one GUID in their
			// first two arguments.
			Insert(new LegacyGroup(new Guid("73872798-9FF7-4E8D-A8DB-75EC797C75FE"), new Guid("6c41367c-35f8-407a-a6ac-1cec51d2980f"), OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));   // Компаниия : Перечень аккаунтов
			Insert(new LegacyGroup(new Guid("FA73B0A2-7620-4D7F-90A3-65FB8B675731"), new Guid("FA73B0A2-7620-4D7F-90A3-65FB8B675731"), OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));   // Компаниия : Номер
			Insert(new LegacyGroup(new Guid("ACEB7290-3F2C-44FB-A24E-A03813964103"), new Guid("e869437d-636d-40f5-bc84-fbebfb8f0899"), OldGroupsGuid.Companies_CRM, 0, SourceImport.auto)); // Компаниия : Перечень вышестоящих компаний (Транснациональная компания)
			Insert(new LegacyGroup(new Guid("79514AD3-E701-4BAC-AF2F-BAD44BE3948F"), new Guid("79514AD3-E701-4BAC-AF2F-BAD44BE3948F"), OldGroupsGuid.Companies_CRM, 0, SourceImport.auto)); // Компаниия : Контрагент
			Insert(new LegacyGroup(new Guid("3F97F573-F07A-4559-98D9-38E58A2B5E3C"), new Guid("fa8352e6-c190-4065-a203-7dc03f04c58b"), OldGroupsGuid.Companies_CRM, 0, SourceImport.auto)); // Компания : компания(страна)
		}
	}
}
