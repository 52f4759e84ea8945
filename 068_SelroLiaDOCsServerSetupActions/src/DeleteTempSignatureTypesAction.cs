/*
 * Deletes signature types that match a fixed list of GUIDs, but only those that no signature still
 * references. A select from signature types, left-outer-joined to signatures, picks the listed
 * types that have no matching signature. That select then becomes the id filter of a single
 * delete, so the database does both the check and the removal in one statement.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;

	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.DatabaseObjects;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public class DeleteTempSignatureTypesAction : SetupAction
	{
		/// <summary>
		/// These are matched against SignatureTypes.Guid; a listed GUID with no row in the table
		/// matches nothing and raises no error.
		/// </summary>
		private readonly Guid[] _guids =
		{
			Guid.Parse("26F0758F-0E4D-420C-B0BC-17B118207A28"),
			Guid.Parse("36C47DE0-035A-40E8-B7C4-2332EF759807"),
			Guid.Parse("524BE7EE-7AA3-4113-B73C-C3DF6D791D78"),
			Guid.Parse("65B0A364-E183-40AC-B159-059634A18D33"),
			Guid.Parse("E3715B0C-57CF-4437-A377-7C34045C4442"),
			Guid.Parse("D65F099B-514C-4474-9A9B-7514517A1CA5"),
			Guid.Parse("F32DC3A4-227A-4DEE-833F-C0B8F74CE7C0"),
			Guid.Parse("4D5ACE27-4AF9-4BCC-94DF-2C954DBBB249"),
			Guid.Parse("51FA4E97-0FCB-4A02-9882-6CC3781525BB"),
			Guid.Parse("A4036330-B12E-4471-A800-FEC083AF258E"),
			Guid.Parse("C0547D5A-134C-412B-9345-AD49401C6C81"),
			Guid.Parse("B85BF528-8949-423F-982C-DD4F949964B8"),
			Guid.Parse("8165BDEF-7573-44FD-9B96-DBB47CD85C63"),
			Guid.Parse("1D837641-6C8F-476B-8AB9-3CFA33D5B87F"),
			Guid.Parse("7C8B7F53-AFA1-4514-97AF-F383738B7083"),
			Guid.Parse("B3E08DBE-B16C-4449-A6A7-DF31CA576BF9"),
			Guid.Parse("89B80FBA-2A4E-44F0-AEB2-44024F2540EB"),
			Guid.Parse("6C66C884-E50D-4710-A484-2D0673CF56CE"),
			Guid.Parse("1705D961-135B-4E8D-A33E-A57354F0C8B6"),
			Guid.Parse("1598B48B-80FB-43A7-B42E-061D5AA89522"),
			Guid.Parse("7AD4A9E0-1EF7-4F46-AE5B-81CE7B9C77AD"),
			Guid.Parse("B59489C6-6BB0-418A-B436-805E9FD371CF"),
			Guid.Parse("8AE50002-40C8-4D36-8A9B-8E2F8F81853C"),
			Guid.Parse("15919B5E-DEF9-438D-BF41-BD8A986C2A08"),
			Guid.Parse("9337E2FE-30C0-4191-AAD7-D6AA4D2E68CF"),
			Guid.Parse("2343A3D6-BEF6-47EF-99EE-C3C3CA1425BA"),
			Guid.Parse("AC4015D1-331D-4E55-A0C5-86F7CAC4F98B"),
			Guid.Parse("24227965-E9A3-408A-A1FF-517A6C262B72"),
		};

		public DeleteTempSignatureTypesAction()
		{
		}

		/// <summary>
		/// No rows are read on the client here; the only round trip is the final ExecuteNonQuery.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			// Returns the ids of listed types that have no matching signature, since the signature
			// key is null on the unmatched side of the left outer join.
			var selectQuery = SelectQueryBuilder.Create(SystemTables.SignatureTypes, "st", Database)
				.AddField("st", SignatureTypes.PK)
				.WhenIsNull("s", Signatures.PK)
				.WithOneOfTerm("st", SignatureTypes.Guid, _guids);

			// The join is attached to the select builder before that builder is passed to the
			// delete, so the delete's subquery includes it.
			selectQuery.AddJoin(SystemTables.Signatures, "s", JoinType.LeftOuter).On
				.AddTerm("s", Signatures.SignatureID, "=", "st", SignatureTypes.PK);

			// Rows are deleted by id rather than by Guid, so a type that still has signatures
			// keeps its row.
			DeleteQueryBuilder.Create(SystemTables.SignatureTypes, Database)
				.WithOneOfTerm(SignatureTypes.PK, selectQuery)
				.ExecuteNonQuery();
		}

		public override bool Visible => false;
		public override string ActionComment => Strings.Texts.DeleteTempSignatureTypesAction;
	}
}
