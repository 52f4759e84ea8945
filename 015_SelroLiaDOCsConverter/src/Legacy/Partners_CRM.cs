/*
 * Registers a fixed set of eighteen legacy groups, all with the parent
 * OldGroupsGuid.Companies_CRM, and for four of them a list of parameter mappings. CreateDefaults
 * works block by block. It calls the inherited Insert with a new LegacyGroup and keeps the
 * returned group. Only when legacyParameters.Created is true does it pass that group's PK and
 * Guids to legacyParameters.Insert, once per parameter row. One classifier row goes through
 * legacyClasses, and it is gated by both Created flags. The two constructors only hand a
 * DatabaseGateway or a DatabaseSession to LegacyGroups, and the class keeps no state of its own.
 */
using System;

using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;


namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Every LegacyGroup built here has Companies_CRM as its third argument, 0 as its fourth and
	/// SourceImport.auto as its fifth. Only the leading Guid pair differs between groups. Among the
	/// parameter rows, SourceImport is the only argument beside the Guids that ever changes.
	/// </summary>
	internal class Partners_CRM : LegacyGroups
	{
		/// <summary>
		/// Starts from a DatabaseGateway. All setup is in the LegacyGroups constructor, since this
		/// class adds no fields.
		/// </summary>
		public Partners_CRM(DatabaseGateway database) : base(database) { }
		/// <summary>
		/// Starts from a DatabaseSession instead of a gateway. Everything CreateDefaults later
		/// reads, such as Insert, legacyParameters and legacyClasses, comes from the base class.
		/// </summary>
		public Partners_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }


		/// <summary>
		/// Overrides the base hook that fills in this section's defaults. The blocks run in a fixed
		/// sequence and each stands alone. Inside a block the group is inserted first, because its
		/// parameter rows take the PK from the object that Insert returns. This method does no
		/// lookup for rows already present before it inserts, so calling it again issues every
		/// Insert a second time.
		/// </summary>
		public override void CreateDefaults()
		{
			#region Раздел Партнеры
			{
				// For the partner group, Companies_CRM is both the second Guid and the parent,
				// while later groups use literal second Guids. Every parameter row below reads
				// this object's PK. Each row also repeats the first Guid, Partners_CRM, as its own
				// first argument and the second Guid as its fourth.
				LegacyGroup Partners_CRM_LegacyGroup = Insert(new LegacyGroup(OldGroupsGuid.Partners_CRM, OldGroupsGuid.Companies_CRM,
										OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));




				// Parameter rows are written only when legacyParameters.Created is true. When it
				// is false, the group above stays without rows and the nested legacyClasses check
				// is never reached. The first row of this block passes the same Guid twice, as the
				// first row of every parameter block in this method does. Most later rows map one
				// Guid to a different one.
				if (legacyParameters.Created)
				{
					// Параметры 
					#region Параметры раздела Партнеры
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("D0C40F9E-3902-4791-B4CA-2A565088C432"), new Guid("D0C40F9E-3902-4791-B4CA-2A565088C432"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// From here on, each row differs from its neighbours only in the two Guids
					// and, in one case, the SourceImport value. The group Guid, Companies_CRM, the
					// group PK and the trailing 0, 0 stay fixed.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("448B4649-5215-4D64-8252-BA898801E2B0"), new Guid("F4B5C005-162E-4DD6-A4CD-066AC11B0304"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// Guid parsing ignores case, so a lowercase literal such as the second one
					// here names the same value as its uppercase spelling.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("B1D96BDD-497A-45D7-AF0D-E8BEAAD065E3"), new Guid("976d45a6-56cc-4217-a3d9-6f569fe6b7c8"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("3B27C7E6-E162-4DCC-9638-B9B7615BF39A"), new Guid("9EF6DBBA-A4C2-4EA5-BA91-3E470F11921A"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("425C11D3-5DE8-4342-84A5-E49BD824141E"), new Guid("F539683E-795A-4A84-8AF5-07E024530C3C"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// Every row passes the same Partners_CRM_LegacyGroup.PK, so which group a row
					// attaches to does not depend on its place in the list.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("ED60C125-F991-4E13-A9FE-EA325B391C55"), new Guid("50BB30BA-89B1-4949-91CF-7958C407ED31"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("3C76DAA2-4546-4050-B2E8-C7AC013C9C3C"), new Guid("3B378920-CD58-442C-B078-CF565673E7E3"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("22B16567-2AE6-4DE4-A3AD-335194A61D9E"), new Guid("56C8ECFA-C6B7-4288-8DB6-6E2B101D5282"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// This is the only row in the method that uses SourceImport.skipAndHide, and
					// its two Guids are equal. Changing the enum value changes only this row; the
					// group and the other rows are unaffected.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("F402033B-279F-441F-B879-119B34147C56"), new Guid("F402033B-279F-441F-B879-119B34147C56"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.skipAndHide, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("572C535D-D6D3-4429-A936-3D6065A05D9B"), new Guid("E434C150-94E4-4CB6-A1DE-9FC8B6408380"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("21C82620-0C9D-4F41-AFA5-0D61F586ED11"), new Guid("D07969F6-561A-469A-AF2A-3B16C7CA6702"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("E969F5D5-00D4-43A6-9730-55437A92477D"), new Guid("FAA4149E-4B33-4F82-9EE0-75E03A4FA823"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// Another mixed-case pair: the first Guid is uppercase and the second
					// lowercase, which parses the same either way.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("FD870BB5-085E-4BF6-B5E3-F133C2B3E04E"), new Guid("699976fc-78b7-4904-a75c-bb09035fe25c"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("6E652DC7-3741-469B-BC91-B0E8BB1CEC45"), new Guid("B32E009E-BB4B-4185-A983-3CD2DBE70643"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("51EBFAEE-0317-4CBC-88C7-533CB29B144E"), new Guid("BC3721C1-6CA5-438D-AAFF-FC239B51C684"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("68F3FA55-DCBB-4C4A-9EDC-DB63C2EE56BC"), new Guid("D0518885-220A-460D-9B24-51A83015CAE7"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("3007649E-5D54-4BA3-B994-F1603449FD1B"), new Guid("D830081C-F8FC-428C-B1BC-0CB9A664D84E"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// This row again passes one Guid for both the source and target positions,
					// like the first row of the block. It keeps SourceImport.auto.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("6B1E01DC-F731-479A-8279-C9D06F45F645"), new Guid("6B1E01DC-F731-479A-8279-C9D06F45F645"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("EE4644CF-2B0C-4F0F-9C99-6A4EE46DA265"), new Guid("7DE34268-1EAE-4ACA-9787-1104ABA4E4FB"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("1A49041C-45D0-4DB8-BA86-9AA1DF2CE82A"), new Guid("2ccd02e9-c29c-4ce5-b3c0-909368a99c48"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("99E079F3-3529-4080-A5C4-2DC1DE85A0E4"), new Guid("51b84d88-53e8-41e9-b13d-100cb24b355b"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// This is the last parameter row of the partner block. After it, the
					// classifier is inserted only when legacyClasses.Created is also true. That
					// check sits inside the legacyParameters branch, so no classifier is added
					// when parameters are skipped. The classifier call passes Partners_CRM twice,
					// then its own Guid, then Companies_CRM.
					legacyParameters.Insert(OldGroupsGuid.Partners_CRM,
						new Guid("DF0010DD-35E0-4870-83F7-33C0A6F3BF18"), new Guid("E96DB691-33D9-4472-97AA-D7E261CEE6A0"),
						OldGroupsGuid.Companies_CRM, (Partners_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					#endregion // Параметры раздела Партнеры
					// Классификаторы 
					if (legacyClasses.Created)
					{
						#region Классификатор Страна страховая     
						// Классификатор Страна страховая
						legacyClasses.Insert(
							OldGroupsGuid.Partners_CRM,
							OldGroupsGuid.Partners_CRM,
							new Guid("DE7EBC66-F5EC-4BEE-AE71-8C0A12365641"),
							OldGroupsGuid.Companies_CRM,
							SourceImport.auto, 0);
						#endregion // Страна страховая
					}
				}
			}
			#endregion Раздел Партнеры

			#region Раздел Информация о партнере
			{
				// The information group takes both of its Guids from OldGroupsGuid fields. Its
				// local name appears again in the specialization block further down. This compiles
				// only because each block is wrapped in its own braces, which gives each
				// declaration a separate scope.
				LegacyGroup Information_CRM_LegacyGroup = Insert(new LegacyGroup(OldGroupsGuid.Information_Partner_CRM, OldGroupsGuid.Information_CRM,
															OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));

				// This is the same gate as in the partner block. Here no classifier is added, even
				// when legacyClasses.Created is true.
				if (legacyParameters.Created)
				{
					// Параметры 

					#region Параметры раздела Информация о партнере
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("8B36826C-F1F2-4E1B-A0CD-647B3DD556DC"), new Guid("8B36826C-F1F2-4E1B-A0CD-647B3DD556DC"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// Each row here passes Information_Partner_CRM first, Information_CRM fourth,
					// and the PK of Information_CRM_LegacyGroup. A row copied from the partner
					// block would need all three changed, or it would attach to the wrong group.
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("8073AAF9-7A45-4C00-8E2F-04656017FA7E"), new Guid("3615e880-9d9d-46cf-9f68-831e0ef354d2"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("4C37076B-D95E-4062-AA1F-6F7826D1F06E"), new Guid("5fa022b7-341a-4e37-8c9f-bfb3997c4206"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("3928F276-D303-403D-9E23-91702B3EE0CC"), new Guid("366b0eda-245f-48be-9e94-5ef51ad2e164"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("28107136-08FC-42A2-9633-F1F114BAC555"), new Guid("7735b2ee-188c-44ae-a329-b99c84da009c"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// All rows in this block map to a different target Guid, except the first one.
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("33715F27-A047-457B-8813-EB995BEC1B02"), new Guid("97ef9b89-063b-4788-ae7d-11ef5543a4a5"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("5EC9B28F-2B21-40E8-A7B3-CAD0D80A3050"), new Guid("0f4a1439-7f2c-495d-940a-bb41937b0c23"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("81624875-F795-4F44-BA6C-AE8BE8C14042"), new Guid("20b7c2db-f55e-40ed-98ac-e89055522b24"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					// This is the last of the nine information rows, and all nine use
					// SourceImport.auto.
					legacyParameters.Insert(OldGroupsGuid.Information_Partner_CRM,
						new Guid("D84A004C-EE9A-4102-972D-D6E97B1FA783"), new Guid("614e604f-7759-4988-88a4-84dd0e6df26b"),
						OldGroupsGuid.Information_CRM, (Information_CRM_LegacyGroup.PK),
						SourceImport.auto, 0, 0);
					#endregion // Параметры раздела Информация о партнере


				}
			}
			#endregion Раздел Информация о партнере

			#region Раздел Инфо о юр.лице

			// Группа Инфо о юр.лице
			{
				// From here on, groups are keyed by Guid literals instead of OldGroupsGuid fields.
				// The first literal is repeated as the first argument of every parameter row
				// below, and the second as the fourth. A change to either Guid must therefore be
				// made in the group and in every row of the block.
				LegacyGroup Information_EnterpriseCategory_LegacyGroup = Insert(new LegacyGroup(
												new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
												new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"),
												OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));



				// Same gate as in the blocks above. Without it, the eleven rows below are skipped
				// and only the group exists.
				if (legacyParameters.Created)
				{
					// Параметры 
					#region Параметры раздела Инфо о юр.лице
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("EFE98CDD-9CC6-436A-8D52-1DABCE9D14FB"), new Guid("EFE98CDD-9CC6-436A-8D52-1DABCE9D14FB"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					// Each row passes Information_EnterpriseCategory_LegacyGroup.PK, which is read
					// from the object that Insert returned a few lines up.
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("2FBCE8A2-6FCF-435B-8DF4-2D8852109E09"), new Guid("33ac803a-6661-4ce5-abea-6bfa58e5ee21"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("E7842F40-D9F1-4B27-94BE-0F98D6D4189C"), new Guid("28371d95-bed8-430b-8b21-400541558f99"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("FBDAAF04-9440-48E1-8B67-56C54904F764"), new Guid("f94d0a71-9026-45dc-b8bf-29645003971d"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					// This row and the next two use SourceImport.skip instead of auto. They are
					// the only rows in the method with that value.
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("068FB5FA-7DB4-4809-8525-CA1E1EEF4A50"), new Guid("DFF01194-4B63-45D2-91BC-8D8D511F7396"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.skip, 0, 0);
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("7C964CD2-AE49-42EE-810E-85937065F59E"), new Guid("A7D85B17-EDB5-45CD-815C-90BFDFC2B355"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.skip, 0, 0);
					// This is the last of the three skip rows. Like the other two, it maps its
					// Guid to a different target.
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("4ED11D06-3B1C-479B-A273-B427BEFC39A7"), new Guid("EF7B36FB-6F79-46CE-B3FB-D99FFE96CC12"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.skip, 0, 0);
					// SourceImport.auto resumes here and holds for the rest of the block.
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("BF75D12E-5399-4569-B00F-1A4B15449A89"), new Guid("aa435b2f-1f37-4a74-8a71-2b2271fc6655"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("CB316E69-48D0-45C1-979D-3C812ADB173C"), new Guid("011969cb-ff8d-4f3d-aad1-67e93d49dab2"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("6C6DEEED-1FB2-429A-8C47-4509E1996D26"), new Guid("02d6c4cb-8395-49b3-a46e-ad631531ee37"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					// This is the last enterprise row, and it uses two differently cased Guid
					// literals.
					legacyParameters.Insert(new Guid("D986F5B5-5BB1-4087-8390-A002EA36453D"),
						new Guid("0CBB74FB-3B6B-472F-8F7B-1A48F9557227"), new Guid("0C9032E7-6ADE-4847-B5C6-533CC02AE090"),
						new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"), Information_EnterpriseCategory_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					#endregion
				}
			}
			#endregion Раздел Инфо о юр.лице

			#region Раздел Финансы компании
			{
				// The finance group follows the same pattern as the enterprise group. Its first
				// literal leads each parameter row, and its second literal is the fourth argument
				// of each row.
				LegacyGroup CompaniesFinance_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
													new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));


				// Same gate as above. When it is false, the finance group is registered without
				// any of its nineteen rows.
				if (legacyParameters.Created)
				{
					// Параметры 
					#region Параметры раздела Финансы компании
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("A97E06E3-CF5B-4ADA-9F75-716ABEBFF3F7"), new Guid("A97E06E3-CF5B-4ADA-9F75-716ABEBFF3F7"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					// Every finance row uses SourceImport.auto and the PK of
					// CompaniesFinance_CRM_LegacyGroup. No row in this block is skipped or hidden.
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("B2E94C63-1251-40D8-B92B-51291C4655A6"), new Guid("e7c5b311-5a1d-47cf-b738-559b78271065"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("18BB5576-BB7A-4AF4-84BD-D12269899F5A"), new Guid("2d6e20a7-f356-4378-9f0b-fd7524d6ad4e"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("FD7E339C-FC77-40C4-8FB5-FC4FC6739A97"), new Guid("33314020-a60e-45f6-b503-678a0adb73bb"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("E28E2AB2-2480-4485-ADE9-BB31564537D5"), new Guid("d9fcd687-e31a-4b0d-bb83-60bcafaa9123"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("12ED4A7B-589A-46C6-854D-E06EBA3848C0"), new Guid("77bddc6e-02c9-4b0b-9897-d921d01de0b7"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("1F9180F9-FCD1-4AF3-96E6-222FD92E2D27"), new Guid("f3e8d7eb-7c89-4fae-88af-ea6bbb4927e9"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("FDF308BF-B11A-40D2-80D8-B8F3AA85999C"), new Guid("a21b20b3-83c4-4e81-83d7-2a6a77efdead"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("05EF365E-ED73-4FA4-8A35-0BF67E6E82D8"), new Guid("cbd84bc6-c645-4da1-8e36-c4a1b6d04c2e"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					// As in the other blocks, each call here is independent. The PK and the group
					// Guids are the same for every row.
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("C8538DA9-CAD4-4B18-9C5B-8667AC894640"), new Guid("c1bf2db2-42e3-48d3-bb2a-7eaa8de61021"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("ADE86842-EBAE-401E-AAD9-03E7253C8D3C"), new Guid("b3120804-2d8e-420b-99a8-0b57443ab4de"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("8D27C545-3418-4E5A-802E-7D9B08CF5F6A"), new Guid("9e3f902f-ffb2-4822-9e8a-063ad3aeafad"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("C64C17D7-8992-4666-8476-6DC271C54395"), new Guid("1d6be285-567f-45a4-889f-57401c4e99bf"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("98BDB709-C35F-483B-9644-0DAE41208B56"), new Guid("33acfb56-ec06-42e5-81df-0272c3cf9104"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("72424CDE-80EB-4F78-9E3C-D258A9309487"), new Guid("0f35ea82-5c66-4851-b03e-d19faed01bd5"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("84A3C821-A80B-4C99-8727-9D14D8273920"), new Guid("0dca61fa-94e6-4364-8c50-67560d543226"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("1B6728E1-6E90-4E0B-9991-B5066F121D10"), new Guid("2c7d75b7-5d3e-4b49-a3ea-99f6afcecf41"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("6A7EC26B-80B5-4F7A-982B-19F7F666F16A"), new Guid("16da0270-6707-4caf-b1a9-e2579f7e0d5a"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					// The final finance row again maps a Guid onto itself. It is the second such
					// row in this block, after the first row.
					legacyParameters.Insert(new Guid("71D900A8-AC33-40C9-97C5-263032BDB59B"),
						new Guid("396D99CC-EFAA-4092-AD03-43559839C64A"), new Guid("396D99CC-EFAA-4092-AD03-43559839C64A"),
						new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"), CompaniesFinance_CRM_LegacyGroup.PK,
						SourceImport.auto, 0, 0);
					#endregion // Параметры раздела Финансы компании
				}
			}
			#endregion Раздел Финансы компании
			#region Раздел с историей компании
			{
				// From here to the end, no block inserts parameters or classes. Each block only
				// registers a group under Companies_CRM with SourceImport.auto. This group passes
				// the same Guid for both of its first two arguments.
				LegacyGroup CompaniesHistory_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("8101250D-63DC-4732-B35E-26AA868B7209"),
													new Guid("8101250D-63DC-4732-B35E-26AA868B7209"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion раздел с историей компании

			#region Раздел с связями
			{
				// This local name is declared again in the messaging block below. The surrounding
				// braces keep the two declarations in separate scopes.
				LegacyGroup CompaniesRelations_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("F0ED40AC-0289-4DB2-BC93-4FAFFF8CE59C"),
													new Guid("6157c718-0ba3-4704-af1a-ed002121f199"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion раздел со связями

			#region Раздел с Контактная информация


			// Группа Контактная информация
			{
				// The contact information group uses two different Guids, like most groups in this
				// method.
				LegacyGroup ContactAuthorizedPerson_LegacyGroup = Insert(new LegacyGroup(
												new Guid("432A702F-1604-482C-8595-855E76105D1A"),
												new Guid("6c41367c-35f8-407a-a6ac-1cec51d2980f"),
												OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion Раздел с Контактная информация

			#region Раздел с Настройки обмена сообщениями
			{
				// This reuses the name CompaniesRelations_CRM_LegacyGroup for a different group,
				// one whose two leading Guids are equal.
				LegacyGroup CompaniesRelations_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("E819CA50-668B-4C5C-B5D2-8E5324620BBA"),
													new Guid("E819CA50-668B-4C5C-B5D2-8E5324620BBA"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion Раздел с Настройки обмена сообщениями

			#region Раздел с контактное лицо компании
			{
				// Two groups share this region, and each is wrapped in its own braces. This group
				// passes one Guid twice.
				LegacyGroup CompaniesOfTheBoard_LegacyGroup = Insert(new LegacyGroup(
													new Guid("BEE50D80-F959-4DCF-A25E-DCEE1009CA14"),
													new Guid("BEE50D80-F959-4DCF-A25E-DCEE1009CA14"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			{
				// This name appears again in the buyer contact block. The separate brace scopes
				// let both declarations compile.
				LegacyGroup Properties_EnterpriseCustomers_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("5FB1B229-8EDC-4E63-BCB1-324CD5FA60A7"),
													new Guid("5FB1B229-8EDC-4E63-BCB1-324CD5FA60A7"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion раздел с контактное лицо компании

			#region Раздел с банковскими реквизитами
			// Группа Банковские реквизиты
			{
				// The banking details group pairs two different uppercase Guids.
				LegacyGroup BankingDetails_LegacyGroup = Insert(new LegacyGroup(
												new Guid("43DB94F5-62E3-4EC1-BAE3-1878689BFA1C"),
												new Guid("089C71E9-6EF9-44B3-B480-8979FC44ECDB"),
												OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion Раздел с банковскими реквизитами

			#region Раздел с контактное лицо покупателя
			{
				// This is a separate local with the same name as the one in the contact person
				// region. It holds the group for a different pair of Guids.
				LegacyGroup Properties_EnterpriseCustomers_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("EEAFB216-21A9-4EA8-B7AD-4A82290B55B4"),
													new Guid("720f1010-66f8-4e28-948d-6a3c1c4d4b70"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion раздел с контактное лицо покупателя

			#region Раздел с контактное лицо поставщика
			{
				// The supplier contact group pairs two different Guids and registers no parameter
				// rows.
				LegacyGroup Information_Supplier_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("12B40B51-27E6-4EE1-B624-26F054022CBB"),
													new Guid("037B752F-4AB6-452D-AFCA-8EE4B2A82583"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion раздел с контактное лицо поставщика

			#region Раздел с Специализация стадий
			{
				// This reuses the Information_CRM_LegacyGroup name from the partner information
				// block. It is a separate local holding a different group.
				LegacyGroup Information_CRM_LegacyGroup = Insert(new LegacyGroup(
													new Guid("2877595E-4C4B-47CE-BAFA-E062D0763EB4"),
													new Guid("D6B823FA-D80E-43C9-950B-FB7C0B82857F"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion Раздел с Специализация стадий

			#region Раздел с Банковские реквизиты контрагент
			{
				// The counteragent banking group passes the same Guid for both leading arguments.
				LegacyGroup BankingDetails_CounteragentCompany_LegacyGroup = Insert(new LegacyGroup(
													new Guid("78A45594-97ED-403C-AA76-839D369D91F0"),
													new Guid("78A45594-97ED-403C-AA76-839D369D91F0"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion Раздел с Банковские реквизиты контрагент

			#region Раздел с параметрами интеграции MS Exchange
			{
				// Like the neighbouring blocks, this registers a single group with parent
				// Companies_CRM and nothing more.
				LegacyGroup MSExchangeIntegrationSettings_LegacyGroup = Insert(new LegacyGroup(
													new Guid("59C342D4-7C3E-4B43-8451-2515CD3C065A"),
													new Guid("e869437d-636d-40f5-bc84-fbebfb8f0899"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}
			#endregion Раздел с параметрами интеграции MS Exchange

			#region Раздел с Финансы поставщика
			{
				// The supplier finance group pairs two different Guids.
				LegacyGroup FinancesOfSupplier_LegacyGroup = Insert(new LegacyGroup(
													new Guid("82EFEC5E-EC5C-4058-A816-3697AF3AF1B0"),
													new Guid("fa8352e6-c190-4065-a203-7dc03f04c58b"),
													OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}

			#endregion Раздел с Финансы поставщика

			#region Ответственный менеджер
			{
				// Here the returned group is not stored, because no parameter row needs its PK.
				// Otherwise it is built like the others, with the same Guid passed twice.
				Insert(new LegacyGroup(new Guid("A005DB11-32D6-4DA3-883D-32F70DD5C64A"),
									new Guid("A005DB11-32D6-4DA3-883D-32F70DD5C64A"),
									OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
			}

			#endregion
		}
	}
}
