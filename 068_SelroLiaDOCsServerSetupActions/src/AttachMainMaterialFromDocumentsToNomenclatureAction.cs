/*
 * Copies main-material links from documents into the nomenclature main-material link, going
 * through the nomenclature documents link. Run looks up three link groups by fixed id. When all
 * three exist, it passes them to CopyLinkedDataFromLinkedReferenceToNomenclature.ExecuteQuery,
 * which fills the target with one insert-select.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.GenericQueryResultProcessing;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, которое копирует данные из ссылочного типа Основной материал в Документы
	/// </summary>
	internal class AttachMainMaterialFromDocumentsToNomenclatureAction : SetupAction
	{
		#region Nested types.

		/// <summary>
		/// Ids of the link groups used by Run; NomenclatureDocumentsLink has the same value as in
		/// AttachLinkedDocumentsFromDocumentsToNomenclatureAction.
		/// </summary>
		private static class Guids
		{
			public static readonly System.Guid NomenclatureDocumentsLink = new System.Guid("97C3BE0A-9276-46D0-976A-9D68AD7D8D8E");
			public static readonly System.Guid NomenclatureMainMaterialLink = new System.Guid("bcd2b8e5-16f6-4dc5-8e80-ddc24fd3f395");

			/// <summary>
			/// Ссылочный тип для атрибута "Основной материал"
			/// </summary>
			public static System.Guid DocumentMainMaterialLink = new System.Guid("2167290d-faa1-4c55-a5cb-32bcd205502a");
		}

		#endregion Nested types.

		public override string ActionComment
		{
			get
			{
				return ServerResources.Strings.Texts.AttachMainMaterialFromDocumentsToNomenclatureAction;
			}
		}

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupGateway = new ParameterGroupsGateway(this.Database, this.DefaultSession);
			// The local names do not describe what they hold: nomenclatureLinkToDocument is the
			// nomenclature documents link, documentsLinkToDocuments is the document main-material
			// link, and nomenclatureLinkToDocuments is the nomenclature main-material link.
			var nomenclatureLinkToDocument = parameterGroupGateway.GetParameterGroup(Guids.NomenclatureDocumentsLink);
			var documentsLinkToDocuments = parameterGroupGateway.GetParameterGroup(Guids.DocumentMainMaterialLink);
			var nomenclatureLinkToDocuments = parameterGroupGateway.GetParameterGroup(Guids.NomenclatureMainMaterialLink);

			// If any of the three groups is missing, nothing is copied.
			if (nomenclatureLinkToDocument == null || documentsLinkToDocuments == null || nomenclatureLinkToDocuments == null)
			{
				return;
			}
			// The groups go to the shared copy helper as bridge, source and target, in that order.
			CopyLinkedDataFromLinkedReferenceToNomenclature
				.ExecuteQuery(nomenclatureLinkToDocument, documentsLinkToDocuments, nomenclatureLinkToDocuments, this.Database);
		}
	}
}
