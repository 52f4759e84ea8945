/*
 * Deletes the signature types in a fixed GUID list that no signature refers to. A subselect
 * full-outer-joins SignatureTypes (alias st) with Signatures (alias s) on s.SignatureID = st.PK.
 * It keeps rows where s.PK IS NULL and st.Guid is in the list, and returns their st.PK. The DELETE
 * removes those PKs.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;


namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class DeleteTempSignatureTypesAction : SetupAction
	{
		/// <summary>
		/// Only signature types with these GUIDs are candidates for deletion.
		/// </summary>
		private Guid[] _guids = new Guid[]
		{
				new Guid("26F0758F-0E4D-420C-B0BC-17B118207A28"),
				new Guid("36C47DE0-035A-40E8-B7C4-2332EF759807"),
				new Guid("524BE7EE-7AA3-4113-B73C-C3DF6D791D78"),
				new Guid("65B0A364-E183-40AC-B159-059634A18D33"),
				new Guid("E3715B0C-57CF-4437-A377-7C34045C4442"),
				new Guid("D65F099B-514C-4474-9A9B-7514517A1CA5"),
				new Guid("F32DC3A4-227A-4DEE-833F-C0B8F74CE7C0"),
				new Guid("4D5ACE27-4AF9-4BCC-94DF-2C954DBBB249"),
				new Guid("51FA4E97-0FCB-4A02-9882-6CC3781525BB"),
				new Guid("A4036330-B12E-4471-A800-FEC083AF258E"),
				new Guid("C0547D5A-134C-412B-9345-AD49401C6C81"),
				new Guid("B85BF528-8949-423F-982C-DD4F949964B8"),
				new Guid("8165BDEF-7573-44FD-9B96-DBB47CD85C63"),
				new Guid("1D837641-6C8F-476B-8AB9-3CFA33D5B87F"),
				new Guid("7C8B7F53-AFA1-4514-97AF-F383738B7083"),
				new Guid("B3E08DBE-B16C-4449-A6A7-DF31CA576BF9"),
				new Guid("89B80FBA-2A4E-44F0-AEB2-44024F2540EB"),
				new Guid("6C66C884-E50D-4710-A484-2D0673CF56CE"),
				new Guid("1705D961-135B-4E8D-A33E-A57354F0C8B6"),
				new Guid("1598B48B-80FB-43A7-B42E-061D5AA89522"),
				new Guid("7AD4A9E0-1EF7-4F46-AE5B-81CE7B9C77AD"),
				new Guid("B59489C6-6BB0-418A-B436-805E9FD371CF"),
				new Guid("8AE50002-40C8-4D36-8A9B-8E2F8F81853C"),
				new Guid("15919B5E-DEF9-438D-BF41-BD8A986C2A08"),
				new Guid("9337E2FE-30C0-4191-AAD7-D6AA4D2E68CF"),
				new Guid("2343A3D6-BEF6-47EF-99EE-C3C3CA1425BA"),
				new Guid("AC4015D1-331D-4E55-A0C5-86F7CAC4F98B"),
				new Guid("24227965-E9A3-408A-A1FF-517A6C262B72")
		};

		public DeleteTempSignatureTypesAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			// The WHERE term refers to alias "s", which is only defined by the join added below.
			// Both must be in place before the query is executed.
			var subSelect = SelectQueryBuilder.Create(SystemTables.SignatureTypes, "st", Database)
				.AddField<Fields.SignatureTypes>("st", Fields.SignatureTypes.PK)
				.WithTerm("s", Fields.Signatures.PK, "IS", "NULL", LogicalOperatorType.And)
				.WithOneOfTerm("st", Fields.SignatureTypes.Guid, _guids, LogicalOperatorType.And);

			// Trace: type A with two signatures gives two joined rows with non-null s.PK, so it is
			// kept. Type B with none gives one row with s.PK NULL, so it is deleted. Signatures
			// without a type produce rows with NULL st.Guid, which the IN filter drops.
			subSelect.AddJoin<SystemTables>(SystemTables.Signatures, "s", JoinType.FullOuter, false)
				.On.AddTerm<Fields.Signatures, Fields.SignatureTypes>("s", Fields.Signatures.SignatureID, "=", "st", Fields.SignatureTypes.PK);

			DeleteQueryBuilder.Create(SystemTables.SignatureTypes, Database)
				.WithOneOfTerm(Fields.SignatureTypes.PK, subSelect)
				.ExecuteNonQuery();
		}

		public override bool Visible { get { return false; } }
	}
}
