/*
 * Seeds the legacy tables with a fixed set of CRM lookup groups, each followed by its parameter
 * rows and one class row. CreateDefaults walks eighteen blocks in a fixed order. Each block
 * inserts a LegacyGroup built from one GUID repeated three times, then passes the PK of the object
 * that Insert returns as the last argument of every legacyParameters row for that group. Parameter
 * and class rows are written only when the inherited legacyParameters and legacyClasses objects
 * report Created; the group rows are inserted on every call. The two constructors only hand a
 * gateway or a session to the base class.
 */
using System;

namespace SelroLia.DOCs.Converter.Legacy
{
	/// <summary>
	/// Supplies the CRM defaults for the LegacyGroups base class. All of its own behaviour is in
	/// the CreateDefaults override. The Insert method and the legacyParameters and legacyClasses
	/// members it relies on are inherited, and none of them is declared here.
	/// </summary>
	class Types_CRM : LegacyGroups
	{
		/// <summary>
		/// Builds the seeder over a DatabaseGateway. The constructor body is empty, so any
		/// connection or table setup happens in the base constructor.
		/// </summary>
		public Types_CRM(Database.DatabaseGateway database) : base(database)
		{
		}
		/// <summary>
		/// Overload for callers that already hold a DatabaseSession. Like the gateway overload, it
		/// only forwards the argument to the base constructor and adds no state of its own.
		/// </summary>
		public Types_CRM(Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
		{
		}

		/// <summary>
		/// Writes eighteen groups in source order, with 64 parameter rows and 18 class rows in
		/// total. When both Created flags are true, that is 100 inserts (18 + 64 + 18). Inside a
		/// block, the group Insert must run first, because its result supplies the PK that each
		/// parameter row takes as its last argument. Each parameter row repeats the group GUID in
		/// its first and fourth positions. Each class row repeats it in its first, second and
		/// fourth positions, so one GUID ties a group's rows together. GUID literals appear in
		/// upper and lower case, and Guid parsing ignores case.
		/// </summary>
		public override void CreateDefaults()
		{
			// All three constructor arguments are the same GUID. The returned LegacyGroup is kept
			// in a local variable because the parameter rows below read its PK, not the GUID.
			LegacyGroup CRMObjectPartnerType = Insert(new LegacyGroup(new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7")));
			// The flag is checked again for every group rather than once at the top. As a result,
			// each block stands alone and can be reordered or removed without touching its
			// neighbours.
			if (legacyParameters.Created)
			{ 
				// In this first row the second and third GUIDs are equal, while the next row pairs
				// its second GUID with a different third one. Every block in this method opens
				// with such a matching-GUID row.
				legacyParameters.Insert(new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), new Guid("F8EE56A9-2C21-4E51-AB5D-98AA18EAA2E9"), new Guid("F8EE56A9-2C21-4E51-AB5D-98AA18EAA2E9"), new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), CRMObjectPartnerType.PK);
				// The last argument is CRMObjectPartnerType.PK, the key taken from the object
				// returned by Insert above. If this line were moved above that Insert, the local
				// would not yet exist.
				legacyParameters.Insert(new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), new Guid("283A0332-0B60-45AF-80E4-1AB69F183EA8"), new Guid("d70090ac-8c98-4b38-89d2-c79742f562a2"), new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), CRMObjectPartnerType.PK);
			}
			// In this block the class check sits beside the parameters check, not inside it. The
			// class row is therefore written whenever legacyClasses.Created is true, even if
			// legacyParameters.Created is false.
			if (legacyClasses.Created)
			{
				// In the class row, the group GUID fills positions one, two and four, and a
				// separate GUID fills position three. No PK is passed, so this row uses only
				// literals and not the group Insert's result.
				legacyClasses.Insert(new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"), new Guid("586c3fb0-5b7b-41df-a4e5-545242fdcc32"), new Guid("ADBEEFEB-63A8-4C2F-9A57-81F15E8BBAD7"));
			}

			// Second group. It has the same shape as the first but carries eight parameter rows,
			// which ties it with CRMObjectViewFilter for the second-largest block after
			// CRMOrderState.
			LegacyGroup CRMLeadState = Insert(new LegacyGroup(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B")));
			if (legacyParameters.Created)
			{
				// Rows one and four of this group have matching second and third GUIDs. The other
				// six each pair the parameter GUID with a different third GUID.
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("C5BD8713-8B08-462D-B6E5-BB05FF7B4279"), new Guid("C5BD8713-8B08-462D-B6E5-BB05FF7B4279"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("16DD88E0-9E82-452F-9742-2DA5F196615D"), new Guid("04b200d2-9897-4485-afc6-a86dee729dd5"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("EB11E8D0-A489-4706-B61E-D71F2FDBC90D"), new Guid("44a96b16-8057-4753-bd2d-accbf189ee51"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				// This is the second row in this group whose second and third GUIDs match. So the
				// matching pattern is not limited to the first row of a block.
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("F39B8E77-765B-4E77-AC59-D854C3D1A4FA"), new Guid("F39B8E77-765B-4E77-AC59-D854C3D1A4FA"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("A9803447-915E-4183-AB86-BE92518F4C73"), new Guid("63ea803b-f8fc-49a0-89db-cd028bb41b9d"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("094FF5EE-4155-4889-9C08-234497D45AFF"), new Guid("f63f3199-8b38-4909-97fa-e433e6624cf8"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("11BA7384-324F-43CC-9C7C-E438E55D1CE3"), new Guid("ca63c897-974a-439b-8101-c27c62b66934"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				legacyParameters.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("CD72317B-5049-40CD-8B67-E55D5BF627CC"), new Guid("6d43fa7e-2e36-4422-bfdf-1dbde1a08285"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), CRMLeadState.PK);
				// From here through CRMPriceListState, the class check is nested inside the
				// parameters check, so the class row is written only when both flags are true. For
				// example, with legacyParameters.Created false and legacyClasses.Created true, a
				// full run writes just two class rows: those of the first and last groups.
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"), new Guid("6159fa11-ae01-4f78-914e-e223339035e2"), new Guid("D20DCD8E-6D3D-465B-95B5-951822E3898B"));
				}
			}

			// Three parameter rows: the matching-GUID first row, then two rows that each have a
			// different third GUID.
			LegacyGroup CRMLogState = Insert(new LegacyGroup(new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("1AE3565A-8000-4D0C-8B19-5C740B3BAB04"), new Guid("1AE3565A-8000-4D0C-8B19-5C740B3BAB04"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), CRMLogState.PK);
				legacyParameters.Insert(new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("E1B5A9F3-5059-4A6B-8F33-31AC2017C5B0"), new Guid("5cc6a0a8-67ea-4318-ad2d-1e8cd9378a51"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), CRMLogState.PK);
				legacyParameters.Insert(new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("DA518642-2DF7-4089-A8E1-D8643E574E88"), new Guid("bc34cb6b-a213-47ee-90a8-6a50834fa26f"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), CRMLogState.PK);
				// Nested like the previous block. This class row depends on both flags.
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"), new Guid("3ca76696-448e-4aa1-87fb-594e34989ea8"), new Guid("AB6FEFDC-7C9F-419D-8A3B-38303E9C60AF"));
				}
			}

			// Two rows: the usual matching-GUID row, then one with a different third GUID. Most of
			// the remaining groups follow this two-row shape.
			LegacyGroup CRMManagerKPI = Insert(new LegacyGroup(new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), new Guid("CF27679A-6266-4F4F-9EB6-4B585DB65444"), new Guid("CF27679A-6266-4F4F-9EB6-4B585DB65444"), new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), CRMManagerKPI.PK);
				legacyParameters.Insert(new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), new Guid("599D744C-A168-4B59-B5F1-83D5C4D869D2"), new Guid("e333a849-4790-4d3e-bb2e-c043f7ab484e"), new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), CRMManagerKPI.PK);
				// Because this check is nested, skipping the parameters block also skips this
				// group's class row.
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"), new Guid("174decc4-d507-4260-8bfb-53d0440470b2"), new Guid("26A29BA6-7FA9-4A93-846E-D22218DAC307"));
				}
			}	

			// A two-row group. Its PK is read from CRMMarketState just like the others; each
			// block's local variable is used only inside that block.
			LegacyGroup CRMMarketState = Insert(new LegacyGroup(new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), new Guid("761ACB63-C7D2-44CC-9890-DB968124631E")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), new Guid("5D8F2426-AE9C-4D61-BFED-294D65BC7ACC"), new Guid("5D8F2426-AE9C-4D61-BFED-294D65BC7ACC"), new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), CRMMarketState.PK);
				legacyParameters.Insert(new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), new Guid("7C4AF23D-77EA-4C21-BEDF-B0CB5BA54E63"), new Guid("e3fee599-4032-4484-8a31-58d94a873ff9"), new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), CRMMarketState.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"), new Guid("ae23dda5-a615-4cc1-a333-fafa875645dd"), new Guid("761ACB63-C7D2-44CC-9890-DB968124631E"));
				}
			}	

			// Eight parameter rows. After the matching-GUID first row, each of the remaining seven
			// pairs a parameter GUID with its own separate third GUID.
			LegacyGroup CRMObjectViewFilter = Insert(new LegacyGroup(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("EAA4BC18-9971-4A46-897D-104B5C038723"), new Guid("EAA4BC18-9971-4A46-897D-104B5C038723"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("20F534A4-55DA-45CC-9BCA-0282D09F7677"), new Guid("2a8b5f2f-df36-4e09-a095-bb80a89985db"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("958F97EA-6596-43D9-B47A-43A9C771B197"), new Guid("897c710a-16b3-40c5-ba60-550580490959"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("6B0E3375-1D6F-43DA-B7EE-8A246F882DA0"), new Guid("396e6323-c763-499a-b7b7-2682c78286a9"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("1964B0E5-5F78-485C-B68D-E184C65169D9"), new Guid("0983b5b9-ad52-4f10-aa47-184699f501f6"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("005CB52C-F08D-4FCA-913C-FB0A3746EFC7"), new Guid("98233156-ab3f-461c-abfe-128a4cea46e2"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("C7429F91-9ED5-4278-8691-4337146BDA8E"), new Guid("e9b88b50-a59d-4cd0-83dc-735a22e3d71c"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				legacyParameters.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("33A77C91-66D2-4524-AD6D-CA8009A24E49"), new Guid("0d0a9908-f604-46e1-b23a-34776b566f87"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), CRMObjectViewFilter.PK);
				// The class row comes after all eight parameter rows and, being nested, is written
				// only with them.
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"), new Guid("d5273e02-9c62-4684-94fb-844ea70807b5"), new Guid("30FE75F5-C10B-4C06-A4AF-9857CFBF3C96"));
				}
			}	

			// The largest block, with fourteen parameter rows. The first five have matching second
			// and third GUIDs, and the last nine each have a different third GUID.
			LegacyGroup CRMOrderState = Insert(new LegacyGroup(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567")));
			if (legacyParameters.Created)
			{
				// First of the five rows in which the second and third GUIDs are the same value.
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("0D12067A-8A1C-42F9-BBD8-3BF2C0642F85"), new Guid("0D12067A-8A1C-42F9-BBD8-3BF2C0642F85"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("5B6D7992-7FFA-4B98-923B-A33B2D90DB63"), new Guid("5B6D7992-7FFA-4B98-923B-A33B2D90DB63"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("61E45BBF-BDFA-4755-A145-BF50D291EE4A"), new Guid("61E45BBF-BDFA-4755-A145-BF50D291EE4A"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("05E591BA-389F-48F9-8D5D-3DCA63F5F446"), new Guid("05E591BA-389F-48F9-8D5D-3DCA63F5F446"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("FAABB379-D9C6-4E31-977D-492B0575B69F"), new Guid("FAABB379-D9C6-4E31-977D-492B0575B69F"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				// From this row to the end of the block, the third GUID differs from the second.
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("0CB7EC06-F275-42E0-B7F7-FDC8F07321F0"), new Guid("b1f9abe2-7b8a-42aa-81e5-bac903a4d0ac"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("E2676A41-EE33-46A9-A93D-4370D52C6808"), new Guid("4d495eed-e1de-4b28-982a-9c6e4ca514e2"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("B501651B-ECFA-4AFB-A6F6-57797C76499D"), new Guid("0b80d9d1-ad07-4939-9d21-6f4cf158b1f0"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("3ECB8806-7F9A-4500-BEBD-3A9874F6BA8D"), new Guid("92b2c0fc-a3ca-4e69-8f2d-059173fc58fa"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("E60C79E9-F573-421A-B555-166353C101DF"), new Guid("9f1c23b5-0490-41eb-8493-f451842676d0"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("12852C80-0A60-4655-9AA0-83718A865092"), new Guid("38b0a807-195d-40bd-8a35-f53c90dc6a88"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("E5DF1786-8271-44CB-A961-C89A86798B74"), new Guid("a89be315-450e-4d39-9ce4-578954db1aaf"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("1FBEFA15-B6AE-4276-93AD-8E364C2B7553"), new Guid("b143968e-8180-492b-8c92-a5f920ce2dbd"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				legacyParameters.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("0BA05605-AA72-4FF5-92DB-966F0C2EBDF8"), new Guid("b8e1aab9-e009-4ce7-b19a-146ba83e5395"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), CRMOrderState.PK);
				// The class row is again nested in the parameters check, following the pattern
				// that started at CRMLeadState.
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"), new Guid("a32398e0-811c-4478-bcf1-87fac8707d5e"), new Guid("0F8376A1-63BB-49DC-8BDC-91CFD66E6567"));
				}
			}	

			// A two-row group with the standard layout: group insert, a matching-GUID row, a row
			// with a different third GUID, and a nested class row.
			LegacyGroup CRMOrderSubState = Insert(new LegacyGroup(new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), new Guid("FBBA8E80-B225-4F7D-98DE-5BF8F013FEC9"), new Guid("FBBA8E80-B225-4F7D-98DE-5BF8F013FEC9"), new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), CRMOrderSubState.PK);
				legacyParameters.Insert(new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), new Guid("EF73796E-5C28-485B-8611-91732D231D6E"), new Guid("0c6d0e45-6df1-40d2-9ba7-61b177803782"), new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), CRMOrderSubState.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"), new Guid("ad142073-5045-4f2b-8d60-7a130409a77b"), new Guid("F8F1B087-6C02-4009-9FF0-7FFD0639A235"));
				}
			}	

			// Two-row group. Its class insert sits inside the parameters check like its
			// neighbours.
			LegacyGroup CRMOrderToolOrdersState = Insert(new LegacyGroup(new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), new Guid("72DC8715-FD9D-406D-BCE2-F664DF558553"), new Guid("72DC8715-FD9D-406D-BCE2-F664DF558553"), new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), CRMOrderToolOrdersState.PK);
				legacyParameters.Insert(new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), new Guid("C03917D8-F358-437A-97E5-28D70CF8B4E1"), new Guid("faab02c0-101d-4c4c-8597-c4fb3599a73e"), new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), CRMOrderToolOrdersState.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"), new Guid("84cfbb20-704f-4ef6-84ff-99a2e99a7355"), new Guid("067A4302-7886-4A33-A5B7-25BFCBFF02AF"));
				}
			}	

			// Two-row group. Each Guid literal is parsed again every time it appears; the code
			// keeps no shared constants.
			LegacyGroup CRMOrderType = Insert(new LegacyGroup(new Guid("98850343-C490-4279-8442-22CDDF845EC4"), new Guid("98850343-C490-4279-8442-22CDDF845EC4"), new Guid("98850343-C490-4279-8442-22CDDF845EC4")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("98850343-C490-4279-8442-22CDDF845EC4"), new Guid("13C8A049-463F-4333-96C5-3FC785BDB916"), new Guid("13C8A049-463F-4333-96C5-3FC785BDB916"), new Guid("98850343-C490-4279-8442-22CDDF845EC4"), CRMOrderType.PK);
				legacyParameters.Insert(new Guid("98850343-C490-4279-8442-22CDDF845EC4"), new Guid("B4A9C1C9-6C27-4BE7-B156-E8D6A85B9930"), new Guid("c4911b58-8ef9-4f04-ac0a-db955ebec848"), new Guid("98850343-C490-4279-8442-22CDDF845EC4"), CRMOrderType.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("98850343-C490-4279-8442-22CDDF845EC4"), new Guid("98850343-C490-4279-8442-22CDDF845EC4"), new Guid("1d95c65e-4647-4dc6-ab2e-8eb97d2ef94d"), new Guid("98850343-C490-4279-8442-22CDDF845EC4"));
				}
			}

			// Two-row group. The group GUID is written out once for the group itself, again for
			// each parameter row, and again for the class row.
			LegacyGroup CRMPartnerContactRoleType = Insert(new LegacyGroup(new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), new Guid("9AA69ACE-3129-4D93-8CE3-E719AF3F99CD"), new Guid("9AA69ACE-3129-4D93-8CE3-E719AF3F99CD"), new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), CRMPartnerContactRoleType.PK);
				legacyParameters.Insert(new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), new Guid("E84FC53E-B540-4BD9-8C7C-2DD5DED05F32"), new Guid("e6c500ac-18af-48d6-914d-2ee2e6f05abc"), new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), CRMPartnerContactRoleType.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"), new Guid("03c7f057-79c7-4ea6-9fe2-e8eb796e2f56"), new Guid("9E6C3A27-B1B1-4852-8C2F-66D2608F8D05"));
				}
			}			

			// Two-row group, following the same order of group insert, then parameters, then a
			// nested class insert.
			LegacyGroup CRMPartnerDiscountGroup = Insert(new LegacyGroup(new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), new Guid("96219504-1192-4AA2-A85E-4531153FA3ED"), new Guid("96219504-1192-4AA2-A85E-4531153FA3ED"), new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), CRMPartnerDiscountGroup.PK);
				legacyParameters.Insert(new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), new Guid("AB4114CF-CB33-4E12-A0C1-6DCB77B7D067"), new Guid("db10afd9-dcfc-4d8a-a6a3-5ca8250903e4"), new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), CRMPartnerDiscountGroup.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"), new Guid("5a9b97e1-6132-465b-b9c3-91c2f299a44f"), new Guid("2442AE6F-250E-4BA1-922E-8847C8FA6E3E"));
				}
			}	

			// Two-row group. Its PK link comes from CRMPartnerPrivilege, which is assigned just
			// above.
			LegacyGroup CRMPartnerPrivilege = Insert(new LegacyGroup(new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), new Guid("CF8C8212-B916-4280-AE00-3B337C027F10"), new Guid("CF8C8212-B916-4280-AE00-3B337C027F10"), new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), CRMPartnerPrivilege.PK);
				legacyParameters.Insert(new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), new Guid("E820D56E-19A3-4DF0-98BC-446BC76081F4"), new Guid("401ec9ec-43c3-4b49-b2b4-e6ef8290c340"), new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), CRMPartnerPrivilege.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"), new Guid("5cf8405e-1196-4160-aae7-86d3720ee20c"), new Guid("6847B11D-446B-4C7F-8C06-A6651142AB06"));
				}
			}	

			// Two-row group. The local variable name is long, but it is only a holder for the
			// inserted group and its PK.
			LegacyGroup CRMPriceListItemStorageImportSettings = Insert(new LegacyGroup(new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), new Guid("DACD77ED-29A5-4E14-A100-AA765274C54C"), new Guid("DACD77ED-29A5-4E14-A100-AA765274C54C"), new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), CRMPriceListItemStorageImportSettings.PK);
				legacyParameters.Insert(new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), new Guid("BE56D9ED-02E9-40AF-9E76-C8832B2A1F54"), new Guid("f42f3c4e-0776-4ac1-92d8-e61793643833"), new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), CRMPriceListItemStorageImportSettings.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"), new Guid("c360fb40-c279-4232-bcac-309f20f4b39c"), new Guid("56A2517E-3219-48D1-ABB2-1709E11BA272"));
				}
			}	

			// Three parameter rows: the matching-GUID row, then two rows with different third
			// GUIDs.
			LegacyGroup CRMPriceListItemStorageImportStatus = Insert(new LegacyGroup(new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("562F628E-E095-4B23-958C-1778D634CC93"), new Guid("562F628E-E095-4B23-958C-1778D634CC93"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), CRMPriceListItemStorageImportStatus.PK);
				legacyParameters.Insert(new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("FE2D5AD6-9A7D-4BA6-84BB-2C8B236B2591"), new Guid("a3bb98c6-a1b6-4d36-8d23-c97b96b2176f"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), CRMPriceListItemStorageImportStatus.PK);
				legacyParameters.Insert(new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("602335FF-7242-407D-ABEB-F42A7D151F9F"), new Guid("abdac84c-d2c9-4710-abc2-f7d6c5223279"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), CRMPriceListItemStorageImportStatus.PK);
				if (legacyClasses.Created)
				{
					// Nested class row, written only when both flags are true.
					legacyClasses.Insert(new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"), new Guid("f37e8a14-4dba-4027-b16e-6e27477a54e0"), new Guid("49103B2A-E7E2-4D68-BAE3-D4D91293035C"));
				}
			}

			// Two-row group with the standard layout.
			LegacyGroup CRMPriceListItemType = Insert(new LegacyGroup(new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), new Guid("E83CC352-5C51-4537-A812-E1A2612DE76F"), new Guid("E83CC352-5C51-4537-A812-E1A2612DE76F"), new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), CRMPriceListItemType.PK);
				legacyParameters.Insert(new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), new Guid("2E241D78-7202-4439-B54A-3EE9C3F80F87"), new Guid("d9eb4eba-fe7a-4a54-92de-e3263d01e944"), new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), CRMPriceListItemType.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"), new Guid("d88f2fe9-5e22-424e-ab35-bf04c0396043"), new Guid("9692783C-EE9D-43E0-A90C-9263E43751E9"));
				}
			}

			// The last group whose class insert is nested inside the parameters check.
			LegacyGroup CRMPriceListState = Insert(new LegacyGroup(new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83")));
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), new Guid("246BC0CE-0024-4342-AA1A-5B65C92E4134"), new Guid("246BC0CE-0024-4342-AA1A-5B65C92E4134"), new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), CRMPriceListState.PK);
				legacyParameters.Insert(new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), new Guid("C22887DB-F9EB-4D85-A280-5F92EA502693"), new Guid("5285d924-bc1b-4a6f-b6a2-c2cc05e09751"), new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), CRMPriceListState.PK);
				if (legacyClasses.Created)
				{
					legacyClasses.Insert(new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"), new Guid("d558d616-7277-43c9-82d5-c167f9414050"), new Guid("93A600CA-DA97-4F04-B7A8-C045F13CEE83"));
				}
			}

			// The final group, with four parameter rows. The first three have matching second and
			// third GUIDs, and only the fourth has a different third GUID.
			LegacyGroup CRMPriceListType = Insert(new LegacyGroup(new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E")));
			if (legacyParameters.Created)
			{
				// First of three consecutive rows whose second and third GUIDs are the same value.
				legacyParameters.Insert(new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("A1DB9E53-7A96-46FC-89D1-5C8171BDCCDD"), new Guid("A1DB9E53-7A96-46FC-89D1-5C8171BDCCDD"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), CRMPriceListType.PK);
				legacyParameters.Insert(new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("45D8BEDB-4E76-4814-BB80-BCBDFECB5B05"), new Guid("45D8BEDB-4E76-4814-BB80-BCBDFECB5B05"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), CRMPriceListType.PK);
				legacyParameters.Insert(new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("AAE41BCE-FCC8-465C-80DA-57589D8CB0F6"), new Guid("AAE41BCE-FCC8-465C-80DA-57589D8CB0F6"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), CRMPriceListType.PK);
				// The only row in this group that pairs its parameter GUID with a separate third
				// GUID.
				legacyParameters.Insert(new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("640B792C-517C-424C-8596-F5AE2A0CCA95"), new Guid("982c3908-ac20-45df-85e4-01fdde707c65"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), CRMPriceListType.PK);
			}
			// As in the first block, this check sits outside the parameters block. This class row
			// therefore depends only on legacyClasses.Created.
			if (legacyClasses.Created)
			{
				// This is the last insert of the method. After it the method returns without
				// reading or returning any of the group locals.
				legacyClasses.Insert(new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"), new Guid("8c9cff07-aba4-476e-9120-8e35faaf4a81"), new Guid("81D5F9BA-D53F-40A0-A408-DA4C5480F01E"));
			}
		}
	}
}
