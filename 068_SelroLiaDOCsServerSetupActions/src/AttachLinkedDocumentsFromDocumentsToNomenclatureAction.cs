/*
 * Copies linked documents into the nomenclature linked-documents link, going through the
 * nomenclature documents link. Run looks up three link groups by fixed id. Only if all three are
 * found does it hand them to CopyLinkedDataFromLinkedReferenceToNomenclature.ExecuteQuery, which
 * inserts the rows with one insert-select.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, которое копирует данные из справочника связанных документов в владельца документа
	/// </summary>
	internal class AttachLinkedDocumentsFromDocumentsToNomenclatureAction : SetupAction
	{
		#region Nested types.

		/// <summary>
		/// Ids of the three link groups that Run looks up.
		/// </summary>
		private static class Guids
		{
			public static readonly System.Guid NomenclatureDocumentsLink = new System.Guid("97C3BE0A-9276-46D0-976A-9D68AD7D8D8E");
			public static readonly System.Guid NomenclatureLinkedDocumentsLink = new System.Guid("7925AD2C-C8D5-432B-B669-10DF9B567975");
			/// <summary>
			/// Guid ссылочного типа "Связанные документы"
			/// </summary>
			public static System.Guid DocumentLinkedDocumentsLink = new System.Guid("b840c7cc-bc01-48db-84a0-3706b7aba745");
		}

		#endregion Nested types.

		public override string ActionComment
		{
			get
			{
				return ServerResources.Strings.Texts.AttachLinkedDocumentsFromDocumentsToNomenclatureAction;
			}
		}

		protected override void Run(DatabaseSession session)
		{
			var database = this.Database;
			var parameterGroupGateway = new ParameterGroupsGateway(database, this.DefaultSession);
			var nomenclatureLinkToDocument = parameterGroupGateway.GetParameterGroup(Guids.NomenclatureLinkedDocumentsLink);
			var documentsLinkToDocuments = parameterGroupGateway.GetParameterGroup(Guids.DocumentLinkedDocumentsLink);
			var nomenclatureLinkToDocuments = parameterGroupGateway.GetParameterGroup(Guids.NomenclatureDocumentsLink);

			// If any group is missing, the action ends silently without changing data.
			if (nomenclatureLinkToDocument == null || documentsLinkToDocuments == null || nomenclatureLinkToDocuments == null)
			{
				return;
			}

			// Argument order matters: the nomenclature documents link is the join bridge, the
			// documents linked-documents link is the source of copied rows, and the nomenclature
			// linked-documents link is the target.
			CopyLinkedDataFromLinkedReferenceToNomenclature.ExecuteQuery(nomenclatureLinkToDocuments, documentsLinkToDocuments, nomenclatureLinkToDocument, database);
		}
	}
}
